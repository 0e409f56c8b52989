/*
 * Fills a glossary entry's title and its dash-prefixed description from localized keys built from
 * the entry's four-digit number.
 */
using UnityEngine;
using UnityExtensions;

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
        // Title and description share the same padded number, for example 12 gives the suffix
        // 0012.
        m_titleLabel.text = Text.Get("GLOSSARY_TITLE_" + glossariesNumber.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_descriptionLabel.text = "- " + Text.Get("GLOSSARY_DESCRIPTION_" + glossariesNumber.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);

        m_titleLabel.ConstraintSize();
    }
}
