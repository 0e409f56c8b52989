/*
 * Loads the in-app purchase catalogue from the game server, asks the app store for localized
 * prices, and routes store purchase callbacks. onPackagesReceived fills the shared
 * m_IAPDataResponse with sorted packs and promotions. LoadProductList needs that data before it
 * turns packs into AppstoreItems for GetLocalizedProductList, whose prices land in the player's
 * appStoreItemDict. The m_IAPDataRequesting, m_LoadingProductList and m_localizedPriceLoading
 * flags tie the network request, the polling coroutines and the store callbacks together. Purchase
 * results go either to the cash bundle handlers, which track state in the player's
 * "productID:version" keyed collections, or to the static events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using JsonFx.Json;

/// <summary>
/// Where a pack data request came from; GetInAppPurchaseData stores it in m_IAPDataRequestLocation.
/// </summary>
public enum IAPDataRequestLocation
{
	IAPDataRequestLocationStartScene,
	IAPDataRequestLocationDailyService,
	IAPDataRequestLocationIAPService
}

public class IAPService : CSingleton
{
	/// <summary>
	/// A cash bundle version rejected this many times counts as fully rejected and is no longer
	/// offered by GetLatestCashBundle.
	/// </summary>
	private const int m_maxCashBundleRejectCount = 2;

	/// <summary>
	/// Set to true once OnProductPriceListLoaded finishes, and never reset in this class.
	/// </summary>
	private bool m_localizedPriceLoaded = false;
	/// <summary>
	/// True while GetLocalizedProductList waits; the two store price callbacks clear it to end that
	/// coroutine.
	/// </summary>
	private bool m_localizedPriceLoading = false;

	private IAPDataRequestLocation m_IAPDataRequestLocation = IAPDataRequestLocation.IAPDataRequestLocationStartScene;
	/// <summary>
	/// Guards against overlapping server requests; onPackagesReceived clears it first, which also
	/// releases PollDataRequestFlag.
	/// </summary>
	private bool m_IAPDataRequesting = false;
	/// <summary>
	/// Polled every frame by LoadProductListDone; cleared when items are handed to the store or
	/// when the package request fails.
	/// </summary>
	private bool m_LoadingProductList = false;
	/// <summary>
	/// Null until the first successful package response; each later success replaces it with a new
	/// object.
	/// </summary>
	private InAppPurchaseDataResponse m_IAPDataResponse;

	/// <summary>
	/// Cleared whenever OnCashBundlePurchaseDone runs, on success and on failure.
	/// </summary>
	public MInAppPurchasePackData m_currentCashBundlePurchase = null;
	public string launchLocation = string.Empty;	// for analytics

	public static event GalnovoAction OnPurchaseDone;
	public static event GalnovoAction OnPurchaseCancelled;
	public static event GalnovoAction OnProductListLoadCompleted;
	public static event GalnovoAction OnProductListLoadFailed;

	/// <summary>
	/// Returns the live list reference, so callers see the priority sort and promotion assignments
	/// made in onPackagesReceived.
	/// </summary>
	public List<MInAppPurchasePackData> IAPPackDataList{ get {return this.m_IAPDataResponse.packs;} }
	public Dictionary<string,PrismPromotion> SalePromoList
	{
		get
		{
			if (this.m_IAPDataResponse != null)
				return m_IAPDataResponse.sale_promos;

			return null;
		}
	}
	public Dictionary<string,StarterPackPromotion> FirstTimePromoList
	{
		get
		{
			if (this.m_IAPDataResponse != null)
				return m_IAPDataResponse.first_time_promos;

			return null;
		}
	}
	public bool LocalizedPriceLoading{ get{ return m_localizedPriceLoading; } }
	public bool LocalizedPriceLoaded{ get{ return m_localizedPriceLoaded; } }
	
	// first time promo trigger when user do a purchase
	public bool FirstTimePromo
	{
		get
		{
			return Service.Get<ShopPromotionService>().IsStarterPackActive();
		}
	}
	
	void Awake()
	{
	}
	
	void OnEnable ()
	{
		// Every store callback subscribed here is removed in OnDisable, so re-enabling the
		// component does not attach a handler twice.
		AppstoreManager.marketPurchaseReadyToUse += this.OnProductPriceListLoaded;
		AppstoreManager.marketNotAvailable += this.OnProductPriceListNotLoaded;
		AppstoreManager.marketPurchaseDidSucceed += this.OnPurchaseSucceed;
		AppstoreManager.marketPurchaseDidFail += this.OnPurchaseFail;
		AppstoreManager.marketPurchaseCancelled += this.OnPurchaseCancel;
	}
	
	void OnDisable ()
	{
		AppstoreManager.marketPurchaseReadyToUse -= this.OnProductPriceListLoaded;
		AppstoreManager.marketNotAvailable -= this.OnProductPriceListNotLoaded;
		AppstoreManager.marketPurchaseDidSucceed -= this.OnPurchaseSucceed;
		AppstoreManager.marketPurchaseDidFail -= this.OnPurchaseFail;
		AppstoreManager.marketPurchaseCancelled -= this.OnPurchaseCancel;
	}
	
	/// <summary>
	/// True when at least one of packs, first-time promos or sale promos is non-empty; a response
	/// with all three empty counts as missing. All three collections must be non-null once a
	/// response exists.
	/// </summary>
	public bool DoIAPDataExists()
	{
		if(m_IAPDataResponse == null)
			return false;

		bool dataSuccessStatusPacks = m_IAPDataResponse.packs.Count > 0;
		bool dataSuccessStatusFirstTimePromos = m_IAPDataResponse.first_time_promos.Count > 0;
		bool dataSuccessStatusSalePromos = m_IAPDataResponse.sale_promos.Count > 0;

		if (!dataSuccessStatusPacks && !dataSuccessStatusFirstTimePromos && !dataSuccessStatusSalePromos)
			return false;

		return true;
	}

	/// <summary>
	/// Checks every 0.2 seconds until the in-flight request finishes, then re-enters
	/// LoadProductList, which now finds data or issues a new request.
	/// </summary>
	public IEnumerator PollDataRequestFlag()
	{
		while(m_IAPDataRequesting)
			yield return new WaitForSeconds(0.2f);
		
		LoadProductList();
	}

	/// <summary>
	/// Yields one frame at a time until LoadProductList or a failed package response clears
	/// m_LoadingProductList.
	/// </summary>
	private IEnumerator LoadProductListDone()
	{
		while (this.m_LoadingProductList)
			yield return null;
	}
	/// <summary>
	/// Wraps the wait in a Task so callers can yield on it until the product list load has
	/// finished.
	/// </summary>
	public Coroutine LoadProductListUntilDone { get { return Task.Create(this.LoadProductListDone()).UntilDone; } }

	/// <summary>
	/// Empties the collections but keeps the response object, so DoIAPDataExists then reports no
	/// data and the next LoadProductList fetches again.
	/// </summary>
	public void ClearProductList()
	{
		if (m_IAPDataResponse != null)
		{
			m_IAPDataResponse.packs.Clear();
			m_IAPDataResponse.sale_promos.Clear();
			m_IAPDataResponse.first_time_promos.Clear();
		}
	}

	/// <summary>
	/// Without data it either polls an in-flight request or starts one and calls itself. Once a
	/// request is running, that repeated call sees m_IAPDataRequesting set and switches to polling.
	/// With data it builds one consumable AppstoreItem per pack and hands them to the store.
	/// </summary>
	public void LoadProductList()
	{
		m_LoadingProductList = true;

		if (!DoIAPDataExists())
		{
			if(m_IAPDataRequesting)
			{
				// Started by name so onPackagesReceived can stop it by name with StopCoroutine
				// when the request fails.
				StartCoroutine("PollDataRequestFlag");
				return;
			}
			else
			{
				switch (m_IAPDataRequestLocation)
				{
				case IAPDataRequestLocation.IAPDataRequestLocationStartScene:
					break;
				case IAPDataRequestLocation.IAPDataRequestLocationDailyService:
					break;
				case IAPDataRequestLocation.IAPDataRequestLocationIAPService:
					break;
				}

				GetInAppPurchaseData(IAPDataRequestLocation.IAPDataRequestLocationIAPService);
				LoadProductList();
			}
			return;
		}

		List<AppstoreItem> items = new List<AppstoreItem>();

		foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
		{
			// Quantity is fixed at 1. The pack ID doubles as the numeric ID and the item ID
			// string, and the server price is passed as text.
			AppstoreItem item = new AppstoreItem
			(
				pack.ID, 
				1, 
				pack.productID, 
				pack.ID.ToString(), 
				pack.price.ToString(),
				Consumable.kConsumable 
			);

			items.Add(item);
		}

		// The coroutine runs on, but the loading flag is cleared right away, so
		// LoadProductListUntilDone does not wait for localized prices.
		StartCoroutine("GetLocalizedProductList", items);
		this.m_LoadingProductList = false;
	}
	
	/// <summary>
	/// Shows the polling popup and asks the store for prices. It then yields until
	/// OnProductPriceListLoaded or OnProductPriceListNotLoaded sets m_localizedPriceLoading to
	/// false; both also hide the popup.
	/// </summary>
	public IEnumerator GetLocalizedProductList(List<AppstoreItem> items)
	{
		m_localizedPriceLoading = true;

		Service.Get<PopupService>().ShowPolling(string.Empty);
		AppstoreManager.LoadProductList(items);

		while(m_localizedPriceLoading)
			yield return null;
	}
	
	/// <summary>
	/// Looks up the item cached by OnProductPriceListLoaded; returns null when the product has no
	/// localized entry yet.
	/// </summary>
	public AppstoreItem getItemWithProductID(String productId)
	{
		AppstoreItem item;
		GameUtility.GetGamePlayer().appStoreItemDict.TryGetValue(productId, out item);
		return item;
	}
	
	public void BuyProduct(AppstoreItem item)
	{
		AppstoreManager.BuyProduct(item);
	}
	
	public bool hasUnsentItems()
	{
		return AppstoreManager.hasUnsentItems();
	}
	
	public void sendNextInUnsent()
	{
		AppstoreManager.sendNextInUnsent();
	}

	/// <summary>
	/// Linear search by store product ID; returns the first match in priority order, or null.
	/// </summary>
	public MInAppPurchasePackData GetIAPPackData(string productID)
	{
		foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
		{
			if(pack.productID == productID)
				return pack;
		}
		
		return null;
	}
	
	/* IAP COMMUNICATION SYSTEM */
	
	private void OnProductPriceListLoaded(string localizedPriceListJson)
	{
		D.Log(localizedPriceListJson);

		string warnMsg = string.Empty;

		if (string.IsNullOrEmpty(localizedPriceListJson))
		{
			warnMsg += "localizedPriceListJson is null or empty\n";
		}

		if (this.m_IAPDataResponse == null)
        {
			warnMsg += "m_IAPDataResponse is null\n";
		}

		if (this.m_IAPDataResponse.packs == null)
        {
            warnMsg += "m_IAPDataResponse.packs is null\n";
		}

		Dictionary<string, string>[] priceListDic = JsonReader.Deserialize<Dictionary<string, string>[]>(localizedPriceListJson);

		if (priceListDic == null)
        {
			warnMsg += "priceListDic is null\n";
		}

		GamePlayer gamePlayer = GameUtility.GetGamePlayer();

		if (gamePlayer == null)
        {
			warnMsg += "gamePlayer is null\n";
        }
		if (gamePlayer.appStoreItemDict == null)
        {
			warnMsg += "gamePlayer.appStoreItemDict is null\n";
        }

        // Any collected warning skips the whole price update, but the flags are still reset and
        // the completion event still fires below.
        if (!string.IsNullOrEmpty(warnMsg))
        {
			D.Error (warnMsg);
        }
        else
        {
			if(gamePlayer.appStoreItemDict == null)
            {
				warnMsg += "gamePlayer.appStoreItemDict is null\n";
			}

            if (!string.IsNullOrEmpty(warnMsg))
            {
				D.Error(warnMsg);
			}
			else
			{
				foreach (Dictionary<string, string> priceListDicEntry in priceListDic)
				{
					if (priceListDicEntry==null)
					{
						D.Warn("Invalid priceListDic's entry.");
						continue;
					}

					AppstoreItem appStoreItem = new AppstoreItem();

					if (appStoreItem == null)
                    {
						D.Error("AppstoreItem object allocation failed.");
						continue;
					}

					try
					{
						// Copies the pack ID onto the item when a pack has the same product ID; an
						// entry with no matching pack keeps the item's default ID.
						foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
						{
							if (pack==null)
							{
								D.Warn("pack is null.");
								continue;
							}

							if (pack.productID.Equals(priceListDicEntry["productIdentifier"]))
							{
								appStoreItem.ID = pack.ID;
								appStoreItem.itemId = pack.ID.ToString();
								break;
							}
						}

						// All these keys are required. A missing key throws KeyNotFoundException,
						// and the catch below skips storing that item, while earlier fields stay
						// set on the discarded object.
						appStoreItem.productId = priceListDicEntry["productIdentifier"];
						appStoreItem.localizedTitle = priceListDicEntry["localizedTitle"];
						appStoreItem.localizedDescription = priceListDicEntry["localizedDescription"];
						appStoreItem.localizedPriceString = priceListDicEntry["localizedPrice"];
						appStoreItem.locale = priceListDicEntry["localeCode"];
						appStoreItem.currency = priceListDicEntry["currencyCode"];
						appStoreItem.price = Convert.ToSingle(priceListDicEntry["price"]);

						// consumable is optional; when absent the item keeps its default value.
						if(priceListDicEntry.ContainsKey("consumable"))
							appStoreItem.consumable = Convert.ToInt32(priceListDicEntry["consumable"]);

						// Insert-or-replace, so a product returned again overwrites its earlier
						// localized data rather than throwing on a duplicate key.
						if (gamePlayer.appStoreItemDict.ContainsKey(appStoreItem.productId)){
							gamePlayer.appStoreItemDict[appStoreItem.productId] = appStoreItem;
						}else{
							gamePlayer.appStoreItemDict.Add(appStoreItem.productId, appStoreItem );
						}
						gamePlayer.IsDirty = true;
						
					}
					catch (KeyNotFoundException)
					{
						D.Warn("App store did not return package details");
					}

					D.Log(appStoreItem.ToString());
				}
			}
		}

        if (!string.IsNullOrEmpty(warnMsg))
        {
			D.Error (warnMsg);
		}
		
		GameUtility.GetGamePlayer().IsDirty = true;

		Service.Get<PopupService>().HidePolling();

		// Clearing m_localizedPriceLoading here ends the wait loop in GetLocalizedProductList on
		// its next frame.
		m_localizedPriceLoaded = true;
		m_localizedPriceLoading = false;
		
		if(OnProductListLoadCompleted != null)
			OnProductListLoadCompleted();
	}// void OnProductPriceListLoaded()

	private void OnProductPriceListNotLoaded2()
	{
		Service.Get<PopupService>().ShowGeneralPopup(
			Text.Get("POPUP_APPSTORE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR),
			Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
			ErrorType.OtherErrors,
			Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			delegate (object[] action){
				Service.Get<PopupService>().CloseTopestPopup(false);
			},
			string.Empty);

		if (OnProductListLoadFailed != null)
			OnProductListLoadFailed();
	}

	/// <summary>
	/// Store reported no market: it ends the price wait, shows an OK-only error popup and raises
	/// OnProductListLoadFailed.
	/// </summary>
	private void OnProductPriceListNotLoaded()
	{
		Service.Get<PopupService>().HidePolling();
		m_localizedPriceLoading = false;

		Service.Get<PopupService>().ShowGeneralPopup(
			Text.Get("POPUP_APPSTORE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR),
			Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
ErrorType.OtherErrors,
Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
delegate (object[] action){
Service.Get<PopupService>().CloseTopestPopup(false);
},
string.Empty);

		if (OnProductListLoadFailed != null)
			OnProductListLoadFailed();
	}

	/// <summary>
	/// Finds the purchased pack and marks the player as paid. It routes the result to cash bundle
	/// handling or OnPurchaseDone, records subscription or starter pack state, then sends
	/// analytics. It throws IAPException when no pack matches the product.
	/// </summary>
	void OnPurchaseSucceed(AppstoreItem item)
	{
		AppstoreItem appstoreItem = null;
		// Reads the item cached by OnProductPriceListLoaded; its currency, locale and price feed
		// trackPayment at the end.
		if (GameUtility.GetGamePlayer().appStoreItemDict.ContainsKey(item.productId))
		{
			appstoreItem = GameUtility.GetGamePlayer().appStoreItemDict[item.productId];
		}
				
		bool packFound = false;
		int promotionalAmount = 0;
		bool starterPack = false;
		double starterPackStartTime = 0;
		MInAppPurchasePackData purchasePack = null;
		foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
		{
			if( appstoreItem.productId.Equals( pack.productID ) )
			{
				packFound = true;
				purchasePack = pack;
				promotionalAmount = pack.PromotionalAmount;
				//set analytics resource after tracking payment
				GameUtility.GetGamePlayer().paidUser = true;

				CyteraBridge.setMoPubKeywords(Service.Get<QuestService>().GetLastPlayedLevel().NodeId, Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);
				// Internal-purchase packs are cash bundles and get the reward popup path; every
				// other pack type is announced through OnPurchaseDone.
				if(pack.type == (int)CASH_BUNDLE_PACK_TYPE.INTERNAL_PURCHASE)
				{
					OnCashBundlePurchaseDone(new object[]{true, pack});
				}
				else
				{
					if(OnPurchaseDone != null)
						OnPurchaseDone(true, pack);
				}
						
				//add premiumn content purchased
				if(Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.Count > 0 )
				{
					if(pack.PackPromotion != null)
					{
						//pending subscription acknowledgement
						if(Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(pack.PackPromotion.dpi))
						{
							GamePlayer gamePlayer = GameUtility.GetGamePlayer();
							// Any existing entry for this promotion ID is removed first so Add
							// cannot throw on a duplicate key.
							if(gamePlayer.pending_subscription_purchases.ContainsKey(pack.PackPromotion._id))
							{
								int key = pack.PackPromotion._id;
								gamePlayer.pending_subscription_purchases.Remove(key);
							}
							gamePlayer.pending_subscription_purchases.Add(pack.PackPromotion._id, pack.PackPromotion.dpi);
							
							if(Service.Get<ShopPromotionService>().PromotionRefresh != null)
								Service.Get<ShopPromotionService>().PromotionRefresh();
							
							// Leaves the pack loop early; packFound and purchasePack are already
							// set, so analytics below still run.
							break;
						}
						else if(Service.Get<ShopPromotionService>().GetPromotionType() == ShopPromotionService.PrismPromotionType.STARTER_PACK)
						{
							// The start time is read before SetStarterPackPurchased, so analytics
							// get the value in place at purchase time.
							starterPackStartTime = GameUtility.GetGamePlayer().starter_pack_start_time;
							Service.Get<ShopPromotionService>().SetStarterPackPurchased();
							starterPack = true;
						}
					}
				}
				break;
			}
		}// foreach

		if( purchasePack != null )
		{
			double endTime = 0;
			if(starterPack){	// starter pack
				// The duration is scaled by 60*60; a duration of 24 adds 86400 to the start time.
				endTime = starterPackStartTime + ((StarterPackPromotion)purchasePack.PackPromotion).getPromotionDuration()*60*60;
			}
			else if(purchasePack.PackPromotion != null
			        && purchasePack.PackPromotion.GetType().Equals(typeof(PrismPromotion)))
			{
				starterPackStartTime = ((PrismPromotion)purchasePack.PackPromotion).getStartTime();
				endTime =  ((PrismPromotion)purchasePack.PackPromotion).getEndTime();
			}

			//track earn resources
			AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.PURCHASE_PRISMS, EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY,
			                                     EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.PAID,
			                                     promotionalAmount,
			                                     true, purchasePack.diamondAmount, starterPack ? 1 : 0,purchasePack.productID,
			                                     (long)starterPackStartTime, (long)endTime,
			                                     EvbeDor.Analytics.TrackingConstants.INBOX_TYPE.DEFAULT);
		}
				
		// purchasePack is null exactly when packFound is false, so the resource-earning analytics
		// above were skipped before this throw.
		if(packFound == false)
		{
			throw new IAPException("Invalid Item");
		}

		AnalyticsManager.trackPayment(
			appstoreItem.currency,
			appstoreItem.locale,
			appstoreItem.price,
			appstoreItem.productId,
			promotionalAmount,
			launchLocation
			);
	}

	/// <summary>
	/// Hides the polling popup and reports the error for each pack with the failed product ID.
	/// There is no break, so every matching pack raises its notification.
	/// </summary>
	void OnPurchaseFail(string error, AppstoreItem item)
	{
		Service.Get<PopupService>().HidePolling();
		foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
		{
			if( item.productId.Equals( pack.productID ) )
			{
				if(pack.type == (int)CASH_BUNDLE_PACK_TYPE.INTERNAL_PURCHASE)
				{
					OnCashBundlePurchaseDone(new object[]{false, error});
				}
				else
				{
					if(OnPurchaseDone != null)
						OnPurchaseDone(false, error);
				}
			}
		}
	}
	
	/// <summary>
	/// Sends cash bundle cancels to OnCashBundlePurchaseCancelled and raises OnPurchaseCancelled
	/// for any other matching pack type, once per matching pack.
	/// </summary>
	void OnPurchaseCancel(AppstoreItem item)
	{
		foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
		{
			if( item.productId.Equals( pack.productID ) )
			{
				if(pack.type == (int)CASH_BUNDLE_PACK_TYPE.INTERNAL_PURCHASE){
					OnCashBundlePurchaseCancelled(pack);
				}
				else{
					if(OnPurchaseCancelled != null)
						OnPurchaseCancelled();
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing without a network or while a request is in flight; the location of a second
	/// call is then dropped.
	/// </summary>
	public void GetInAppPurchaseData(IAPDataRequestLocation location)
	{
		if (EvbeDorUtilities.IsNetworkNotAvailable())
			return;

		if(!m_IAPDataRequesting)
		{
			m_IAPDataRequesting = true;
			m_IAPDataRequestLocation = location;
			Service.Get<ServerService>().GetIAPPackages( (int)CoroutineTypes.NONQUEUED_COROUTINE, new GalnovoAction(onPackagesReceived) );
		}
	}

	/// <summary>
	/// Clears the request flag first so a waiting PollDataRequestFlag can continue. On success it
	/// rebuilds m_IAPDataResponse from the JSON and attaches promotions to packs. On failure it
	/// stops polling, ends the product list wait and reports the failure.
	/// </summary>
	void onPackagesReceived(object[] param)
	{
		m_IAPDataRequesting = false;

		HttpResponse httpResponse = param[0] as HttpResponse;

		if (httpResponse.IsSuccess())
		{			
			m_IAPDataResponse = new InAppPurchaseDataResponse();
			
			Dictionary<string, object> data = JsonReader.Deserialize<Dictionary<string, object>>(httpResponse.GetDecodedResponse());
			D.Log("IAP Package Response: " + httpResponse.GetDecodedResponse());

			// packs
			object responseData = null;
			data.TryGetValue("packs", out responseData);
			if(responseData != null)
			{
				// Each pack object is serialized back to JSON and deserialized into the typed pack
				// class.
				object[] packs = (object[])responseData;
				m_IAPDataResponse.packs = new List<MInAppPurchasePackData>();
				foreach(var o in packs)
				{
					string json = JsonWriter.Serialize(o);
					
					MInAppPurchasePackData pack = JsonReader.Deserialize<MInAppPurchasePackData>(json);
					m_IAPDataResponse.packs.Add(pack);
				}
			}

			// Sorts by descending priority: priorities 1, 5, 3 become 5, 3, 1. The comparer never
			// returns 0, so packs with equal priority have no defined order.
			m_IAPDataResponse.packs.Sort(delegate(MInAppPurchasePackData x, MInAppPurchasePackData y) {
				if (x.priority <= y.priority) return 1;
				else return -1;
			});

			// first time promo
			responseData = null;
			data.TryGetValue("first_time_promos", out responseData);
			if(responseData != null)
			{
				Dictionary<string, object> firstTimePromos = (Dictionary<string, object>)responseData;
				m_IAPDataResponse.first_time_promos = new Dictionary<string, StarterPackPromotion>();
				foreach(var entry in firstTimePromos)
				{
					StarterPackPromotion firstTimePromoData = new StarterPackPromotion();
					firstTimePromoData.FromDict( new DictionaryExtended((Dictionary<string, object>)entry.Value) );
					m_IAPDataResponse.first_time_promos.Add(entry.Key, firstTimePromoData);
				}
			}

			// sales promo
			responseData = null;
			data.TryGetValue("sale_promos", out responseData);
			if(responseData != null)
			{
				Dictionary<string, object> salePromos = (Dictionary<string, object>)responseData;
				m_IAPDataResponse.sale_promos = new Dictionary<string, PrismPromotion>();
				foreach(var entry in salePromos)
				{
					PrismPromotion saleData = new PrismPromotion();
					saleData.FromDict( new DictionaryExtended((Dictionary<string, object>)entry.Value) );
					m_IAPDataResponse.sale_promos.Add(entry.Key, saleData);
				}
			}

			//update shop package promotions
			foreach (MInAppPurchasePackData pack in m_IAPDataResponse.packs)
			{
				if(pack.type == (int)CASH_BUNDLE_PACK_TYPE.INTERNAL_PURCHASE)
					continue;

				//see if any new sale promotions has came in
				PrismPromotion saleForPackFound = null;
				m_IAPDataResponse.sale_promos.TryGetValue(pack.ID.ToString(), out saleForPackFound);
				if(saleForPackFound != null)
					pack.PackPromotion = saleForPackFound;
				
				//see if any new starter packs for users account
				StarterPackPromotion starterPackFound = null;
				m_IAPDataResponse.first_time_promos.TryGetValue(pack.ID.ToString(), out starterPackFound);
				if(starterPackFound != null && !GameUtility.GetGamePlayer().starter_pack_purchased)
					pack.PackPromotion = starterPackFound;
			}
			
			// Runs only after every pack has its promotion assigned.
			Service.Get<ShopPromotionService>().InitializePromotionType();
		}
		else
		{
			StopCoroutine("PollDataRequestFlag");

			m_LoadingProductList = false;

			if (OnProductListLoadFailed != null)
				OnProductListLoadFailed(param);

			Service.Get<PopupService>().ShowIAPUnavailable(null);
		}
	}
	
	/* SUBSCRIPTION ACK */
	
	public void SendSubscriptionAck(int diamondPackID, int salesPromoID)
	{
		Service.Get<ServerService>().SendShopSubscriptionAck( (int)CoroutineTypes.NONQUEUED_COROUTINE, diamondPackID, salesPromoID, new GalnovoAction(OnSubscriptionAckReceived ) );
		D.Log("Sending Subscription Acknowledgement");
	}
	
	/// <summary>
	/// The server echoes a promotion ID; a matching pending subscription entry is removed and its
	/// stored value selects which subscription promotion gets IB set.
	/// </summary>
	public void OnSubscriptionAckReceived(object[] param)
	{
		HttpResponse httpResponse = param[0] as HttpResponse;
		
		if(httpResponse != null && httpResponse.IsSuccess())
		{
			D.Log("Subscription Acknowledgement Response");
			string response = httpResponse.GetDecodedResponse();
			
			Dictionary<string, object> responseData = JsonReader.Deserialize<Dictionary<string, object>>(response);
			object id;
			responseData.TryGetValue("_id", out id);
			if(id != null)
			{
				int packPromoID = Convert.ToInt32(id);
				
				GamePlayer gameplayer = GameUtility.GetGamePlayer();
				if(null != gameplayer && gameplayer.pending_subscription_purchases.ContainsKey(packPromoID))
				{
					int saleID = gameplayer.pending_subscription_purchases[packPromoID];
					gameplayer.pending_subscription_purchases.Remove(packPromoID);

					Dictionary<int, PrismPromotion> mSubscriptionPromotionDict = Service.Get<ShopPromotionService>().mSubscriptionPromotionDict;
					foreach(KeyValuePair<int, PrismPromotion> subscriptionPromotion in mSubscriptionPromotionDict)
					{
						if(subscriptionPromotion.Key == saleID)
							subscriptionPromotion.Value.IB = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the internal-purchase pack for this trigger with the highest version; on a tie the
	/// earliest in priority order wins. Returns null without a network, data or match, and when
	/// that version is bought or fully rejected.
	/// </summary>
	public MInAppPurchasePackData GetLatestCashBundle(CashBundleTriggerType cashBundleTriggerType)
	{
		if (EvbeDorUtilities.IsNetworkNotAvailable())
			return null;

		List<MInAppPurchasePackData> cashBundlePacks = new List<MInAppPurchasePackData>();

		if (null == m_IAPDataResponse || null == m_IAPDataResponse.packs)
        {
			D.Warn("null == m_IAPDataResponse || null == m_IAPDataResponse.packs");
			return null;
		}

		foreach(MInAppPurchasePackData pack in m_IAPDataResponse.packs)
		{
			if(pack.type == (int)CASH_BUNDLE_PACK_TYPE.INTERNAL_PURCHASE
			   && pack.trigger == (int)cashBundleTriggerType)
				cashBundlePacks.Add(pack);
		}
			

		if(cashBundlePacks.Count == 0)
			return null;

		MInAppPurchasePackData latestCashBundlePack = cashBundlePacks[0];

		if(cashBundlePacks.Count > 1)
		{
			for(int i = 1; i < cashBundlePacks.Count; i++)
			{
				// Versions 2, 5, 5 select the first version-5 pack, because only a strictly
				// greater version replaces the current choice.
				if(latestCashBundlePack.version < cashBundlePacks[i].version)
					latestCashBundlePack = cashBundlePacks[i];
			}
		}

		if(IsCashBundlePurchased(latestCashBundlePack.productID, latestCashBundlePack.version))
			return null;

		if(IsCashBundleFullyRejected(latestCashBundlePack.productID, latestCashBundlePack.version))
			return null;

		return latestCashBundlePack;
	}

	public bool IsCashBundlePurchased(string productID, int version)
	{
		if(GameUtility.GetGamePlayer ().cashBundlePurchased.Count > 0)
		{
			// Bundles are tracked per product and version, e.g. "pid" version 3 becomes "pid:3",
			// so a new version of the same product can be offered again.
			string productID2 = productID + ":" + version.ToString();
			if(GameUtility.GetGamePlayer ().cashBundlePurchased.Contains(productID2))
				return true;
		}
		return false;
	}

	/// <summary>
	/// True once the rejection count for this product and version reaches
	/// m_maxCashBundleRejectCount (2).
	/// </summary>
	public bool IsCashBundleFullyRejected(string productID, int version)
	{
		if (GameUtility.GetGamePlayer ().cashBundleRejected.Count > 0)
		{
			string productID2 = productID + ":" + version.ToString();
			if(GameUtility.GetGamePlayer().cashBundleRejected.ContainsKey(productID2))
			{
				if (GameUtility.GetGamePlayer ().cashBundleRejected [productID2] >= m_maxCashBundleRejectCount)
					return true;

				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// True at exactly one rejection, meaning the next RejectCashBundle reaches the limit and
	/// GetLatestCashBundle stops offering this version.
	/// </summary>
	public bool IsCashBundleLeftLastReject(string productID, int version)
	{
		if (GameUtility.GetGamePlayer ().cashBundleRejected.Count > 0)
		{
			string productID2 = productID + ":" + version.ToString();
			if(GameUtility.GetGamePlayer().cashBundleRejected.ContainsKey(productID2))
			{
				if (GameUtility.GetGamePlayer ().cashBundleRejected[productID2] == 1)
					return true;
				
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts the count at 1 or adds 1. First rejection gives 1 (IsCashBundleLeftLastReject true);
	/// the second gives 2 (IsCashBundleFullyRejected true).
	/// </summary>
	public void RejectCashBundle(string productID, int version)
	{
		string cashBundleProductID = productID + ":" + version.ToString();
		if (GameUtility.GetGamePlayer ().cashBundleRejected.Count > 0)
		{
			if(GameUtility.GetGamePlayer().cashBundleRejected.ContainsKey(cashBundleProductID))
				GameUtility.GetGamePlayer ().cashBundleRejected[cashBundleProductID] += 1;
			else
				GameUtility.GetGamePlayer ().cashBundleRejected [cashBundleProductID] = 1;
		}
		else
		{
			GameUtility.GetGamePlayer ().cashBundleRejected [cashBundleProductID] = 1;
		}
		GameUtility.GetGamePlayer().IsDirty = true;
	}

	/// <summary>
	/// After the cancel message is acknowledged, the same cash bundle popup is reopened so the
	/// player can try again.
	/// </summary>
	void OnCashBundlePurchaseCancelled(MInAppPurchasePackData pack)
	{
		Service.Get<PopupService>().HidePolling();

		string okBtn = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		Service.Get<PopupService>().ShowGeneralPopup(
			string.Empty, 
			Text.Get("POPUP_SHOP_PURCHASE_IAP_CANCEL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), 
			ErrorType.OtherErrors, 
			okBtn,
			delegate(object[] action) {
			Service.Get<PopupService>().CloseTopestPopup(false);
			if(pack != null)
				Service.Get<PopupService>().ShowCashBundlePopup(pack);
		},
		string.Empty);
	}

	/// <summary>
	/// param[0] is the success flag. param[1] is the pack on success and the error string on
	/// failure, matching the arrays built in OnPurchaseSucceed and OnPurchaseFail.
	/// </summary>
	void OnCashBundlePurchaseDone(object[] param)
	{
		m_currentCashBundlePurchase = null;

		Service.Get<PopupService>().HidePolling ();
		bool success = (bool)param[0];
		if(success)
		{
			MInAppPurchasePackData pack = (MInAppPurchasePackData)param[1];
			// Supplies the localized title for the message; this relies on
			// OnProductPriceListLoaded having cached the product.
			AppstoreItem item = getItemWithProductID (pack.productID);

			CustomReward[] cshrewards = pack.RewardCashBundleToPlayer();
			string title = Text.Get("POPUP_SHOP_PURCHASE_SUCCESS_TITLE", TextSubjectVerbAgreement.SINGULAR).ToUpper();
			string message = string.Format(Text.Get("POPUP_SHOP_PURCHASE_CASH_BUNDLE_SUCCESS_MESSAGE", TextSubjectVerbAgreement.SINGULAR), item.localizedTitle);
			Service.Get<PopupService>().ShowGeneralPopupReward(title, message, cshrewards, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), null);

			// Recording "productID:version" makes IsCashBundlePurchased true, so
			// GetLatestCashBundle stops returning this version.
			string cashBundlePurchased = pack.productID + ":" + pack.version.ToString();
			GameUtility.GetGamePlayer().cashBundlePurchased.Add(cashBundlePurchased);
			GameUtility.GetGamePlayer().IsDirty = true;
		}
		else
		{
			string error = (string)param[1];
			if(string.IsNullOrEmpty(error) == false)
			{
				D.Log("IAP Purchase Error: " + error);
			}
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR), 
				Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors, 
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				delegate(object[] action) {
					Service.Get<PopupService>().CloseTopestPopup(false);
				},
			string.Empty);
		}
	}
}
