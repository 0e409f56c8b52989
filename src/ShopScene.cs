/*
 * Runs the shop screen as a small state machine over four panels: the main item list, the diamond
 * (IAP) list, the bundle list and the hero power list. shopState records which panel shows and
 * whether the screen was opened straight into one list. Clicks arrive through static and service
 * events wired in OnEnable, and each panel switch sets m_buttonBlock, which a one-second coroutine
 * clears, so taps during a slide are ignored. Opening the diamond list always runs one chain:
 * reload store products behind a polling popup, wait for localized prices, rebuild the rows, then
 * slide the panel in. Purchase results come back through callbacks that grant currency or show
 * rewards and errors.
 */
using UnityEngine;
using JsonFx.Json;
using EvbeDor;
using UnityExtensions;
using System.Collections;
using System.Collections.Generic;

public class ShopScene : MonoBehaviour {
    public GameObject Shop;
    public GameObject ItemPanel;
    public GameObject IAPPanel;
    public GameObject BundlePanel;
    public GameObject HeroPowerPanel;

    [SerializeField]
    private GameObject BackButton;
    [SerializeField]
    private UILabel IAPTitleLabel;
    [SerializeField]
    private UILabel BundleTitleLabel;

    /// <summary>
    /// Badge for shop promotions; Awake hides it first and then sets it from IsPromotionActive, and
    /// the promotion expiry and availability events recompute it the same way.
    /// </summary>
    public GameObject m_newShopPromotionNotificationObject;
    /// <summary>
    /// Badge for event bundles; mirrors ShopService.m_eventBundleAvailable in Awake, in
    /// OnGetBundleDataResponse and after a bundle purchase succeeds.
    /// </summary>
    public GameObject m_newEventBundleNotificationObject;

    /// <summary>
    /// Read from PopupService in Awake. The Launch methods overwrite it with the IAPOnly,
    /// BundleOnly or InBattle states, and those states change what the back button and the purchase
    /// popups do.
    /// </summary>
    public ShopState shopState;
    [SerializeField]
    private UILabel m_iapButtonLabel;
    [SerializeField]
    private UILabel m_bundleButtonLabel;
    [SerializeField]
    private UILabel m_heroPowerButtonLabel;
    [SerializeField]
    private UILabel m_restoreEnergyButtonLabel;
    [SerializeField]
    private UILabel m_buyInventoryCapacityButtonLabel;
    [SerializeField]
    private UILabel m_buyFriendCapacityButtonLabel;
    [SerializeField]
    private UIDraggablePanel m_dragIAP;
    [SerializeField]
    private UIDraggablePanel m_dragBundle;
    [SerializeField]
    private UIDraggablePanel m_dragHeroPower;
    public GameObject m_background;
    public GameObject m_fred;
    [SerializeField]
    private GameObject m_paymentServiceButton;
    [SerializeField]
    private GameObject m_specifiedCommercialTransactionsActButton;
    /// <summary>
    /// Holds a non-local bundle between the server time request and GetTimeResponse, which reads it
    /// to call PurchaseBundle; both purchase callbacks set it back to null.
    /// </summary>
    private BundleObject m_tempBundleOjbect;
    private ShopService m_shop_service;
    public bool IsButtonBlock { get { return m_buttonBlock; } }

    /// <summary>
    /// Tab that the back button restores when the screen was opened by LaunchIAPOnly or
    /// LaunchBundleOnly; their optional parameter makes it QuestTab when none is given.
    /// </summary>
    private HUDHandler.HUDTabs m_prevTab;
    /// <summary>
    /// While true, OnShopItemClicked and OnShopBackButtonClicked return at once. It is cleared by
    /// ButtonBlockTimer one second after StartButtonBlockTimer, by UnblockButton when the product
    /// list fails to load, or directly on early-return paths.
    /// </summary>
    private bool m_buttonBlock;
      
    /// <summary>
    /// Each handler added here is removed in OnDisable with the same method. The events are static
    /// or live on services that outlast this object, so a handler left attached would go on being
    /// invoked on a disabled scene. The bundle tab's purchase event is routed to the info handler,
    /// so every bundle purchase goes through a confirmation popup first.
    /// </summary>
    void OnEnable() {
        ShopItemObject.OnShopItemObjectClicked += OnShopItemClicked;
        IAPItemObject.OnIAPItemObjectClicked += OnIAPItemClicked;
        BundleTab.OnBundleItemPurchaseButtonClicked += OnBundleItemInfoButtonclicked;
        IAPService.OnProductListLoadCompleted += SetupIAPPanel;
        IAPService.OnProductListLoadFailed += UnblockButton;
        IAPService.OnPurchaseDone += IAPPurchaseDone;
        IAPService.OnPurchaseCancelled += IAPPurchaseCancelled;
        ShopService.OnIAPListOpen += StartCheckIsDownloadingIAPData;
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
        // The promotion service is looked up once only to test that it exists; if it is missing,
        // none of the three promotion handlers are attached.
        ShopPromotionService shopPromotionService = EvbeDor.Service.Get<ShopPromotionService>();
        if (null != shopPromotionService) {
            Service.Get<ShopPromotionService>().PromotionExpiry += new GalnovoAction(onPromotionExpiry);
            Service.Get<ShopPromotionService>().PromotionAvailable += new GalnovoAction(onPromotionAvailable);
            Service.Get<ShopPromotionService>().PromotionRefresh += SetupIAPPanel;
        }
    }

    void OnDisable() {
        ShopItemObject.OnShopItemObjectClicked -= OnShopItemClicked;
        IAPItemObject.OnIAPItemObjectClicked -= OnIAPItemClicked;
        BundleTab.OnBundleItemPurchaseButtonClicked -= OnBundleItemInfoButtonclicked;
        IAPService.OnProductListLoadCompleted -= SetupIAPPanel;
        IAPService.OnProductListLoadFailed -= UnblockButton;
        IAPService.OnPurchaseDone -= IAPPurchaseDone;
        IAPService.OnPurchaseCancelled -= IAPPurchaseCancelled;
        ShopService.OnIAPListOpen -= StartCheckIsDownloadingIAPData;
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
        ShopPromotionService shopPromotionService = EvbeDor.Service.Get<ShopPromotionService>();
        if (null != shopPromotionService) {
            Service.Get<ShopPromotionService>().PromotionExpiry -= onPromotionExpiry;
            Service.Get<ShopPromotionService>().PromotionAvailable -= onPromotionAvailable;
            Service.Get<ShopPromotionService>().PromotionRefresh -= SetupIAPPanel;
        }
    }
    
