/*
 * Runs the help-and-tips popup, which slides between a list of category buttons and a detail
 * panel. Start builds six buttons. Clicks arrive through the static HelpAndTipsButton callback,
 * which is added in OnEnable and removed in OnDisable. The customer-support category opens a
 * confirm popup that goes to a web page. Any other category slides in the detail panel. A
 * half-second lock then blocks further clicks and back presses while the slide runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class HelpAndTipsPopupHandler : MonoBehaviour
{
	[SerializeField]
	GameObject		m_backButton;
	[SerializeField]
	GameObject		m_detailPanel;
	[SerializeField]
	GameObject		m_listPanel;
	[SerializeField]
	GameObject		m_scrollPanel;
	[SerializeField]
	UILabel			m_titleLabel;

	/// <summary>
	/// True for 0.5 s after the detail panel is opened. Both click handlers ignore input while it
	/// is set.
	/// </summary>
	private bool		m_isButtonLocked		= false;

	void OnEnable()
	{
		HelpAndTipsButton.onButtonClickCallback	+= this.OnHelpAndTipButtonClick;
		ADUtilServiceManager.onAndroidBackClicked	+= OnAndroidBackButton;
	}

	void OnDisable()
	{
		HelpAndTipsButton.onButtonClickCallback	-= this.OnHelpAndTipButtonClick;
		ADUtilServiceManager.onAndroidBackClicked	-= OnAndroidBackButton;
	}

	void Awake()
	{
		AnalyticsManager.trackViewCount("HELP_PAGE");
	}

	// Use this for initialization
	void Start ()
	{
		// Both panels are looked up by child name. This replaces whatever references were set in
		// the inspector, so the children must be named DetailPanel and ListPanel.
		m_detailPanel					= gameObject.transform.Find("DetailPanel").gameObject;
		m_listPanel						= gameObject.transform.Find("ListPanel").gameObject;

		m_titleLabel.text				= Text.Get("HUD_HELP_AND_TIPS");
		m_titleLabel.ConstraintSize();

 		UIEventListener.Get(m_backButton).onClick	+= OnBackButtonClicked;

		m_detailPanel.SetActive(false);
		m_listPanel.SetActive(true);

		// Each of the integers 1 to 6 is cast to HelpAndTipsCategory, so the enum's values 1 to 6
		// decide which buttons appear.
		for(int i = 1; i <= 6; ++i)
		{
			GameObject button = NGUITools.AddChild(m_scrollPanel, Resources.Load("Info/HelpAndTipsButton") as GameObject);
			button.GetComponent<HelpAndTipsButton>().Init((HelpAndTipsCategory)i);

			// The buttons are moved to this popup's layer so they render and take input together
			// with the rest of the popup.
			GameUtility.SetLayerRecursively(button, (BH6Constants.GameLayer)gameObject.layer);
		}

		m_scrollPanel.GetComponent<UIGrid>().Reposition();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
	}

	void OnHelpAndTipButtonClick(params object[] param)
	{
		if(m_isButtonLocked)
			return;

		// param[0] must be a boxed int. It is unboxed to int before the cast to the enum, so
		// another boxed type would throw.
		HelpAndTipsCategory category = (HelpAndTipsCategory)(int)param[0];

		if(category == HelpAndTipsCategory.CustomerSupport)
		{
			OnCustomerSupportButtonClicked();
		}
		else
		{
			m_detailPanel.SetActive(true);
			m_listPanel.DoSlideOut(0);
			// The list leaves at once, and the detail panel slides in with a 0.25 argument, which
			// fits inside the 0.5 s lock.
			m_detailPanel.DoSlideIn(0.25f);
			m_detailPanel.GetComponent<HelpDetails>().Init(category);
			// The coroutine is started by name, so it could also be stopped by name.
			StartCoroutine("StartButtonLockCountdown");
		}
	}

	
	IEnumerator StartButtonLockCountdown()
	{
		m_isButtonLocked = true;
		yield return new WaitForSeconds(0.5f);
		m_isButtonLocked = false;
	}

	void OnAndroidBackButton()
	{
		OnBackButtonClicked(null);
	}

	void OnBackButtonClicked(GameObject param)
	{
		if(m_isButtonLocked)
			return;

		// When the list is showing, back leaves the popup and opens the info screen. When the
		// detail panel is showing, back only slides the list in again. Going back does not set the
		// lock.
		if(m_listPanel.IsSlideIn())
		{
			Service.Get<PopupService>().CloseTopestPopup ();
			Service.Get<PopupService>().ShowInfo();
		}
		else
		{
			m_listPanel.SetActive(true);
			m_detailPanel.DoSlideOut(0);
			m_listPanel.DoSlideIn(0.25f);
		}
	}

	void OnCustomerSupportButtonClicked()
	{
		// Both buttons close the confirm popup first. OK then opens the support page in the system
		// browser, and Cancel only closes.
		Service.Get<PopupService>().ShowGeneralPopup(
			Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_TITLE"),
			Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_DESCRIPTION"),
			ErrorType.OtherErrors,
			Text.Get("BUTTON_OK"),
			(param) =>
			{
				Service.Get<PopupService>().CloseTopestPopup();
    
	            if(Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
    	            Application.OpenURL("https://www.support.example/hc/en-us/requests/new");
        	    else
            	    Application.OpenURL("https://www.support.example/hc/en-us/requests/new");
			},
			Text.Get("BUTTON_CANCEL"),
			(param) =>
			{
				Service.Get<PopupService>().CloseTopestPopup();
			},
			false,
			false);
	}
}
