/*
 * Shows one glossary entry, taking its title and description from keys built from the entry's
 * number padded to four digits. The description gets a leading dash.
 */
using UnityEngine;

public class GlossaryItem : MonoBehaviour
{
	[SerializeField]
	private UILabel m_titleLabel;

	[SerializeField]
	private UILabel m_descriptionLabel;

	[SerializeField]
	private BoxCollider m_collider;

	private void Start()
	{
	}

	public void Init(Glossary glossary)
	{
		int glossariesNumber = (int)glossary;
		m_titleLabel.text = Text.Get("GLOSSARY_TITLE_" + glossariesNumber.ToString("d4"));
		m_descriptionLabel.text = "- " + Text.Get("GLOSSARY_DESCRIPTION_" + glossariesNumber.ToString("d4"));
		m_titleLabel.ConstraintSize();
	}
}
