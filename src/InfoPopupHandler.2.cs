/*
 * Runs the Info menu popup. Start sets the HUD title, wires seven buttons to their callbacks,
 * localizes their labels and shows a badge with the number of new mission log entries. Each
 * callback closes this popup and then asks PopupService for its target popup, so the menu is
 * replaced rather than stacked under it. The Android back key sends the HUD back to the quest
 * screen and closes the popup. Init only records an analytics view; all UI setup happens in Start.
 */
using UnityEngine;
using UnityExtensions;

public class InfoPopupHandler : MonoBehaviour
{
	public InfoPopupHandler()
	{
	}

	#region Editor parameters
	[SerializeField] private UILabel m_labelMissionLog;
	[SerializeField] private UILabel m_labelOptions;
	[SerializeField] private UILabel m_labelCodex;
	[SerializeField] private UILabel m_labelHelpTips;
	[SerializeField] private UILabel m_labelGlossary;
	[SerializeField] private UILabel m_labelUserInfo;
	[SerializeField] private UILabel m_labelAbout;
	[SerializeField] private GameObject m_buttonMissionLog;
	[SerializeField] private GameObject m_buttonOptions;
	[SerializeField] private GameObject m_buttonCodex;
	[SerializeField] private GameObject m_buttonHelpTips;
	[SerializeField] private GameObject m_buttonGlossary;
	[SerializeField] private GameObject m_buttonUserInfo;
	[SerializeField] private GameObject m_buttonAbout;
	[SerializeField] private GameObject m_missionLogNotificationObject;
	#endregion

	/// <summary>
	/// Called from outside; it only counts the view and touches no UI.
	/// </summary>
	public void Init()
	{
		AnalyticsManager.trackViewCount("INFO_SCENE");
	}

	/// <summary>
	/// The back key is handled only while the popup is enabled; removing the handler in OnDisable
	/// stops the static event from reaching it after it is disabled or destroyed.
	/// </summary>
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
		// Set HUD title
		Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_INFO"));

		// Set Button
		UIEventListener.Get(m_buttonMissionLog).onClick += OnMissionLogButtonClicked;
		UIEventListener.Get(m_buttonOptions).onClick += OnOptionsButtonClicked;
		UIEventListener.Get(m_buttonCodex).onClick += OnCodexButtonClicked;
		UIEventListener.Get(m_buttonHelpTips).onClick += OnHelpTipsButtonClicked;
		UIEventListener.Get(m_buttonGlossary).onClick += OnGlossaryButtonClicked;
		UIEventListener.Get(m_buttonUserInfo).onClick += OnUserInfoButtonClicked;
		UIEventListener.Get(m_buttonAbout).onClick += OnAboutButtonClicked;

		// Set button's Label
		m_labelMissionLog.SetLocalizedText("BUTTON_MISSION_LOG");
		m_labelOptions.SetLocalizedText("BUTTON_OPTIONS");
		m_labelHelpTips.SetLocalizedText("BUTTON_HELP_AND_TIPS");
		m_labelGlossary.SetLocalizedText("BUTTON_GLOSSARY");
		m_labelUserInfo.SetLocalizedText("BUTTON_USERINFO");
		m_labelAbout.SetLocalizedText("BUTTON_ABOUT");
		m_labelCodex.SetLocalizedText("BUTTON_CODEX");

		// The badge shows only for a positive count, so 3 shows "3", and zero hides it.
		int newMissionLogCount = GameUtility.GetGamePlayer().GetNewMissionLogCount();
		if(newMissionLogCount > 0)
		{
			m_missionLogNotificationObject.SetActive(true);
			// The count goes into the first UILabel found on the badge object or its children.
			m_missionLogNotificationObject.GetComponentInChildren<UILabel>().text = newMissionLogCount.ToString();
		} else {
			m_missionLogNotificationObject.SetActive(false);
		}
	}

	private void OnAndroidBackButton()
	{
		// The HUD returns to the quest screen first, then the popup closes.
		Service.Get<HUDService>().BackToQuest();
		Service.Get<PopupService>().CloseTopestPopup(false);
	}

	//-------------------------------------------------------------------------
	// Button callbacks
	//-------------------------------------------------------------------------
	// callback to show story info popup when OnMissionLogButton clicked
	private void OnMissionLogButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowStoryInfoPopup();
	}

	// callback to show option popup when OnOptionsButton clicked
	private void OnOptionsButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowOptions();
	}

	// callback to show codex popup when OnCodexButton clicked
	private void OnCodexButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowCodexPopup();
	}

	// callback to show HelpTips popup when OnHelpTipsButton clicked
	private void OnHelpTipsButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowHelpAndTipsPopup();
	}

	// callback to show Glossary popup when OnGlossary clicked
	private void OnGlossaryButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowGlossary();
	}

	// callback to show UserProfile popup when OnUserInfoButton clicked
	private void OnUserInfoButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowUserProfilePopup();
	}

	// callback to show About popup when OnAboutButton clicked
	private void OnAboutButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowAboutPopup();
	}
}
