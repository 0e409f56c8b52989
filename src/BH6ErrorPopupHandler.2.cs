/*
 * Fills an error popup through Init, choosing its icon from the ErrorType. The popup closes when
 * its button or the Android back key is pressed. Closing can hide the polling indicator, then
 * closes the topmost popup, then runs the action stored by Init.
 */
using System;
using EvbeDor;
using UnityExtensions;
using UnityEngine;

public class BH6ErrorPopupHandler : MonoBehaviour
{
    [SerializeField]
    private UILabel m_labelTitle;
    [SerializeField]
    private UILabel m_labelMessage;
    [SerializeField]
    private UILabel m_buttonName;
    [SerializeField]
    private UISprite m_titlIcon;

    /// <summary>
    /// Keeps the action from the last Init call that passed a non-null one; a null buttonAction
    /// leaves any earlier action in place.
    /// </summary>
    private GalnovoAction m_closeAction;
    private bool m_closePolling;

    private readonly string m_connectionErrorSprite = "error_icon";
    private readonly string m_coinsErrorSprite = "not_enough_coins_icon";

	#region OS BACK BUTTON
	
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	void OnDisable()
	{	
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	#endregion

    /////// PUBLIC METHODS ///////
    public void Init(GalnovoAction buttonAction, String title, String message, String buttonName, ErrorType errorType, Boolean closePolling = false)
    {
        this.m_labelTitle.text = title.ToUpper();
        this.m_labelMessage.text = message;
        this.m_closePolling = closePolling;

        // Only NotEnoughCoins gets the coins icon; every other ErrorType shows the connection
        // icon.
        if (errorType == ErrorType.NotEnoughCoins)
        {
            this.m_titlIcon.SetSprite(m_coinsErrorSprite);
        }
        else
        {
            this.m_titlIcon.SetSprite(m_connectionErrorSprite);
        }

        // push title DOWN in portuguese
        if (title.Length >= 15)
        {
            // Titles of 15 or more characters move down 30 units, and the shift adds to the
            // current position.
            m_labelTitle.transform.localPosition += new Vector3(0f, -30f, 0f);
        }

        this.m_buttonName.text = buttonName.ToUpper(); ;
        if (buttonAction != null)
        {
            this.m_closeAction = buttonAction;
        }

        m_labelTitle.ConstraintSize();
        m_buttonName.ConstraintSize();
        // Organize runs last, after all texts and label sizes are set.
        gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
    }

    /////// FUNCTIONS ///////
    private void OnButtonAction1Clicked()
    {
        if (m_closePolling)
        {
            Service.Get<PopupService>().HidePolling();
        }
        Service.Get<PopupService>().CloseTopestPopup();
        m_closeAction.InvokeEvent();
    }

    private void OnAndroidBackButton()
    {
        OnButtonAction1Clicked();
    }
}
