/*
 * Language option that shows a localized language name and switches between a clickable button and
 * a toggle display. A button click broadcasts the language's int value through a static callback.
 */
using UnityEngine;
using UnityExtensions;

public class OptionToggleButton : MonoBehaviour
{
    public int m_value;

    [SerializeField]
    private GameObject m_button;

    [SerializeField]
    private GameObject m_toggle;

    [SerializeField]
    private UILabel m_buttonLabel;

    [SerializeField]
    private UILabel m_toggleLabel;

    public static GalnovoAction m_OnButtonClickCallback;

    private void Start()
    {
        UIEventListener.Get(m_button).onClick += OnButtonClick;
    }

    public void InitWithLanguage(GameLanguage language, bool isEnabled)
    {
        // The language's int value is both the click payload and the text key, for example 2 gives
        // GAME_LANGUAGE_0002.
        m_value = (int)language;
        string languageName = Text.Get("GAME_LANGUAGE_" + m_value.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_toggleLabel.text = languageName;
        m_buttonLabel.text = languageName;
        SetEnable(isEnabled);
    }

    public void SetEnable(bool isEnabled)
    {
        // Both objects carry the same text, so enabling only swaps which one is visible: the
        // clickable button, or the toggle when disabled.
        if (isEnabled)
        {
            m_button.SetActive(true);
            m_toggle.SetActive(false);
        }
        else
        {
            m_button.SetActive(false);
            m_toggle.SetActive(true);
        }
    }

    private void OnButtonClick(GameObject param)
    {
        m_OnButtonClickCallback.InvokeEvent(m_value);
    }
}
