/*
 * Asks Japanese players for their birth year and month before continuing. Start places the date
 * inputs 50 units below the bottom of the explanation text, and Init stores the agree and close
 * callbacks. Agreeing either shows an invalid-date popup or saves the date as month-year on the
 * player, marks the player dirty, closes and invokes the agree callback. Back and close both close
 * the popup and invoke the close callback.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class JapanBirthDateConfirmationPopupHandler : MonoBehaviour
{
    [SerializeField]
    private UILabel m_text;

    [SerializeField]
    private GameObject m_dobObject;

    [SerializeField]
    private UIInput m_inputYear;

    [SerializeField]
    private UIInput m_inputMonth;

    private GalnovoAction m_agreeCallback;

    private GalnovoAction m_closeCallback;

    private void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    private void Start()
    {
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_text.transform);
        // The text's height in parent units is its bounds height times its scale, so a 200-unit
        // label at scale 1 at y 0 puts the inputs at y -250.
        float num = bounds.size.y * m_text.transform.localScale.y;
        m_dobObject.transform.localPosition = new Vector3(8f, m_text.transform.localPosition.y - num - 50f);
    }

    public void Init(GalnovoAction agreeCallback, GalnovoAction closeCallback)
    {
        m_agreeCallback = agreeCallback;
        m_closeCallback = closeCallback;
    }

    private void OnAndroidBackButton()
    {
        OnCloseButtonClicked();
    }

    private void OnCloseButtonClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();
        if (m_closeCallback != null)
        {
            m_closeCallback.InvokeEvent();
        }
    }

    private void OnAgreeButtonClicked()
    {
        if (!IsDOBValid())
        {
            PopupService popupService = Service.Get<PopupService>();
            string rightButton = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("INVALID_DATE_OF_BIRTH_TITLE"), Text.Get("INVALID_DATE_OF_BIRTH_BODY"), ErrorType.OtherErrors, rightButton, delegate
            {
                Service.Get<PopupService>().CloseTopestPopup();
            });
        }
        else
        {
            // The date is stored as month, hyphen, year exactly as typed, e.g. month 3 and year
            // 1990 give 3-1990, and a month typed as 03 keeps its zero.
            string jpPlayerDOB = m_inputMonth.text + "-" + m_inputYear.text;
            GameUtility.GetGamePlayer().jpPlayerDOB = jpPlayerDOB;
            GameUtility.GetGamePlayer().IsDirty = true;
            Service.Get<PopupService>().CloseTopestPopup();
            if (m_agreeCallback != null)
            {
                m_agreeCallback.InvokeEvent();
            }
        }
    }

    private bool IsDOBValid()
    {
        // result marks an invalid date, so the method returns its negation. Empty fields fail, and
        // a failed parse leaves 0, which also fails the range checks. Valid input needs month 1 to
        // 12 and year 1900 to 2015, both inclusive.
        bool result = false;
        if (string.IsNullOrEmpty(m_inputYear.text) || string.IsNullOrEmpty(m_inputMonth.text))
        {
            result = true;
        }
        else
        {
            int result2 = 0;
            int result3 = 0;
            if (!int.TryParse(m_inputYear.text, out result2))
            {
                result = true;
            }
            if (!int.TryParse(m_inputMonth.text, out result3))
            {
                result = true;
            }
            if (result3 < 1 || result3 > 12)
            {
                result = true;
            }
            if (result2 > 2015 || result2 < 1900)
            {
                result = true;
            }
        }
        return !result;
    }
}
