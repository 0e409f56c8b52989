/*
 * Runs a help popup with two panels: a list of six category buttons and a detail panel for the
 * chosen category. Start finds both panels, sets the title, hooks the back button, builds the six
 * buttons from a resource prefab and lays them out in the scroll grid. Button clicks arrive
 * through a static HelpAndTipsButton event that is subscribed only while this object is enabled.
 * The customer support category opens a confirmation popup that leads to a web page, and every
 * other category slides the detail panel in. Back, from the UI or the Android key, returns from
 * detail to list, or from the list to the Info popup.
 */
using UnityEngine;
using UnityExtensions;

public class HelpAndTipsPopupHandler : MonoBehaviour
{
	public HelpAndTipsPopupHandler() {}

	#region Editor parameters

	[SerializeField] private GameObject m_backButton;
	[SerializeField] private UILabel m_titleLabel;
	[SerializeField] private GameObject m_detailPanel;
	[SerializeField] private GameObject m_listPanel;
	[SerializeField] private GameObject m_scrollPanel;
	
	#endregion
	
	private void OnEnable()
	{
		HelpAndTipsButton.onButtonClickCallback += OnHelpAndTipButtonClick;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}

	private void OnDisable()
	{
		HelpAndTipsButton.onButtonClickCallback -= OnHelpAndTipButtonClick;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	private void Awake()
	{
		AnalyticsManager.trackViewCount("HELP_PAGE");
	}

	private void Start()
	{
		// These lookups by child name overwrite whatever was serialized in the two fields; if
		// either child is missing, reading .gameObject throws.
		m_detailPanel = gameObject.transform.Find("DetailPanel").gameObject;
		m_listPanel	  = gameObject.transform.Find("ListPanel").gameObject;
		
		m_titleLabel.text = Text.Get("HUD_HELP_AND_TIPS");
		m_titleLabel.ConstraintSize();

		UIEventListener.Get(m_backButton).onClick += OnBackButtonClicked;
		
		m_detailPanel.SetActive(false);
		m_listPanel.SetActive(true);

		// The loop values 1 through 6 are cast straight to HelpAndTipsCategory, so each button
		// gets one category and category value 0 gets no button.
		for(int numberOfButtons = 1; numberOfButtons <= 6; numberOfButtons++)
		{
			var button = NGUITools.AddChild(m_scrollPanel,Resources.Load("Info/HelpAndTipsButton") as GameObject);
			button.GetComponent<HelpAndTipsButton>().Init((HelpAndTipsCategory)numberOfButtons);
			
			// Copies this popup's layer onto the new button and all of its children.
			GameUtility.SetLayerRecursively(button,(BH6Constants.GameLayer)gameObject.layer);			
		}
		
		// Repositions only after all six buttons exist so the grid lays them out together, then
		// ResetPosition puts the scroll view back at its start.
		m_scrollPanel.GetComponent<UIGrid>().Reposition();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
	}

	private void OnHelpAndTipButtonClick(params object[] param)
	{
		// The first argument must be a boxed HelpAndTipsCategory, or this cast throws.
		HelpAndTipsCategory category = (HelpAndTipsCategory)param[0];
		if (category == HelpAndTipsCategory.CustomerSupport )
		{
			OnCustomerSupportButtonClicked();
		}
		else
		{
			// The detail panel is activated before it slides in and is then filled for the chosen
			// category.
			m_detailPanel.SetActive(true);
			m_listPanel.DoSlideOut(0);
			m_detailPanel.DoSlideIn(0.25f);
			m_detailPanel.GetComponent<HelpDetails>().Init(category);
		}
	}	
	
	private void OnAndroidBackButton()
	{
		// Reuses the UI back path and passes null, because that handler never reads its argument.
		OnBackButtonClicked( null );
	}

	private void OnBackButtonClicked(GameObject param)
	{
		// If the list is slid in, the user is on the list, so back closes this popup and opens
		// Info; otherwise the user is on a detail page and back slides the list back in.
		if (m_listPanel.IsSlideIn())
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
			Service.Get<PopupService>().ShowInfo();
		}
		else
		{
			m_listPanel.SetActive(true);
			m_detailPanel.DoSlideOut(0);
			m_listPanel.DoSlideIn(0.25f);
		}
	}
	
	// Callback for customer support
	private void OnCustomerSupportButtonClicked()
	{
		Service.Get<PopupService>()
			.ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_TITLE"),
				              Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_DESCRIPTION"),
							  ErrorType.OtherErrors,
							  Text.Get("BUTTON_OK"),
							  (action) =>
								{
								    //close this popup
									Service.Get<PopupService>().CloseTopestPopup(false);

									string url;
									// Japanese and English currently get the same address, and any
									// other language takes the default branch.
									switch (Text.GetCurrentLanguage())
									{
										case TextLanguage.JAPANESE:
											url = "https://support.example/hc/en-us/requests/new";
											break;
										case TextLanguage.ENGLISH:
										default:
											url = "https://support.example/hc/en-us/requests/new";
											break;
									}
									Application.OpenURL(url);
								},
							  Text.Get("BUTTON_CANCEL"),
							  (action) => 
								{
									//close this popup
									Service.Get<PopupService>().CloseTopestPopup(false);	
								},
							  false,false);
	}
}
