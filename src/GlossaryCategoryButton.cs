/*
 * Glossary category row that shows the category's localized name and a detail button. A click
 * broadcasts the category through a static event.
 */
using UnityEngine;
using UnityExtensions;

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
        // The handler is added on every Init call, so calling Init twice on one button makes a
        // click fire twice.
        UIEventListener.Get(m_button).onClick += OnButtonClick;

        m_category = category;
        int glossariesNumber = (int)category;
        // The category's int value is padded to four digits, for example 3 gives
        // GLOSSARY_CATEGORY_0003.
        m_label.text = Text.Get("GLOSSARY_CATEGORY_" + glossariesNumber.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_buttonLabel.text = Text.Get("BUTTON_DETAIL", TextSubjectVerbAgreement.SINGULAR);
    }

    private void OnButtonClick(GameObject param)
    {
        OnGlossaryCategoryButtonClicked.InvokeEvent(m_category);
    }
}
