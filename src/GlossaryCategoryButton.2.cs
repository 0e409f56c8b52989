/*
 * A button row for one glossary category. Init labels the row from the category's number and wires
 * the click, which raises OnGlossaryCategoryButtonClicked with that category.
 */
using UnityEngine;

public class GlossaryCategoryButton : MonoBehaviour
{
	public GlossaryCategory m_category;

	[SerializeField]
	private UILabel m_buttonLabel;

	[SerializeField]
	private UILabel m_label;

	[SerializeField]
	private GameObject m_button;

	public static GalnovoAction OnGlossaryCategoryButtonClicked;

	private void Start()
	{
	}

	public void Init(GlossaryCategory category)
	{
		// The handler is added on every Init call, so calling Init twice on one button raises the
		// event twice per click.
		UIEventListener.Get(m_button).onClick += OnButtonClick;
		m_category = category;
		int glossariesNumber = (int)category;
		// The category's integer value is padded to four digits to form the key, e.g. 3 gives
		// GLOSSARY_CATEGORY_0003.
		m_label.text = Text.Get("GLOSSARY_CATEGORY_" + glossariesNumber.ToString("d4"));
		m_buttonLabel.text = Text.Get("BUTTON_DETAIL");
	}

	private void OnButtonClick(GameObject param)
	{
		OnGlossaryCategoryButtonClicked.InvokeEvent(m_category);
	}
}
