/*
 * Error popup whose Init fills in the title, message, icon and button label and then has
 * GeneralPopupOrganizer lay them out. Its single button, or the Android back key, can hide
 * polling, then closes the topmost popup and then runs the stored action.
 */
using System;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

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

	private GalnovoAction m_closeAction;

	private bool m_closePolling;

	private readonly string m_connectionErrorSprite = "error_icon";

	private readonly string m_coinsErrorSprite = "not_enough_coins_icon";

	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += new Action(OnAndroidBackButton);
	}

	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new Action(OnAndroidBackButton);
	}

	public void Init(GalnovoAction buttonAction, string title, string message, string buttonName, ErrorType errorType, bool closePolling = false)
	{
		this.m_labelTitle.text = title.ToUpper();
		this.m_labelMessage.text = message;
		this.m_closePolling = closePolling;
		if (errorType == ErrorType.NotEnoughCoinsError)
		{
			this.m_titlIcon.SetSprite(this.m_coinsErrorSprite, true, 0);
		}
		else
		{
			this.m_titlIcon.SetSprite(this.m_connectionErrorSprite, true, 0);
		}
		// The check uses the original title's length, so a 15-character title such as "CONNECTION
		// LOST" is lowered by 30 units. The offset is added to the current position.
		if (title.Length >= 15)
		{
			this.m_labelTitle.transform.localPosition += new Vector3(0f, -30f, 0f);
		}
		this.m_buttonName.text = buttonName.ToUpper();
		// A null action leaves any earlier m_closeAction in place.
		if (buttonAction != null)
		{
			this.m_closeAction = buttonAction;
		}
		this.m_labelTitle.ConstraintSize();
		this.m_buttonName.ConstraintSize();
		base.gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
	}

	private void OnButtonAction1Clicked()
	{
		if (this.m_closePolling)
		{
			Service.Get<PopupService>().HidePolling();
		}
		// The popup is closed before the action runs, so a popup opened by the action is not the
		// one closed here.
		Service.Get<PopupService>().CloseTopestPopup(false);
		if (this.m_closeAction != null)
		{
			this.m_closeAction.InvokeEvent(new object[0]);
		}
	}

	private void OnAndroidBackButton()
	{
		this.OnButtonAction1Clicked();
	}
}
