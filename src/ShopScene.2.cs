/*
 * Runs the shop screen: a main list of shop actions plus three sub-panels (IAP, bundle, hero
 * power) that slide in and out over it, with clicks handed on to the shop, IAP and popup services.
 * Awake reads the starting state from PopupService and sets which panel is visible. OnEnable
 * subscribes handlers to static click and service events. IAP and bundle clicks start coroutines
 * that poll service flags until data is ready, rebuild the matching grid and only then switch
 * panels. Three fields are shared: shopState decides both the visible panel and what Back does,
 * m_buttonBlock debounces input, and m_tempBundleOjbect holds a bundle while the server time is
 * fetched.
 */
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class ShopScene : MonoBehaviour
{
	public GameObject Shop;

	public GameObject ItemPanel;

	public GameObject IAPPanel;

	public GameObject BundlePanel;

	public GameObject HeroPowerPanel;

	/// <summary>
	/// Hidden in Awake, then shown or hidden from ShopService.m_eventTriggeredBundleAvailable after
	/// bundle data arrives and after each bundle purchase.
	/// </summary>
	public GameObject NewEventTriggerBundleNotificationObject;

	/// <summary>
	/// Hidden only by launchInBattle; every other mode leaves it as the scene set it.
	/// </summary>
	public GameObject m_background;

	public GameObject m_fred;

	/// <summary>
	/// Hidden in the main-list states and slid in whenever a sub-panel opens from the main list.
	/// </summary>
	[SerializeField]
	private GameObject BackButton;

	[SerializeField]
	private UILabel IAPTitleLabel;

	[SerializeField]
	private UILabel BundleTitleLabel;

	/// <summary>
	/// Also picks the Back branch in OnShopBackButtonClicked, so every panel switch must update it
	/// together with the slides, or Back will act on the wrong panel.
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

	/// <summary>
	/// Scroll views are reset in SwitchToMainList before their panel slides out, so a sub-list
	/// reopens scrolled to its start.
	/// </summary>
	[SerializeField]
	private UIDraggablePanel m_dragIAP;

	[SerializeField]
	private UIDraggablePanel m_dragBundle;

	[SerializeField]
	private UIDraggablePanel m_dragHeroPower;

	/// <summary>
	/// Set just before the server time request for a timed bundle, read in GetTimeResponse, and
	/// cleared by both purchase callbacks.
	/// </summary>
	private BundleObject m_tempBundleOjbect;

	private ShopService m_shop_service;

	/// <summary>
	/// Only used when Back leaves ShopStateIAPOnly, to put the HUD back on the tab that opened the
	/// diamond page.
	/// </summary>
	private HUDHandler.HUDTabs m_prevTab;

	/// <summary>
	/// Debounce flag. Click and Back handlers ignore input while it is set. It is cleared by
	/// ButtonBlockTimer one second after a switch, by early exits in OnShopItemClicked, by
	/// UnblockButton when the product list fails, and by the failure paths of both download
	/// coroutines.
	/// </summary>
	private bool m_buttonBlock;

	/// <summary>
	/// The events are static, so a scene object left subscribed would keep getting calls after it
	/// is gone. OnDisable removes the same handlers. This works with fresh delegate objects because
	/// delegate equality compares target and method. The bundle purchase button is wired to the
	/// confirmation handler, not straight to the purchase.
	/// </summary>
	private void OnEnable()
	{
		ShopItemObject.OnShopItemObjectClicked += new GalnovoAction(OnShopItemClicked);
		IAPItemObject.OnIAPItemObjectClicked += new GalnovoAction(OnIAPItemClicked);
		BundleTab.OnBundleItemPurchaseButtonClicked += new GalnovoAction(OnBundleItemInfoButtonclicked);
		IAPService.OnProductListLoadCompleted += new GalnovoAction(SetupIAPPanel);
		IAPService.OnProductListLoadFailed += new GalnovoAction(UnblockButton);
		IAPService.OnPurchaseDone += new GalnovoAction(IAPPurchaseDone);
		IAPService.OnPurchaseCancelled += new GalnovoAction(IAPPurchaseCancelled);
		ShopService.OnIAPListOpen += new GalnovoAction(StartCheckIsDownloadingIAPData);
		ADUtilServiceManager.onAndroidBackClicked += new Action(OnAndroidBackButton);
	}

	private void OnDisable()
	{
		ShopItemObject.OnShopItemObjectClicked -= new GalnovoAction(OnShopItemClicked);
		IAPItemObject.OnIAPItemObjectClicked -= new GalnovoAction(OnIAPItemClicked);
		BundleTab.OnBundleItemPurchaseButtonClicked -= new GalnovoAction(OnBundleItemInfoButtonclicked);
		IAPService.OnProductListLoadCompleted -= new GalnovoAction(SetupIAPPanel);
		IAPService.OnProductListLoadFailed -= new GalnovoAction(UnblockButton);
		IAPService.OnPurchaseDone -= new GalnovoAction(IAPPurchaseDone);
		IAPService.OnPurchaseCancelled -= new GalnovoAction(IAPPurchaseCancelled);
		ShopService.OnIAPListOpen -= new GalnovoAction(StartCheckIsDownloadingIAPData);
		ADUtilServiceManager.onAndroidBackClicked -= new Action(OnAndroidBackButton);
	}

	/// <summary>
	/// Runs before any Launch call. A later LaunchIAPOnly or launchInBattle overrides the state and
	/// panels set here.
	/// </summary>
	private void Awake()
	{
		AnalyticsManager.trackViewCount("SHOP_SCENE");
		NewEventTriggerBundleNotificationObject.SetActive(false);
		m_shop_service = EvbeDor.Service.Get<ShopService>();
		shopState = EvbeDor.Service.Get<PopupService>().m_shopState;
		// In battle, no bundle data is fetched, so the notification object stays hidden.
		if (shopState != ShopState.ShopStateInBattle)
		{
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
		// ShopStateNone and any state not named here, including IAPOnly and InBattle, get the main
		// list with no Back button. Each named sub-panel state opens its panel directly with Back
		// shown.
		if (shopState == ShopState.ShopStateNone)
		{
			BackButton.SetActive(false);
			ItemPanel.SetActive(true);
			IAPPanel.SetActive(false);
			BundlePanel.SetActive(false);
			HeroPowerPanel.SetActive(false);
		}
		else if (shopState == ShopState.ShopStateIAP)
		{
			BackButton.SetActive(true);
			ItemPanel.SetActive(false);
			IAPPanel.SetActive(true);
			BundlePanel.SetActive(false);
			HeroPowerPanel.SetActive(false);
		}
		else if (shopState == ShopState.ShopStateBundle)
		{
			BackButton.SetActive(true);
			ItemPanel.SetActive(false);
			IAPPanel.SetActive(false);
			BundlePanel.SetActive(true);
			HeroPowerPanel.SetActive(false);
		}
		else if (shopState == ShopState.ShopStateHeroPower)
		{
			BackButton.SetActive(true);
			ItemPanel.SetActive(false);
			IAPPanel.SetActive(false);
			BundlePanel.SetActive(false);
			HeroPowerPanel.SetActive(true);
		}
		else
		{
			BackButton.SetActive(false);
			ItemPanel.SetActive(true);
			IAPPanel.SetActive(false);
			BundlePanel.SetActive(false);
			HeroPowerPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Opens the IAP panel straight away without the main list. shopState stays IAPOnly through
	/// SwitchToIAPList, so Back later closes the shop and returns to prevTab instead of showing the
	/// main list. The coroutine started here slides the panel in once prices load.
	/// </summary>
	public void LaunchIAPOnly(HUDHandler.HUDTabs prevTab = HUDHandler.HUDTabs.TabQuest)
	{
		AnalyticsManager.trackViewCount("DIAMOND_PAGE");
		shopState = ShopState.ShopStateIAPOnly;
		m_prevTab = prevTab;
		ItemPanel.SetActive(false);
		IAPPanel.SetActive(true);
		BundlePanel.SetActive(false);
		EvbeDor.Service.Get<IAPService>().LoadProductList();
		StartCoroutine("CheckIsDownloadingIAPData");
		// Only one pending store item is resent per open. The remaining ones wait for a later open
		// or IAP click.
		if (EvbeDor.Service.Get<IAPService>().hasUnsentItems())
		{
			EvbeDor.Service.Get<IAPService>().sendNextInUnsent();
		}
	}

	/// <summary>
	/// Same flow as LaunchIAPOnly, but with the background hidden and no tab to return to.
	/// SwitchToIAPList's last branch changes ShopStateInBattle to ShopStateIAP once the product
	/// list has loaded.
	/// </summary>
	public void launchInBattle()
	{
		m_background.SetActive(false);
		AnalyticsManager.trackViewCount("DIAMOND_PAGE");
		shopState = ShopState.ShopStateInBattle;
		ItemPanel.SetActive(false);
		IAPPanel.SetActive(true);
		BundlePanel.SetActive(false);
		EvbeDor.Service.Get<IAPService>().LoadProductList();
		StartCoroutine("CheckIsDownloadingIAPData");
		if (EvbeDor.Service.Get<IAPService>().hasUnsentItems())
		{
			EvbeDor.Service.Get<IAPService>().sendNextInUnsent();
		}
	}

	/// <summary>
	/// Takes params so that CheckIsDownloadingIAPData can call it with no arguments. The block
	/// timer starts in every case, including when the IAP list is already open and nothing slides.
	/// </summary>
	private void SwitchToIAPList(params object[] objects)
	{
		m_buttonBlock = true;
		StartButtonBlockTimer();
		// IAPOnly keeps its state so that Back still means "leave the shop". Bundle and hero power
		// swap panels directly, because the Back button is already visible there.
		if (shopState == ShopState.ShopStateIAPOnly)
		{
			GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
			GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
		}
		else if (shopState == ShopState.ShopStateBundle)
		{
			GUIMenuSlideExtension.DoSlideOut(BundlePanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
			shopState = ShopState.ShopStateIAP;
		}
		else if (shopState == ShopState.ShopStateHeroPower)
		{
			GUIMenuSlideExtension.DoSlideOut(HeroPowerPanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
			shopState = ShopState.ShopStateIAP;
		}
		else if (shopState != ShopState.ShopStateIAP)
		{
			GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
			GUIMenuSlideExtension.DoSlideIn(IAPPanel, 0.25f);
			shopState = ShopState.ShopStateIAP;
		}
	}

	/// <summary>
	/// Sets the IAP launch location even when nothing else happens. From ShopStateNone the main
	/// list is already showing, so the method returns without sliding or blocking.
	/// </summary>
	public void SwitchToMainList()
	{
		EvbeDor.Service.Get<IAPService>().launchLocation = "shop";
		if (shopState != ShopState.ShopStateNone)
		{
			m_buttonBlock = true;
			StartButtonBlockTimer();
			if (IAPPanel.activeSelf)
			{
				m_dragIAP.ResetPosition();
			}
			if (BundlePanel.activeSelf)
			{
				m_dragBundle.ResetPosition();
			}
			if (HeroPowerPanel.activeSelf)
			{
				m_dragHeroPower.ResetPosition();
			}
			// All panels slide out whether or not they are open, so the caller does not need to
			// know which sub-panel was showing.
			GUIMenuSlideExtension.DoSlideOut(BackButton, 0f);
			GUIMenuSlideExtension.DoSlideOut(IAPPanel, 0f);
			GUIMenuSlideExtension.DoSlideOut(BundlePanel, 0f);
			GUIMenuSlideExtension.DoSlideOut(HeroPowerPanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(ItemPanel, 0.25f);
			shopState = ShopState.ShopStateMain;
		}
	}

	/// <summary>
	/// The guard avoids a second slide-in and timer when the bundle list is already open.
	/// </summary>
	private void SwitchToBundleList()
	{
		if (shopState != ShopState.ShopStateBundle)
		{
			m_buttonBlock = true;
			StartButtonBlockTimer();
			GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
			GUIMenuSlideExtension.DoSlideIn(BundlePanel, 0.25f);
			shopState = ShopState.ShopStateBundle;
		}
	}

	private void SwitchToHeroPowerList()
	{
		if (shopState != ShopState.ShopStateHeroPower)
		{
			m_buttonBlock = true;
			StartButtonBlockTimer();
			GUIMenuSlideExtension.DoSlideOut(ItemPanel, 0f);
			GUIMenuSlideExtension.DoSlideIn(BackButton, 0.25f);
			GUIMenuSlideExtension.DoSlideIn(HeroPowerPanel, 0.25f);
			shopState = ShopState.ShopStateHeroPower;
			// Refreshed after the state change so the label reflects current values each time the
			// panel opens.
			HeroPowerPanel.GetComponent<HeroPowerPanel>().RefreshLabel();
		}
	}

	/// <summary>
	/// Started by name. Each call runs its own timer, so an older timer can clear a newer block
	/// early. Example: timer A starts at 0 s, a switch at 0.8 s sets the block and starts B, and A
	/// clears the block at 1 s.
	/// </summary>
	private void StartButtonBlockTimer()
	{
		StartCoroutine("ButtonBlockTimer");
	}

	private IEnumerator ButtonBlockTimer()
	{
		yield return new WaitForSeconds(1f);
		m_buttonBlock = false;
	}

	/// <summary>
	/// Handler for IAPService.OnProductListLoadFailed. Without it, an IAP click would stay blocked
	/// after a failed load until some other path cleared the flag.
	/// </summary>
	private void UnblockButton(object[] param)
	{
		m_buttonBlock = false;
	}

	/// <summary>
	/// param[0] is the boxed button type as an int. The block is set first. Each branch then either
	/// clears it on an early exit, starts the timer itself, or leaves it to a switch method or a
	/// download coroutine to clear.
	/// </summary>
	public void OnShopItemClicked(object[] param)
	{
		if (!m_buttonBlock)
		{
			m_buttonBlock = true;
			ShopItemObjectType shopItemObjectType = (ShopItemObjectType)(int)param[0];
			switch (shopItemObjectType)
			{
			case ShopItemObjectType.ShopButtonIAP:
				D.Log("DEBUG_SHOP: IAP button has been pressed");
				// On the success path the block stays set until SwitchToIAPList's timer, the
				// coroutine's failure branch or UnblockButton clears it.
				if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
				{
					m_buttonBlock = false;
					EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable();
				}
				else if (!AppstoreManager.CanMakePurchase())
				{
					m_buttonBlock = false;
					EvbeDor.Service.Get<PopupService>().ShowIAPUnavailable();
				}
				else
				{
					EvbeDor.Service.Get<IAPService>().LoadProductList();
					StartCoroutine("CheckIsDownloadingIAPData");
					if (EvbeDor.Service.Get<IAPService>().hasUnsentItems())
					{
						EvbeDor.Service.Get<IAPService>().sendNextInUnsent();
					}
					AnalyticsManager.trackViewCount("DIAMOND_PAGE");
				}
				break;
			case ShopItemObjectType.ShopButtonBundle:
				D.Log("DEBUG_SHOP: Bundle button has been pressed");
				// When the network is up and CheckForDLC returns true, the click is dropped: the
				// block is lifted and no bundle page or analytics view is recorded.
				if (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable() && GameUtility.CheckForDLC())
				{
					m_buttonBlock = false;
					return;
				}
				// An empty list counts as final only when no event bundle fetch is still running.
				// Otherwise the coroutine waits for the fetch and checks again.
				if (EvbeDor.Service.Get<ShopService>().BundleList.Count == 0 && !EvbeDor.Service.Get<ShopService>().IsGettingEventBundleData)
				{
					m_buttonBlock = false;
					PopupService popupService = EvbeDor.Service.Get<PopupService>();
					string okText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
					popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okText, delegate
					{
						EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
					});
				}
				else
				{
					StartCoroutine("CheckIsDownloadingEventBundleData");
				}
				AnalyticsManager.trackViewCount("BUNDLES_PAGE");
				break;
			case ShopItemObjectType.ShopButtonEnergy:
				D.Log("DEBUG_SHOP: Restore energy button has been pressed");
				// These three actions open no panel, so the block timer is started here to release
				// the buttons one second later.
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
				D.Log("DEBUG_SHOP: Increase friend capacity button has been pressed " + GameUtility.GetGamePlayer().GetTotalUnitInventoryCapacityCap());
				m_shop_service.ShopButtonIncreaseFriendCapacity(string.Empty);
				StartButtonBlockTimer();
				break;
			default:
				D.Log("DEBUG_SHOP: Unknown button has been pressed");
				break;
			}
		}
	}

	/// <summary>
	/// Android back goes through the same handler. The argument is unused there.
	/// </summary>
	private void OnAndroidBackButton()
	{
		OnShopBackButtonClicked(null);
	}

	/// <summary>
	/// Ignored while blocked, so Back cannot fire in the middle of a panel slide.
	/// </summary>
	public void OnShopBackButtonClicked(GameObject param)
	{
		D.Log("DEBUG_SHOP: Back Button has been pressed " + shopState);
		if (m_buttonBlock)
		{
			return;
		}
		// From the top-level list, Back leaves the shop: the HUD returns to quest and the shop
		// popup closes.
		if (shopState == ShopState.ShopStateNone || shopState == ShopState.ShopStateMain)
		{
			EvbeDor.Service.Get<HUDService>().BackToQuest();
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}
		else if (shopState == ShopState.ShopStateIAP || shopState == ShopState.ShopStateBundle || shopState == ShopState.ShopStateHeroPower)
		{
			D.Log("Switching back to main list!");
			SwitchToMainList();
		}
		else if (shopState == ShopState.ShopStateIAPOnly)
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			EvbeDor.Service.Get<HUDService>().ChangeTab(m_prevTab);
			// The lookup uses the name Unity gives an instantiated prefab copy, so renaming that
			// prefab stops the refresh. The refresh lets a gacha confirmation under the shop show
			// the new currency.
			GameObject gachaPopupObject = GameObject.Find("Gacha_Popup(Clone)");
			if (gachaPopupObject != null)
			{
				GachaConfirmationPanel gachaConfirmationPanel = gachaPopupObject.GetComponentInChildren<GachaConfirmationPanel>();
				if (gachaConfirmationPanel != null)
				{
					gachaConfirmationPanel.RefreshPanel();
				}
			}
		}
	}

	/// <summary>
	/// param[0] is the store product id. An id that IAPService does not know is ignored with no
	/// message. The polling overlay shown here is hidden by IAPPurchaseDone or
	/// IAPPurchaseCancelled.
	/// </summary>
	private void OnIAPItemClicked(object[] param)
	{
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable();
			return;
		}
		string appStoreItemId = (string)param[0];
		AppstoreItem itemWithProductID = EvbeDor.Service.Get<IAPService>().getItemWithProductID(appStoreItemId);
		if (itemWithProductID != null)
		{
			D.Log("AttemptToPurchaseIAP");
			EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
			EvbeDor.Service.Get<IAPService>().BuyProduct(itemWithProductID);
		}
	}

	/// <summary>
	/// Reached only from the confirm callback in OnBundleItemInfoButtonclicked. Type 0 bundles are
	/// bought at once with time 0 and without a network check. Other types first fetch the server
	/// time and are parked in m_tempBundleOjbect until GetTimeResponse.
	/// </summary>
	private void OnBundleItemPurchaseButtonClicked(object[] param)
	{
		BundleObject bundleObject = (BundleObject)param[0];
		if (bundleObject.Type != 0)
		{
			if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
			{
				EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable();
			}
			else
			{
				EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
				m_tempBundleOjbect = bundleObject;
				EvbeDor.Service.Get<EvbeDor.ServerService>().GetTime(0, GetTimeResponse);
			}
		}
		else
		{
			EvbeDor.Service.Get<ShopService>().PurchaseBundle(bundleObject, 0L, OnPurchaseBundleSuccess, OnPurchaseBundleFailure);
		}
	}

	/// <summary>
	/// param[0] is the bundle. The price shown depends on the promotion check against the shop's
	/// last update time. Example: Cost 100 and PromoCost 80 on promotion shows 80 for quantity 1.
	/// The second callback closes the popup and then runs the purchase with the same param.
	/// </summary>
	private void OnBundleItemInfoButtonclicked(object[] param)
	{
		BundleObject bundle = (BundleObject)param[0];
		int cost = 0;
		if (bundle.IsOnPromotion(EvbeDor.Service.Get<ShopService>().m_bundleLastUpdateTime))
		{
			cost = bundle.PromoCost;
		}
		else
		{
			cost = bundle.Cost;
		}
		EvbeDor.Service.Get<PopupService>().ShowShopConfirmationPopup(ShopConfirmationType.Bundle, 1, cost, Text.Get(bundle.Name, TextSubjectVerbAgreement.SINGULAR), delegate
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}, delegate
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			OnBundleItemPurchaseButtonClicked(param);
		});
	}

	/// <summary>
	/// Builds a unit id list from bundle content and loads thumbnails for each id in turn. Content
	/// is read as entries split on '|', and each entry is split on ':' into kind and id. Example:
	/// "unit:101:2|evo_material:7:1" adds unit 101, plus the unit that EvolutionItemTable links to
	/// material 7. Entries of any other kind add nothing.
	/// </summary>
	private IEnumerator LoadUnitThumbnailsForBundlePopup(BundleObject bundleObject)
	{
		UnitAssetService unitAssetService = EvbeDor.Service.Get<UnitAssetService>();
		List<uint> unitsToLoad = new List<uint>();
		if (bundleObject.Content.Contains("|"))
		{
			string[] contents = bundleObject.Content.Split('|');
			for (int j = 0; j < contents.Length; j++)
			{
				string[] contentData = contents[j].Split(':');
				if (contentData[0].Equals("unit"))
				{
					// contentData[1] has no ':' left after the first split, so the inner split
					// only returns it unchanged. Contains keeps each id once.
					if (!unitsToLoad.Contains(uint.Parse(contentData[1].Split(':')[0])))
					{
						unitsToLoad.Add(uint.Parse(contentData[1].Split(':')[0]));
					}
				}
				else if (contentData[0].Equals("evo_material"))
				{
					uint materialiD = uint.Parse(contentData[1].Split(':')[0]);
					EvolutionItemTable.EvolutionItem item = Singleton<EvolutionItemTable>.Instance.GetItem(materialiD);
					uint unitID = item.unitId;
					if (!unitsToLoad.Contains(unitID))
					{
						unitsToLoad.Add(unitID);
					}
				}
			}
		}
		else
		{
			string[] unitData = bundleObject.Content.Split(':');
			if (unitData[0].Equals("unit"))
			{
				unitsToLoad.Add(uint.Parse(unitData[1].Split(':')[0]));
			}
			else if (unitData[0].Equals("evo_material"))
			{
				uint materialiD = uint.Parse(unitData[1].Split(':')[0]);
				EvolutionItemTable.EvolutionItem item = Singleton<EvolutionItemTable>.Instance.GetItem(materialiD);
				uint unitID = item.unitId;
				if (!unitsToLoad.Contains(unitID))
				{
					unitsToLoad.Add(unitID);
				}
			}
		}
		// A bundle with an expiry time (not -1) also pulls in thumbnails for every other expiring
		// bundle in ShopService.BundleList.
		if (bundleObject.ExpiresTime != -1)
		{
			List<BundleObject> bundleList = EvbeDor.Service.Get<ShopService>().BundleList;
			foreach (BundleObject bundle in bundleList)
			{
				if (bundle.ExpiresTime != -1)
				{
					if (bundle.Content.Contains("|"))
					{
						string[] contentEntries = bundle.Content.Split('|');
						for (int i = 0; i < contentEntries.Length; i++)
						{
							string[] contentData = contentEntries[i].Split(':');
							if (contentData[0].Equals("unit"))
							{
								if (!unitsToLoad.Contains(uint.Parse(contentData[1].Split(':')[0])))
								{
									unitsToLoad.Add(uint.Parse(contentData[1].Split(':')[0]));
								}
							}
							else if (contentData[0].Equals("evo_material"))
							{
								uint materialiD2 = uint.Parse(contentData[1].Split(':')[0]);
								EvolutionItemTable.EvolutionItem item2 = Singleton<EvolutionItemTable>.Instance.GetItem(materialiD2);
								uint unitID2 = item2.unitId;
								if (!unitsToLoad.Contains(unitID2))
								{
									unitsToLoad.Add(unitID2);
								}
							}
						}
					}
					else
					{
						string[] unitData = bundle.Content.Split(':');
						if (unitData[0].Equals("unit"))
						{
							unitsToLoad.Add(uint.Parse(unitData[1].Split(':')[0]));
						}
						else if (unitData[0].Equals("evo_material"))
						{
							uint materialiD3 = uint.Parse(unitData[1].Split(':')[0]);
							EvolutionItemTable.EvolutionItem item2 = Singleton<EvolutionItemTable>.Instance.GetItem(materialiD3);
							uint unitID2 = item2.unitId;
							if (!unitsToLoad.Contains(unitID2))
							{
								unitsToLoad.Add(unitID2);
							}
						}
					}
				}
			}
		}
		// Each load finishes before the next one starts, so this coroutine ends only when all
		// thumbnails are loaded.
		foreach (uint unitId2 in unitsToLoad)
		{
			yield return StartCoroutine(unitAssetService.LoadUnitThumbnails(unitId2));
		}
	}

	private void ClosePopup()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
	}

	/// <summary>
	/// Hides the polling overlay from OnIAPItemClicked before showing the cancel notice, which has
	/// no title.
	/// </summary>
	private void IAPPurchaseCancelled(object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		PopupService popupService = EvbeDor.Service.Get<PopupService>();
		string okText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		popupService.ShowGeneralPopup(string.Empty, Text.Get("POPUP_SHOP_PURCHASE_IAP_CANCEL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okText, delegate
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		});
	}

	/// <summary>
	/// param[0] tells success or failure. On success param[1] is the IAPObject, and on failure it
	/// is an error string. On success the premium currency is added locally by the product amount,
	/// the player is flagged dirty and the HUD is refreshed before the success popup.
	/// </summary>
	private void IAPPurchaseDone(object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		bool successful = (bool)param[0];
		if (successful)
		{
			IAPObject iAPObject = (IAPObject)param[1];
			int amount = iAPObject.Amount;
			GamePlayer gamePlayer = GameUtility.GetGamePlayer();
			gamePlayer.premium_currency += amount;
			gamePlayer.IsDirty = true;
			EvbeDor.Service.Get<HUDService>().RefreshHUD();
			EvbeDor.Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.IAP, amount, delegate
			{
				// In battle, OK closes two popups: the success popup and the one beneath it.
				if (shopState == ShopState.ShopStateInBattle)
				{
					EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
				}
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});
		}
		else
		{
			string error = (string)param[1];
			if (!string.IsNullOrEmpty(error))
			{
				D.Log("IAP Purchase Error: " + error);
			}
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});
		}
	}

	/// <summary>
	/// param[0] is the bought bundle. Each content pair becomes one CustomReward with a fixed type
	/// code per key. The array is sized to the full list and the index advances for every pair, so
	/// a key not listed here leaves a null slot. Example: "unit" with value "101:2" gives unit 101,
	/// count 2.
	/// </summary>
	public void OnPurchaseBundleSuccess(object[] param)
	{
		BundleObject bundle = (BundleObject)param[0];
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		EvbeDor.Service.Get<HUDService>().RefreshHUD();
		if (NewEventTriggerBundleNotificationObject != null)
		{
			if (EvbeDor.Service.Get<ShopService>().m_eventTriggeredBundleAvailable)
			{
				NewEventTriggerBundleNotificationObject.SetActive(true);
			}
			else
			{
				NewEventTriggerBundleNotificationObject.SetActive(false);
			}
		}
		List<KeyValuePair<string, string>> bundleContentAsList = bundle.GetBundleContentAsList();
		CustomReward[] rewards = new CustomReward[bundleContentAsList.Count];
		int index = 0;
		foreach (KeyValuePair<string, string> item in bundleContentAsList)
		{
			if (item.Key.Equals("hero_power", StringComparison.Ordinal))
			{
				rewards[index] = new CustomReward(5, int.Parse(item.Value));
			}
			else if (item.Key.Equals("inventory", StringComparison.Ordinal))
			{
				rewards[index] = new CustomReward(8, int.Parse(item.Value));
			}
			else if (item.Key.Equals("energy", StringComparison.Ordinal))
			{
				rewards[index] = new CustomReward(4, int.Parse(item.Value));
			}
			else if (item.Key.Equals("coins", StringComparison.Ordinal))
			{
				rewards[index] = new CustomReward(3, int.Parse(item.Value));
			}
			else if (item.Key.Equals("social_currency", StringComparison.Ordinal))
			{
				rewards[index] = new CustomReward(2, int.Parse(item.Value));
			}
			else if (item.Key.Equals("unit", StringComparison.Ordinal))
			{
				string[] unitData = item.Value.Split(':');
				uint unitId = uint.Parse(unitData[0]);
				int unitCount = int.Parse(unitData[1]);
				rewards[index] = new CustomReward(6, unitCount, new Unit(unitId));
			}
			else if (item.Key.Equals("evo_material", StringComparison.Ordinal))
			{
				string[] materialData = item.Value.Split(':');
				uint materialId = uint.Parse(materialData[0]);
				int evolutionMaterialCount = int.Parse(materialData[1]);
				rewards[index] = new CustomReward(7, evolutionMaterialCount, new EvolutionItem(materialId));
			}
			index++;
		}
		gamePlayer.IsDirty = true;
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR), rewards, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate
		{
			// After the reward popup, the bundle list is checked again, since a purchase can
			// remove bundles. The panel is then rebuilt or the shop returns to the main list.
			CheckIsBundleListEmpty();
		});
		if (m_tempBundleOjbect != null)
		{
			m_tempBundleOjbect = null;
		}
	}

	/// <summary>
	/// param[1] carries the failure type as a boxed int. Each branch shows its own popup, and the
	/// parked bundle is cleared in every case.
	/// </summary>
	public void OnPurchaseBundleFailure(object[] param)
	{
		ShopPurchaseFailureType shopPurchaseFailureType = (ShopPurchaseFailureType)(int)param[1];
		if (shopPurchaseFailureType == ShopPurchaseFailureType.ItemExpired)
		{
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_MESSAGE_EXPIRE", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});
		}
		else if (shopPurchaseFailureType == ShopPurchaseFailureType.NotEnoughPremiumCurrency)
		{
			GamePlayer gamePlayer = GameUtility.GetGamePlayer();
			// The message is formatted with the player's current premium currency balance.
			string message = string.Format(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_MESSAGE_NOT_ENOUGH_PREMIUM_CURRENCY", gamePlayer.premium_currency), gamePlayer.premium_currency);
			PopupService popupService = EvbeDor.Service.Get<PopupService>();
			string noText = Text.Get("BUTTON_NO", TextSubjectVerbAgreement.SINGULAR);
			popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), message, ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
				// Choosing OK leads toward buying currency: the IAP list opens if the store allows
				// purchases, or the unavailable notice shows.
				if (!AppstoreManager.CanMakePurchase())
				{
					EvbeDor.Service.Get<PopupService>().ShowIAPUnavailable();
				}
				else
				{
					StartCheckIsDownloadingIAPData(null);
				}
			}, noText, delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});
		}
		else
		{
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_BUNDLE_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), string.Empty, ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});
		}
		if (m_tempBundleOjbect != null)
		{
			m_tempBundleOjbect = null;
		}
	}

	private void SetupHeroPowerPanel(object[] param)
	{
	}

	/// <summary>
	/// Event handler for OnProductListLoadCompleted. CheckIsDownloadingIAPData also calls it, so
	/// one load can rebuild the grid twice.
	/// </summary>
	private void SetupIAPPanel(object[] param)
	{
		this.StartTask(SetupIAPPanel());
	}

	/// <summary>
	/// Old items are destroyed first. Unity removes destroyed objects only after the current
	/// frame's update, so the wait lets Reposition see only the new items. Each product prefers the
	/// store item, which carries the store's own data, and falls back to the IAPObject when the
	/// store does not know the id.
	/// </summary>
	private IEnumerator SetupIAPPanel()
	{
		Transform IAPGrid = IAPPanel.transform.Find("Mid/ScrollPanel/Grid");
		foreach (Transform child in IAPGrid)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		yield return new WaitForEndOfFrame();
		List<IAPObject> IAPObjectList = EvbeDor.Service.Get<IAPService>().IAPObjectList;
		foreach (IAPObject iapObject in IAPObjectList)
		{
			GameObject iapItem = NGUITools.AddChild(IAPGrid.gameObject, Resources.Load("Shop/IAPItem") as GameObject);
			AppstoreItem itemWithProductID = EvbeDor.Service.Get<IAPService>().getItemWithProductID(iapObject.ProductID);
			if (itemWithProductID != null)
			{
				iapItem.GetComponent<IAPItemObject>().Init(itemWithProductID);
			}
			else
			{
				iapItem.GetComponent<IAPItemObject>().Init(iapObject);
			}
			GameUtility.SetLayerRecursively(iapItem, (BH6Constants.GameLayer)iapItem.layer);
		}
		IAPGrid.GetComponent<UIGrid>().Reposition();
		D.Log("Product List Load Complete");
	}

	/// <summary>
	/// Thumbnails are loaded before the tabs are built, so each BundleTab.Init can find its images.
	/// One tab is added per frame to spread the build cost. The enclosing UITable and scroll view
	/// are then refreshed once all tabs exist.
	/// </summary>
	private IEnumerator SetupBundlePanel()
	{
		Transform BundleGrid = BundlePanel.transform.Find("Mid/ScrollPanel/Grid");
		yield return StartCoroutine(LoadBundleUnitThumbnail());
		foreach (Transform child in BundleGrid)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		yield return new WaitForEndOfFrame();
		List<BundleObject> BundleObjectList = EvbeDor.Service.Get<ShopService>().BundleList;
		float timeCounter = 0f;
		foreach (BundleObject obj in BundleObjectList)
		{
			GameObject bundleItem = BundleGrid.gameObject.AddChildPrefab("BundleItem");
			bundleItem.GetComponent<BundleTab>().Init(obj);
			GameUtility.SetLayerRecursively(bundleItem, (BH6Constants.GameLayer)bundleItem.layer);
			yield return new WaitForEndOfFrame();
			timeCounter += Time.deltaTime;
		}
		NGUITools.FindInParents<UITable>(BundleGrid).repositionNow = true;
		NGUITools.FindInParents<UIDraggablePanel>(BundleGrid).UpdateScrollbars();
		D.Log("Product List Load Complete");
		yield return null;
	}

	/// <summary>
	/// Starts SetupBundlePanel without waiting for it, so this coroutine ends before the panel is
	/// built.
	/// </summary>
	private IEnumerator RefreshBundlePanel()
	{
		StartCoroutine(SetupBundlePanel());
		yield return null;
	}

	/// <summary>
	/// Same content parsing as LoadUnitThumbnailsForBundlePopup, applied to every bundle in the
	/// list. The ids are loaded one after another.
	/// </summary>
	private IEnumerator LoadBundleUnitThumbnail()
	{
		UnitAssetService unitAssetService = EvbeDor.Service.Get<UnitAssetService>();
		List<uint> unitsToLoad = new List<uint>();
		List<BundleObject> BundleObjectList = EvbeDor.Service.Get<ShopService>().BundleList;
		foreach (BundleObject bundle in BundleObjectList)
		{
			if (bundle.Content.Contains("|"))
			{
				string[] contentEntries = bundle.Content.Split('|');
				for (int i = 0; i < contentEntries.Length; i++)
				{
					string[] contentData = contentEntries[i].Split(':');
					if (contentData[0].Equals("unit"))
					{
						if (!unitsToLoad.Contains(uint.Parse(contentData[1].Split(':')[0])))
						{
							unitsToLoad.Add(uint.Parse(contentData[1].Split(':')[0]));
						}
					}
					else if (contentData[0].Equals("evo_material"))
					{
						uint materialiD = uint.Parse(contentData[1].Split(':')[0]);
						EvolutionItemTable.EvolutionItem item = Singleton<EvolutionItemTable>.Instance.GetItem(materialiD);
						uint unitID = item.unitId;
						if (!unitsToLoad.Contains(unitID))
						{
							unitsToLoad.Add(unitID);
						}
					}
				}
			}
			else
			{
				string[] unitData = bundle.Content.Split(':');
				if (unitData[0].Equals("unit"))
				{
					unitsToLoad.Add(uint.Parse(unitData[1].Split(':')[0]));
				}
				else if (unitData[0].Equals("evo_material"))
				{
					uint materialiD = uint.Parse(unitData[1].Split(':')[0]);
					EvolutionItemTable.EvolutionItem item = Singleton<EvolutionItemTable>.Instance.GetItem(materialiD);
					uint unitID = item.unitId;
					if (!unitsToLoad.Contains(unitID))
					{
						unitsToLoad.Add(unitID);
					}
				}
			}
		}
		foreach (uint unitId in unitsToLoad)
		{
			yield return StartCoroutine(unitAssetService.LoadUnitThumbnails(unitId));
		}
	}

	/// <summary>
	/// An empty list shows the no-bundle popup, and its OK returns to the main list. Otherwise the
	/// bundle grid is rebuilt.
	/// </summary>
	private void CheckIsBundleListEmpty()
	{
		PopupService popupService;
		if (EvbeDor.Service.Get<ShopService>().IsBundleListEmpty())
		{
			popupService = EvbeDor.Service.Get<PopupService>();
			string okText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okText, delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
				SwitchToMainList();
			});
		}
		else
		{
			StartCoroutine("SetupBundlePanel");
		}
	}

	/// <summary>
	/// Hides the polling overlay from the bundle purchase. The response is read as a JSON object,
	/// and Convert.ToInt64 accepts whatever numeric type the reader returns for "time". With no
	/// data or no "time" key, no purchase is sent and m_tempBundleOjbect keeps its bundle.
	/// </summary>
	private void GetTimeResponse(object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		EvbeDor.HttpResponse httpResponse = param[0] as EvbeDor.HttpResponse;
		object value = null;
		if (httpResponse.ResponseData != null)
		{
			Dictionary<string, object> userResult = JsonReader.Deserialize<Dictionary<string, object>>(httpResponse.ResponseData);
			userResult.TryGetValue("time", out value);
		}
		if (value != null)
		{
			long time = Convert.ToInt64(value);
			EvbeDor.Service.Get<ShopService>().PurchaseBundle(m_tempBundleOjbect, time, OnPurchaseBundleSuccess, OnPurchaseBundleFailure);
		}
	}

	/// <summary>
	/// Polls every 0.2 s behind a polling overlay while an event bundle fetch runs, then decides on
	/// the final list. Example: a fetch lasting 0.5 s ends the wait at the third check, at about
	/// 0.6 s.
	/// </summary>
	private IEnumerator CheckIsDownloadingEventBundleData()
	{
		if (EvbeDor.Service.Get<ShopService>().IsGettingEventBundleData)
		{
			EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
			while (EvbeDor.Service.Get<ShopService>().IsGettingEventBundleData)
			{
				yield return new WaitForSeconds(0.2f);
			}
			EvbeDor.Service.Get<PopupService>().HidePolling();
		}
		if (EvbeDor.Service.Get<ShopService>().IsBundleListEmpty())
		{
			m_buttonBlock = false;
			PopupService popupService = EvbeDor.Service.Get<PopupService>();
			string okText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_NO_BUNDLE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okText, delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});
		}
		else
		{
			// The grid build runs alongside the slide-in. SwitchToBundleList's timer then clears
			// the block set by the click.
			StartCoroutine("SetupBundlePanel");
			SwitchToBundleList();
		}
		yield return null;
	}

	/// <summary>
	/// Callback for the bundle data request made in Awake. The null check covers a response that
	/// arrives after the object is gone.
	/// </summary>
	private void OnGetBundleDataResponse(object[] param)
	{
		if (NewEventTriggerBundleNotificationObject != null)
		{
			if (EvbeDor.Service.Get<ShopService>().m_eventTriggeredBundleAvailable)
			{
				NewEventTriggerBundleNotificationObject.SetActive(true);
			}
			else
			{
				NewEventTriggerBundleNotificationObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Handler for ShopService.OnIAPListOpen and for the not-enough-currency OK path. When offline
	/// it shows only the network popup and does not change m_buttonBlock.
	/// </summary>
	private void StartCheckIsDownloadingIAPData(object[] param)
	{
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable();
		}
		else
		{
			EvbeDor.Service.Get<IAPService>().LoadProductList();
			StartCoroutine("CheckIsDownloadingIAPData");
		}
	}

	/// <summary>
	/// Waits in 0.2 s steps until localized prices stop loading, then one more frame. When prices
	/// loaded, the grid is built and the panel slides in a frame later. Otherwise the block from
	/// the IAP click is released so the buttons work again.
	/// </summary>
	private IEnumerator CheckIsDownloadingIAPData()
	{
		if (EvbeDor.Service.Get<IAPService>().LocalizedPriceLoading)
		{
			while (EvbeDor.Service.Get<IAPService>().LocalizedPriceLoading)
			{
				yield return new WaitForSeconds(0.2f);
			}
		}
		yield return new WaitForEndOfFrame();
		if (EvbeDor.Service.Get<IAPService>().LocalizedPriceLoaded)
		{
			SetupIAPPanel(null);
			yield return new WaitForEndOfFrame();
			SwitchToIAPList();
		}
		else
		{
			m_buttonBlock = false;
		}
		yield return null;
	}
}
