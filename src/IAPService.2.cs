/*
 * Runs the app-store purchase flow for a fixed catalog of six consumable packs. Awake builds the
 * catalog from embedded JSON. LoadProductList turns it into store items and starts a coroutine
 * that asks AppstoreManager for localized prices, then waits on the m_localizedPriceLoading flag,
 * which the store callbacks clear. The price results fill m_appStoreItemDict, which
 * getItemWithProductID and purchase tracking read. BuyProduct sends purchases out, and the
 * AppstoreManager callbacks subscribed in OnEnable report success, failure or cancellation to
 * listeners through the static events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using AssemblyCSharp;
using EvbeDor;

using JsonFx.Json;

public class IAPService : CSingleton
{
    public string launchLocation = string.Empty;

    public static event GalnovoAction OnPurchaseDone;
    public static event GalnovoAction OnPurchaseCancelled;
    public static event GalnovoAction OnProductListLoadCompleted;
    public static event GalnovoAction OnProductListLoadFailed;

    /// <summary>
    /// Catalog of packs in the order Awake added them; it is the source for both the store item
    /// list and the matching of purchased product IDs.
    /// </summary>
    private List<IAPObject> m_IAPObjectList = new List<IAPObject>();
    private bool m_localizedPriceLoaded = false;
    private bool m_localizedPriceLoading = false;
    /// <summary>
    /// Localized store data keyed by productId. Only OnProductPriceListLoaded fills it, so it stays
    /// empty until prices load.
    /// </summary>
    private Dictionary<string, AppstoreItem> m_appStoreItemDict = new Dictionary<string, AppstoreItem>();

    private static GalnovoAction aah = null;

    public List<IAPObject> IAPObjectList
    {
        get
        {
            return this.m_IAPObjectList;
        }
    }

    public bool LocalizedPriceLoading
    {
        get
        {
            return this.m_localizedPriceLoading;
        }
    }

    public bool LocalizedPriceLoaded
    {
        get
        {
            return this.m_localizedPriceLoaded;
        }
    }

    void Awake()
    {
        // Seeds only when the list is empty, so packs are never added twice.
        if (m_IAPObjectList.Count == 0)
        {
            // Each string is one pack's JSON. JsonReader fills an IAPObject from it, and that
            // object's ProductID, ID, Price and Amount are what the rest of this class reads.
            string Pack0 = "{\"_id\":0,\"_nm\":\"Pack 1\",\"_p\":\"$0.99\",\"_a\":1,\"_pid_ios\":\"Cytera.BigHero6BotFight.pack1\",\"_pid_gp\":\"cytera.bighero6botfight.pack1.2210459\",\"_pid_a\":\"Cytera.BigHero6BotFight.pack1\"}";
            string Pack1 = "{\"_id\":1,\"_nm\":\"Pack 2\",\"_p\":\"$3.99\",\"_a\":5,\"_pid_ios\":\"Cytera.BigHero6BotFight.pack2\",\"_pid_gp\":\"cytera.bighero6botfight.pack2.2210460\",\"_pid_a\":\"Cytera.BigHero6BotFight.pack2\"}";
            string Pack2 = "{\"_id\":2,\"_nm\":\"Pack 3\",\"_p\":\"$8.99\",\"_a\":12,\"_pid_ios\":\"Cytera.BigHero6BotFight.pack3\",\"_pid_gp\":\"cytera.bighero6botfight.pack3.2210461\",\"_pid_a\":\"Cytera.BigHero6BotFight.pack3\"}";
            string Pack3 = "{\"_id\":3,\"_nm\":\"Pack 4\",\"_p\":\"$16.99\",\"_a\":24,\"_pid_ios\":\"Cytera.BigHero6BotFight.pack4\",\"_pid_gp\":\"cytera.bighero6botfight.pack4.2210462\",\"_pid_a\":\"Cytera.BigHero6BotFight.pack4\"}";
            string Pack4 = "{\"_id\":4,\"_nm\":\"Pack 5\",\"_p\":\"$34.99\",\"_a\":50,\"_pid_ios\":\"Cytera.BigHero6BotFight.pack5\",\"_pid_gp\":\"cytera.bighero6botfight.pack5.2210463\",\"_pid_a\":\"Cytera.BigHero6BotFight.pack5\"}";
            string Pack5 = "{\"_id\":5,\"_nm\":\"Pack 6\",\"_p\":\"$64.99\",\"_a\":100,\"_pid_ios\":\"Cytera.BigHero6BotFight.pack6\",\"_pid_gp\":\"cytera.bighero6botfight.pack6.2210464\",\"_pid_a\":\"Cytera.BigHero6BotFight.pack6\"}";

            IAPObject p0 = JsonReader.Deserialize<IAPObject>(Pack0);
            IAPObject p1 = JsonReader.Deserialize<IAPObject>(Pack1);
            IAPObject p2 = JsonReader.Deserialize<IAPObject>(Pack2);
            IAPObject p3 = JsonReader.Deserialize<IAPObject>(Pack3);
            IAPObject p4 = JsonReader.Deserialize<IAPObject>(Pack4);
            IAPObject p5 = JsonReader.Deserialize<IAPObject>(Pack5);

            m_IAPObjectList.Add(p0);
            m_IAPObjectList.Add(p1);
            m_IAPObjectList.Add(p2);
            m_IAPObjectList.Add(p3);
            m_IAPObjectList.Add(p4);
            m_IAPObjectList.Add(p5);
		}
    }

    void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable. Adding one without the other
        // would leave the static AppstoreManager events calling into a disabled or destroyed
        // service.
        AppstoreManager.marketPurchaseReadyToUse += OnProductPriceListLoaded;
        AppstoreManager.marketNotAvailable += OnProductPriceListNotLoaded;

        AppstoreManager.marketPurchaseDidSucceed += OnPurchaseSucceed;
        AppstoreManager.marketPurchaseDidFail += OnPurchaseFail;
        AppstoreManager.marketPurchaseCancelled += OnPurchaseCancel;
    }

    void OnDisable()
    {
        AppstoreManager.marketPurchaseReadyToUse -= OnProductPriceListLoaded;
        AppstoreManager.marketNotAvailable -= OnProductPriceListNotLoaded;

        AppstoreManager.marketPurchaseDidSucceed -= OnPurchaseSucceed;
        AppstoreManager.marketPurchaseDidFail -= OnPurchaseFail;
        AppstoreManager.marketPurchaseCancelled -= OnPurchaseCancel;
    }

    // 상품 리스트를 불러옴.
    public void LoadProductList()
    {
        List<AppstoreItem> productIdList = new List<AppstoreItem>();
        // Store items are built only before prices have loaded. Once m_appStoreItemDict has
        // entries, an empty list is passed, and the coroutine exits at once anyway because
        // m_localizedPriceLoaded is already true.
        if (m_appStoreItemDict.Count == 0)
        {
            foreach (IAPObject product in m_IAPObjectList)
            {
                // Every pack is registered as consumable, with its numeric ID passed as a string.
                AppstoreItem item = new AppstoreItem(1, product.ProductID, product.ID.ToString(), product.Price, Consumable.kConsumable, null);
                D.Log("--> loading IAPObject into list <--- " + item.ToString());
                productIdList.Add(item);
            }
        }
        // This string overload of StartCoroutine passes productIdList as the single argument to
        // GetLocalizedProductList.
        StartCoroutine("GetLocalizedProductList", productIdList);
    }

    // 로컬 상품 리스트를 가져옴.
    public IEnumerator GetLocalizedProductList(List<AppstoreItem> items)
    {
        D.Log("Getting Localised Product List");
        if (m_localizedPriceLoaded)
        {
            D.Log("Localized product list already exists. Breaking from function");
            yield break;
        }

        // A second call while a load is running neither sends another request nor waits; it ends
        // at once because the flag is already set.
        if (!m_localizedPriceLoading)
        {
            // The flag is set before the request so that a callback fired synchronously by
            // AppstoreManager.LoadProductList still leaves it cleared. Setting it afterwards would
            // overwrite that result, and the loop below would then wait forever.
            m_localizedPriceLoading = true;
            Service.Get<PopupService>().ShowPolling("");

            AppstoreManager.LoadProductList(items);

            // Polls once per frame until OnProductPriceListLoaded or OnProductPriceListNotLoaded
            // clears the flag; both callbacks also hide the polling popup shown above.
            while (m_localizedPriceLoading)
            {
                yield return null;
            }
        }
    }

    // 로컬 상품 리스트에서 상품 정보를 가져옴.
    public AppstoreItem getItemWithProductID(string productId)
    {
        AppstoreItem localItem;
        // TryGetValue leaves localItem null when the ID is unknown, so callers get null for any
        // lookup made before prices load.
        m_appStoreItemDict.TryGetValue(productId, out localItem);
        return localItem;
    }

    // 상품 구매.
    public void BuyProduct(AppstoreItem item)
    {
        AppstoreManager.BuyProduct(item);
    }

    /// <summary>
    /// apple 구매 관련 코드
    /// android는 GooglePlay play service 에서 처리함.
    /// </summary>
    //보내지 않은 구매 품목 있는지 체크
    public bool hasUnsentItems()
    {
        return AppstoreManager.hasUnsentItems();
    }

    //서버로 보내지 않은 영수증 보내기
    public void sendNextInUnsent()
    {
        AppstoreManager.sendNextInUnsent();
    }

	#region IAP item and object
	/// <summary>
	/// Linear search by ProductID that returns the first match, or null if no pack matches.
	/// </summary>
	public IAPObject GetIAPObject(string productID)
	{
		foreach (IAPObject i in m_IAPObjectList)
		{
			if (i.ProductID == productID)
				return i;
		}
		return null;
	}
    #endregion
    #region OnAppstore callbacks

    private void OnProductPriceListLoaded(string localizedPriceListJson)
    {
        D.Log("Product Price List Finish Loading");
        if (string.IsNullOrEmpty(localizedPriceListJson))
        {
            return;
        }

        // The JSON is an array of string maps, one per product. Every key read below except
        // consumable must be present, or the indexer throws KeyNotFoundException.
        Dictionary<string, string>[] Data = JsonReader.Deserialize<Dictionary<string, string>[]>(localizedPriceListJson);
        foreach (Dictionary<string, string> data in Data)
        {
            AppstoreItem item = new AppstoreItem();
            item.productId 				= data["productIdentifier"];
            item.localizedTitle 		= data["localizedTitle"];
            item.localizedDescription	= data["localizedDescription"];
            item.localizedPriceString 	= data["localizedPrice"];
            item.locale 				= data["localeCode"];
            item.currency 				= data["currencyCode"];
            item.price 					= System.Convert.ToSingle(data["price"]);
            if(data.ContainsKey("consumable"))//getting returning value that did not exists
            {
                item.consumable 			= System.Convert.ToInt32(data["consumable"]);
            }
            // Add throws on a productId already in the dictionary, so this handler expects to run
            // once per load. LoadProductList stops requesting once the dictionary has entries.
            m_appStoreItemDict.Add(item.productId, item);
            D.Log(item.ToString());
        }
        Service.Get<PopupService>().HidePolling();
        // The flags change only after every item is stored, so the waiting coroutine resumes with
        // a complete dictionary.
        m_localizedPriceLoaded = true;
        m_localizedPriceLoading = false;

        OnProductListLoadCompleted.InvokeEvent();
    }

    private void OnProductPriceListNotLoaded()
    {
        Service.Get<PopupService>().HidePolling();
        // Clears the loading flag without setting the loaded flag, so a later LoadProductList call
        // builds the item list and requests prices again.
        m_localizedPriceLoading = false;
        Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_APPSTORE_ERROR_TITLE"), Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), (action) => { Service.Get<PopupService>().CloseTopestPopup(); });

        OnProductListLoadFailed.InvokeEvent();
    }

    private void OnPurchaseSucceed(AppstoreItem item)
    {
        D.Log("Payment Sucess for: " + item.ToString());

        // The localized entry is looked up because trackPayment below reads its currency, locale
        // and price.
        AppstoreItem actualItem = getItemWithProductID(item.productId); //STORE INCOMPLETE ITEM DETAILS
        D.Log("Actual item: " + actualItem.ToString());

        bool found = false;
        int amount = 0;

        // Matches the purchased productId against the catalog. The first matching pack raises
        // OnPurchaseDone with true and that pack, then the player is marked as paid before the
        // keywords are refreshed with that flag.
        foreach (IAPObject pack in m_IAPObjectList)
        {
            if (item.productId.Equals(pack.ProductID))
            {
                found = true;
                amount = pack.Amount;
                OnPurchaseDone.InvokeEvent(true, pack);
                GameUtility.GetGamePlayer().paidUser = true;

                CyteraBridge.setMoPubKeywords(Service.Get<QuestService>().GetLastPlayedLevel().NodeId, Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt(CommonConstant.PLAYER_AGE), GameUtility.GetGamePlayer().paidUser);

                break;
            }
        }
        
        // Earning is tracked before the found check, so a product outside the catalog is recorded
        // with amount 0 just before the exception below.
        AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.PURCHASE_PRISMS,
                                              EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY,
                                              amount, true);
        
		// Throwing here stops the handler, so trackPayment runs only for products in the catalog.
		if (!found) {
            throw new IAPException("Invalid Item");
        }
        AnalyticsManager.trackPayment(actualItem.currency, actualItem.locale, actualItem.price, actualItem.productId, amount, this.launchLocation);
    }

    private void OnPurchaseFail(string error)
    {
        // Failure reuses OnPurchaseDone with false and the error string, so listeners must check
        // the first argument before treating the second as a pack.
        OnPurchaseDone.InvokeEvent(false, error);
    }

    private void OnPurchaseCancel()
    {
        // Listeners receive a single null argument.
        OnPurchaseCancelled.InvokeEvent(null);
    }
    #endregion
}
