/*
 * Opens popups from prefabs, stacks them, and keeps a few persistent overlays. Each Show method
 * calls CreatePopup, which instantiates a named prefab, moves it onto the next free render layer
 * and camera depth, and pushes it onto m_popupStack. The Show method then passes its arguments to
 * a handler component found inside the popup. CloseTopestPopup and CloseAllPopups pop the stack
 * and give the layer and depth back, so opens and closes must pair up for the counters to match
 * the stack. The fade, blocking, polling, splash polling and frame-rate objects are created lazily
 * from the Persistent resources and never go on the stack, and polling visibility is reference
 * counted.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;
using EvbeDor;


public class PopupService : CSingleton
{	
	GameObject m_fadeObject;
	GameObject m_pollingObject;
	GameObject m_splashpollingObject;
	GameObject m_blockingObject;
	GameObject m_hackObject;
	GameObject m_wowWidget;
	GameObject m_framerateObject;
	GameObject m_sliderMenuObject;
	/// <summary>
	/// Counts ShowPolling calls not yet matched by HidePolling; HidePolling clamps it at zero.
	/// </summary>
	int m_showPollingCount;
	
	/// <summary>
	/// The top of the stack is the most recently created popup, which also has the highest layer
	/// and depth handed out so far.
	/// </summary>
	Stack<GameObject> m_popupStack = new Stack<GameObject>();
	/// <summary>
	/// Layer given to the next popup; it rises by one for each popup opened and drops by one for
	/// each popup closed. Unity layers run from 0 to 31, so starting at 11 leaves room for 21
	/// stacked popups.
	/// </summary>
	int m_currentLayer = 11;
	/// <summary>
	/// Camera depth given to the next popup; it moves in step with m_currentLayer, so the first
	/// popup draws at depth 5, the next at 6, and so on.
	/// </summary>
	int m_currentDepth = 5;
	GameObject m_AchievementPopupObject;
	GameObject m_backgroundLayerObj;
	
	/// <summary>
	/// Set by ShowShopPopup before the shop prefab is instantiated; it is public so other code can
	/// read which shop mode was requested.
	/// </summary>
	public ShopState m_shopState;
	
	
	/// <summary>
	/// Battle-end popup that may be created ahead of time by PreLoadBattleEnd and is shown later by
	/// ShowBattleEnd.
	/// </summary>
	GameObject m_preloadedBattleEnd;
	
#region PlayerInfoObj
	public GameObject PlayerInfo {get; private set;}
#endregion
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
#region Fade
	/// <summary>
	/// Created on first access from the Persistent resources. Unity's == also reports a destroyed
	/// object as null, so a destroyed fade object is created again on the next access.
	/// </summary>
	public GameObject Fade
	{
		get
		{
			if (m_fadeObject == null)
			{
				m_fadeObject = Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "BH6Fade")) as GameObject;
			}
			
			return m_fadeObject;
		}
	}
#endregion
	
#region Blocking Screen
	/// <summary>
	/// Lazily created in the same way as Fade, and kept off the popup stack so it does not take up
	/// a layer or depth.
	/// </summary>
	public GameObject Blocking
	{
		get 
		{
			if (m_blockingObject == null)
			{
				m_blockingObject = Instantiate (Service.Get<AssetService>().LoadFromResource("Persistent", "Blocking")) as GameObject;
			}
			return m_blockingObject;
		}
	}
	/// <summary>
	/// Null until the first ShowPolling call. HidePolling only deactivates it, so after that it
	/// keeps returning the same object.
	/// </summary>
	public GameObject Polling
	{
		get
		{
			return m_pollingObject;
		}
	}
	/// <summary>
	/// Non-null only between ShowSplashPolling and HideSplashPolling, because hiding destroys the
	/// object.
	/// </summary>
	public GameObject SplashPolling
	{
		get
		{
			return m_splashpollingObject;
		}
	}
	
	/// <summary>
	/// True while at least one ShowPolling call is still unmatched, even if the object was
	/// deactivated some other way.
	/// </summary>
	public bool IsPolling
	{
		get
		{
			return m_showPollingCount > 0;
		}
	}
#endregion
	
	public void ShowRareUnitWarningPopup()
	{
		CreatePopup("RareUnit_Attention_Popup");
	}
	
	/// <summary>
	/// Opens the evolve popup and passes the unit id and material number to its animation panel.
	/// </summary>
	public void ShowEvoloveAnimation(uint UnitID, int materialNumber)
	{
		GameObject popup = CreatePopup ("UnitEvolvePopUp");
		
		if (popup != null) {
			UnitEvolveAnimationPanel animationPanel = popup.GetComponentInChildren<UnitEvolveAnimationPanel>();
		    animationPanel.SetData (UnitID, materialNumber);
		}
	}
	
	/// <summary>
	/// Passes true as aboveEverything, so the prompt camera gets depth 56 instead of the next
	/// stacked depth. The tutorial dialogue is set up after the popup exists: gacha mode sets the
	/// flag, hides the arrows and uses the gacha text; otherwise only the default text is set.
	/// </summary>
	public void ShowHiroPrompt(bool forGacha = false)
	{
		CreatePopup ("HiroPrompt_Popup", true); 
		if (forGacha){
			Service.Get<TutorialService>().Dialogue.m_forGacha = true;
			Service.Get<TutorialService>().Dialogue.EnableArrows(false);
			Service.Get<TutorialService>().Dialogue.SetGachaText();
		}else{
			Service.Get<TutorialService>().Dialogue.SetText();
		}
	}
	
	public void ShowStarterSelection()
	{
		CreatePopup ("StarterDialMenu_Popup");
	}
	
	/// <summary>
	/// Returns the prologue controller so the caller can drive the sequence. Prologue2_popup is
	/// handled the same way.
	/// </summary>
	public PrologueControl ShowPrePuzzleProloguePopup()
	{
		GameObject popup = CreatePopup("Prologue1_popup");

		return popup.GetComponentInChildren<PrologueControl>();
	}
	
    public PrologueControl ShowPostPuzzleProloguePopup()
	{
		GameObject popup = CreatePopup("Prologue2_popup");

		return popup.GetComponentInChildren<PrologueControl>();
	}
	
	/// <summary>
	/// The extra action is assigned only when a callback is given; the HUD flag is always passed
	/// on. The solo display then gets the lock state and the unit, and one analytics view is
	/// recorded for each call.
	/// </summary>
	public void ShowUnitDetail(Unit unit, GalnovoAction callBack = null, bool _openHUDAfterExtraAction = false, bool showlock = true)
	{
		GameObject popup = CreatePopup ("UnitDetailDisplay");
			
		if (popup != null && callBack != null) {
			UnitRemovePopup removePopup = popup.GetComponentInChildren<UnitRemovePopup>();
			removePopup.m_extraAction = callBack;	
			removePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;
		} else if(popup != null) {
			UnitRemovePopup removePopup = popup.GetComponentInChildren<UnitRemovePopup>();
			removePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;	
		}
			
 
		UnitSoloDisplay display = popup.GetComponentInChildren<UnitSoloDisplay>();
		if (display != null)
		{
			display.ShowLock(showlock);
			display.displayUnit = unit;
		}
		
		AnalyticsManager.trackViewCount("UNIT_DETAILS_PAGE");
	}
	
	/// <summary>
	/// Same remove-popup wiring as ShowUnitDetail, but no unit is passed in and the view is counted
	/// under the same analytics key.
	/// </summary>
	public void ShowUnitDetailSwipe(GalnovoAction callBack = null, bool _openHUDAfterExtraAction = false)
	{
		GameObject popup = CreatePopup ("UnitDetailPopupSwipe");
		
		if (popup != null && callBack != null) {
			UnitRemovePopup removePopup = popup.GetComponentInChildren<UnitRemovePopup>();
			removePopup.m_extraAction = callBack;	
			removePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;
		} else if(popup != null) {
			UnitRemovePopup removePopup = popup.GetComponentInChildren<UnitRemovePopup>();
			removePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;	
		}
		
		AnalyticsManager.trackViewCount("UNIT_DETAILS_PAGE");
	}
	
	public void ShowGachaPopup()
	{
		CreatePopup ("Gacha_Popup");
	}
	
	/// <summary>
	/// GachaTypePremium loads its own animation prefab; every other type shares
	/// GachaAnimationPopup. Both prefabs are initialised through the same handler.
	/// </summary>
	public void ShowGachaAnimationPopup(GachaType type, List<Unit> unitList, GalnovoAction onGachaAnimationFinishedCallback = null)
	{
		GameObject popup = type == GachaType.GachaTypePremium ? 
			CreatePopup ("GachaAnimationPremiumPopup") : 
			CreatePopup ("GachaAnimationPopup");
		
		if (popup != null)
		{	
			GachaAnimationHandler handler = popup.GetComponentInChildren<GachaAnimationHandler>();
			handler.Init(type, unitList, onGachaAnimationFinishedCallback);
		}
	}
	
	/// <summary>
	/// When top is true the camera depth is 56, so the animation draws over popups that are stacked
	/// normally.
	/// </summary>
	public void ShowNewUnitAnimationPopup(Unit unit, GalnovoAction onNewUnitAnimationFinishedCallback = null, bool top = false)
	{
		GameObject popup = CreatePopup ("NewUnitAnimationPopup", top);
		
		if (popup != null)
		{	
			NewUnitAnimationHandler handler = popup.GetComponentInChildren<NewUnitAnimationHandler>();
			handler.Init(unit, onNewUnitAnimationFinishedCallback);
		}
	}
	
	/// <summary>
	/// Only ShopStateIAPOnly and ShopStateInBattle start a special mode on the ShopScene; any other
	/// state leaves the shop as the prefab opens it. prevTab is used only by the IAP-only mode.
	/// </summary>
	public void ShowShopPopup(ShopState shopState = ShopState.ShopStateMain, HUDHandler.HUDTabs prevTab = HUDHandler.HUDTabs.QuestTab)
	{
		m_shopState = shopState;
		
		GameObject popup = CreatePopup ("Shop_Popup");

		if(popup != null && shopState == ShopState.ShopStateIAPOnly)
		{
			ShopScene shopScene = popup.GetComponentInChildren<ShopScene>();	
			shopScene.LaunchIAPOnly(prevTab);
		}
		else if(popup != null && shopState == ShopState.ShopStateInBattle)
		{
			ShopScene shopScene = popup.GetComponentInChildren<ShopScene>();
			shopScene.launchInBattle();
		}
	}
	
	/// <summary>
	/// Passes the type, quantity, total cost, title and both callbacks unchanged to the
	/// confirmation handler.
	/// </summary>
	public void ShowShopConfirmationPopup(ShopConfirmationType type, int quantity, int totalCost, string title = "", GalnovoAction cancelCallback = null, GalnovoAction buyCallback = null)
	{
		GameObject popup = CreatePopup ("ShopConfirmationPopup");
		
		if (popup != null)
		{
			ShopConfirmationPopupHandler handler = popup.GetComponentInChildren<ShopConfirmationPopupHandler>();
			handler.Init(type, quantity, totalCost, title, cancelCallback, buyCallback);
		}
	}
	
	public void ShowShopSuccessPopup(ShopConfirmationType type, int quantity, GalnovoAction okCallback = null)
	{
		GameObject popup = CreatePopup ("ShopSuccessPopup");
		
		if (popup != null)
		{
			ShopSuccessPopupHandler handler = popup.GetComponentInChildren<ShopSuccessPopupHandler>();
			handler.Init(type, quantity, okCallback);
		}
	}
	
	/// <summary>
	/// Reuses the ShopSuccessPopup prefab but initialises it with separate hero power and IAP
	/// quantities.
	/// </summary>
	public void ShowShopSuccessPopupForHeroPowerAndIAP(int heropowerQuantity, int iapQuantity, GalnovoAction okCallback = null)
	{
		GameObject popup = CreatePopup ("ShopSuccessPopup");
		
		if (popup != null)
		{
			ShopSuccessPopupHandler handler = popup.GetComponentInChildren<ShopSuccessPopupHandler>();
			handler.InitForHeroPowerAndIAP(heropowerQuantity, iapQuantity, okCallback);
		}
	}
	
	public GameObject ShowShopBuyHeroPowerPopup()
	{
		return CreatePopup ("ShopBuyHeroPowerPopup");
	}	

	/// <summary>
	/// The popup opens and is returned even if no IAPScrollPanel is found; in that case the
	/// purchase is not set up.
	/// </summary>
	public GameObject ShowShopBuyIAPPopupForHeroPower( int heroPowerKey )
	{
		var popup = CreatePopup ("ShopBuyIAPPopup");
		if ( popup != null )
		{
			IAPScrollPanel handler = popup.GetComponentInChildren<IAPScrollPanel>();
			if(handler != null)
			{
				handler.InitPurchaseForHeroPower( heroPowerKey );
			}
			
		}
		
		return popup;
	}
	
	/// <summary>
	/// Same prefab as the hero power variant, set up for a continue purchase.
	/// </summary>
	public GameObject ShowShopBuyIAPPopupForContinue()
	{
		var popup = CreatePopup ("ShopBuyIAPPopup");
		if ( popup != null )
		{
			IAPScrollPanel handler = popup.GetComponentInChildren<IAPScrollPanel>();
			if(handler != null)
			{
				handler.InitPurchaseForContinue();
			}
			
		}
		
		return popup;
	}
	
	/// <summary>
	/// With a null bundleObject the popup still opens and is pushed, but its handler is never
	/// initialised.
	/// </summary>
	public void ShowBundleInformationPopup(BundleObject bundleObject, GalnovoAction purchaseAction, GalnovoAction closeAction = null)
	{
		GameObject popup = CreatePopup ("BundleInformationPopup");
		
		if (popup != null && bundleObject != null)
		{
			BundleInformationPopupHandler handler = popup.GetComponentInChildren<BundleInformationPopupHandler>();
			handler.Init(bundleObject, purchaseAction, closeAction);
		}
	}
	
	/// <summary>
	/// Screen 1 and screen 2 share HeroReward_Popup; the only difference is the second argument to
	/// SetHero, false here and true in ShowHeroUnlockScreen1Popup.
	/// </summary>
	public void ShowHeroUnlockScreen2Popup(UInt32 hero_id)
	{
		GameObject popup = CreatePopup ("HeroReward_Popup");
		
		if (popup != null)
		{
			HeroRewardHandler handler = popup.GetComponentInChildren<HeroRewardHandler>();
			handler.SetHero (hero_id, false);
		}
	}
	
	public void ShowHeroUnlockScreen1Popup(UInt32 hero_id)
	{
		GameObject popup = CreatePopup ("HeroReward_Popup");
		
		if (popup != null)
		{
			HeroRewardHandler handler = popup.GetComponentInChildren<HeroRewardHandler>();
			handler.SetHero (hero_id, true);
		}
	}
	
	public void ShowSocialPopup()
	{
		CreatePopup ("Social_Popup");
	}
	
	public void ShowSquadEdit(bool showeditbutton = false)
	{
		GameObject popup = CreatePopup ("SquadEdit2.0_Popup");
		
		if (popup != null)
		{
			SquadEditHandler handler = popup.GetComponentInChildren<SquadEditHandler>();
			handler.SwitchEditButton(showeditbutton);
		}
	}
	
	public void ShowSquadEditSelection()
	{
		CreatePopup ("EditSquadSelectionPopup");
	}
	
	public void ShowSpecialEvents()
	{
		CreatePopup ("SpecialEvents_Popup");
	}
	
	public void ShowSpecialEventsLevel(MEventData data)
	{
		GameObject popup = CreatePopup ("SpecialEventsLevel_Popup");
		
		if (popup != null)
		{
			EventsLevelHandler handler = popup.GetComponentInChildren<EventsLevelHandler>();
			handler.SetData(data);
		}
	}
	
	public void ShowLevelInfo()
	{
		CreatePopup ("LevelInfo2.0_Popup");
	}
	
	public void ShowDeveloperHack()
	{
		CreatePopup ("DeveloperHack_Popup");
	}
	
	public void ShowUnitSelect()
	{
		CreatePopup ("UnitScene_Popup");
	}
	
	public void ShowQuestDetail()
	{
		CreatePopup ("Quest_Popup");
	}
	
	public void ShowLevelSelect()
	{
		CreatePopup ("LevelSelect_Popup");	
	}
	public void ShowBattleSelect()
	{
		CreatePopup ("BattleSelectCytera2.0_Popup");
	}
	
	public void ShowBattleSelectInfo()
	{
		CreatePopup ("BattleSelectCyteraInfo_Popup");
	}
	
	public void ShowBattleSelectHero()
	{
		CreatePopup ("BattleSelectHeroCytera_Popup");
	}
	
	public void ShowHeroSelect()
	{
		CreatePopup ("HeroSelect_Popup");
	}
	
	/// <summary>
	/// Creates the battle-end popup and hides it straight away. It stays on the stack while hidden,
	/// so it keeps its layer and depth and makes HasPopup return true.
	/// </summary>
	public void PreLoadBattleEnd()
	{
		m_preloadedBattleEnd  = CreatePopup ("BattleEndCytera_Popup2.0");
		m_preloadedBattleEnd.SetActive(false);	
	}
	
	/// <summary>
	/// Reuses the preloaded popup if it still exists. Unity's null check also catches a popup
	/// already destroyed by a close, and in that case a new one is created and pushed.
	/// </summary>
	public void ShowBattleEnd(GameObject hud)
	{
		if (m_preloadedBattleEnd == null) {
			m_preloadedBattleEnd  = CreatePopup ("BattleEndCytera_Popup2.0");
		}

		if (m_preloadedBattleEnd != null)
		{
			m_preloadedBattleEnd.SetActive(true);
			
			PostBattleHandler2 handler = m_preloadedBattleEnd.GetComponentInChildren<PostBattleHandler2>();
		
			handler.SetHUD(hud);
			// Runs the handler's LaunchVictory routine through StartTask on this service, after
			// the HUD has been assigned.
			this.StartTask(handler.LaunchVictory());
			
		}
	}
	
	public void ShowInsufficientEnergy()
	{
		CreatePopup ("InsufficientEnergy_Popup");		
	}
	
	public void ShowSettings()
	{
		CreatePopup ("Settings_Popup");
	}
	
	public void ShowInfo()
	{
		CreatePopup ("Info_Popup");
	}
	
	public void ShowOptions()
	{
		CreatePopup ("Options_Popup");
	}
	
	public void ShowGlossary()
	{
		CreatePopup ("Glossary_Popup");
	}
	
	public void ShowStoryInfoPopup()
	{
		CreatePopup("StoryInfo_Popup");
	}
	
	public void ShowUserProfilePopup()
	{
		CreatePopup("UserProfilePopup");
	}
	
	public void ShowAboutPopup()
	{
		CreatePopup("AboutPopup");
	}
	
	public void ShowHelpAndTipsPopup()
	{
		CreatePopup("HelpAndTipsPopup");
	}
	
	public void ShowCodexPopup()
	{
		CreatePopup("CodexPopup");
	}
	
	public void ShowInformationPopup(InformationPopupCategory category, GalnovoAction onCloseCallback = null)
	{
		GameObject popup = CreatePopup("InformationPopup");
		
		if(popup != null)
		{
			InformationPopupHandler handler = popup.GetComponentInChildren<InformationPopupHandler>();
			handler.Init(category, onCloseCallback);
		}
	}
	
	/// <summary>
	/// Shows the error popup above everything. The button action only forwards to the optional
	/// callback and does not close the popup itself.
	/// </summary>
	public void ShowNetworkUnAvailable(GalnovoAction callback = null)
	{
        	ShowErrorPopup(Text.Get("POPUP_GENERAL_FAILURE_TITLE"), Text.Get("POPUP_GENERAL_NO_INTERNET_MESSAGE"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), delegate(object[] action) 
		{
			if(callback != null)
                callback.InvokeEvent(); 
		
			return;
		}, true);
	}
	
	
	public void ShowIAPUnavailable(GalnovoAction callback = null)
	{
		// The button action first closes the top popup, which is this one as long as nothing was
		// pushed after it, and then invokes the optional callback.
		ShowGeneralPopup(Text.Get("POPUP_APPSTORE_ERROR_TITLE"), Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"),  delegate(object[] action) 
		{
			Service.Get<PopupService>().CloseTopestPopup();
			if(callback != null)
                callback.InvokeEvent();
		
			return;
		});
	}
	
	/// <summary>
	/// aboveEverything sets camera depth 56. The action, texts, error type and closePolling flag go
	/// to the error handler in its own argument order.
	/// </summary>
	public void ShowErrorPopup(String title, String message, ErrorType errorType = ErrorType.OtherErrors, String buttonName = "", GalnovoAction action = null, bool aboveEverything = false, bool closePolling = false)
	{
		GameObject popup = CreatePopup ("Error_Popup", aboveEverything);
		if (popup != null)
		{
			BH6ErrorPopupHandler handler = popup.GetComponentInChildren<BH6ErrorPopupHandler>();
			handler.Init(action, title, message, buttonName, errorType, closePolling);
		}
	}
	
	#region General
	/// <summary>
	/// Generic one- or two-button popup. top puts its camera at depth 56; autoClose is passed to
	/// the handler.
	/// </summary>
	public void ShowGeneralPopup(String title, String message, ErrorType errorType = ErrorType.OtherErrors, String buttonName1 = "", GalnovoAction buttonAction1 = null, 
		String buttonName2 = "", GalnovoAction buttonAction2 = null, bool autoClose = false, bool top = false)
	{
		GameObject popup = CreatePopup ("General_Popup", top);
		if (popup != null)
		{
			GeneralPopupHandler handler = popup.GetComponentInChildren<GeneralPopupHandler>();
			handler.Init(title, message, errorType, buttonName1, buttonAction1, buttonName2, buttonAction2, autoClose);
		}
	}
	
	/// <summary>
	/// Uses the General_Popup2 prefab and has no top option, so it always takes the next stacked
	/// depth.
	/// </summary>
	public void ShowGeneralPopup2(String title, String message, ErrorType errorType = ErrorType.OtherErrors, String buttonName1 = "", GalnovoAction buttonAction1 = null, 
		String buttonName2 = "", GalnovoAction buttonAction2 = null, bool autoClose = false)
	{
		GameObject popup = CreatePopup ("General_Popup2");
		
		if (popup != null)
		{
			GeneralPopupHandler handler = popup.GetComponentInChildren<GeneralPopupHandler>();
			handler.Init(title, message, errorType, buttonName1, buttonAction1, " ", buttonAction2, autoClose);
		}
	}
	
	public void ShowGeneraPopupMisc(String title, String message, ErrorType errorType = ErrorType.OtherErrors, String buttonName1 = "", GalnovoAction buttonAction1 = null, 
		String buttonName2 = "", GalnovoAction buttonAction2 = null, bool autoClose = false)
	{
		GameObject popup = CreatePopup ("General_Popup_Misc");

		if (popup != null)
		{
			GeneralPopupHandler handler = popup.GetComponentInChildren<GeneralPopupHandler>();
			handler.Init(title, message, errorType, buttonName1, buttonAction1, buttonName2, buttonAction2, autoClose);
		}
	}
	
	/// <summary>
	/// The reward array goes to the handler last, after the action and texts.
	/// </summary>
	public void ShowGeneralPopupReward(String title, String message, CustomReward[] objList, String buttonName = "", GalnovoAction action = null, bool aboveEverything = false)
	{
		GameObject popup = CreatePopup ("General_Popup_Reward", aboveEverything);
		if (popup != null)
		{
			GeneralPopupRewardHandler handler = popup.GetComponentInChildren<GeneralPopupRewardHandler>();
			handler.Init(action,title, message, buttonName,objList);
		}
	}
	
	/// <summary>
	/// aboveEverything places the popup at depth 56; the title, player and both buttons go to the
	/// handler.
	/// </summary>
	public void ShowGenericSocialPopup(String title, SocialPlayer player, String okButtonName, GalnovoAction okAction,
		String cancelButtonName, GalnovoAction cancelAction, bool aboveEverything = false)
	{
		GameObject popup = CreatePopup ("GenericSocialPopup", aboveEverything);
		if ( popup != null )
		{
			GenericSocialPopupHandler handler = popup.GetComponentInChildren<GenericSocialPopupHandler>();
			handler.Init(title, player, okButtonName, okAction, cancelButtonName, cancelAction);
		}
	}

	public void ShowFriendDetailsPopup( SocialPlayer player, GalnovoAction onPopupClosedAction, bool aboveEverything = false )
	{
		GameObject popup = CreatePopup ("FriendDetailsPopup", aboveEverything );
		if ( popup != null )
		{
			FriendDetailsPopupHandler handler = popup.GetComponentInChildren<FriendDetailsPopupHandler>();
			handler.Init(player, onPopupClosedAction);
		}
	}

	public void ShowFacebookFriendDetailsPopup( FacebookFriend fbFriend, GalnovoAction onPopupClosedAction, bool aboveEverything = false )
	{
		GameObject popup = CreatePopup ("FacebookFriendDetailsPopup", aboveEverything );
		if ( popup != null )
		{
			FacebookFriendDetailsPopupHandler handler = popup.GetComponentInChildren<FacebookFriendDetailsPopupHandler>();
			handler.Init(fbFriend, onPopupClosedAction);
		}
	}
	
	#endregion
	
	public void ShowStoryPopUp(int chapter)
	{
		GameObject popup = CreatePopup("Story_PopUp");
		if(popup != null)
		{
			StoryControl handler = popup.GetComponentInChildren<StoryControl>();
			handler.Init(chapter);
		}
	}
	
	/// <summary>
	/// Passes the day count and riggedID through unchanged to the daily login list.
	/// </summary>
	public void ShowDailyLogin(int days, int riggedID)
	{
		GameObject popup = CreatePopup("Daily_Loging_Popup_v2");
		if(popup != null)
		{
			DailyLoginRewardList handler = popup.GetComponentInChildren<DailyLoginRewardList>();
			handler.CreateDailyLoginList(days, riggedID);
		}
	}
	
	public void ShowEvoMatWherePopup(MEvolutionMaterial data = null, GalnovoAction onEventAction = null, GalnovoAction onMissionAction = null, GalnovoAction onCloseAction = null, bool autoClose = false)
	{
		GameObject popup = CreatePopup ("EvoMatWhere_Popup");
		if (popup != null)
		{
			EvoMatWherePopupHandler handler = popup.GetComponentInChildren<EvoMatWherePopupHandler>();
			handler.Init(data, onEventAction, onMissionAction, onCloseAction, autoClose);
		}
	}
	
	public GameObject GetBackgroundLayerObj()
	{
		return m_backgroundLayerObj;
	}
			
	public void ShowSettingsPopup()
	{
		CreatePopup ("Setting_Menu");
	}
	
	public void ShowLanguagePopup()
	{
		CreatePopup ("Language_Menu");
	}
	
	public void ShowTournamentHistoryPopup()
	{
		CreatePopup ("Tournament_History_Menu");
	}
	
	public void ShowInboxPopup()
	{
		CreatePopup ("Inbox_Popup");
	}
	
	public void ShowInboxMsgClicked()
	{
		CreatePopup ("InboxMsg_Menu");
	}
	
	public void ShowAchievementMenu()
	{
		CreatePopup ("Achievement_Menu");
	}
	
	/// <summary>
	/// The voice line plays only when English is the current language; the disclaimer popup opens
	/// in every case.
	/// </summary>
	public void ShowIAPDisclaimerPopup()
	{	
		if ( Text.GetCurrentLanguage() == TextLanguage.ENGLISH )
		{
			Service.Get<SoundService>().Play("SFX_BAYMAX_VO_HELLO", SoundOpt.None);
		}
		CreatePopup ("IAP_Disclaimer_Popup");	
	}
	
	public void ShowRateAppPopup()
	{
		CreatePopup ("RateApp_Popup");	
	}
	
	public GameObject ShowAchievementClaimPopup()
	{
		return CreatePopup ("Achievement_Claim_Popup");		
	}
	
	public void ShowVipClubMenu()
	{
		CreatePopup ("Vip_Club_Menu");
	}
	
	#region FrameRate;
	/// <summary>
	/// Created once and kept; later calls do nothing while the object still exists. It is not on
	/// the popup stack.
	/// </summary>
	public void ShowFrameRate()
	{
		if (m_framerateObject == null) 
		{
			m_framerateObject = Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "FrameRate")) as GameObject;
		}
	}
	#endregion
	
	public void ShowLeaderboard()
	{
		CreatePopup("Leaderboard_Menu");
	}
	
	/// <summary>
	/// Each call creates a new popup, so exactly one handler subscribes to onChooseSelected per
	/// call. This overload passes a login response, the next one an alternate player.
	/// </summary>
	public void ShowMigrationPopup(LoginResponse loginResponse, GalnovoAction onConfirmSelected, MigrationService.MigrationType migType)
	{
		GameObject popup = CreatePopup ("Migration_Popup");
		if(popup != null)
		{
			MigrationProfileSelection handler = popup.GetComponentInChildren<MigrationProfileSelection>();
			handler.mLoginResponse = loginResponse;
			handler.onChooseSelected += onConfirmSelected;
				
			handler.mMigrationType = migType;
		}
	}
		
	public void ShowMigrationPopup(Player alternatePlayer, GalnovoAction onConfirmSelected, MigrationService.MigrationType migType)
	{
		GameObject popup = CreatePopup ("Migration_Popup");
		if(popup != null)
		{
			MigrationProfileSelection handler = popup.GetComponentInChildren<MigrationProfileSelection>();
			handler.mAlternatePlayer = alternatePlayer;
			handler.onChooseSelected += onConfirmSelected;
			
			handler.mMigrationType = migType;
		}
	}
	
	public void ShowMigrationConfirmationPopup(Player playerData, LoginResponse loginResponse, MigrationService.MigrationType migType, GalnovoAction buttonAction1, GalnovoAction buttonAction2, bool autoClose)
	{
		GameObject popup = CreatePopup ("Migration_Confirmation_Popup");
		if(popup != null)
		{
			MigrationProfileConfirmation handler = popup.GetComponentInChildren<MigrationProfileConfirmation>();
			handler.Init(playerData, loginResponse, migType, buttonAction1, buttonAction2,autoClose);
		}
	}
	
	/// <summary>
	/// Reference counted: each call raises the count and makes sure the object is active. For
	/// example, two shows and one hide leave the count at 1 and the overlay visible.
	/// </summary>
	public void ShowPolling(string label_text = "")
	{
		if (m_pollingObject == null) {
			m_pollingObject = Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "BH6Polling")) as GameObject;
			PollingHandler pollingHandler = m_pollingObject.GetComponentInChildren<PollingHandler>();
			// The label is applied only when the object is first created; later calls keep the
			// text already there.
			pollingHandler.SetPollingText(label_text);
		}
		m_showPollingCount ++;
		
		if (m_showPollingCount > 0 && !m_pollingObject.activeSelf) {
			m_pollingObject.SetActive (true);
		}
	}
	
	/// <summary>
	/// Only the call that brings the count to zero or below hides the overlay. An extra call with
	/// the count at 0 goes to -1 and is reset to 0.
	/// </summary>
	public void HidePolling()
	{
		m_showPollingCount --;
		if (m_showPollingCount <= 0) {
			m_showPollingCount = 0;
			if (m_pollingObject != null && m_pollingObject.activeSelf) {
				m_pollingObject.SetActive (false);								
			}
		}
	}
	
	/// <summary>
	/// Not reference counted: every call reactivates the object if needed and calls StartLoading
	/// again.
	/// </summary>
	public void ShowSplashPolling()
	{
		if (m_splashpollingObject == null) {
			m_splashpollingObject = Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "BH6SplashPolling")) as GameObject;
		}

		if (!m_splashpollingObject.activeSelf) {

			m_splashpollingObject.SetActive (true);
		}
		
		SplashPolling splashpolling = m_splashpollingObject.GetComponentInChildren<SplashPolling>();
		splashpolling.StartLoading();
	}
	
	/// <summary>
	/// EndLoading runs only if the object is still active. The object is then destroyed and the
	/// field cleared, so the next ShowSplashPolling instantiates a fresh one.
	/// </summary>
	public void HideSplashPolling()
	{
		if (m_splashpollingObject != null) {
			if (m_splashpollingObject.activeSelf) {
				m_splashpollingObject.GetComponentInChildren<SplashPolling>().EndLoading();
				m_splashpollingObject.SetActive (false);	
			}
			GameObject.Destroy(m_splashpollingObject);
			m_splashpollingObject = null;
		}
	}
	
	/// <summary>
	/// Removes only the most recent popup. With unloadResource true, unused assets are unloaded,
	/// but only when a live object was destroyed.
	/// </summary>
	public void CloseTopestPopup(bool unloadResource = false)
	{
		if (m_popupStack != null) {
			if (m_popupStack.Count > 0) {
				GameObject goTP = m_popupStack.Pop ();
				// A null entry, or one already destroyed by Unity, is popped and still releases
				// its layer and depth, so the counters stay in step with the stack.
				m_currentDepth --;
				m_currentLayer --;
				if (goTP != null) {
					GameObject.Destroy (goTP);
					goTP = null;
					
					if(unloadResource){
						Service.Get<AssetService>().UnloadUnusedAssetsFromResource(); // could match prefab loaded by CreatePopup
					}
				}
				// The ShowingPopup flag is cleared only once the stack is empty. CloseAllPopups
				// clears it as well.
				if (m_popupStack.Count == 0) {
					GameStatus.ShowingPopup = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Pops every popup, like CloseTopestPopup, decrementing the counters even for destroyed
	/// entries. With a consistent stack this returns both counters to 11 and 5. It always unloads
	/// unused assets.
	/// </summary>
	public void CloseAllPopups()
	{
		while (m_popupStack.Count > 0) {
			GameObject go = m_popupStack.Pop();
			m_currentDepth --;
			m_currentLayer --;
			GameObject.Destroy(go);
		}
		GameStatus.ShowingPopup = false;
		Service.Get<AssetService>().UnloadUnusedAssetsFromResource(); // could match prefab loaded by CreatePopup
	}
	
	/// <summary>
	/// Returns the latest entry without removing it. Unity's null check also treats an entry
	/// destroyed by some other code as null.
	/// </summary>
	public GameObject GetTopestPopup()
	{
		if (m_popupStack.Count == 0) 
		{
			return null;
		}
		else 
		{
			return m_popupStack.Peek();
		}
	}
	
	/// <summary>
	/// Counts every entry on the stack, including a hidden preloaded battle-end popup.
	/// </summary>
	public bool HasPopup()
	{
		if (m_popupStack != null) {
			if (m_popupStack.Count > 0) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Loads the prefab from the Popup resources and instantiates it active. If it has a Camera,
	/// every child is moved to the current layer so that this camera alone draws it; a UICamera
	/// gets the same layer for input. The counters and the stack are updated whether or not a
	/// camera was found.
	/// </summary>
	GameObject CreatePopup(string popupName, bool aboveEverthing = false)
	{
		GameObject popup = Instantiate (Service.Get<AssetService>().LoadFromResource("Popup", popupName)) as GameObject;
		
		if (!popup.activeSelf) {
			popup.SetActive (true);
		}
		Camera cam = popup.GetComponentInChildren<Camera>();
		UICamera uiCam = popup.GetComponentInChildren<UICamera>();
		if (cam != null) {
			// Passing true includes inactive children, so objects that are switched on later
			// already sit on the popup's layer.
			Transform [] children = popup.GetComponentsInChildren<Transform>(true);
			foreach (Transform child in children) {
				child.gameObject.layer = m_currentLayer;
			}
			// The mask selects a single layer; for the first popup this is 1 << 11 = 2048.
			cam.cullingMask = 1 << m_currentLayer;
			// Depth 56 puts this camera in front of the stacked depths, but the popup still takes
			// a layer and a depth from the counters.
			cam.depth = aboveEverthing ? 56 : m_currentDepth;
			// Clearing only depth keeps what earlier cameras drew, so lower popups and the scene
			// stay visible behind this one.
			cam.clearFlags = CameraClearFlags.Depth;
		}
		if (uiCam != null) {
			uiCam.eventReceiverMask = 1 << m_currentLayer;
		}
		
		// The counters advance after the popup has been set up, so it uses the values from before
		// the increment; the first popup gets layer 11 and depth 5.
		m_currentLayer ++;
		m_currentDepth ++;
		m_popupStack.Push(popup);
		
		return popup;
	}
	
	/// <summary>
	/// Like CreatePopup, but it loads from UiLayers, uses the GameLayer value as both layer and
	/// depth, and leaves the stack and counters untouched. The caller owns the returned object.
	/// </summary>
	GameObject CreateUiLayerOnTargetLayer(string uilayerName, GameLayer targetLayer)
	{
		GameObject uiLayer = Instantiate (Service.Get<AssetService>().LoadFromResource("UiLayers", uilayerName)) as GameObject;
		
		if (!uiLayer.activeSelf) {
			uiLayer.SetActive (true);
		}
		
		Camera cam = uiLayer.GetComponentInChildren<Camera>();
		UICamera uiCam = uiLayer.GetComponentInChildren<UICamera>();
		if (cam != null) {
			Transform [] children = uiLayer.GetComponentsInChildren<Transform>(true);
			foreach (Transform child in children) {
				child.gameObject.layer = (int) targetLayer;
			}
			cam.cullingMask = 1 << (int) targetLayer;
			cam.depth = (int) targetLayer;
			// This camera clears nothing, so it draws straight over whatever cameras with lower
			// depth have already drawn.
			cam.clearFlags = CameraClearFlags.Nothing;
		}
		if (uiCam != null) {
			uiCam.eventReceiverMask = 1 << (int) targetLayer;
		}
		
		return uiLayer;
	}
}
