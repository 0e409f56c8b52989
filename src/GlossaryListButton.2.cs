/*
 * A button for a single glossary entry. It labels itself with a GLOSSARY_CATEGORY_ key built from
 * the entry's number and raises OnGlossaryButtonClicked with the entry when clicked.
 */
using UnityEngine;

public class GlossaryListButton : MonoBehaviour
{
	public Glossary m_glossary;

	[SerializeField]
	private UILabel m_buttonLabel;

	public static GalnovoAction OnGlossaryButtonClicked;

	private void Start()
	{
	}

	public void Init(Glossary glossary)
	{
		m_glossary = glossary;
		m_buttonLabel.text = Text.Get("GLOSSARY_CATEGORY_" + ((int)m_glossary).ToString("d4"));
	}

	/// <summary>
	/// NGUI calls this by name as a message when the object is clicked, so no listener is
	/// registered.
	/// </summary>
	private void OnClick()
	{
		OnGlossaryButtonClicked.InvokeEvent(m_glossary);
	}
}