    /// <summary>
    /// Chooses the starting panel from the state PopupService stored before this screen was
    /// created. Bundle data is requested in every state except InBattle, where the screen only
    /// offers diamonds. The badges are hidden first and then set from the current service flags at
    /// the end.
    /// </summary>
    void Awake() {
        AnalyticsManager.trackViewCount("SHOP_SCENE");

        m_newEventBundleNotificationObject.SetActive(false);
        m_newShopPromotionNotificationObject.SetActive(false);

        m_shop_service = Service.Get<ShopService>();

        shopState = Service.Get<PopupService>().m_shopState;
        if (shopState != ShopState.ShopStateInBattle) {
            // OnGetBundleDataResponse runs when this request finishes and sets the event bundle
            // badge again from the updated flag.
            m_shop_service.GetBundleData(OnGetBundleDataResponse);
        }

        D.Log("Starting Shop Scene");

        m_iapButtonLabel.SetLocalizedText("SHOP_MAIN_LIST_IAP");
        m_bundleButtonLabel.SetLocalizedText("SHOP_MAIN_LIST_BUNDLE");
        m_heroPowerButtonLabel.SetLocalizedText("SHOP_MAIN_LIST_HEROPOWER");
        m_restoreEnergyButtonLabel.SetLocalizedText("SHOP_MAIN_LIST_ENERGY");
        m_buyInventoryCapacityButtonLabel.SetLocalizedText("SHOP_MAIN_LIST_INVENTORY");
        m_buyFriendCapacityButtonLabel.SetLocalizedText("SHOP_MAIN_LIST_FRIEND");
        IAPTitleLabel.SetLocalizedText("SHOP_IAP_TITLE");
        BundleTitleLabel.SetLocalizedText("SHOP_BUNDLE_TITLE");

        // Fixes the IAP scroll view's clip rectangle and origin before any rows exist;
        // SetupIAPPanel then places rows relative to this origin, starting at y = 0 and going
        // down.
        m_dragIAP.gameObject.GetComponent<UIPanel>().clipRange = new Vector4(0f, -210f, 700f, 630f);
        m_dragIAP.transform.localPosition = new Vector3(0, 160, -10);

        m_paymentServiceButton.SetActive(false);
        m_specifiedCommercialTransactionsActButton.SetActive(false);

        // Exactly one panel starts active. The back button shows for every sub-list and hides on
        // the main list. Any other state, including IAPOnly, BundleOnly and InBattle, gets the
        // main layout here, because the Launch methods set their own panels after Awake.
        if (shopState == ShopState.ShopStateMain) {
            BackButton.SetActive(false);
            ItemPanel.SetActive(true);
            IAPPanel.SetActive(false);
            BundlePanel.SetActive(false);
            HeroPowerPanel.SetActive(false);
        } else if (shopState == ShopState.ShopStateIAP) {
            BackButton.SetActive(true);
            ItemPanel.SetActive(false);
            IAPPanel.SetActive(true);
            BundlePanel.SetActive(false);
            HeroPowerPanel.SetActive(false);
        } else if (shopState == ShopState.ShopStateBundle) {
            BackButton.SetActive(true);
            ItemPanel.SetActive(false);
            IAPPanel.SetActive(false);
            BundlePanel.SetActive(true);
            HeroPowerPanel.SetActive(false);
        } else if (shopState == ShopState.ShopStateHeroPower) {
            BackButton.SetActive(true);
            ItemPanel.SetActive(false);
            IAPPanel.SetActive(false);
            BundlePanel.SetActive(false);
            HeroPowerPanel.SetActive(true);
        } else {
            BackButton.SetActive(false);
            ItemPanel.SetActive(true);
            IAPPanel.SetActive(false);
            BundlePanel.SetActive(false);
            HeroPowerPanel.SetActive(false);
        }
        if (m_newEventBundleNotificationObject != null)
        {
            m_newEventBundleNotificationObject.SetActive(EvbeDor.Service.Get<ShopService>().m_eventBundleAvailable);
        }

        if(m_newShopPromotionNotificationObject != null) {
            m_newShopPromotionNotificationObject.SetActive(Service.Get<ShopPromotionService>().IsPromotionActive());
        }

    }

    /// <summary>
    /// Opens the screen straight into the diamond list and stores prevTab so the back button can
    /// return to it. The IAP panel turns on at once, but its rows are built later by
    /// CheckIsDownloadingIAPData. SwitchToIAPList then runs its IAPOnly branch, which also slides
    /// in the back button.
    /// </summary>
    public void LaunchIAPOnly(HUDHandler.HUDTabs prevTab= HUDHandler.HUDTabs.QuestTab) {
		AnalyticsManager.trackViewCount("DIAMOND_PAGE");

        shopState = ShopState.ShopStateIAPOnly;
        m_prevTab = prevTab;
        ItemPanel.SetActive(false);
        IAPPanel.SetActive(true);
        BundlePanel.SetActive(false);
        StartCoroutine("LaunchIAPOnlyCoroutine");
    }

    /// <summary>
    /// Shows a polling popup until the product load finishes, then hands off to
    /// CheckIsDownloadingIAPData to wait for prices and build the rows. Unsent purchase records
    /// held by IAPService are resent only after the list is ready, starting with the next one.
    /// </summary>
    IEnumerator LaunchIAPOnlyCoroutine() {
        D.Log("LaunchIAPOnlyCoroutine");
        Service.Get<IAPService>().ClearProductList();
        Service.Get<IAPService>().LoadProductList();

        Service.Get<PopupService>().ShowPolling(string.Empty);

        // Suspends the coroutine until the yield instruction from LoadProductListUntilDone
        // completes, so HidePolling runs only after the load ends.
        yield return Service.Get<IAPService>().LoadProductListUntilDone;

        Service.Get<PopupService>().HidePolling();
        StartCoroutine("CheckIsDownloadingIAPData");
        if (Service.Get<IAPService>().hasUnsentItems()) {
            Service.Get<IAPService>().sendNextInUnsent();
        }
    }

