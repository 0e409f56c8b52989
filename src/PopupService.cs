/*
 * Opens game screens by instantiating prefabs from the "Popup" resource folder. Each one gets its
 * own rendering layer and camera depth and is pushed onto a stack, so the newest is drawn on top
 * and takes input before the ones beneath it. Nearly every Show method calls CreatePopup and then
 * passes its arguments to a handler component found among the new object's children. CreatePopup
 * and the two close methods share three counters and a flag dictionary. These stay consistent only
 * because closing always removes the stack's top entry, the reverse of the order creation added
 * them. Loading, splash, blocking and frame-rate overlays are separate, lazily created objects
 * kept off the stack, and a counter lets nested ShowPolling and HidePolling calls balance.
 */
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

#region PopupService

/// <summary>
/// Reached as Service.Get&lt;PopupService&gt;(), as ShowIAPUnavailable does. Popups opened here are
/// destroyed through CloseTopestPopup or CloseAllPopups, which also roll back the layer and depth
/// counters that CreatePopup advanced.
/// </summary>
public class PopupService : CSingleton
{
    public GameObject PlayerInfo
    {
        get;
        private set;
    }

    /// <summary>
    /// Instantiated from the Persistent resource folder on first access and reused after that.
    /// Unity's overloaded null check makes a destroyed instance read as null, so the next access
    /// creates a fresh one.
    /// </summary>
    public GameObject Fade
    {
        get
        {
            if (m_fadeObject == null)
            {
                m_fadeObject = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "LoadingScreen/BH6Fade")) as GameObject;
            }

