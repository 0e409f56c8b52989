/*
 * Drives the bottom menu bar: Awake applies a texture from the global asset store to the HUD
 * atlas, registers this instance with HUDService and highlights the quest button. While enabled,
 * it listens to three static events. HUDService.UPDATETAB resets the highlight to quest,
 * SingleHUDButton clicks go to onButtonHUDPressed, and the Android back key goes to
 * OnAndroidBackButton. A click first passes a chain of guards: handler veto, polling, HUD lock,
 * gacha state, content download and network. Then, if the tab is already open, it steps back
 * inside that screen. Otherwise it closes all popups, opens the new screen and updates the
 * highlight. hudHandler.currentTab is the shared state every path reads and writes.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

/// <summary>
/// Bottom HUD button.
/// </summary>
public class BottomHUDButton : MonoBehaviour
{
	/// <summary>
	/// The quest button pressed.
	/// </summary>
	public static GalnovoAction QuestButtonPressed;
	
	/// <summary>
	/// The hud atlas.
	/// </summary>
	[SerializeField] private UIAtlas m_hud_atlas;
	/// <summary>
	/// The hud handler.
	/// </summary>
	[SerializeField] private HUDHandler hudHandler;
	/// <summary>
	/// The bottom HU.
	/// </summary>
	[SerializeField] private UIImageButton m_button;
	/// <summary>
	/// The m_hud0.
	/// </summary>
	[SerializeField] private UILabel m_hud0;
	/// <summary>
	/// The m_hud1.
	/// </summary>
	[SerializeField] private UILabel m_hud1;
	/// <summary>
	/// The m_hud2.
	/// </summary>
	[SerializeField] private UILabel m_hud2;
	/// <summary>
	/// The m_hud3.
	/// </summary>
	[SerializeField] private UILabel m_hud3;
	/// <summary>
	/// The m_hud4.
	/// </summary>
	[SerializeField] private UILabel m_hud4;
	/// <summary>
	/// The m_hud5.
	/// </summary>
	[SerializeField] private UILabel m_hud5;
	
	/// <summary>
	/// Each element must carry a SingleHUDButton and a collider: SetHUDButtonSelected and
	/// ToEnableBottomButtons use both without null checks.
	/// </summary>
	[SerializeField] private GameObject[] m_hudButtons;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// The fetched object is cast straight to Texture, and it is applied only when both it and
		// the atlas exist.
		GlobalAssetService service = Service.Get<GlobalAssetService>();
		Object obj = service.getAsset("g2", "t");
		if( obj != null && m_hud_atlas != null )
		{
			m_hud_atlas.spriteMaterial.mainTexture = (Texture)obj;
		}

		// Clear runs whether or not the texture was applied.
		service.Clear("g2");

		Service.Get<HUDService>().InitBottomHandler(this);
		
		// Only the button visuals change here; hudHandler.currentTab keeps whatever value it
		// already had.
		SetQuestHighlighted();
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// The label order follows the tab order, so m_hud3 carries the build label that belongs to
		// BuildTab.
		m_hud0.SetLocalizedText("HUD_FIGHT");
		m_hud1.SetLocalizedText("HUD_TEAM");
		m_hud2.SetLocalizedText("HUD_SHOP");
		m_hud3.SetLocalizedText("HUD_BUILD");
		m_hud4.SetLocalizedText("HUD_SOCIAL");
		m_hud5.SetLocalizedText("HUD_INFO");
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable()
	{	
		// Each subscription is removed in OnDisable. The events are static, so a disabled bar
		// stops receiving clicks and back-key presses.
		HUDService.UPDATETAB += BackToQuest;

		SingleHUDButton.m_onClickCallback += onButtonHUDPressed;
	
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable()
	{	
		HUDService.UPDATETAB -= BackToQuest;

		SingleHUDButton.m_onClickCallback -= onButtonHUDPressed;
		
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	/// <summary>
	/// Changes the tab.
	/// </summary>
	/// <param name="tab">Tab.</param>
	public void ChangeTab( HUDHandler.HUDTabs tab )
	{
		// Sets the tab and its highlight directly. It skips every guard, popup change and
		// analytics call that a button press goes through.
		hudHandler.currentTab = tab;
		SetHUDButtonSelected( tab );
	}
	
	/// <summary>
	/// Triggers the quest.
	/// </summary>
	public void TriggerQuest()
	{
		// The Trigger methods are fixed-tab versions of ChangeTab.
		hudHandler.currentTab = HUDHandler.HUDTabs.QuestTab;
		SetHUDButtonSelected( HUDHandler.HUDTabs.QuestTab );
	}
	
	/// <summary>
	/// Triggers the team.
	/// </summary>
	public void TriggerTeam()
	{
		hudHandler.currentTab = HUDHandler.HUDTabs.TeamTab;
		SetHUDButtonSelected( HUDHandler.HUDTabs.TeamTab );
	}
	
	/// <summary>
	/// Triggers the shop.
	/// </summary>
	public void TriggerShop()
	{
		hudHandler.currentTab = HUDHandler.HUDTabs.ShopTab;
		SetHUDButtonSelected( HUDHandler.HUDTabs.ShopTab );
	}

	/// <summary>
	/// Triggers the gacha.
	/// </summary>
	public void TriggerGacha()
	{
		hudHandler.currentTab = HUDHandler.HUDTabs.BuildTab;
		SetHUDButtonSelected( HUDHandler.HUDTabs.BuildTab );
	}
	
	/// <summary>
	/// Triggers the social.
	/// </summary>
	public void TriggerSocial()
	{
		hudHandler.currentTab = HUDHandler.HUDTabs.SocialTab;
		SetHUDButtonSelected( HUDHandler.HUDTabs.SocialTab );
	}
	
	/// <summary>
	/// Triggers the info.
	/// </summary>
	public void TriggerInfo()
	{
		hudHandler.currentTab = HUDHandler.HUDTabs.InfoTab;
		SetHUDButtonSelected( HUDHandler.HUDTabs.InfoTab );
	}
	
	/// <summary>
	/// Raises the android back button event.
	/// </summary>
	private void OnAndroidBackButton()
	{
		// An exit prompt appears only on the quest tab while the quest scene is current. In every
		// other state, the back key is ignored here.
		if( hudHandler.currentTab == HUDHandler.HUDTabs.QuestTab
		   && Service.Get<SceneService>().CurrentScene == Service.Get<SceneService>().QuestScene )
		{
			// popup
			if( Service.Get<PopupService>().HasPopup() )
			{
				// If any popup is already open, including an earlier exit prompt, the press does
				// nothing, so repeated presses never stack prompts.
				return;
			}

			
			// OK quits the application. Cancel closes the topmost popup, which is this prompt.
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("APP_EXIT_TITLE"),
				Text.Get("APP_EXIT_MESSAGE"),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK"),
				delegate(object[] action) 
				{
					Application.Quit();
				},
				Text.Get("BUTTON_CANCEL"),
				delegate(object[] action)
				{
					Service.Get<PopupService>().CloseTopestPopup( false );
				},
				false,
				false);
		}
	}
	
	/// <summary>
	/// On button HUD pressed.
	/// </summary>
	/// <param name="param">Parameter.</param>
	private void onButtonHUDPressed( object[] param )
	{
		TutorialService ts = Service.Get<TutorialService>();
		// receive button type
		HUDHandler.HUDTabs buttonType =  (HUDHandler.HUDTabs) param[0];
		
		// The handler can veto any press before other checks run.
		if( hudHandler.OnBottomHudPressed() == false ) {
			return;
		} 
		
		// when popup is Polling, not do any action.
		// ポーリング中の場合、処理を行わない
		if( Service.Get<PopupService>().IsPolling ) 
		{
			return;
		}

		string currentScene = Service.Get<SceneService>().CurrentScene;
		
		// The HUD lock is bypassed while the forced tutorial is enabled, so the tutorial can still
		// drive the bar.
		if( !Service.Get<TutorialService>().IsForceTutorialEnabled() && Service.Get<HUDService>().IsLocked() ) {
			D.Warn("Locked");
			return;
		}
		
		// A build press is dropped outright whenever CheckGachaComplete returns true.
		if( buttonType == HUDHandler.HUDTabs.BuildTab
		   && GameUtility.CheckGachaComplete() ) {
			return;
		}
		
		// Check DLC if avalables in background and if button is build or social.
		bool checkDLCInBackground = false;
		// A background download check runs for Build only after the gacha tutorial, and for Social
		// only after the full tutorial. It runs only when the network is up. A true result from
		// CheckForDLC(true) cancels the tab change.
		if( buttonType == HUDHandler.HUDTabs.BuildTab ) {
			if( Service.Get<TutorialService>().HasCompleteGachaTutorial() ) {
				checkDLCInBackground = true;
			}
		} else if( buttonType == HUDHandler.HUDTabs.SocialTab ) {
			if( Service.Get<TutorialService>().TutorialComplete ) {
				checkDLCInBackground = true;
			}
		}
		
		if( checkDLCInBackground ) {
			if( !EvbeDorUtilities.IsNetworkNotAvailable() ) {
				// can not change tab when check background
				if( GameUtility.CheckForDLC(true) ) {
					return;
				}
			}
		}
		
		// Check Network
		if( buttonType == HUDHandler.HUDTabs.BuildTab ) {
			// Build always needs the network. When offline, the download check above was skipped,
			// so this shows the popup and stops.
			if( EvbeDorUtilities.IsNetworkNotAvailable() ) {				
				Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				return;
			}
		}
		
		// Leaving the team tab hides the team scene before the new screen opens.
		if( hudHandler.currentTab == HUDHandler.HUDTabs.TeamTab
		   && buttonType != HUDHandler.HUDTabs.TeamTab ) {
			Service.Get<HUDService>().ShowTeamScene( false );
		}
		
		// Runs when neither the old nor the new tab is quest, including a re-tap that later
		// returns early. The quest and team branches switch clicks back on.
		if (hudHandler.currentTab != HUDHandler.HUDTabs.QuestTab
			&& buttonType != HUDHandler.HUDTabs.QuestTab)
		{
			Service.Get<HUDService>().EnableSquadFrameClick( false );
		}
		
		// Each case has two paths. A re-tap of the current tab (and, for every tab but quest, any
		// press during the running SQUADSETUP tutorial step) acts on the top popup and returns.
		// Otherwise the press logs analytics with the old and new tab names, closes popups, opens
		// the screen and updates the highlight.
		switch( buttonType ) 
		{
		case HUDHandler.HUDTabs.QuestTab:
			// Re-tapping quest only backs out of a shop popup, if one is on top.
			if( hudHandler.currentTab == HUDHandler.HUDTabs.QuestTab )
			{
				ShopScene shopScene = GetShopOnTopestPopup();
				if( shopScene != null )
					shopScene.OnShopBackButtonClicked(null);
				return;
			}	

			// Analytics reads currentTab before the branch overwrites it, so the old tab is
			// logged.
			AnalyticsManager.trackNavigate( "BOTTOM_HUD_QUEST", hudHandler.currentTab.ToString(), HUDHandler.HUDTabs.QuestTab.ToString() );
			
			Service.Get<HUDService>().EnableSquadFrame(true);
			Service.Get<HUDService>().EnableSquadFrameClick(true);
			
			// Entering the fight tab finishes a running squad-setup tutorial step.
			if( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP
			   && ts.TutorialStarted  )
			{
				ts.EndCurrentTutorial( true );
				AnalyticsManager.trackFirstTimeUserTeamExperience( 6, "enter_fight_tab" );
			}
			
			// close popups
			Service.Get<PopupService>().CloseAllPopups();
			
			// update title
			hudHandler.currentTab = HUDHandler.HUDTabs.QuestTab;
			// The title is set after CloseAllPopups and after currentTab has been updated.
			Service.Get<HUDService>().SetHUDTitle( Text.Get("HUD_FIGHT") );
			
			// Get InboxData and update count
			Service.Get<InboxService>().GetInboxData( null, true );
			
			SetHUDButtonSelected( buttonType );
			
			// Subscribers are notified last, after the tab, title and highlight are in place.
			QuestButtonPressed.InvokeEvent();
			
			break;
			
		case HUDHandler.HUDTabs.TeamTab:
			
			// During the running squad-setup step, a team press from any tab takes this path, so
			// it never opens a new screen.
			if( hudHandler.currentTab == HUDHandler.HUDTabs.TeamTab
			   || ( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP
			       && ts.TutorialStarted ) )
			{
				 
				// Assumes a popup is open, because GetTopestPopup's result is used directly.
				PanelControl teamEditPowerScene = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<PanelControl>();
				
				// Three outcomes. If unit management is already active, nothing happens. If
				// another PanelControl is on top, unit management is opened. With no PanelControl,
				// the press backs out of a shop and then closes a squad editor found on top.
				if( teamEditPowerScene != null && teamEditPowerScene.IsUnitManagmentActive() )
				{
				}
				else if( teamEditPowerScene != null ) 
				{
					teamEditPowerScene.UnitManagement( false );
				}
				else if( teamEditPowerScene == null )
				{
					ShopScene shopScene = GetShopOnTopestPopup();
					if( shopScene != null )
						shopScene.OnShopBackButtonClicked(null);
					
					// in editting squad scene
					GameObject topestPopup = Service.Get<PopupService>().GetTopestPopup();
					if( topestPopup.GetComponentInChildren<SquadEditHandler>() != null ) {
						Service.Get<PopupService>().CloseTopestPopup(false);
					}
				}
				
				return;
			}	
			
			AnalyticsManager.trackNavigate( "BOTTOM_HUD_TEAM", hudHandler.currentTab.ToString(), HUDHandler.HUDTabs.TeamTab.ToString() );
			
			// currentTab changes before the popups close and the team scene opens.
			hudHandler.currentTab = HUDHandler.HUDTabs.TeamTab;
			
			// close popups
			Service.Get<PopupService>().CloseAllPopups();
			
			Service.Get<HUDService>().EnableSquadFrame(true);
			
			// The team scene must be shown before unit select opens. Clicks are enabled only after
			// both.
			Service.Get<HUDService>().ShowTeamScene( true );
			Service.Get<PopupService>().ShowUnitSelect();
			
			Service.Get<HUDService>().EnableSquadFrameClick(true);
			
			SetHUDButtonSelected( buttonType );
			
			break;
			
		case HUDHandler.HUDTabs.ShopTab:
			if( hudHandler.currentTab == HUDHandler.HUDTabs.ShopTab 
			   || ( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP
			       && ts.TutorialStarted  ) )
			{
				// If the shop is on its main list, nothing happens. Otherwise the press returns to
				// the main list, unless shop buttons are blocked.
				ShopScene shopScene = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<ShopScene>();
				
				if( shopScene != null && shopScene.shopState == ShopState.ShopStateMain )
				{
				}
				else if(shopScene != null)
				{
					if( shopScene.IsButtonBlock )
						return;
					shopScene.SwitchToMainList();
				}
				
				return;
			}	
			AnalyticsManager.trackNavigate( "BOTTOM_HUD_SHOP", hudHandler.currentTab.ToString(), HUDHandler.HUDTabs.ShopTab.ToString() );
			
			hudHandler.currentTab = HUDHandler.HUDTabs.ShopTab;
			// Every popup is closed before the shop opens, so the shop becomes the topmost popup.
			Service.Get<PopupService>().CloseAllPopups();
			
			// shop popup 
			Service.Get<PopupService>().ShowShopPopup( ShopState.ShopStateMain, HUDHandler.HUDTabs.QuestTab );
			Service.Get<HUDService>().SetHUDTitle( Text.Get("HUD_SHOP") );
			
			SetHUDButtonSelected( buttonType );
			
			break;
			
		case HUDHandler.HUDTabs.BuildTab:
			if( hudHandler.currentTab == HUDHandler.HUDTabs.BuildTab
			   || ( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP
			      && ts.TutorialStarted  )  )
			{
				// Re-tapping build only backs out of a shop popup on top.
				ShopScene shopScene = GetShopOnTopestPopup();
				if( shopScene != null )
					shopScene.OnShopBackButtonClicked(null);
				
				return;
			}	
			
			AnalyticsManager.trackNavigate( "BOTTOM_HUD_BUILD", hudHandler.currentTab.ToString(), HUDHandler.HUDTabs.BuildTab.ToString() );
			
			hudHandler.currentTab = HUDHandler.HUDTabs.BuildTab;
			
			Service.Get<PopupService>().CloseAllPopups();
			
			// The network was already confirmed for this tab by the check above.
			Service.Get<PopupService>().ShowGachaPopup();
			
			SetHUDButtonSelected( buttonType );
			
			break;
			
		case HUDHandler.HUDTabs.SocialTab:
			if( hudHandler.currentTab == HUDHandler.HUDTabs.SocialTab  
			   || ( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP
			       && ts.TutorialStarted  )  )
			{
				// Priority on re-tap: on the social main page, nothing happens. Otherwise the
				// press goes back within social, then within the inbox. With neither on top, it
				// backs out of a shop.
				SocialScene socialScene = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<SocialScene>();
				InboxScene inboxScene = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<InboxScene>();
				if( socialScene != null && socialScene.IsMainPageActive() )
				{
				}
				else if( socialScene != null )
				{
					socialScene.BackButtonPressed();
				}
				else if(inboxScene != null)
				{
					inboxScene.OnInboxBackButtonClicked(null);
				}
				else if(socialScene == null && inboxScene == null)
				{
					ShopScene shopScene = GetShopOnTopestPopup();
					if( shopScene != null )
						shopScene.OnShopBackButtonClicked(null);
				}

				return;
			}
			
			// Social always needs the network here, even when the tutorial-gated check above was
			// skipped. When online, the download check runs again and a true result cancels the
			// change.
			if( !EvbeDorUtilities.IsNetworkNotAvailable() )
			{
				// can not change tab when check background
				if( GameUtility.CheckForDLC(true) ) {
					return;
				}
			}
			else 
			{
				Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				return;
			}
			
			AnalyticsManager.trackNavigate( "BOTTOM_HUD_SOCIAL", hudHandler.currentTab.ToString(), HUDHandler.HUDTabs.SocialTab.ToString() );
			
			hudHandler.currentTab = HUDHandler.HUDTabs.SocialTab;
			
			Service.Get<PopupService>().CloseAllPopups();
			
			Service.Get<PopupService>().ShowSocialPopup();
			
			SetHUDButtonSelected( buttonType );
			
			break;
			
		case HUDHandler.HUDTabs.InfoTab:
			if( hudHandler.currentTab == HUDHandler.HUDTabs.InfoTab
			   || ( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP
			       && ts.TutorialStarted  ) )
			{
				// An info re-tap acts only when the top popup has no InfoPopupHandler. It backs
				// out of a shop or, with no shop, replaces the top popup with a fresh info popup.
				// A tutorial-step press from another tab does nothing.
				InfoPopupHandler infoPopup = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<InfoPopupHandler>();
				
				if ( hudHandler.currentTab == HUDHandler.HUDTabs.InfoTab
					&& infoPopup == null)
				{
					ShopScene shopScene = GetShopOnTopestPopup();
					if( shopScene != null )
						shopScene.OnShopBackButtonClicked(null);
					else
					{
						Service.Get<PopupService>().CloseTopestPopup(false);
						Service.Get<PopupService>().ShowInfo();
					}
						
				}
				
				
				return;
			}
			
			AnalyticsManager.trackNavigate( "BOTTOM_HUD_INFO", hudHandler.currentTab.ToString(), HUDHandler.HUDTabs.InfoTab.ToString() );
			
			hudHandler.currentTab = HUDHandler.HUDTabs.InfoTab;
			Service.Get<PopupService>().CloseAllPopups();
			
			Service.Get<PopupService>().ShowInfo();
			
			SetHUDButtonSelected( buttonType );
			
			break;
			
		// Any other value, such as AllTab, only logs a warning. By then, though, the team scene
		// may already be hidden and squad clicks disabled.
		default:D.Warn("Invalid tab number.");
			break;
		}
	}
	
	/// <summary>
	/// Set HUD button selected.
	/// </summary>
	/// <param name="buttonType">Button type.</param>
	private void SetHUDButtonSelected(HUDHandler.HUDTabs buttonType)
	{
		// The button whose type matches is selected and all others are deselected. If no button
		// matches, as with AllTab, none stays selected.
		foreach( GameObject hudButton in m_hudButtons)
		{
			if( hudButton.GetComponent<SingleHUDButton>().m_buttonType == buttonType )
			{
				hudButton.GetComponent<SingleHUDButton>().SetSelectedState( true );
			}
			else
			{
				hudButton.GetComponent<SingleHUDButton>().SetSelectedState( false );
			}
		}
	}
	
	/// <summary>
	/// Backs to quest.
	/// </summary>
	/// <param name="objects">Objects.</param>
	private void BackToQuest( params object[] objects )
	{
		// Only the highlight moves to quest; hudHandler.currentTab is left unchanged.
		SetHUDButtonSelected( HUDHandler.HUDTabs.QuestTab );
	}
	
	/// <summary>
	/// Sets the quest highlighted.
	/// </summary>
	private void SetQuestHighlighted()
	{
		SetHUDButtonSelected( HUDHandler.HUDTabs.QuestTab );
	}
	
	/// <summary>
	/// To enable bottom buttons.
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	/// <param name="skipTab">Skip tab.</param>
	public void ToEnableBottomButtons( bool enable, HUDHandler.HUDTabs skipTab = HUDHandler.HUDTabs.AllTab)
	{
		foreach( GameObject hudButton in m_hudButtons)
		{
			// AllTab applies enable to every button. Any other value gives that one button the
			// opposite state. For example, enable=false with ShopTab disables every button except
			// the shop.
			if( skipTab == HUDHandler.HUDTabs.AllTab)
			{
				hudButton.collider.enabled = enable;
			}
			else
			{
				if(skipTab == hudButton.GetComponent<SingleHUDButton>().m_buttonType )
				{
					hudButton.collider.enabled = !enable;
				}
				else
				{
					hudButton.collider.enabled = enable;
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the shop on topest popup.
	/// </summary>
	/// <returns>The shop on topest popup.</returns>
	private ShopScene GetShopOnTopestPopup()
	{
		// Returns null when no popup is open or the top popup has no ShopScene, so callers only
		// null-check the result.
		GameObject topestPopup = Service.Get<PopupService>().GetTopestPopup();
		ShopScene shopScene = null;
		if( topestPopup != null )
			shopScene = topestPopup.GetComponentInChildren<ShopScene>();
		return shopScene;
	}
}
