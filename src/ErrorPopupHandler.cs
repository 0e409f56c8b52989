/*
 * Fills an error popup's title, message, button text and icon. Its button handler closes the
 * topmost popup and then runs the caller's action.
 */
using UnityEngine;
using UnityExtensions;

public class ErrorPopupHandler : MonoBehaviour
{
    [SerializeField]
    private UILabel m_labelTitle;

    [SerializeField]
    private UILabel m_labelMessage;

    [SerializeField]
    private UILabel m_buttonName;

    [SerializeField]
    private UISprite m_titlIcon;

    private GalnovoAction m_closeAction;

    private readonly string m_connectionErrorSprite = "error_icon";
    private readonly string m_coinsErrorSprite = "not_enough_coins_icon";

    void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    public void Init(GalnovoAction buttonAction, string title, string message, string buttonName, ErrorType errorType)
    {
        m_labelTitle.text = title.ToUpper();
        m_labelMessage.text = message;
        
        // Only ErrorType.COINS gets the coins icon; every other type shows the connection error
        // icon.
        if (errorType == ErrorType.COINS)
        {
			m_titlIcon.SetSprite(m_coinsErrorSprite);
        }

        else
        {
			m_titlIcon.SetSprite(m_connectionErrorSprite);
        }
        // Titles of 15 or more characters move the title down 30 units. The offset adds up if Init
        // runs more than once on the same popup.
        if (title.Length >= 15)
        {
            m_labelTitle.transform.localPosition += new Vector3(0, -30, 0);
        }
        m_buttonName.text = buttonName.ToUpper();

        // A null action keeps whatever action an earlier Init stored.
        if (buttonAction != null)
            m_closeAction = buttonAction;
        m_labelTitle.ConstraintSize();
        m_buttonName.ConstraintSize();
    }

    private void OnButtonAction1Clicked()
    {
        // The popup closes before the stored action runs.
        EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);

        if (m_closeAction != null)
            m_closeAction.InvokeEvent();
    }

    private void OnAndroidBackButton()
    {
        // do nothing
    }
}
