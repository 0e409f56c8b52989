/*
 * Help category row that shows the category title and an upper-cased detail button. A click
 * broadcasts the category through a static callback.
 */
using UnityEngine;
using UnityExtensions;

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
        // The subscription is made once in Start, so calling Init again does not add more
        // handlers.
        UIEventListener.Get(m_button).onClick += OnButtonClick;
    }

    public void Init(HelpAndTipsCategory cat)
    {
        m_category = cat;
        int category = (int)m_category;
        m_buttonLabel.text = Text.Get("BUTTON_DETAIL", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_buttonLabel.ConstraintSize();

        // The category int is padded to four digits to build the title key, the same key that
        // HelpDetails uses for its header.
        m_label.text = Text.Get("HELP_CATEGORY_TITLE_" + category.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_label.ConstraintSize();
    }

    private void OnButtonClick(GameObject param)
    {
        onButtonClickCallback.InvokeEvent(m_category);
    }
}