            return m_fadeObject;
        }
    }

    /// <summary>
    /// Same lazy creation as Fade. The object never goes onto the popup stack, so CreatePopup gives
    /// it no layer or depth and CloseAllPopups does not remove it.
    /// </summary>
    public GameObject Blocking
    {
        get
        {
            if (m_blockingObject == null)
            {
                m_blockingObject = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "Blocking")) as GameObject;
            }

            return m_blockingObject;
        }
    }

    /// <summary>
    /// Null until ShowPolling has run once. After that the same instance is only switched active or
    /// inactive; nothing here destroys it.
    /// </summary>
    public GameObject Polling
    {
        get { return m_pollingObject; }
    }

    /// <summary>
    /// Non-null only between ShowSplashPolling and HideSplashPolling, because hiding destroys the
    /// instance and clears this field.
    /// </summary>
    public GameObject SplashPolling
    {
        get { return m_splashpollingObject; }
    }

    /// <summary>
    /// True while ShowPolling has been called more times than HidePolling. HidePolling never lets
    /// the count drop below zero.
    /// </summary>
    public bool IsPolling
    {
        get { return m_showPollingCount > 0; }
    }

    /// <summary>
    /// Open popups, newest on top. The close methods undo the counter increments on the assumption
    /// that the popped object was the most recently created one, so entries must only leave through
    /// Pop.
    /// </summary>
    private Stack<GameObject> m_popupStack = new Stack<GameObject>();

    private GameObject m_fadeObject;
    private GameObject m_pollingObject;
    private GameObject m_splashpollingObject;
    private GameObject m_blockingObject;
    private GameObject m_hackObject;
    private GameObject m_wowWidget;
    private GameObject m_framerateObject;
    private GameObject m_sliderMenuObject;
    /// <summary>
    /// Nesting count for the polling overlay. The overlay is visible while this is above zero, and
    /// HidePolling clamps it back to zero after an unmatched hide.
    /// </summary>
    private int m_showPollingCount = 0;

    private GameObject m_AchievementPopupObject;
    private GameObject m_backgroundLayerObj = null;

    /// <summary>
    /// Written by ShowShopPopup before the shop prefab is instantiated, so it already holds the
    /// requested state when that prefab is created.
    /// </summary>
    public ShopState m_shopState = ShopState.ShopStateMain;

    /// <summary>
    /// Battle-end popup created in advance by PreLoadBattleEnd and reused by ShowBattleEnd. It
    /// occupies a stack entry, layer and depth even while inactive.
    /// </summary>
    private GameObject m_preloadedBattleEnd;

    /// <summary>
    /// Records, for each popup, whether it was created with the above-everything flag. Closing uses
    /// it to decide whether m_currentAboveEveryThingDepth must also step back. A popup with no
    /// entry is treated as ordinary.
    /// </summary>
    private Dictionary<GameObject, bool> m_aboveEverythingByPopup = new Dictionary<GameObject, bool>();

    /// <summary>
    /// Next free rendering layer, used for both the camera culling mask and the NGUI event mask.
    /// For example, the first popup gets layer 11 and mask 1 &lt;&lt; 11 = 2048, and the next one
    /// gets layer 12. Unity has layers 0 to 31, so the shift addresses a real layer only while this
    /// stays below 32.
    /// </summary>
    private int m_currentLayer = 11;
    /// <summary>
    /// Camera depth for the next ordinary popup. Cameras with a higher depth render later, so each
    /// new popup draws over the earlier ones.
    /// </summary>
    private int m_currentDepth = 5;
    /// <summary>
    /// Camera depth for the next popup created with the above-everything flag. m_currentDepth also
    /// advances for those popups, so ordinary depths start at 5 and reach 56 only once 51 popups
    /// are stacked; until then, above-everything popups draw over every ordinary one, including
    /// ordinary popups opened later.
    /// </summary>
    private int m_currentAboveEveryThingDepth = 56;
    
	
	public PopupService()
	{
	
	}
	
	void OnEnable()
    {        
    }

    void OnDisable()
    {
        
    }
	
    /// <summary>
    /// The callback is handed to NewsPopupHandler. When it runs is decided there, not here.
    /// </summary>
    public void ShowNewsPopup(GalnovoAction closeCallback = null)
    {
        GameObject popup = CreatePopup("News_Popup", false);

        if (popup != null)
        {
            NewsPopupHandler newsPopupHandler = popup.GetComponentInChildren<NewsPopupHandler>();
            newsPopupHandler.Init(closeCallback);
        }
    }

    public void ShowStarRewardsPopup()
    {
        // The returned object is not used; the prefab's own components drive this popup.
        GameObject popup = CreatePopup("Rewards_Popup", false);
    }

    public void ShowRareUnitWarningPopup()
    {
        GameObject popup = CreatePopup("RareUnit_Attention_Popup", false);
    }

    public void ShowEvoloveAnimation(uint UnitID, int materialNumber)
    {
        // The unit id and material number are passed unchanged to the panel found inside the
        // prefab.
        GameObject popup = CreatePopup("UnitEvolvePopUp", false);
        if (popup != null)
        {
            UnitEvolveAnimationPanel unitEvolveAnimationPanel = popup.GetComponentInChildren<UnitEvolveAnimationPanel>();
            unitEvolveAnimationPanel.SetData(UnitID, materialNumber);
        }
    }

    /// <summary>
    /// Shows the hiro prompt popup
    /// </summary>
    /// <param name="forGacha">If set to <c>true</c> for gacha.</param>
    public void ShowHiroPrompt(bool forGacha = false)
    {
        // Created above everything so it draws over any open stack. The tutorial dialogue is
        // configured only after the popup exists. The gacha branch sets m_forGacha and turns the
        // arrows off before choosing the gacha text, while the default branch only sets the
        // regular text.
        GameObject popup = CreatePopup("HiroPrompt_Popup", true);

        if (forGacha)
        {            
            Service.Get<TutorialService>().Dialogue.m_forGacha = true;
            Service.Get<TutorialService>().Dialogue.EnableArrows(false);
            Service.Get<TutorialService>().Dialogue.SetGachaText();
        }
        else
        {
            Service.Get<TutorialService>().Dialogue.SetText();
        }
    }

    public void ShowStarterSelection()
    {
        // Uses CreatePopup's default flag, false, so this is an ordinary stacked popup.
        GameObject popup = CreatePopup("StarterDialMenu_Popup");
    }

    public PrologueAnimationControl_v2 ShowPrePuzzleProloguePopup()
    {
        // The animation control is returned so the caller can drive the prologue. The popup stays
        // on the stack until a close method removes it.
        GameObject popup = CreatePopup("Prologue1_popup");
        return popup.GetComponentInChildren<PrologueAnimationControl_v2>();
    }

    /// <summary>
    /// Same pattern as ShowPrePuzzleProloguePopup, but with the second prologue prefab.
    /// </summary>
    public PrologueAnimationControl_v2 ShowPostPuzzleProloguePopup()
    {
        GameObject popup = CreatePopup("Prologue2_popup");
        return popup.GetComponentInChildren<PrologueAnimationControl_v2>();
    }

    public void ShowUnitDetail(Unit unit, GalnovoAction callBack = null, bool _openHUDAfterExtraAction = false, bool showlock = true)
    {
        GameObject popup = CreatePopup("UnitDetailDisplay", false);
        
        // Save away extra action for detail popups in heros misc widgets
        if (popup != null && callBack != null)
        {
            UnitRemovePopup unitRemovePopup = popup.GetComponentInChildren<UnitRemovePopup>();
            unitRemovePopup.m_extraAction = callBack;
            unitRemovePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;
        }
        else if (popup != null)
        {
            UnitRemovePopup unitRemovePopup = popup.GetComponentInChildren<UnitRemovePopup>();
            unitRemovePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;
        }

        // ShowLock runs before the unit is assigned, and both happen only when the prefab contains
        // a UnitSoloDisplay.
        UnitSoloDisplay unitDisplay = popup.GetComponentInChildren<UnitSoloDisplay>();
        if (unitDisplay != null) {
            unitDisplay.ShowLock(showlock);
            unitDisplay.displayUnit = unit;
        }

        // Counted once per opening, whether or not a callback was given.
        AnalyticsManager.trackViewCount("UNIT_DETAILS_PAGE");
    }

    /// <summary>
    /// Same callback handling as ShowUnitDetail, but this method sets no unit and no lock state on
    /// the swipe prefab.
    /// </summary>
    public void ShowUnitDetailSwipe(GalnovoAction callBack = null, bool _openHUDAfterExtraAction = false)
    {
        GameObject popup = CreatePopup("UnitDetailPopupSwipe", false);

        // Save away extra action for detail popups in heros misc widgets
        if (popup != null && callBack != null)
        {
            UnitRemovePopup unitRemovePopup = popup.GetComponentInChildren<UnitRemovePopup>();
            unitRemovePopup.m_extraAction = callBack;
            unitRemovePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;
        }
        else if (popup != null)
        {
            UnitRemovePopup unitRemovePopup = popup.GetComponentInChildren<UnitRemovePopup>();
            unitRemovePopup.m_openHUDAfterExtraAction = _openHUDAfterExtraAction;
        }

        AnalyticsManager.trackViewCount("UNIT_DETAILS_PAGE");
    }
    
    /// <summary>
    /// This is the custom retry screen that appears when the player loses
    /// </summary>
    public void ShowAfterDefeatPopup()
    {
        // Opened above everything, so it covers ordinary popups that are still stacked.
        GameObject popup = CreatePopup("AfterDefeatPopup", true);
    }

    #region GachaPopup

    public void ShowGachaPopup()
    {
        GameObject popup = CreatePopup("Gacha_Popup", false);
    }
    
    public void ShowGachaAnimationPopup(GachaType type, List<Unit> unitList, GalnovoAction onGachaAnimationFinishedCallback = null)
    {
        // Premium gacha uses its own prefab; every other GachaType shares GachaAnimationPopup.
        // Both prefabs are initialised with the same three arguments.
        GameObject popup = ((type != GachaType.GachaTypePremium) ? CreatePopup("GachaAnimationPopup", false) : CreatePopup("GachaAnimationPremiumPopup", false));
        if (popup != null)
        {
            GachaAnimationHandler gachaAnimationHandler = popup.GetComponentInChildren<GachaAnimationHandler>();
            gachaAnimationHandler.Init(type, unitList, onGachaAnimationFinishedCallback);
        }
    }

    public void ShowNewUnitAnimationPopup(Unit unit, GalnovoAction onNewUnitAnimationFinishedCallback = null, bool top = false)
    {
        // top selects the above-everything depth range for this animation.
        GameObject popup = CreatePopup("NewUnitAnimationPopup", top);
        if (popup != null)
        {
            NewUnitAnimationHandler newUnitAnimationHandler = popup.GetComponentInChildren<NewUnitAnimationHandler>();
            newUnitAnimationHandler.Init(unit, onNewUnitAnimationFinishedCallback);
        }
    }

    #endregion

    #region ShopPopup

    /// <summary>
    /// Only three states trigger an extra launch call. ShopStateMain, or any other value, starts
    /// the shop without one.
    /// </summary>
    public void ShowShopPopup(ShopState shopState = ShopState.ShopStateMain, HUDHandler.HUDTabs prevTab = HUDHandler.HUDTabs.QuestTab)
    {
        // Save shopstate
        m_shopState = shopState;

        GameObject popup = CreatePopup("Shop_Popup", false);
        // prevTab is used only by the IAP-only launch. The bundle-only launch always receives
        // QuestTab, whatever the caller passed.
        if (popup != null && shopState == ShopState.ShopStateIAPOnly)
        {
            ShopScene shopScene = popup.GetComponentInChildren<ShopScene>();
            shopScene.LaunchIAPOnly(prevTab);
        }
        else if (popup != null && shopState == ShopState.ShopStateBundleOnly) {
            ShopScene shopScene = popup.GetComponentInChildren<ShopScene>();
            shopScene.LaunchBundleOnly (HUDHandler.HUDTabs.QuestTab);
        }

        else if (popup != null && shopState == ShopState.ShopStateInBattle)
        {
            ShopScene shopScene = popup.GetComponentInChildren<ShopScene>();
            shopScene.launchInBattle();
        }
    }

    /// <summary>
    /// title defaults to an empty string and both callbacks to null. All of them are forwarded
    /// unchanged to the handler.
    /// </summary>
    public void ShowShopConfirmationPopup(ShopConfirmationType type, int quantity, int totalCost, string title="", GalnovoAction cancelCallback = null, GalnovoAction buyCallback = null)
    {
        GameObject popup = CreatePopup("ShopConfirmationPopup", false);

        if (popup != null)
        {
            ShopConfirmationPopupHandler popupHandler = popup.GetComponentInChildren<ShopConfirmationPopupHandler>();
            popupHandler.Init(type, quantity, totalCost, title, cancelCallback, buyCallback);
        }
    }
    public void ShowShopSuccessPopup(ShopConfirmationType type, int quantity, GalnovoAction okCallback = null)
    {
        GameObject popup = CreatePopup("ShopSuccessPopup", false);

        if (popup != null)
        {
            ShopSuccessPopupHandler popupHandler = popup.GetComponentInChildren<ShopSuccessPopupHandler>();
            popupHandler.Init(type, quantity, okCallback);
        }
    }
    /// <summary>
    /// Uses the same prefab as ShowShopSuccessPopup but initialises it with two separate quantities
    /// instead of one.
    /// </summary>
    public void ShowShopSuccessPopupForHeroPowerAndIAP(ShopConfirmationType type, int heropowerQuantity, int iapQuantity, GalnovoAction okCallback = null)
    {
        GameObject popup = CreatePopup("ShopSuccessPopup", false);

        if (popup != null)
        {
            ShopSuccessPopupHandler popupHandler = popup.GetComponentInChildren<ShopSuccessPopupHandler>();
            popupHandler.InitForHeroPowerAndIAP(type, heropowerQuantity, iapQuantity, okCallback);
        }
    }

    /// <summary>
    /// Creates the shop buy Hero Power popup.
    /// </summary>
    /// <returns>The shop buy Hero Power popup.</returns>
    public GameObject ShowShopBuyHeroPowerPopup()
    {
        // The popup is returned so the caller can configure or hold on to it.
        return CreatePopup("ShopBuyHeroPowerPopup", false);
    }

    /// <summary>
    /// The three ShowShopBuyIAPPopup variants share one prefab and differ only in which purchase
    /// mode they initialise. If the prefab has no IAPScrollPanel, the popup still opens but is left
    /// unconfigured.
    /// </summary>
    public GameObject ShowShopBuyIAPPopupForHeroPower(int heroPowerKey)
    {
        GameObject popup = CreatePopup("ShopBuyIAPPopup", false);
        if (popup != null)
        {
            IAPScrollPanel scrollPanel = popup.GetComponentInChildren<IAPScrollPanel>();
            if (scrollPanel != null)
            {
                scrollPanel.InitPurchaseForHeroPower(heroPowerKey);
            }
        }

        return popup;
    }

    /// <summary>
    /// Same prefab and null handling as the hero-power variant, initialised for a continue
    /// purchase.
    /// </summary>
    public GameObject ShowShopBuyIAPPopupForContinue()
    {
        GameObject popup = CreatePopup("ShopBuyIAPPopup", false);
        if (popup != null)
        {
            IAPScrollPanel scrollPanel = popup.GetComponentInChildren<IAPScrollPanel>();
            if (scrollPanel != null)
            {
                scrollPanel.InitPurchaseForContinue();
            }
        }

        return popup;
    }

    /// <summary>
    /// Same prefab and null handling again, initialised for a friend-slot purchase.
    /// </summary>
    public GameObject ShowShopBuyIAPPopupForFriendSlot()
    {
        GameObject popup = CreatePopup("ShopBuyIAPPopup", false);
        if (popup != null)
        {
            IAPScrollPanel scrollPanel = popup.GetComponentInChildren<IAPScrollPanel>();
            if (scrollPanel != null)
            {
                scrollPanel.InitPurchaseForFriendSlot();
            }
        }

        return popup;
    }

    #endregion

    /// <summary>
    /// With a null bundleObject the popup still opens and stacks, but its handler is never
    /// initialised.
    /// </summary>
    public void ShowBundleInformationPopup(BundleObject bundleObject, GalnovoAction purchaseAction, GalnovoAction closeAction = null)
    {
        GameObject popup = CreatePopup("BundleInformationPopup", false);

        if (popup != null && bundleObject != null)
        {
            BundleInformationPopupHandler popupHandler = popup.GetComponentInChildren<BundleInformationPopupHandler>();
            popupHandler.Init(bundleObject, purchaseAction, closeAction);
        }
    }

    /// <summary>
    /// Both unlock screens share HeroReward_Popup. The only difference is the flag passed to
    /// SetHero: false here and true in ShowHeroUnlockScreen1Popup.
    /// </summary>
    public void ShowHeroUnlockScreen2Popup(uint hero_id)
    {
        GameObject popup = CreatePopup("HeroReward_Popup", false);
        
        if (popup != null)
        {
            HeroRewardHandler heroRewardHandler = popup.GetComponentInChildren<HeroRewardHandler>();
            heroRewardHandler.SetHero(hero_id, false);
        }
    }
    
    public void ShowHeroUnlockScreen1Popup(uint hero_id)
    {
        GameObject popup = CreatePopup("HeroReward_Popup", false);

        if (popup != null)
        {
            HeroRewardHandler heroRewardHandler = popup.GetComponentInChildren<HeroRewardHandler>();
            heroRewardHandler.SetHero(hero_id, true);
        }
    }

    /// <summary>
    /// Shows the social popup.
    /// </summary>
    public void ShowSocialPopup()
    {
        GameObject popup = CreatePopup("Social_Popup", false);
    }

    /// <summary>
    /// Shows the squad edit.
    /// </summary>
    /// <param name="currentScreen">Current screen.</param>
    public void ShowSquadEdit(int currentScreen = 0)
    {
        // currentScreen defaults to 0 and is written to the handler right after instantiation.
        GameObject popup = CreatePopup("SquadEdit2.0_Popup", false);

        if (popup != null)
        {
            SquadEditHandler squadEditHandler = popup.GetComponentInChildren<SquadEditHandler>();
            squadEditHandler.CurrentScreen = currentScreen;
        }
    }

    /// <summary>
    /// Shows the squad edit selection.
    /// </summary>
    public void ShowSquadEditSelection()
    {
        GameObject popup = CreatePopup("EditSquadSelectionPopup", false);
    }

    /// <summary>
    /// Shows the special events.
    /// </summary>
    public void ShowSpecialEvents()
    {
        GameObject popup = CreatePopup("SpecialEvents_Popup", false);
    }

    /// <summary>
    /// Shows the special events level.
    /// </summary>
    /// <param name="data">Data.</param>
    public void ShowSpecialEventsLevel(MEventData data)
    {
        // The event data is passed unchanged to EventsLevelHandler.SetData.
        GameObject popup = CreatePopup("SpecialEventsLevel_Popup", false);

        if (popup != null)
        {
            EventsLevelHandler evnetLevelHandler = popup.GetComponentInChildren<EventsLevelHandler>();
            evnetLevelHandler.SetData(data);
        }
    }

    /// <summary>
    /// Shows the level info.
    /// </summary>
    public void ShowLevelInfo()
    {
        GameObject popup = CreatePopup("LevelInfo2.0_Popup", false);
    }

    #region HackMenu
    
    public void ShowDeveloperHack()
    {
        GameObject popup = CreatePopup("DeveloperHack_Popup", false);
    }

    #endregion

    #region ScenePopup
    
    public void ShowUnitSelect()
    {
        GameObject popup = CreatePopup("UnitScene_Popup", false);
    }
    
    public void ShowQuestDetail()
    {
        GameObject popup = CreatePopup("Quest_Popup", false);
    }

    public void ShowLevelSelect()
    {
        GameObject popup = CreatePopup("LevelSelect_Popup", false);
    }
    
    public void ShowBattleSelect()
    {
        GameObject popup = CreatePopup("BattleSelectCytera2.0_Popup", false);
    }

    public void ShowBattleSelectInfo()
    {
        GameObject popup = CreatePopup("BattleSelectCyteraInfo_Popup", false);
    }

    public void ShowBattleSelectHero()
    {
        GameObject popup = CreatePopup("BattleSelectHeroCytera_Popup", false);
    }

    public void ShowHeroSelect()
    {
        GameObject popup = CreatePopup("HeroSelect_Popup", false);
    }

    /// <summary>
    /// Creates the battle-end popup now and deactivates it. It still takes a stack entry, a layer
    /// and a depth, so anything opened after it draws above it. It also stays counted until a close
    /// method removes it.
    /// </summary>
    public void PreLoadBattleEnd()
    {
        m_preloadedBattleEnd = CreatePopup("BattleEndCytera_Popup2.0", false);
        m_preloadedBattleEnd.SetActive(false);
    }

    /// <summary>
    /// Reuses the preloaded popup when one exists; otherwise it creates one here at the current top
    /// of the stack. If a close method destroyed the preloaded object, Unity's null check reports
    /// null and a new one is made.
    /// </summary>
    public void ShowBattleEnd(GameObject hud)
    {
        // Find the battle end
        if (m_preloadedBattleEnd == null)
        {
            m_preloadedBattleEnd = CreatePopup("BattleEndCytera_Popup2.0", false);
        }

        if (m_preloadedBattleEnd != null)
        {
            // Reactivated before the handler lookup, because GetComponentInChildren skips inactive
            // objects.
            m_preloadedBattleEnd.SetActive(true);
            PostBattleHandler2 handler = m_preloadedBattleEnd.GetComponentInChildren<PostBattleHandler2>();
            handler.SetHUD(hud);
            // LaunchVictory's result is handed to StartTask on this service, and this method
            // returns without waiting for it.
            this.StartTask(handler.LaunchVictory());
        }
    }
    
    #endregion

    #region SettingsPopup
    
    public void ShowInsufficientEnergy()
    {
        GameObject popup = CreatePopup("InsufficientEnergy_Popup", false);
    }

    /// <summary>
    /// Opens Settings_Popup. ShowSettingsPopup further down opens a different prefab, Setting_Menu.
    /// </summary>
    public void ShowSettings()
    {
        GameObject popup = CreatePopup("Settings_Popup", false);
    }

    public void ShowInfo()
    {
        GameObject popup = CreatePopup("Info_Popup", false);
    }

    public void ShowOptions()
    {
        GameObject popup = CreatePopup("Options_Popup", false);
    }

    public void ShowGlossary()
    {
        GameObject popup = CreatePopup("Glossary_Popup", false);
    }

    /// <summary>
    /// Show the Story Choices Popup
    /// </summary>
    public void ShowStoryInfoPopup()
    {   
        GameObject popup = CreatePopup("StoryInfo_Popup", false);
    } 
    
    /// <summary>
    /// Shows the user profile popup.
    /// </summary>
    public void ShowUserProfilePopup()
    {
        GameObject popup = CreatePopup("UserProfilePopup", false);
    }

    /// <summary>
    /// Shows the about popup.
    /// </summary>
    public void ShowAboutPopup()
    {
        GameObject popup = CreatePopup("AboutPopup", false);
    }

    /// <summary>
    /// Shows the help and tips popup.
    /// </summary>
    public void ShowHelpAndTipsPopup()
    {
        GameObject popup = CreatePopup("HelpAndTipsPopup", false);
    }

    /// <summary>
    /// Shows the codex popup.
    /// </summary>
    public void ShowCodexPopup()
    {
        GameObject popup = CreatePopup("CodexPopup", false);
    }

    /// <summary>
    /// Shows the Information popup.
    /// </summary>
    public void ShowInformationPopup(InformationPopupCategory category, GalnovoAction onCloseCallback = null)
    {
        // The category and close callback are forwarded to InformationPopupHandler.Init.
        GameObject popup = CreatePopup("InformationPopup", false);

        if (popup != null)
        {
            InformationPopupHandler informationPopupHandler = popup.GetComponentInChildren<InformationPopupHandler>();
            informationPopupHandler.Init(category, onCloseCallback);
        }
    }

    #endregion

	#region Generic

    public void ShowNetworkUnAvailable(GalnovoAction callback = null)
    {
        // Shown as an error popup above everything. The lambda ignores its argument array and only
        // forwards to callback when one was given. It calls no close method itself.
        ShowErrorPopup(Text.Get("POPUP_GENERAL_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_GENERAL_NO_INTERNET_MESSAGE", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
            (object[] action) => 
        {
            if (callback != null)
                callback.InvokeEvent();
        },true);
    }

    public void ShowIAPUnavailable(GalnovoAction callback = null)
    {        
        // The button action first closes the topmost popup, which is this general popup unless
        // another one was pushed after it. It then runs callback if one was given.
        ShowGeneralPopup(Text.Get("POPUP_APPSTORE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
            (object[] action) => 
        {
            Service.Get<PopupService>().CloseTopestPopup();
            if (callback != null)
                callback.InvokeEvent();
        });
    }

    public void ShowCashBundlePopup(MInAppPurchasePackData cashBundlePack)
    {
        // Opened above everything, and the purchase pack data goes straight to the handler.
        GameObject popup = CreatePopup("General_Popup_CashBundle", true);

        if (popup != null)
        {
            GeneralPopupCashBundleHandler handler = popup.GetComponentInChildren<GeneralPopupCashBundleHandler>();
            handler.Init(cashBundlePack);
        }
    }

    /// <summary>
    /// aboveEverything picks the high depth range. closePolling is only forwarded to the handler;
    /// this method does not change the polling counter.
    /// </summary>
    public void ShowErrorPopup(string title, string message, ErrorType errorType = ErrorType.OtherErrors, string buttonName = "", GalnovoAction action = null, bool aboveEverything = false, bool closePolling = false)
    {
        GameObject popup = CreatePopup("Error_Popup", aboveEverything);

        if (popup != null)
        {
            BH6ErrorPopupHandler errHandler = popup.GetComponentInChildren<BH6ErrorPopupHandler>();
            errHandler.Init(action, title, message, buttonName, errorType, closePolling);
        }
    }

    /// <summary>
    /// top selects the above-everything depth. All button names, actions and autoClose go to
    /// GeneralPopupHandler.Init.
    /// </summary>
    public void ShowGeneralPopup(string title, string message, ErrorType errorType = ErrorType.OtherErrors, string buttonName1 = "", GalnovoAction buttonAction1 = null, string buttonName2 = "", GalnovoAction buttonAction2 = null, bool autoClose = false, bool top = false)
    {
        GameObject popup = CreatePopup("General_Popup", top);

        if (popup != null)
        {
            GeneralPopupHandler handler = popup.GetComponentInChildren<GeneralPopupHandler>();
            handler.Init(title, message, errorType, buttonName1, buttonAction1, buttonName2, buttonAction2, autoClose);
        }
    }

    /// <summary>
    /// Always uses ordinary depth. The second button name passed to the handler is a single space,
    /// whatever buttonName2 holds.
    /// </summary>
    public void ShowGeneralPopup2(string title, string message, ErrorType errorType = ErrorType.OtherErrors, string buttonName1 = "", GalnovoAction buttonAction1 = null, string buttonName2 = "", GalnovoAction buttonAction2 = null, bool autoClose = false)
    {
        GameObject popup = CreatePopup("General_Popup2", false);
        
        if (popup != null)
        {
            GeneralPopupHandler handler = popup.GetComponentInChildren<GeneralPopupHandler>();
            handler.Init(title, message, errorType, buttonName1, buttonAction1, " ", buttonAction2, autoClose);
        }
    }

    /// <summary>
    /// Same handler and arguments as ShowGeneralPopup, on the General_Popup_Misc prefab at ordinary
    /// depth.
    /// </summary>
    public void ShowGeneraPopupMisc(string title, string message, ErrorType errorType = ErrorType.OtherErrors, string buttonName1 = "", GalnovoAction buttonAction1 = null, string buttonName2 = "", GalnovoAction buttonAction2 = null, bool autoClose = false)
    {
        GameObject popup = CreatePopup("General_Popup_Misc", false);
        
        if (popup != null)
        {
            GeneralPopupHandler handler = popup.GetComponentInChildren<GeneralPopupHandler>();
            handler.Init(title, message, errorType, buttonName1, buttonAction1, buttonName2, buttonAction2, autoClose);
        }
    }

    /// <summary>
    /// The reward array is forwarded together with the text, and aboveEverything picks the depth
    /// range.
    /// </summary>
    public void ShowGeneralPopupReward(string title, string message, CustomReward[] objList, string buttonName = "", GalnovoAction action = null, bool aboveEverything = false)
    {
        GameObject popup = CreatePopup("General_Popup_Reward", aboveEverything);

        if (popup != null)
        {
            GeneralPopupRewardHandler errHandler = popup.GetComponentInChildren<GeneralPopupRewardHandler>();
            errHandler.Init(action, title, message, buttonName, objList);
        }
    }


    /// <summary>
    /// Shows the battle defeat purchase popup.  Buttons will attempt to do a price check
    /// if price check is valid invoke the FX action.
    /// </summary>
    /// <param name="rewards">inventory items to be given.</param>
    /// <param name="okAction">The Action to that will execute after a valid price check.</param>
    /// <param name="cancelAction">The action to execute when cancel is clicked.</param>
    public void ShowBattleDefeatPurchasePopup(CustomReward[] rewards, GalnovoAction okAction = null, GalnovoAction cancelAction = null)
    {
        // Uses CreatePopup's default flag, so it stacks at ordinary depth.
        GameObject popup = CreatePopup("BattleDefeatPurchasePopup");

        if (popup != null)
        {
            BattleDefeatPurchasePopup handler = popup.GetComponentInChildren<BattleDefeatPurchasePopup>();
            handler.Init(rewards, okAction, cancelAction);
        }
    }

    /// <summary>
    /// aboveEverything selects the depth range; the social player and both button definitions go to
    /// the handler.
    /// </summary>
    public void ShowGenericSocialPopup(string title, SocialPlayer player, string okButtonName, GalnovoAction okAction, string cancelButtonName, GalnovoAction cancelAction = null, bool aboveEverything = false)
    {
        GameObject popup = CreatePopup("GenericSocialPopup", aboveEverything);

        if (popup != null)
        {
            GenericSocialPopupHandler handler = popup.GetComponentInChildren<GenericSocialPopupHandler>();
            handler.Init(title, player, okButtonName, okAction, cancelButtonName, cancelAction);
        }
    }

    /// <summary>
    /// The close action is forwarded to the handler, which decides when it runs.
    /// </summary>
    public void ShowFriendDetailsPopup(SocialPlayer player, GalnovoAction onPopupClosedAction, bool aboveEverything = false)
    {
        GameObject popup = CreatePopup("FriendDetailsPopup", aboveEverything);

        if (popup != null)
        {
            FriendDetailsPopupHandler handler = popup.GetComponentInChildren<FriendDetailsPopupHandler>();
            handler.Init(player, onPopupClosedAction);
        }
    }

    /// <summary>
    /// Same shape as ShowFriendDetailsPopup, for a Facebook friend on its own prefab.
    /// </summary>
    public void ShowFacebookFriendDetailsPopup(FacebookFriend fbFriend, GalnovoAction onPopupClosedAction, bool aboveEverything = false)
    {
        GameObject popup = CreatePopup("FacebookFriendDetailsPopup", aboveEverything);

        if (popup != null)
        {
            FacebookFriendDetailsPopupHandler handler = popup.GetComponentInChildren<FacebookFriendDetailsPopupHandler>();
            handler.Init(fbFriend, onPopupClosedAction);
        }
    }
    
    #endregion

    #region Story Popup

    public void ShowStoryPopUp (int chapter)
    {
        // The chapter number is forwarded to StoryControl.Init.
        GameObject popup = CreatePopup ("Story_PopUp", false);
        if (popup != null) {
            StoryControl storyControl = popup.GetComponentInChildren<StoryControl> ();
            storyControl.Init (chapter);
        }
    }

    #endregion

    #region DailyLoginPopup

    /// <summary>
    /// Shows the daily login popup.
    /// </summary>
    /// <param name="days">Days.</param>
    /// <param name="riggedID">Rigged I.</param>
    public void ShowDailyLogin(int days, int riggedID)
    {
        // Both numbers are passed to CreateDailyLoginList, which builds the list inside the
        // prefab.
        GameObject popup = CreatePopup("Daily_Loging_Popup_v2", false);

        if (popup != null) {
            DailyLoginRewardList dailyLoginRewardList = popup.GetComponentInChildren<DailyLoginRewardList>();
            dailyLoginRewardList.CreateDailyLoginList (days, riggedID);
        }
    }

    #endregion 

    #region Evolve Material Where
    
    /// <summary>
    /// Every parameter is optional; null values are forwarded to the handler as they are.
    /// </summary>
    public void ShowEvoMatWherePopup(MEvolutionMaterial data = null, GalnovoAction onEventAction = null, GalnovoAction onMissionAction = null, GalnovoAction onCloseAction = null, bool autoClose = false)
    {
        GameObject popup = CreatePopup("EvoMatWhere_Popup", false);

        if (popup != null)
        {
            EvoMatWherePopupHandler handler = popup.GetComponentInChildren<EvoMatWherePopupHandler>();
            handler.Init(data, onEventAction, onMissionAction, onCloseAction, autoClose);
        }
    }
    
    #endregion

    #region BackgroundLayer

    public GameObject GetBackgroundLayerObj()
    {
        return m_backgroundLayerObj;
    }

    #endregion
    #region New SettingsMenu

    /// <summary>
    /// Shows the settings menu and contains - Audio / Notification Settings / Language / Reset Password / Link to Facebook / Logout
    /// </summary>
    public void ShowSettingsPopup()
    {   
        // Opens Setting_Menu, a different prefab from the Settings_Popup used by ShowSettings.
        GameObject popup = CreatePopup("Setting_Menu", false);
    }
    
    #endregion

    #region Language Menu

    /// <summary>
    /// Shows the language menu and contains - English, Japanese.
    /// </summary>
    public void ShowLanguagePopup()
    {
        GameObject popup = CreatePopup("Language_Menu", false);
    }

    #endregion

    #region Tournament History
    /// <summary>
    /// Shows Tournament History
    /// </summary>
    public void ShowTournamentHistoryPopup()
    {
        GameObject popup = CreatePopup("Tournament_History_Menu", false);
    }

    #endregion

    #region Inbox Popup

    /// <summary>
    /// Shows the inbox menu and contains - List of Inbox Messages, Read Message Button, Collect Reward Button, Delete Message.
    /// </summary>    
    public void ShowInboxPopup()
    {
        // Init runs on the InboxScene after the popup has been stacked.
        GameObject popup = CreatePopup("Inbox_Popup", false);
        InboxScene Inboxscene = popup.GetComponentInChildren<InboxScene>();
        Inboxscene.Init();
    }

    public void ShowInboxDetailPopup(InboxObject inbox_object)
    {
        // Opens the same Inbox_Popup prefab as ShowInboxPopup, but calls OpenDetails for the given
        // message instead of Init.
        GameObject popup = CreatePopup("Inbox_Popup", false);
        InboxScene Inboxscene = popup.GetComponentInChildren<InboxScene>();
        Inboxscene.OpenDetails(inbox_object);
    }

    /// <summary>
    /// Shows the inbox message clicked menu and contains - Reward List if Mission was Completed, Reward List if Mission was not Completed, Claim Reward Button, Close Menu Button.
    /// </summary>    
    public void ShowInboxMsgClicked()
    {
        GameObject popup = CreatePopup("InboxMsg_Menu", false);
    }

    #endregion

    public void ShowAchievementMenu()
    {
        GameObject popup = CreatePopup("Achievement_Menu", false);
    }
    
    /////////////////////////////IAP Disclaimer
    public void ShowIAPDisclaimerPopup()
    {
        // The voice sound plays only when the current text language is English, and before the
        // popup is created.
        if (Text.GetCurrentLanguage() == TextLanguage.ENGLISH)
        {
            Service.Get<SoundService>().Play("SFX_BAYMAX_VO_HELLO");
        }

        GameObject popup = CreatePopup("IAP_Disclaimer_Popup", false);
    }

    /// <summary>
    /// Show a popup with Baymax's avatar on it
    /// ** only utilized for popups in at imperatives right now **
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="buttonText">Button text.</param>
    /// <param name="buttonCallback">Button callback.</param>
    /// <param name="tab">Tab to redirect player upon successful purchase of imperative</param>
    public void ShowBaymaxPopup(string title, string message, string buttonText, GalnovoAction buttonCallback, HUDHandler.HUDTabs tab)
    {
        GameObject popup = CreatePopup("Baymax_Popup", false);

        if (popup != null)
        {
            // The handler lookup is checked, so a prefab without BaymaxPopupHandler opens
            // uninitialised instead of throwing.
            BaymaxPopupHandler handler = popup.GetComponentInChildren<BaymaxPopupHandler>();

            if (handler != null)
            {
                handler.Init(title, message, buttonText, buttonCallback, tab);
            }
        }
    }

    /// <summary>
    /// Shows the E.U.L.A. consent popup.
    /// </summary>
    public void ShowEULAPopup(GalnovoAction callback = null)
    {
        // Uses the default flag; the callback reaches the handler only if the prefab contains one.
        GameObject popup = CreatePopup("EULA_Popup");

        if (popup != null)
        {
            EULAPopupHandler handler = popup.GetComponentInChildren<EULAPopupHandler>();

            if (handler != null)
            {
                handler.Init(callback);
            }
        }

    }

    /// <summary>
    /// Shows the Japan law required Inquiries and Request popup.
    /// </summary>
    public void ShowJapanInquiriesAndRequestsPopup()
    {
        CreatePopup("JapanInquriesAndRequestPopup", false);
    }

    /// <summary>
    /// Shows the Japan purchase limit popup.  Japan has a law restricting purchase money per month per age.
    /// </summary>

    public void ShowJapanPurchaseLimitPopup(GalnovoAction agreeCallback = null, GalnovoAction closeCallback = null)
    {
        // Both callbacks are forwarded to the handler, which decides which one runs.
        GameObject popup = CreatePopup("JapanPurchaseLimitPopup");

        if (popup != null)
        {
            JapanPurchaseLimitPopupHandler handler = popup.GetComponentInChildren<JapanPurchaseLimitPopupHandler>();
            handler.Init(agreeCallback, closeCallback);
        }
    }

    /// <summary>
    /// Shows japan birth date confirmation popup.  It sets AddressServices birth date
    /// Japan Mandates a specific age confirmation.  
    /// </summary>
    /// <param name="agreeCallback">Agree callback.</param>
    /// <param name="closeCallback">Close callback.</param>
    public void ShowJapanBirthDateConfirmationPopup(GalnovoAction agreeCallback = null, GalnovoAction closeCallback = null)
    {
        GameObject popup = CreatePopup("JapanBirthDateConfirmationPopup");

        if (popup != null)
        {
            JapanBirthDateConfirmationPopupHandler handler = popup.GetComponentInChildren<JapanBirthDateConfirmationPopupHandler>();
            handler.Init(agreeCallback, closeCallback);
        }
    }

    /// <summary>
    /// Shows the Japan prism info popup.  It appears when a new Japanese user clicks the prisms button then clicks a prism pack
    /// </summary>
    public void ShowJapanPrismInfoPopup()
    {
        CreatePopup("JapanPrismInfoPopup", false);
    }

    /// <summary>
    /// Shows the scrollable text popup.
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="scrollableText">Scrollable text.</param>
    /// <param name="buttonName">Button name.</param>
    /// <param name="callback">Callback.</param>
    public void ShowScrollableTextPopup(string title, string scrollableText, string buttonName, GalnovoAction callback)
    {
        // Text, button name and callback reach the handler only when the prefab contains a
        // GeneralScrollableTextPopupHandler.
        GameObject popup = CreatePopup("GeneralScrollableTextPopup");

        if (popup != null)
        {
            GeneralScrollableTextPopupHandler handler = popup.GetComponentInChildren<GeneralScrollableTextPopupHandler>();

            if (handler != null)
            {
                handler.Init(title, scrollableText, buttonName, callback);
            }
        }
    }
    
    /// <summary>
    /// Shows the rate app popup.
    /// This occurs after you level up.  
    /// </summary>
    public void ShowRateAppPopup()
    {
        // Skipped while GameStatus.ShowingPopup is set. CloseTopestPopup clears that flag when the
        // stack empties, and no method here sets it.
        if (!GameStatus.ShowingPopup)
        {
            GameObject popup = CreatePopup("RateApp_Popup");
        }
    }

    /// <summary>
    /// Shows the achievement claim popup and returns the game object
    /// </summary>
    public GameObject ShowAchievementClaimPopup()
    {
        // Returned so the caller can fill in and manage the claim popup.
        return CreatePopup("Achievement_Claim_Popup", false);
    }

    /// <summary>
    /// Shows the vip club menu
    /// </summary>
    public void ShowVipClubMenu()
    {
        GameObject popup = CreatePopup("Vip_Club_Menu", false);
    }

    public void ShowFrameRate()
    {
        // Created once and kept for the whole session. It never goes onto the stack, so closing
        // popups does not remove it.
        if (m_framerateObject == null)
            m_framerateObject = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "FrameRate")) as GameObject;
    }

    /// <summary>
    /// Shows the Leaderboard
    /// </summary>
    public void ShowLeaderboard()
    {
        GameObject popup = CreatePopup("Leaderboard_Menu", false);
    }

    public void ShowMigrationPopup(LoginResponse loginResponse, GalnovoAction onConfirmSelected, MigrationService.MigrationType migType)
    {
        // Both migration overloads open the same prefab above everything. This one stores the
        // login response, while the other stores an alternate player. onConfirmSelected is added
        // with += to the handler of a freshly instantiated popup.
        GameObject popup = CreatePopup("Migration_Popup", true);
        if (popup != null)
        {
            MigrationProfileSelection handler = popup.GetComponentInChildren<MigrationProfileSelection>();
            handler.mLoginResponse = loginResponse;
            handler.onChooseSelected += onConfirmSelected;
            handler.mMigrationType = migType;
        }
    }

    public void ShowMigrationPopup(EvbeDor.Player alternatePlayer, GalnovoAction onConfirmSelected, MigrationService.MigrationType migType)
    {
        GameObject popup = CreatePopup("Migration_Popup", true);
        if (popup != null)
        {
            MigrationProfileSelection handler = popup.GetComponentInChildren<MigrationProfileSelection>();
            handler.mAlternatePlayer = alternatePlayer;
            handler.onChooseSelected += onConfirmSelected;
            handler.mMigrationType = migType;
        }
    }

    public void ShowMigrationConfirmationPopup(EvbeDor.Player playerData, LoginResponse loginResponse, MigrationService.MigrationType migType, GalnovoAction buttonAction1, GalnovoAction buttonAction2, bool autoClose)
    {
        // Opened above everything, with all data and both button actions forwarded to the
        // confirmation handler.
        GameObject popup = CreatePopup("Migration_Confirmation_Popup", true);
        if (popup != null)
        {
            MigrationProfileConfirmation handler = popup.GetComponentInChildren<MigrationProfileConfirmation>();
            handler.Init(playerData, loginResponse, migType, buttonAction1, buttonAction2, autoClose);
        }
    }

    public void ShowVideoPopup()
    {
        CreatePopup("VideoPopup");
    }

    public void ShowPolling(string label_text = "")
    {
        // label_text is applied only when the overlay is first created. Later calls keep the first
        // text, whatever they pass.
        if (m_pollingObject == null)
        {
            m_pollingObject = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "BH6Polling")) as GameObject;
            m_pollingObject.GetComponentInChildren<PollingHandler>().SetPollingText(label_text);
        }
        
        // The counter lets nested operations share one overlay. For example, two shows followed by
        // one hide leave the count at 1 and the overlay visible.
        m_showPollingCount++;
        
        if (m_showPollingCount > 0 && m_pollingObject.activeSelf == false)
        {
            m_pollingObject.SetActive(true);
        }
    }

    public void HidePolling()
    {
        // Decrements, then clamps. For example, with the count at 0 a hide gives -1, which is
        // reset to 0, and the overlay stays hidden.
        m_showPollingCount--;

        if (m_showPollingCount <= 0)
        {
            m_showPollingCount = 0;

            if (m_pollingObject != null && m_pollingObject.activeSelf == true)
            {
                m_pollingObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unlike the polling overlay, there is no counter here. Every call runs StartLoading again,
    /// even if the overlay is already visible.
    /// </summary>
    public void ShowSplashPolling()
    {
        if (m_splashpollingObject == null)
            m_splashpollingObject = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("Persistent", "BH6SplashPolling")) as GameObject;

        if (m_splashpollingObject.activeSelf == false)
            m_splashpollingObject.SetActive(true);

        m_splashpollingObject.GetComponentInChildren<SplashPolling>().StartLoading();
    }

    /// <summary>
    /// EndLoading runs only if the overlay was active. The object is destroyed either way, so the
    /// next ShowSplashPolling instantiates a new one.
    /// </summary>
    public void HideSplashPolling()
    {
        if (m_splashpollingObject != null)
        {
            if (m_splashpollingObject.activeSelf == true)
            {
                m_splashpollingObject.GetComponentInChildren<SplashPolling>().EndLoading();
                m_splashpollingObject.SetActive(false);
            }

            UnityEngine.GameObject.Destroy(m_splashpollingObject);
            m_splashpollingObject = null;
        }        
    }

    #region PopupStackOperation

    /// <summary>
    /// Pops the newest popup and undoes exactly what CreatePopup did for it: layer and depth each
    /// step back one, and the above-everything depth also steps back when the dictionary says the
    /// popup used that range. For example, with two ordinary popups open the counters read 13 and
    /// 7; closing one returns them to 12 and 6, so the next popup reuses layer 12.
    /// </summary>
    public void CloseTopestPopup(bool unloadResource = false)
    {
        if (m_popupStack != null && m_popupStack.Count > 0)
        {
            GameObject popupToDestroy = m_popupStack.Pop();

            bool aboveEverything;

            // The entry is removed so the dictionary holds only popups that are still stacked.
            if (m_aboveEverythingByPopup.ContainsKey(popupToDestroy))
            {
                aboveEverything = m_aboveEverythingByPopup[popupToDestroy];
                m_aboveEverythingByPopup.Remove(popupToDestroy);
            }
            else
            {
                aboveEverything = false;
            }
            
            // Counters move back even when the popped object was already destroyed some other
            // way, so they stay in step with the stack.
            m_currentDepth--;
            m_currentLayer--;

            if (aboveEverything)
            {
                m_currentAboveEveryThingDepth--;
            }

            if (popupToDestroy != null)
            {
                Object.Destroy(popupToDestroy);

                popupToDestroy = null;

                // Unloading is optional because it releases every unreferenced resource, not just
                // this popup's.
                if (unloadResource)
                {
                    Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
                }
            }

            // ShowingPopup is cleared once the stack is empty, even if the popped entry had
            // already been destroyed.
            if (m_popupStack.Count == 0)
                GameStatus.ShowingPopup = false;
        }
    }

    /// <summary>
    /// Applies the same per-popup rollback as CloseTopestPopup until the stack is empty. Here the
    /// counters step back for every entry, and unused assets are always unloaded once at the end.
    /// When counters and stack were consistent, they return to 11, 5 and 56.
    /// </summary>
    public void CloseAllPopups()
    {
        while (m_popupStack.Count > 0)
        {
            GameObject popupToDestroy = m_popupStack.Pop();

            bool aboveEverything;

            if (m_aboveEverythingByPopup.ContainsKey(popupToDestroy))
            {
                aboveEverything = m_aboveEverythingByPopup[popupToDestroy];
                m_aboveEverythingByPopup.Remove(popupToDestroy);
            }
            else
            {
                aboveEverything = false;
            }

            m_currentDepth--;
            m_currentLayer--;

            if (aboveEverything)
            {
                m_currentAboveEveryThingDepth--;
            }

            Object.Destroy(popupToDestroy);
        }

        Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
    }

    /// <summary>
    /// Returns null on an empty stack rather than letting Peek throw.
    /// </summary>
    public GameObject GetTopestPopup()
    {
		if (m_popupStack.Count == 0)
		{
			return null;
		}
		
        return m_popupStack.Peek();
    }

    public bool HasPopup()
    {
        if (m_popupStack != null && m_popupStack.Count > 0)
            return true;

        return false;
    }

    #endregion

    /// <summary>
    /// Instantiates the named prefab and, if it has a Camera, moves every child onto the current
    /// layer, so this camera renders only this popup and the cameras of other popups skip it. The
    /// true argument includes inactive children, so objects enabled later keep the right layer.
    /// Clearing only depth keeps what lower cameras drew visible underneath. For example, the first
    /// ordinary popup gets layer 11, depth 5 and masks 2048, and the counters then read 12 and 6.
    /// </summary>
    private GameObject CreatePopup(string popupName, bool aboveEverthing = false)
    {
        GameObject oPopup = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("Popup", popupName)) as GameObject;

        // Forced active because the GetComponentInChildren calls below skip inactive objects and
        // would otherwise find no camera.
        if (oPopup.activeSelf == false)
            oPopup.SetActive(true);

        Camera oPopupCam = oPopup.GetComponentInChildren<Camera>();
        UICamera oPopupUICam = oPopup.GetComponentInChildren<UICamera>();

        if (oPopupCam != null)
        {
            Transform[] children = oPopup.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in children)
            {
                child.gameObject.layer = m_currentLayer;
            }

            oPopupCam.cullingMask = (1 << m_currentLayer);
            oPopupCam.depth = aboveEverthing ? m_currentAboveEveryThingDepth : m_currentDepth;
            oPopupCam.clearFlags = CameraClearFlags.Depth;
        }

        if (oPopupUICam != null)
        {
            // Restricts NGUI input for this popup to its own layer, matching the culling mask.
            oPopupUICam.eventReceiverMask = (1 << m_currentLayer);
        }

        // The counters advance even when the prefab has no camera, so every stacked popup takes
        // one slot and closing can always step back by exactly one.
        m_currentLayer++;
        m_currentDepth++;
            
        if (aboveEverthing)
        {
            m_currentAboveEveryThingDepth++;
        }

        m_popupStack.Push(oPopup);
        // Dictionary.Add throws on a duplicate key. Each Instantiate returns a new object, so that
        // does not happen here.
        m_aboveEverythingByPopup.Add(oPopup, aboveEverthing);

        return oPopup;
    }

    /// <summary>
    /// Builds a UI layer from the UiLayers folder on a fixed GameLayer instead of the popup stack.
    /// The enum value serves as both the layer number and the camera depth, and the object is
    /// neither pushed nor recorded. Clear flags set to Nothing make this camera draw over the
    /// previous image without clearing colour or depth.
    /// </summary>
    private GameObject CreateUiLayerOnTargetLayer(string uilayerName, BH6Constants.GameLayer targetLayer)
    {
        GameObject uilayer = GameObject.Instantiate(Service.Get<AssetService>().LoadFromResource("UiLayers", uilayerName)) as GameObject;
        
        if (uilayer.activeSelf == false)
        {
            uilayer.SetActive(true);
        }
        
        Camera popupCam = uilayer.GetComponentInChildren<Camera>();
        UICamera popupUICam = uilayer.GetComponentInChildren<UICamera>();
        
        if (popupCam != null)
        {
            Transform[] children = uilayer.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in children)
            {
                child.gameObject.layer = (int)targetLayer;
            }
            
            popupCam.cullingMask = (1 << (int)targetLayer);
            popupCam.depth = (int)targetLayer;
            popupCam.clearFlags = CameraClearFlags.Nothing;
        }
        
        if (popupUICam != null)
        {
            popupUICam.eventReceiverMask = (1 << (int)targetLayer);
        }
        
        return uilayer;
    }    
}
#endregion