    /// <summary>
    /// Hides all three panels. The bundle panel appears only when CheckIsDownloadingEventBundleData
    /// finds bundles and calls SwitchToBundleList, which keeps the BundleOnly state so the back
    /// button still returns to m_prevTab. If the list is empty and no event bundle request is
    /// running, an error popup opens instead.
    /// </summary>
    public void LaunchBundleOnly(HUDHandler.HUDTabs prevTab = HUDHandler.HUDTabs.QuestTab) {
		AnalyticsManager.trackViewCount("BUNDLES_PAGE");

        shopState = ShopState.ShopStateBundleOnly;
        m_prevTab = prevTab; 
        ItemPanel.SetActive(false);
        IAPPanel.SetActive(false);
        BundlePanel.SetActive(false);
        if (EvbeDorUtilities.IsNetworkNotAvailable() || !GameUtility.CheckForDLC()) {
            if (Service.Get<ShopService>().BundleList.Count == 0 && !Service.Get<ShopService>().IsGettingEventBundleData) {
                Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors,
                   Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
                   (action) => { 
                       Service.Get<PopupService>().CloseTopestPopup(); 
                   }); 
            } else {
                StartCoroutine("CheckIsDownloadingEventBundleData");
            }
        }
    }

    /// <summary>
    /// Same product reload as LaunchIAPOnly, but it hides the background and sets InBattle, and
    /// m_prevTab is left unchanged. In this state the success popup's callback in IAPPurchaseDone
    /// closes one extra popup.
    /// </summary>
    public void launchInBattle() {
        m_background.SetActive(false);
		AnalyticsManager.trackViewCount("DIAMOND_PAGE");

        shopState = ShopState.ShopStateInBattle;
        ItemPanel.SetActive(false);
        IAPPanel.SetActive(true);
        BundlePanel.SetActive(false);
        StartCoroutine("launchInBattleCoroutine");
    }

    /// <summary>
    /// Same load, polling and unsent-resend chain as LaunchIAPOnlyCoroutine.
    /// </summary>
    IEnumerator launchInBattleCoroutine() {
        D.Log("launchInBattleCoroutine");
        Service.Get<IAPService>().ClearProductList();
        Service.Get<IAPService>().LoadProductList();

        Service.Get<PopupService>().ShowPolling(string.Empty);

        yield return Service.Get<IAPService>().LoadProductListUntilDone;

        Service.Get<PopupService>().HidePolling();
        StartCoroutine("CheckIsDownloadingIAPData");
        if (Service.Get<IAPService>().hasUnsentItems()) {
            Service.Get<IAPService>().sendNextInUnsent();
        }
    }

    /// <summary>
    /// Takes params so CheckIsDownloadingIAPData can call it with no arguments. The outgoing panel
    /// is passed 0 and the incoming one 0.25f. IAPOnly keeps its state so the back button still
    /// closes the popup. From any state other than IAP, Bundle and HeroPower, the main list slides
    /// out and the back button slides in. When already in IAP, only the button block runs and
    /// nothing moves.
    /// </summary>
    void SwitchToIAPList(params object[] objects) {
        m_buttonBlock = true;
        StartButtonBlockTimer();

        if (shopState == ShopState.ShopStateIAPOnly) {
            GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0);
            GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
            GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
        } else if (shopState == ShopState.ShopStateBundle) {
            GUIMenuSlideExtension.DoSlideOut(BundlePanel, 0);
            GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
			shopState = ShopState.ShopStateIAP;
        } else if (shopState == ShopState.ShopStateHeroPower) {
            GUIMenuSlideExtension.DoSlideOut(HeroPowerPanel, 0);
            GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
			shopState = ShopState.ShopStateIAP;
        } else if (shopState != ShopState.ShopStateIAP) {
            GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0);
            GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
            GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
			shopState = ShopState.ShopStateIAP;
        }
    }
    
    /// <summary>
    /// Sets launchLocation to "shop" on every call, even when the main list is already showing. Any
    /// active list has its scroll reset before it slides out, so it opens at its start position
    /// next time. All three lists and the back button are slid out whichever one was showing, and
    /// then the main list slides in.
    /// </summary>
    public void SwitchToMainList() {
        Service.Get<IAPService>().launchLocation = "shop";
        if (shopState != ShopState.ShopStateMain) {
            m_buttonBlock = true;
            StartButtonBlockTimer();

            if (IAPPanel.activeSelf) {
                m_dragIAP.ResetPosition();
            }

            if (BundlePanel.activeSelf) {
                m_dragBundle.ResetPosition();
            }

            if (HeroPowerPanel.activeSelf) {
                m_dragHeroPower.ResetPosition();
            }


            GUIMenuSlideExtension.DoSlideOut(BackButton, 0);
            GUIMenuSlideExtension.DoSlideOut(IAPPanel, 0);
            GUIMenuSlideExtension.DoSlideOut(BundlePanel, 0);
            GUIMenuSlideExtension.DoSlideOut(HeroPowerPanel, 0);
            GUIMenuSlideExtension.DoSlideIn(ItemPanel, 0.25f);
            shopState = ShopState.ShopStateMain;
        }
    }

    /// <summary>
    /// In BundleOnly the state is left as it is, so the back button closes the popup and restores
    /// m_prevTab instead of going to the main list.
    /// </summary>
    void SwitchToBundleList() {
        if (shopState != ShopState.ShopStateBundle || shopState == ShopState.ShopStateBundleOnly) {
            m_buttonBlock = true;
            StartButtonBlockTimer();

            GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0);
            GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
            GUIMenuSlideExtension.DoSlideIn(BundlePanel, 0.25f);
            if (shopState != ShopState.ShopStateBundleOnly) {
				shopState = ShopState.ShopStateBundle;
			}
        }
    }

    /// <summary>
    /// Runs only when hero power is not already showing. After the slide it asks the panel's
    /// HeroPowerPanel component to refresh its label each time the list opens.
    /// </summary>
    void SwitchToHeroPowerList() {
        if (shopState != ShopState.ShopStateHeroPower) {
            m_buttonBlock = true;
            StartButtonBlockTimer();

            GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0);
            GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
            GUIMenuSlideExtension.DoSlideIn(HeroPowerPanel, 0.25f);
            shopState = ShopState.ShopStateHeroPower;
            HeroPowerPanel.GetComponent<HeroPowerPanel>().RefreshLabel();
        }
    }

    public void StartButtonBlockTimer() {
        StartCoroutine("ButtonBlockTimer");
    }
    
    /// <summary>
    /// Several timers can run at once when switches come in quickly, and the first one to finish
    /// clears the flag. For example, switches at t = 0 s and t = 0.5 s unblock the buttons at t =
    /// 1.0 s.
    /// </summary>
    IEnumerator ButtonBlockTimer() {
        yield return new WaitForSeconds(1);
        m_buttonBlock = false;
    }

    /// <summary>
    /// Attached to IAPService.OnProductListLoadFailed. In the IAP button path the block is
    /// otherwise released only by the timer that SwitchToIAPList starts, which never runs if the
    /// load fails.
    /// </summary>
    void UnblockButton(object[] param) {
        m_buttonBlock = false;
    }

    /// <summary>
    /// param[0] is the ShopItemObjectType of the pressed button. The block is set before the
    /// switch. Each branch then clears it on an early return, starts the one-second timer, or
    /// leaves the timer to a later step: SwitchToIAPList for diamonds, SwitchToHeroPowerList for
    /// hero power.
    /// </summary>
    public void OnShopItemClicked(params object[] param) {
        if (m_buttonBlock) {
            return;
        }
        m_buttonBlock = true;
        
        ShopItemObjectType type = (ShopItemObjectType)param[0];

        switch(type) {
            case ShopItemObjectType.ShopButtonIAP:
                D.Log("DEBUG_SHOP: IAP button has been pressed");
                // Network and store availability are checked before any product request, and the
                // block is released so the player can tap again.
                if (EvbeDorUtilities.IsNetworkNotAvailable()) {
                    m_buttonBlock = false;
                    Service.Get<PopupService>().ShowNetworkUnAvailable(null);
                    return;
                }
                if (!AppstoreManager.CanMakePurchase()) {
                    m_buttonBlock = false;
                    Service.Get<PopupService>().ShowIAPUnavailable(null);
                    return;
                }

                StartCoroutine("launchShopCoroutine");
                break;
            case ShopItemObjectType.ShopButtonBundle:
                D.Log("DEBUG_SHOP: Bundle button has been pressed");
                if (!EvbeDorUtilities.IsNetworkNotAvailable() && GameUtility.CheckForDLC()) {
                    m_buttonBlock = false;
                    return;
                }
                else
                {
                    if (Service.Get<ShopService>().BundleList.Count == 0 && !Service.Get<ShopService>().IsGettingEventBundleData)
                    {
                        m_buttonBlock = false;
                        Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, 
                           Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
                           (action) => { 
                               Service.Get<PopupService>().CloseTopestPopup();
                           }); 
                    } else {
                        StartCoroutine("CheckIsDownloadingEventBundleData");
                    }
                }
				AnalyticsManager.trackViewCount("BUNDLES_PAGE");
                break;
            // The shop service runs the purchase flow for energy and both capacity upgrades; this
            // screen only blocks buttons for one second.
            case ShopItemObjectType.ShopButtonEnergy:
                D.Log("DEBUG_SHOP: Restore energy button has been pressed");
                m_shop_service.OnShopButtonEnergy(string.Empty);
                StartButtonBlockTimer();
                break;
            case ShopItemObjectType.ShopButtonHeroPower:
                D.Log("DEBUG_SHOP: Hero power button has been pressed");
                SwitchToHeroPowerList();
                break;
            case ShopItemObjectType.ShopButtonIncreaseUnitInventoryCapacity:
                D.Log("DEBUG_SHOP: Increase team capacity button has been pressed");
                m_shop_service.ShopButtonIncreaseUnitInventoryCapacity(string.Empty);
                StartButtonBlockTimer();
                break;
            case ShopItemObjectType.ShopButtonIncreaseFriendCapacity:
                D.Log("DEBUG_SHOP: Increase friend capacity button has been pressed " + GameUtility.GetGamePlayer().GetTotalUnitInventoryCapacityCap().ToString());
                m_shop_service.ShopButtonIncreaseFriendCapacity(string.Empty);
                StartButtonBlockTimer();
                break;
            default:
                D.Log("DEBUG_SHOP: Unknown button has been pressed");
                break;
        }
    }
    
    /// <summary>
    /// Same load chain as LaunchIAPOnlyCoroutine, reached from the main list, so SwitchToIAPList
    /// later slides the main list out and the back button in. The diamond page view is tracked only
    /// after the list is ready.
    /// </summary>
    IEnumerator launchShopCoroutine() {
        D.Log("launchShopCoroutine");
        Service.Get<IAPService>().ClearProductList();
        Service.Get<IAPService>().LoadProductList();

        Service.Get<PopupService>().ShowPolling(string.Empty);

        yield return Service.Get<IAPService>().LoadProductListUntilDone;

        Service.Get<PopupService>().HidePolling();
        StartCoroutine("CheckIsDownloadingIAPData");
        if (Service.Get<IAPService>().hasUnsentItems()) {
            Service.Get<IAPService>().sendNextInUnsent();
        }
        AnalyticsManager.trackViewCount("DIAMOND_PAGE");

    }

    /// <summary>
    /// The Android hardware back key goes through the same path as the on-screen back button, with
    /// a null sender.
    /// </summary>
    void OnAndroidBackButton() {
        OnShopBackButtonClicked(null);
    }

    /// <summary>
    /// Ignored while blocked. On the main list it returns to the quest view and closes the shop
    /// popup. On a sub-list it returns to the main list. In the IAPOnly or BundleOnly state it
    /// closes the popup and switches the HUD to m_prevTab. If an object named Gacha_Popup(Clone)
    /// exists, it also asks that object's GachaConfirmationPanel child to refresh.
    /// </summary>
    public void OnShopBackButtonClicked(GameObject param) {
        D.Log("DEBUG_SHOP: Back Button has been pressed " + shopState.ToString());
        if (m_buttonBlock) {
            return;
        }
        if (shopState == ShopState.ShopStateMain) {
            Service.Get<HUDService>().BackToQuest();
            Service.Get<PopupService>().CloseTopestPopup();
        } else if (shopState == ShopState.ShopStateIAP || shopState == ShopState.ShopStateBundle || shopState == ShopState.ShopStateHeroPower) {
            D.Log("Switching back to main list!");
            SwitchToMainList();
        } else if (shopState == ShopState.ShopStateIAPOnly || shopState == ShopState.ShopStateBundleOnly) {			
            Service.Get<PopupService>().CloseTopestPopup();
            Service.Get<HUDService>().ChangeTab(m_prevTab);

            GameObject gachaPopupObject = GameObject.Find("Gacha_Popup(Clone)");
            if (gachaPopupObject != null) {
                GachaConfirmationPanel gachaConfirmationPanel = gachaPopupObject.GetComponentInChildren<GachaConfirmationPanel>();
                if (gachaConfirmationPanel != null) {
                    gachaConfirmationPanel.RefreshPanel();
                }
            }
        }
    }

    /// <summary>
    /// param[0] is the store product ID, looked up in the player's appStoreItemDict. An ID that is
    /// not there is ignored with no popup. The polling popup shown before BuyProduct is hidden by
    /// IAPPurchaseDone or IAPPurchaseCancelled.
    /// </summary>
    void OnIAPItemClicked(object[] param) {
        
        if (EvbeDorUtilities.IsNetworkNotAvailable()) {
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }

        string appStoreItemId = (string)param[0];
        
        //   appStoreItemId がAppstoreListにあるか確認
        AppstoreItem appstoreItem = null;
        if (GameUtility.GetGamePlayer().appStoreItemDict.ContainsKey(appStoreItemId)) {
            appstoreItem = GameUtility.GetGamePlayer().appStoreItemDict[appStoreItemId];
        }

        if (appstoreItem != null) {
            D.Log("AttemptToPurchaseIAP");
            Service.Get<PopupService>().ShowPolling(string.Empty);
            Service.Get<IAPService>().BuyProduct(appstoreItem);
        }
    }

    /// <summary>
    /// Reached only from the confirmation popup's confirm callback. Local bundles are bought at
    /// once with time 0. Other bundles first fetch the server time, and the bundle waits in
    /// m_tempBundleOjbect until GetTimeResponse uses that time for the purchase.
    /// </summary>
    void OnBundleItemPurchaseButtonClicked(object[] param) {
        BundleObject bundleObject = (BundleObject) param [0];

        if (EvbeDorUtilities.IsNetworkNotAvailable()) {
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }
        if (bundleObject.Type == BundleType.BundleTypeLocal) {
            Service.Get<ShopService>().PurchaseBundle(bundleObject, 0, OnPurchaseBundleSuccess, OnPurchaseBundleFailure);
        } else {
            Service.Get<PopupService>().ShowPolling(string.Empty);
            m_tempBundleOjbect = bundleObject;
            Service.Get<ServerService>().GetTime(0, GetTimeResponse);
        }
    }

    /// <summary>
    /// Shows a confirmation popup for quantity 1 at PromoCost when the bundle is on promotion,
    /// judged against ShopService.m_bundleLastUpdateTime, and at Cost otherwise. The first callback
    /// only closes the popup. The second closes it and passes the same param array on to
    /// OnBundleItemPurchaseButtonClicked.
    /// </summary>
    void OnBundleItemInfoButtonclicked(object[] param) {
        
        if (EvbeDorUtilities.IsNetworkNotAvailable()) {
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }
        BundleObject bundleObject = (BundleObject) param [0];
        int cost = 0;
        if (bundleObject.IsOnPromotion(Service.Get<ShopService>().m_bundleLastUpdateTime)) {
            cost = bundleObject.PromoCost;
        } else {
            cost = bundleObject.Cost;
        }
        Service.Get<PopupService>().ShowShopConfirmationPopup(ShopConfirmationType.Bundle, 1, cost, Text.Get(bundleObject.Name, TextSubjectVerbAgreement.SINGULAR), (action) => {
            Service.Get<PopupService>().CloseTopestPopup();
        }, (action) => {
            Service.Get<PopupService>().CloseTopestPopup();
            OnBundleItemPurchaseButtonClicked(param);
        });
    }

    /// <summary>
    /// Shows the payment service text in a scrollable popup whose OK button only closes it.
    /// </summary>
    void OnPaymentServiceButtonClicked() {
        Service.Get<PopupService>().ShowScrollableTextPopup(Text.Get("PAYMENT_SERVICE_GALNOVO_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("PAYMENT_SERVICE_GALNOVO_BODY", TextSubjectVerbAgreement.SINGULAR), Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
           (action) => { 
               Service.Get<PopupService>().CloseTopestPopup();
           });
    }

    /// <summary>
    /// Shows the commercial transactions act text in the same kind of scrollable popup, closed by
    /// OK.
    /// </summary>
    void OnSpecifiedCommercialTransactionsActButtonClicked() {
        Service.Get<PopupService>().ShowScrollableTextPopup(Text.Get("SPECIFIED_COMMERCIAL_TRANSACTIONS_ACT_GALNOVO_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("SPECIFIED_COMMERCIAL_TRANSACTIONS_ACT_GALNOVO_BODY", TextSubjectVerbAgreement.SINGULAR), Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
           (action) => { 
               Service.Get<PopupService>().CloseTopestPopup();
           });
    }

    void ClosePopup() {
        Service.Get<PopupService>().CloseTopestPopup();
    }

    /// <summary>
    /// Hides the polling popup that OnIAPItemClicked opened, then shows a cancel notice with no
    /// title.
    /// </summary>
    private void IAPPurchaseCancelled(object[] param) {
        Service.Get<PopupService>().HidePolling();
		Service.Get<PopupService>().ShowGeneralPopup(string.Empty, Text.Get("POPUP_SHOP_PURCHASE_IAP_CANCEL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors,
           Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
           (action) => { 
               Service.Get<PopupService>().CloseTopestPopup();
           });

    }

    /// <summary>
    /// param[0] is the success flag. On success param[1] is the pack data, and on failure it is an
    /// error string that is only logged. The success popup's callback reloads the diamond list when
    /// that list is showing. In battle it closes one extra popup, so two popups close. Currency is
    /// added after the popup is requested, and the HUD is refreshed last.
    /// </summary>
    void IAPPurchaseDone(object[] param) {

        Service.Get<PopupService>().HidePolling();
        bool successful = (bool)param[0];

        if (successful) {
            MInAppPurchasePackData data = (MInAppPurchasePackData)param[1];

            // PromotionalAmount is the total the player receives and the number the success popup
            // shows.
            int coinsAmount = data.PromotionalAmount;

            GamePlayer gamePlayer = GameUtility.GetGamePlayer();
            gamePlayer.IsDirty = true;
      
            // Packs whose promotion ID is in the subscription promotion dictionary grant the whole
            // amount as free currency.
            if(data.PackPromotion != null && Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(data.PackPromotion.dpi)) {
                Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.IAPSubscription, coinsAmount, (action) => {
                    if (shopState == ShopState.ShopStateIAP || shopState == ShopState.ShopStateIAPOnly) {
                        StartCheckIsDownloadingIAPData(null);
                    }
                    if (shopState == ShopState.ShopStateInBattle) {
                        Service.Get<PopupService>().CloseTopestPopup();
                    }
                    Service.Get<PopupService>().CloseTopestPopup();
                });

                gamePlayer.AddPremiumCurrency(coinsAmount, EvbeDor.Player.PremiumCurrencyType.PremiumCurrencyTypeFree);
            } else {
                Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.IAP, coinsAmount, (action) => {
                    if (shopState == ShopState.ShopStateIAP || shopState == ShopState.ShopStateIAPOnly) {
                        StartCheckIsDownloadingIAPData(null);
                    }
                    if (shopState == ShopState.ShopStateInBattle) {
                        Service.Get<PopupService>().CloseTopestPopup();
                    }
                    Service.Get<PopupService>().CloseTopestPopup();
                });

                // Other packs split the grant: diamondAmount counts as paid and the rest as free.
                // For example, PromotionalAmount 120 with diamondAmount 100 gives 100 paid and 20
                // free. When the two are equal, the free grant is 0.
                gamePlayer.AddPremiumCurrency(data.diamondAmount, EvbeDor.Player.PremiumCurrencyType.PremiumCurrencyTypePaid);
                gamePlayer.AddPremiumCurrency(coinsAmount - data.diamondAmount, EvbeDor.Player.PremiumCurrencyType.PremiumCurrencyTypeFree);
            }

            Service.Get<HUDService>().RefreshHUD();
        } else {
            string error = (string)param[1];
            if (!string.IsNullOrEmpty(error)) {
                D.Log("IAP Purchase Error: " + error);
            }
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, 
               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
               (action) => { 
                   Service.Get<PopupService>().CloseTopestPopup();
               }); 
        }
    }

    /// <summary>
    /// param[0] is the purchased bundle. The badge here and the HUD shop-tab alert are both set
    /// from m_eventBundleAvailable, because the purchase can change which event bundles remain.
    /// Each content entry then becomes one CustomReward for the reward popup. The popup's OK
    /// callback calls CheckIsBundleListEmpty, which either rebuilds the bundle rows or returns to
    /// the main list.
    /// </summary>
    public void OnPurchaseBundleSuccess(object[] param) {
        BundleObject bundleObject = (BundleObject) param [0];
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();
        int cost = (bundleObject.IsOnPromotion(Service.Get<ShopService>().m_bundleLastUpdateTime) ? bundleObject.PromoCost : bundleObject.Cost);
        Service.Get<HUDService>().RefreshHUD();

        if (m_newEventBundleNotificationObject != null)
        {
            if (EvbeDor.Service.Get<ShopService>().m_eventBundleAvailable)
            {
                m_newEventBundleNotificationObject.SetActive(true);
            }
            else
            {
                m_newEventBundleNotificationObject.SetActive(false);
            }
        }
        Service.Get<HUDService>().EnableNewEventBundleObject(Service.Get<ShopService>().m_eventBundleAvailable, HUDHandler.ShopTabAlertType.BundleNotifier);

        List<KeyValuePair<string, string>> contentDict = bundleObject.GetBundleContentAsList();
        // The array has one slot per content entry, and count advances for every entry. An entry
        // with a key not listed below leaves its slot null rather than shifting later rewards.
        CustomReward[] rewards = new CustomReward[contentDict.Count];
        int count = 0;
        foreach (KeyValuePair<string, string> pair in contentDict) {
            // Plain keys parse their value as an integer amount, and each key maps to a fixed
            // first argument for CustomReward. int.Parse throws FormatException on a value that is
            // not a number.
            if (pair.Key.Equals("hero_power", System.StringComparison.Ordinal)) {
                rewards [count] = new CustomReward(5, int.Parse(pair.Value), null);
            } else if (pair.Key.Equals("inventory", System.StringComparison.Ordinal)) {
                rewards [count] = new CustomReward(8, int.Parse(pair.Value), null);
            } else if (pair.Key.Equals("energy", System.StringComparison.Ordinal)) {
                rewards [count] = new CustomReward(4, int.Parse(pair.Value), null);
            } else if (pair.Key.Equals("coins", System.StringComparison.Ordinal)) {
                rewards [count] = new CustomReward(3, int.Parse(pair.Value), null);
            } else if (pair.Key.Equals("social_currency", System.StringComparison.Ordinal)) {
                rewards [count] = new CustomReward(2, int.Parse(pair.Value), null);
            } else if (pair.Key.Equals("unit", System.StringComparison.Ordinal)) {
                // Unit and evolution material values have the form "id:count"; for example
                // "1203:2" gives item ID 1203 and count 2.
                string[] unitDetails = pair.Value.Split(':');
                uint itemID = uint.Parse(unitDetails [0]);
                int itemCount = int.Parse(unitDetails [1]);
                rewards [count] = new CustomReward(6, itemCount, new Unit(itemID));
            } else if (pair.Key.Equals("evo_material", System.StringComparison.Ordinal)) {
                string[] itemDetails = pair.Value.Split(':');
                uint itemID = uint.Parse(itemDetails [0]);
                int itemCount = int.Parse(itemDetails [1]);
                rewards [count] = new CustomReward(7, itemCount, new EvolutionItem(itemID));
            }

            ++count;
        }

        gamePlayer.IsDirty = true;

        Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR), rewards,
                   Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
                   (action) => {
                       CheckIsBundleListEmpty();
                   }, false);
        if (m_tempBundleOjbect != null) {
            m_tempBundleOjbect = null;
        }
    }

    /// <summary>
    /// param[0] is the bundle, and param[1] is unboxed as an int and then cast to the failure type.
    /// Expired items and other failures show a popup with a single OK. When there is not enough
    /// premium currency, the popup offers OK, which opens the diamond list if the store allows
    /// purchases, and No, which only closes it. m_tempBundleOjbect is cleared at the end in every
    /// case.
    /// </summary>
    public void OnPurchaseBundleFailure(object[] param) {
        BundleObject bundleObject = (BundleObject) param [0];

        ShopPurchaseFailureType failureType = (ShopPurchaseFailureType)(int)param[1];

        if (failureType == ShopPurchaseFailureType.ItemExpired) {
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_MESSAGE_EXPIRE", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, 
               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
               (action) => { 
                   Service.Get<PopupService>().CloseTopestPopup();
               }); 
        } else if (failureType == ShopPurchaseFailureType.NotEnoughPremiumCurrency) {
            GamePlayer gamePlayer = GameUtility.GetGamePlayer();
            int cost = bundleObject.Cost;
       
            // The message is built with string.Format from the player's current premium currency
            // total.
            string message = string.Format(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_MESSAGE_NOT_ENOUGH_PREMIUM_CURRENCY", gamePlayer.premium_currency_total), gamePlayer.premium_currency_total);
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), message, ErrorType.OtherErrors, 
               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
               (action) => {
                   Service.Get<PopupService>().CloseTopestPopup();
                   if (!AppstoreManager.CanMakePurchase()) {
                       Service.Get<PopupService>().ShowIAPUnavailable(null);
                       return;
                   }

                   StartCheckIsDownloadingIAPData(null);
               }, Text.Get("BUTTON_NO", TextSubjectVerbAgreement.SINGULAR), 
               (action) => {
                   Service.Get<PopupService>().CloseTopestPopup();
               }); 
        } else {
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), string.Empty, ErrorType.OtherErrors, 
               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
               (action) => {
                   Service.Get<PopupService>().CloseTopestPopup();
               }); 
        }
        if (m_tempBundleOjbect != null) {
            m_tempBundleOjbect = null;
        }
    }

    void SetupHeroPowerPanel(object[] param) {
    }

    /// <summary>
    /// Event-handler form of the rebuild, used by the product list completion, the promotion
    /// refresh and CheckIsDownloadingIAPData. It starts the coroutine as a task and does not wait
    /// for it to finish.
    /// </summary>
    private void SetupIAPPanel(object[] param) {
        this.StartTask(SetupIAPPanel());
    }

    /// <summary>
    /// Destroys the old rows, creates one row for each pack except type 3, waits 0.3 s, and then
    /// initializes and places each row. The second loop skips the same type-3 packs, so index walks
    /// iapItemList in step with the packs. A row is initialized from the store item when IAPService
    /// knows the product ID and from the pack data otherwise.
    /// </summary>
    IEnumerator SetupIAPPanel() {
        Transform IAPGrid = IAPPanel.transform.Find("Mid/ScrollPanel");

        foreach (Transform child in IAPGrid)
        {
            Destroy(child.gameObject);
        }

        //remove in the same frame
        yield return new WaitForEndOfFrame();

        float currentHeight = 0;
        List<GameObject> iapItemList = new List<GameObject>();
        foreach (MInAppPurchasePackData pack in Service.Get<IAPService>().IAPPackDataList)
        {
            if (pack.type == 3) { continue; }
            
            GameObject IAPItem = NGUITools.AddChild(IAPGrid.gameObject, Resources.Load("Shop/IAPItem") as GameObject);
            iapItemList.Add(IAPItem);
        }

        yield return new WaitForSeconds(0.3f);

        int index = 0;
        foreach (MInAppPurchasePackData pack in Service.Get<IAPService>().IAPPackDataList)
        {
            if (pack.type == 3) { continue; }
            GameObject IAPItem = iapItemList[index];

            index++;
            // Unity reports a destroyed GameObject as equal to null, so a row removed during the
            // wait is skipped while index still advances.
            if (IAPItem == null) { continue; }

            AppstoreItem item = Service.Get<IAPService>().getItemWithProductID(pack.productID);
            if (item != null) {
                IAPItem.GetComponent<IAPItemObject>().Init(item);
            } else {
                IAPItem.GetComponent<IAPItemObject>().Init(pack);
            }

            GameUtility.SetLayerRecursively(IAPItem, (BH6Constants.GameLayer)IAPItem.layer);
            IAPItem.transform.localPosition = new Vector3(0, currentHeight, 0);

            // Rows stack downward with a 20-unit gap. For example, row heights 100 and 120 place
            // the rows at y = 0 and y = -120, and the next one would go at y = -260.
            currentHeight -= NGUIMath.CalculateRelativeWidgetBounds(IAPItem.transform).size.y + 20f;
        }
        D.Log("Product List Load Complete");
    }

    /// <summary>
    /// Starts the bundle rebuild as its own coroutine and then yields one frame.
    /// </summary>
    IEnumerator RefreshBundlePanel() {
        StartCoroutine(SetupBundlePanel());
        //destroy および add は次フレームに
        yield return null;
    }

    /// <summary>
    /// Runs after the bundle reward popup is dismissed. An empty list shows an error whose OK
    /// returns to the main list; otherwise the bundle rows are rebuilt so the purchased bundle's
    /// row updates.
    /// </summary>
    void CheckIsBundleListEmpty() {
        if (Service.Get<ShopService>().IsBundleListEmpty()) {
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, 
               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
               (action) => { 
                   Service.Get<PopupService>().CloseTopestPopup();
                   SwitchToMainList();
               }); 

        } else {
            StartCoroutine("SetupBundlePanel");
        }
    }

    /// <summary>
    /// Loads unit thumbnails one at a time and waits frame by frame until each one reports loaded
    /// before requesting the next. A bundle with null Content yields nothing.
    /// </summary>
    private IEnumerator LoadUnitThumbnailsForBundlePopup(BundleObject bundleObject) {
        UnitAssetService unitAssetService = Service.Get<UnitAssetService>();

        if (bundleObject.ItemUnit != null) {
            List<uint> unitIDList = bundleObject.GetRewardUnitList();

            foreach (uint unitID in unitIDList) {
                StartCoroutine(unitAssetService.loadSingleUnitFlow(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB));

                while (!unitAssetService.isUnitLoaded(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same destroy-then-wait pattern as SetupIAPPanel, then adds one row per bundle. Rows
    /// stack downward with a 1-unit gap; for example, two rows of height 200 sit at y = 0 and y =
    /// -201. Thumbnail loading starts 0.1 s after the rows are placed.
    /// </summary>
    IEnumerator SetupBundlePanel() {
        Transform BundleGrid = BundlePanel.transform.Find("Mid/ScrollPanel");

        foreach (Transform child in BundleGrid)
        {
            Destroy(child.gameObject);
        }

        //remove in the same frame
        yield return new WaitForEndOfFrame();

        float currentHeight = 0;

        List<BundleObject> bundleList = Service.Get<ShopService>().BundleList;

        foreach (BundleObject bundleObject in bundleList)
        {
            GameObject BundleItem = NGUITools.AddChild(BundleGrid.gameObject, Resources.Load("Shop/BundleItem") as GameObject);
            BundleItem.transform.localPosition = new Vector3(0, currentHeight, 0);
            BundleItem.GetComponent<BundleTab>().Init(bundleObject);
            BundleItem.transform.localPosition = new Vector3(0, currentHeight, 0);
            currentHeight -= NGUIMath.CalculateRelativeWidgetBounds(BundleItem.transform).size.y + 1f;
        }

        yield return new WaitForSeconds(0.1f);
        StartCoroutine(LoadBundleUnitThumbnail());
    }

    /// <summary>
    /// Requests one unit thumbnail per frame across every bundle's units and does not wait for each
    /// load to finish, which spreads the requests over several frames.
    /// </summary>
    private IEnumerator LoadBundleUnitThumbnail() {
        UnitAssetService unitAssetService = Service.Get<UnitAssetService>();

        foreach(BundleObject bundleObject in Service.Get<ShopService>().BundleList) {
            
            foreach (BundleItemUnit item in bundleObject.ItemUnit) {
                StartCoroutine(unitAssetService.loadSingleUnitFlow((uint)item.UnitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB));

                yield return null;
            }
        }
    }

    /// <summary>
    /// Hides the polling popup from OnBundleItemPurchaseButtonClicked. It reads the JSON body with
    /// JsonFx into a dictionary and converts its "time" value to a long, which is passed to
    /// PurchaseBundle for the held bundle. If the body is null or has no time key, no purchase is
    /// attempted.
    /// </summary>
    void GetTimeResponse(object[] param) {
        Service.Get<PopupService>().HidePolling();
        HttpResponse response = param [0] as HttpResponse;
        object data = null;
        if (response.ResponseData != null) {
            Dictionary<string,object> userResult = JsonReader.Deserialize<Dictionary<string,object>>(response.ResponseData);
            userResult.TryGetValue("time", out data);
        }
        if (data != null) {
            long time = System.Convert.ToInt64(data);
            Service.Get<ShopService>().PurchaseBundle(m_tempBundleOjbect, time, OnPurchaseBundleSuccess, OnPurchaseBundleFailure);
        }
    }

    /// <summary>
    /// While an event bundle request is running, it shows a polling popup and checks again every
    /// 0.2 s. Once the request ends, an empty bundle list gets an error popup. Otherwise the bundle
    /// list slides in and its rows are built.
    /// </summary>
    IEnumerator CheckIsDownloadingEventBundleData()
    {
        if (Service.Get<ShopService>().IsGettingEventBundleData)
        {
            Service.Get<PopupService>().ShowPolling(string.Empty);
            while (Service.Get<ShopService>().IsGettingEventBundleData)
            {
                yield return new WaitForSeconds(0.2f);
            }
            Service.Get<PopupService>().HidePolling();
        }

        if (Service.Get<ShopService>().IsBundleListEmpty()) {
            m_buttonBlock = false;
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, 
               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
               (action) => { 
                   Service.Get<PopupService>().CloseTopestPopup();
               });
        
        } else {
            SwitchToBundleList();
            StartCoroutine("SetupBundlePanel");
        }
        yield return null;
    }

    /// <summary>
    /// The response parameter is ignored; the badge is set straight from the service's event bundle
    /// flag.
    /// </summary>
    void OnGetBundleDataResponse(object[] param)
    {
        if (m_newEventBundleNotificationObject != null)
         {
             if (EvbeDor.Service.Get<ShopService>().m_eventBundleAvailable)
             {
                 m_newEventBundleNotificationObject.SetActive(true);
             }
             else
             {
                 m_newEventBundleNotificationObject.SetActive(false);
             }
         }
    }
    /// <summary>
    /// Handles ShopService.OnIAPListOpen and is also called from the purchase popups. The network
    /// is checked first, so no polling popup opens while offline.
    /// </summary>
    void StartCheckIsDownloadingIAPData(object[] param)
    {
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }

        StartCoroutine("StartCheckIsDownloadingIAPDataCoroutine");
    }

    /// <summary>
    /// Same reload as launchShopCoroutine but without resending unsent purchases or tracking the
    /// view.
    /// </summary>
    IEnumerator StartCheckIsDownloadingIAPDataCoroutine() {
        D.Log("StartCheckIsDownloadingIAPDataCoroutine");
        Service.Get<IAPService>().ClearProductList();
        Service.Get<IAPService>().LoadProductList();

        Service.Get<PopupService>().ShowPolling(string.Empty);
       
        yield return Service.Get<IAPService>().LoadProductListUntilDone;

        Service.Get<PopupService>().HidePolling();
        StartCoroutine("CheckIsDownloadingIAPData");
    }

    /// <summary>
    /// Checks every 0.2 s until localized prices stop loading, then waits for the end of the frame.
    /// Only when prices loaded does it rebuild the rows and slide the list in. Otherwise the screen
    /// stays as it is and no popup is shown. The rebuild is started and not awaited, so the panel
    /// slides in before its rows appear about 0.3 s later.
    /// </summary>
    IEnumerator CheckIsDownloadingIAPData()
    {
        if (Service.Get<IAPService>().LocalizedPriceLoading)
        {
            while (Service.Get<IAPService>().LocalizedPriceLoading)
            {
                yield return new WaitForSeconds(0.2f);
            }
        }
        yield return new WaitForEndOfFrame();

        if (Service.Get<IAPService>().LocalizedPriceLoaded)
        {
            SetupIAPPanel(null);
            yield return new WaitForEndOfFrame();
            SwitchToIAPList();
        } else {
            m_buttonBlock = false;
        }
        yield return null;
    }

    /// <summary>
    /// Recomputes the badge from IsPromotionActive instead of simply hiding it, because another
    /// promotion may still be active.
    /// </summary>
    void onPromotionExpiry(object[] param) {
        if(m_newShopPromotionNotificationObject != null) {
            m_newShopPromotionNotificationObject.SetActive(Service.Get<ShopPromotionService>().IsPromotionActive());
        }
    }

    /// <summary>
    /// Recomputes the badge from IsPromotionActive in the same way when a promotion becomes
    /// available.
    /// </summary>
    void onPromotionAvailable(object[] param) {
        if(m_newShopPromotionNotificationObject != null) {
            m_newShopPromotionNotificationObject.SetActive(Service.Get<ShopPromotionService>().IsPromotionActive());
        }
    }
}
