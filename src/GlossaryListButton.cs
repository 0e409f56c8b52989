/*
 * Button that shows a glossary entry's category text and broadcasts its glossary value when
 * clicked.
 */
using UnityEngine;
using UnityExtensions;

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
        m_buttonLabel.text = Text.Get("GLOSSARY_CATEGORY_" + ((int)m_glossary).ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
    }

    /// <summary>
    /// NGUI sends OnClick to the object with the collider, so this method is not wired up in code.
    /// </summary>
    private void OnClick()
    {
        OnGlossaryButtonClicked.InvokeEvent(m_glossary);
    }
}
