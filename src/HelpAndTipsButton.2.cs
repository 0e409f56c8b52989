/*
 * A button for a help category. The click listener is hooked once in Start, and Init sets the
 * category, an upper-cased detail label and the category title. Clicking raises
 * onButtonClickCallback with the category.
 */
using UnityEngine;

public class HelpAndTipsButton : MonoBehaviour
{
	[SerializeField]
	private HelpAndTipsCategory m_category;

	[SerializeField]
	private UILabel m_label;

	[SerializeField]
	private GameObject m_button;

	[SerializeField]
	private UILabel m_buttonLabel;

	public static GalnovoAction onButtonClickCallback;

	private void Start()
	{
		UIEventListener.Get(m_button).onClick += OnButtonClick;
	}

	public void Init(HelpAndTipsCategory cat)
	{
		m_category = cat;
		int category = (int)m_category;
		m_buttonLabel.text = Text.Get("BUTTON_DETAIL").ToUpper();
		m_buttonLabel.ConstraintSize();
		// For example, category 2 reads HELP_CATEGORY_TITLE_0002.
		m_label.text = Text.Get("HELP_CATEGORY_TITLE_" + category.ToString("d4"));
		m_label.ConstraintSize();
	}

	private void OnButtonClick(GameObject param)
	{
		onButtonClickCallback.InvokeEvent(m_category);
	}
}
