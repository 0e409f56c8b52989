/*
 * Sells premium-currency items (friend capacity, unit inventory capacity, energy refills, hero
 * power) and keeps the list of purchasable bundles. Each button method shows a confirmation popup
 * whose confirm callback runs a private Purchase method. That method checks a cap, checks premium
 * currency (sending shortfalls to an insufficient-diamonds popup), deducts, tracks analytics and
 * refreshes the HUD. Bundles start from two built-in JSON definitions loaded in Awake and are
 * replaced by the server response; they are filtered by expiry, purchase limit and trigger
 * duration, and re-checked for triggers after each purchase. Awake must run before any purchase
 * because the purchases refresh the HUD through the service it caches.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using EvbeDor.Analytics;
using brameren.herover.shared;
using brameren.Util;

public class ShopService : EvbeDor.CSingleton
{
    public static GalnovoAction OnIAPListOpen;

    public static GalnovoAction OnServiceClose;

	// Bundles
    public long m_bundleLastUpdateTime = 0;
    /// <summary>
    /// Mirrors whether the last trigger check activated at least one triggered bundle.
    /// </summary>
    public bool m_eventTriggeredBundleAvailable = false;

    /// <summary>
    /// Event bundles are inserted at the front and normal bundles appended at the end; see
    /// LoadBundleObjectIntoString.
    /// </summary>
    private System.Collections.Generic.List<BundleObject> m_bundleList = new System.Collections.Generic.List<BundleObject>();
    public System.Collections.Generic.List<BundleObject> BundleList
    {
        get
        {
            return m_bundleList;
        }
    }

    /// <summary>
    /// Set in GetBundleData and cleared on every response path, so it is true only while a bundle
    /// request is outstanding.
    /// </summary>
    private bool m_isGettingEventBundleData = false;
    public bool IsGettingEventBundleData
    {
        get
        {
            return m_isGettingEventBundleData;
        }
    }	

	#region MONO
    /// <summary>
    /// Caches the HUD service first, because the purchase methods refresh through that field. It
    /// then seeds the list with the built-in bundles until a server response replaces them.
    /// </summary>
    private void Awake()
    {
		m_hud_service = Service.Get<HUDService>();
        LoadDefaultBundlesIntoList();
	}
	#endregion

    /// <summary>
    /// In-battle version of the shortfall popup; the message shows the missing amount, e.g. 10
    /// required with 4 owned shows 6. OK closes every popup and, if purchases and network are
    /// possible, hands OnCloseCallback to the IAP popup handler and opens the hero-power or
    /// continue IAP popup. If neither flag is set, nothing further opens.
    /// </summary>
    public void onInsufficientDiamondsInBattle(int required, GalnovoAction OnCloseCallback, bool purchaseForHeroPower, int heroPowerKey, bool purchaseForContinue)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        int premiumDiff = required - player.premium_currency;
        PopupService popupService = Service.Get<PopupService>();
        string finalButtonCaption = Text.Get("BUTTON_OK");
        popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE"), string.Format(Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_DESCRIPTION", premiumDiff), premiumDiff), ErrorType.OtherErrors, finalButtonCaption, (object[] action) =>
        {
            Service.Get<PopupService>().CloseAllPopups();
            // When the store can't take purchases, the close callback is passed on only for
            // hero-power purchases, so only that flow is resumed by the unavailable popup.
            if (!AppstoreManager.CanMakePurchase())
            {
				if (purchaseForHeroPower)
				{
                	Service.Get<PopupService>().ShowIAPUnavailable(OnCloseCallback);
				}
				else
				{
					Service.Get<PopupService>().ShowIAPUnavailable(null);
				}
                return;
            }
            else if (EvbeDorUtilities.IsNetworkNotAvailable())
            {
                Service.Get<PopupService>().ShowNetworkUnAvailable(OnCloseCallback);
                return;
            }
            // Stored statically before the popup opens so the IAP popup handler can reach it.
            ShopBuyIAPPopupHandler.closeCallback = OnCloseCallback;
            if (purchaseForHeroPower)
            {
                Service.Get<PopupService>().ShowShopBuyIAPPopupForHeroPower(heroPowerKey);
            }
            else if (purchaseForContinue)
            {
                Service.Get<PopupService>().ShowShopBuyIAPPopupForContinue();
            }
        }, Text.Get("BUTTON_CANCEL"), (object[] action) =>
        {
            Service.Get<PopupService>().CloseAllPopups();
			// Cancel resumes the caller only for hero-power purchases; a continue purchase gets no
			// callback.
			if(OnCloseCallback != null && purchaseForHeroPower)
			{
				OnCloseCallback.InvokeEvent();
			}
        }, false);
    }

    /// <summary>
    /// Menu version of the shortfall popup. OK leads to the IAP list in the shop instead of a
    /// specific IAP popup, and either button closes only the topmost popup.
    /// </summary>
    public void OnInsufficientDiamonds(int required)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        int premiumDiff = required - player.premium_currency;
        PopupService popupService = Service.Get<PopupService>();
        string finalButtonCaption = Text.Get("BUTTON_OK");
        popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE"), string.Format(Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_DESCRIPTION", premiumDiff), premiumDiff), ErrorType.OtherErrors, finalButtonCaption, (object[] action) =>
        {
            ClosePopup();
            if (!AppstoreManager.CanMakePurchase())
            {
                Service.Get<PopupService>().ShowIAPUnavailable(null);
                return;
            }
            else if (EvbeDorUtilities.IsNetworkNotAvailable())
            {
                Service.Get<PopupService>().ShowNetworkUnAvailable(null);
                return;
            }
            // Raises the IAP-list event before the HUD opens the shop.
            SwitchToIAPList();
            Service.Get<HUDService>().TriggerShop();
        }, Text.Get("BUTTON_CANCEL"), (object[] action) =>
        {
            ClosePopup();
        }, false);
    }

    /// <summary>
    /// Quantity 0 and cost 1 are only shown on the popup; the charge itself is applied in
    /// PurchaseRestoreEnergy.
    /// </summary>
    public void OnShopButtonEnergy(string title = "")
    {
        Service.Get<PopupService>().ShowShopConfirmationPopup(ShopConfirmationType.Energy, 0, 1, title, (object[] action) =>
        {
            ClosePopup();
        }, (object[] action) =>
        {
            PurchaseRestoreEnergy();
        });
    }

    public void ShopButtonIncreaseUnitInventoryCapacity(string title = "")
    {
        Service.Get<PopupService>().ShowShopConfirmationPopup(ShopConfirmationType.InventoryCapacity, 5, 1, title, (object[] action) =>
        {
            ClosePopup();
        }, (object[] action) =>
        {
            PurchaseUnitInventoryCapacity();
        });
    }

    /// <summary>
    /// The success, failure and cancel callbacks are passed through to PurchaseFriendCapacity;
    /// cancel is raised here when the confirmation is dismissed.
    /// </summary>
    public void ShopButtonIncreaseFriendCapacity(string title = "", GalnovoAction OnPurchaseSuccessCallback = null, GalnovoAction OnPurchaseFailureCallback = null, GalnovoAction OnPurchaseCancelCallback = null)
    {
        Service.Get<PopupService>().ShowShopConfirmationPopup(ShopConfirmationType.FriendCapacity, 5, 1, title, (object[] action) =>
        {
            ClosePopup();
            if (OnPurchaseCancelCallback != null)
            {
                OnPurchaseCancelCallback.InvokeEvent();
            }
        }, (object[] action) =>
        {
            PurchaseFriendCapacity(OnPurchaseSuccessCallback, OnPurchaseFailureCallback, OnPurchaseCancelCallback);
        });
    }

    /// <summary>
    /// The cost passed in is only shown on the popup; PurchaseHeroPower charges the price it looks
    /// up from the price list by quantity.
    /// </summary>
    public void ShopButtonHeroPower(int quantity, int cost, string title = "", HeroPowerScrollPanelLocation location = HeroPowerScrollPanelLocation.HomeMenu, GalnovoAction OnPurchaseCallback = null, GalnovoAction OnCancelCallback = null, GalnovoAction OnCloseCallback = null)
    {
        Service.Get<PopupService>().ShowShopConfirmationPopup(ShopConfirmationType.HeroPower, quantity, cost, title, (object[] action) =>
        {
            ClosePopup();
            if(OnCancelCallback != null)
            {
                OnCancelCallback.InvokeEvent();
            }
        }, (object[] action) =>
        {
            // PurchaseHeroPower does not close the confirmation itself, unlike the other Purchase
            // methods, so it is closed here.
            ClosePopup();
            PurchaseHeroPower(quantity, location, OnPurchaseCallback, OnCloseCallback);
        });
    }

    /// <summary>
    /// Sells 5 friend slots for 1 premium currency while the total cap is below 25. At 25 or more,
    /// a failure popup runs the failure callback instead, and nothing is charged.
    /// </summary>
    private void PurchaseFriendCapacity(GalnovoAction OnPurchaseSuccessCallback = null, GalnovoAction OnPurchaseFailureCallback = null, GalnovoAction OnPurchaseCancelCallback = null)
    {
        // Closes the confirmation popup before any result popup is shown.
        Service.Get<PopupService>().CloseTopestPopup(false);

        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.GetTotalFriendCapacityCap() >= 25)
        {
            PopupService popupService = Service.Get<PopupService>();
            string finalButtonCaption = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_PURCHASE_FRIEND_CAPACITY_FAIL_TITLE"), Text.Get("POPUP_SHOP_PURCHASE_FRIEND_CAPACITY_FAIL_DESCRIPTION"), ErrorType.OtherErrors, finalButtonCaption, (object[] action) =>
            {
                Service.Get<PopupService>().CloseTopestPopup(false);
                if (OnPurchaseFailureCallback != null)
                {
                    OnPurchaseFailureCallback.InvokeEvent();
                }
            });
        }
        else
        {
            if (!player.isEnoughPremiumCurrency(1))
            {
                // A shortfall goes through the menu popup, so none of the success, failure or
                // cancel callbacks is raised in this case.
                OnInsufficientDiamonds(1);
                return;
            }
            player.premium_currency -= 1;
            player.friend_capacity_purchased += 5;
            player.IsDirty = true;
            AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.EXTEND_FRIEND_LIST, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 1, "friend_capacity", 5);
            
            m_hud_service.RefreshHUD();
            Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.FriendCapacity, 5, (object[] action) =>
            {
                ClosePopup();
                if (OnPurchaseSuccessCallback != null)
                {
                    OnPurchaseSuccessCallback.InvokeEvent();
                }
            });
        }
    }

    /// <summary>
    /// Same pattern as friend capacity, with a cap of 500 and 5 slots per 1 premium currency; it
    /// takes no callbacks.
    /// </summary>
    private void PurchaseUnitInventoryCapacity()
    {
        Service.Get<PopupService>().CloseTopestPopup(false);

        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.GetTotalUnitInventoryCapacityCap() >= 500)
        {
            PopupService popupService = Service.Get<PopupService>();
            string finalButtonCaption = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_PURCHASE_UNIT_INVENTORY_CAPACITY_FAIL_TITLE"), Text.Get("POPUP_SHOP_PURCHASE_UNIT_INVENTORY_CAPACITY_FAIL_DESCRIPTION"), ErrorType.OtherErrors, finalButtonCaption, (object[] action) =>
            {
                ClosePopup();
            });
        }
        else
        {
            if (!player.isEnoughPremiumCurrency(1))
            {
                OnInsufficientDiamonds(1);
                return;
            }
            player.premium_currency -= 1;
            player.unit_inventory_capacity_purchased += 5;
            player.IsDirty = true;
            AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.EXTEND_UNIT_INVENTORY, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 1, "inventory_capacity", 5);

            m_hud_service.RefreshHUD();
            // Raised once and then cleared, so a listener registered for one purchase does not
            // fire on the next.
            if (OnServiceClose != null)
            {
                OnServiceClose.InvokeEvent();
                OnServiceClose = null;
            }
            Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.InventoryCapacity, 5, (object[] action) =>
            {
                ClosePopup();
            });
        }
    }

    /// <summary>
    /// Refills energy to its maximum for 1 premium currency. When energy is already at or above the
    /// maximum, it shows a failure popup and charges nothing.
    /// </summary>
    private void PurchaseRestoreEnergy()
    {
        Service.Get<PopupService>().CloseTopestPopup(false);

        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.GetEnergy() >= player.GetMaxEnergy())
        {
            PopupService popupService = Service.Get<PopupService>();
            string finalButtonCaption = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_RESTORE_ENERGY_FAIL_TITLE"), Text.Get("POPUP_SHOP_RESTORE_ENERGY_FAIL_DESCRIPTION"), ErrorType.OtherErrors, finalButtonCaption, (object[] action) =>
            {
                ClosePopup();
            });
        }
        else
        {
            if (!player.isEnoughPremiumCurrency(1))
            {
                OnInsufficientDiamonds(1);
                return;
            }
            // Read before the refill so analytics record the amount gained, e.g. 30 of 50 energy
            // logs 20.
            int previousEnergy = player.GetEnergy();
            player.premium_currency -= 1;
            player.RefillEnergyToMax();
            AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.RESTORE_STAMINA, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 1, "restore_energy", player.GetEnergy() - previousEnergy);
            
            m_hud_service.RefreshHUD();
            Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.Energy, 0, (object[] action) =>
            {
                ClosePopup();
            });
        }
    }

    /// <summary>
    /// The price comes from the price list keyed by quantity; a quantity missing from the list
    /// shows a failure popup and charges nothing.
    /// </summary>
    private void PurchaseHeroPower(int quantity, HeroPowerScrollPanelLocation location, GalnovoAction OnPurchaseCallback = null, GalnovoAction OnCloseCallback = null)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        int cost = 0;
        if (!BH6Constants.SHOP_HERO_POWER_PRICE_LIST.TryGetValue(quantity, out cost))
        {
            PopupService popupService = Service.Get<PopupService>();
            string finalButtonCaption = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_TITLE"), Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_DESCRIPTION"), ErrorType.OtherErrors, finalButtonCaption, (object[] action) =>
            {
                ClosePopup();
            });
        }
        else
        {
            if (!player.isEnoughPremiumCurrency(cost))
            {
				// From the home menu a shortfall leads to the shop. Anywhere else the in-battle
				// popup is used with the hero-power flag set, so OnCloseCallback can resume the
				// caller.
				if(location == HeroPowerScrollPanelLocation.HomeMenu)
				{
                	OnInsufficientDiamonds(cost);
				}
				else
				{
					onInsufficientDiamondsInBattle(cost, OnCloseCallback, true, quantity, false);
				}
				return;
            }
            player.premium_currency -= cost;
            player.AddHeroPower(quantity);
            AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.HERO_POWER_UP_PURCHASE, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, cost, "hero_power_purchase", quantity);
            
            m_hud_service.RefreshHUD();
            // The purchase callback runs before the close callback, and the close callback path
            // also closes the topmost popup before the success popup appears.
            if (OnPurchaseCallback != null)
            {
                OnPurchaseCallback.InvokeEvent();
            }
			if(OnCloseCallback != null)
			{
				OnCloseCallback.InvokeEvent();
				ClosePopup();
			}
            Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.HeroPower, quantity, (object[] action) =>
            {
                ClosePopup();
            });
        }
    }

    private void ClosePopup()
    {
        Service.Get<PopupService>().CloseTopestPopup(false);
    }

    private void SwitchToIAPList()
    {
        OnIAPListOpen.InvokeEvent();
    }

	#region BUNDLE
    /// <summary>
    /// Two bundle definitions parsed the same way as server data, so the list has content before
    /// the first server response.
    /// </summary>
    private void LoadDefaultBundlesIntoList()
    {
        string example2BundleData;
        string example3BundleData;
        example2BundleData = "{\"purchase_limit\":0,\"item_coins\":50000,\"item_hero_power\":3,\"_description\":\"NORMAL_BUNDLE_DESC_0001\",\"price\":3,\"item_energy\":50,\"_name\":\"NORMAL_BUNDLE_NAME_0001\",\"item_social_currency\":500,\"bundle_id\":1,\"_id\":2,\"type\":0}";
        example3BundleData = "{\"purchase_limit\":0,\"item_coins\":200000,\"item_hero_power\":10,\"_description\":\"NORMAL_BUNDLE_DESC_0002\",\"price\":10,\"item_energy\":200,\"_name\":\"NORMAL_BUNDLE_NAME_0002\",\"item_social_currency\":2000,\"bundle_id\":2,\"_id\":1,\"type\":0}";
        LoadBundleIntoList(example2BundleData);
        LoadBundleIntoList(example3BundleData);
    }

    /// <summary>
    /// Parses one JSON bundle and passes it through the same duplicate and validity checks as
    /// server bundles.
    /// </summary>
    private void LoadBundleIntoList(string bundleData)
    {
        BundleObject newBundle = JsonReader.Deserialize<BundleObject>(bundleData);
        LoadBundleObjectIntoString(newBundle);
    }

    /// <summary>
    /// Adds a bundle only if no bundle with the same BundleID is present and it is neither expired
    /// nor over its purchase limit. Event bundles go to the front: triggered ones only while their
    /// trigger duration isn't over at the current time, untriggered ones unconditionally. Normal
    /// bundles are appended, and a rejected bundle is dropped without notice.
    /// </summary>
    public void LoadBundleObjectIntoString(BundleObject newBundle)
    {
        bool existInList = false;
        foreach (BundleObject bundleServer in m_bundleList)
        {
            if (bundleServer.BundleID == newBundle.BundleID)
            {
                existInList = true;
                break;
            }
        }
        if (!existInList)
        {
            bool b = newBundle.IsExpire() || newBundle.IsOverPurchaseLimit();
            if (!b)
            {
                if (newBundle.IsEvent)
                {
                    if (newBundle.IsEventTriggered)
                    {
                        long currentTime = System.Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
                        if (!newBundle.IsTriggerDurationOver(currentTime))
                        {
                            // Inserting at index 0 puts each newer event bundle ahead of earlier
                            // ones, e.g. loading event A then B gives B, A.
                            m_bundleList.Insert(0, newBundle);
                            return;
                        }
                    }
                    else
                    {
                        m_bundleList.Insert(0, newBundle);
                        return;
                    }
                }
                else
                {
                    m_bundleList.Add(newBundle);
                }
            }
        }
    }

    /// <summary>
    /// Drops every bundle that is expired, over its purchase limit or past its trigger duration,
    /// using one current time for all checks.
    /// </summary>
    public void FilterBundleInList()
    {
        long currentTime = System.Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
        for (int i = 0; i < m_bundleList.Count; ++i)
        {
            BundleObject bundleInList = m_bundleList[i];
            if (bundleInList.IsExpire() || bundleInList.IsOverPurchaseLimit() || bundleInList.IsTriggerDurationOver(currentTime))
            {
                m_bundleList.RemoveAt(i);
                // Steps back after RemoveAt because the next bundle has shifted into index i;
                // without this, that bundle would be skipped.
                --i;
            }
        }
    }

    /// <summary>
    /// Activates each triggered bundle whose condition is now fulfilled, stamping it with
    /// serverTime. It then sets the HUD indicator and m_eventTriggeredBundleAvailable to whether
    /// any bundle was activated in this pass; the callback runs in both cases.
    /// </summary>
    public void CheckAllBundlesTrigger(long serverTime, GalnovoAction callback = null)
    {
        bool hasTriggeredBundle = false;
        GamePlayer player = GameUtility.GetGamePlayer();
        foreach (BundleObject bundle in BundleList)
        {
            if (bundle.IsEventTriggered)
            {
                if (bundle.CheckIsTriggerConditionFulfilled())
                {
                    bundle.ActivateTrigger(serverTime);
                    hasTriggeredBundle = true;
                }
            }
        }
        if (hasTriggeredBundle)
        {
            Service.Get<HUDService>().EnableNewEventBundleObject(true);
            m_eventTriggeredBundleAvailable = true;
        }
        else
        {
            Service.Get<HUDService>().EnableNewEventBundleObject(false);
            m_eventTriggeredBundleAvailable = false;
        }
        if (callback != null)
        {
            callback.InvokeEvent();
        }
    }

    /// <summary>
    /// Returns true for an empty list. Otherwise it returns false as soon as one bundle is either
    /// neither expired nor over its limit or has its trigger duration over, and true if no bundle
    /// matches.
    /// </summary>
    public bool IsBundleListEmpty()
    {
        D.Log("DEBUG_SHOP: bundle list count is " + m_bundleList.Count);
        if (m_bundleList.Count == 0)
        {
            return true;
        }
        long currentTime = System.Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
        foreach (BundleObject bundle in m_bundleList)
        {
            if ((!bundle.IsExpire() && !bundle.IsOverPurchaseLimit()) || bundle.IsTriggerDurationOver(currentTime))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True when at least one event bundle is not expired, is within its limit and is within its
    /// trigger duration.
    /// </summary>
    public bool IsEventBundleExist()
    {
        long currentTime = System.Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
        foreach (BundleObject bundle in m_bundleList)
        {
            if (bundle.IsEvent && !bundle.IsExpire() && !bundle.IsOverPurchaseLimit() && !bundle.IsTriggerDurationOver(currentTime))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Without network it returns at once: the flag stays unset and the callback is neither stored
    /// nor called.
    /// </summary>
    public void GetBundleData(GalnovoAction callback = null)
    {
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            return;
        }
        m_isGettingEventBundleData = true;
        // Only one callback is held, so a second request made before the response replaces the
        // first.
        m_getBundleCallback = callback;
        Service.Get<ServerService>().GetBundleData(0, OnGetBundleDataResponse);
    }

    public GalnovoAction m_getBundleCallback;
    /// <summary>
    /// On success the list is rebuilt: the same response text is deserialized twice, once for the
    /// permanent list and once for the event list, and each bundle passes through
    /// LoadBundleObjectIntoString. Triggers are then checked against the response time, and the
    /// stored callback runs once and is cleared. On failure the callback is kept and not called.
    /// </summary>
    public void OnGetBundleDataResponse(object[] param)
    {
        HttpResponse response = param[0] as HttpResponse;
        if (response.IsSuccess())
        {
            m_bundleLastUpdateTime = response.Time();
            string responseData = response.GetDecodedResponse();
            D.Log(responseData);

            // Clearing first means the built-in bundles and any earlier server bundles are
            // replaced, not merged.
            m_bundleList.Clear();
            UpdatePermanentBundleResponse permanentBundleResponse = JsonFx.Json.JsonReader.Deserialize<UpdatePermanentBundleResponse>(responseData);
            if (permanentBundleResponse.permanent_bundle != null)
            {
                foreach (BundleObject bundleObject in permanentBundleResponse.permanent_bundle)
                {
                    LoadBundleObjectIntoString(bundleObject);
                }
            }

            UpdateEventBundleResponse eventBundleResponse = JsonFx.Json.JsonReader.Deserialize<UpdateEventBundleResponse>(responseData);
            if (eventBundleResponse.event_bundle != null)
            {
                foreach (BundleObject bundleObject in eventBundleResponse.event_bundle)
                {
                    LoadBundleObjectIntoString(bundleObject);
                }
            }

            CheckAllBundlesTrigger(m_bundleLastUpdateTime);

            if (m_getBundleCallback != null)
            {
                m_getBundleCallback.InvokeEvent();
                m_getBundleCallback = null;
            }
        }
        else
        {
            // Both branches leave the flag false; the early return only skips the final
            // assignment.
            if (GameUtility.HandleErrorMessage(response.Status))
            {
                m_isGettingEventBundleData = false;
                return;
            }
        }
        m_isGettingEventBundleData = false;
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure is reported with its type: expired, over
    /// limit, trigger overdue, trigger condition not met, then not enough premium currency.
    /// currentTime defaults to 0 and is used for the trigger-duration and promotion checks. On
    /// success the cost is deducted and the bundle records the purchase. The list is then filtered
    /// and re-checked before successCallback receives the bundle.
    /// </summary>
    public void PurchaseBundle(BundleObject bundleObject, long currentTime = 0, GalnovoAction successCallback = null, GalnovoAction failureCallback = null)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (bundleObject.IsExpire()) // ITEM_EXPIRED
        {
            if (failureCallback != null)
            {
                failureCallback.InvokeEvent(bundleObject, ShopPurchaseFailureType.ItemExpired);
            }
            return;
        }
        if (bundleObject.IsOverPurchaseLimit()) // OVER_LIMIT
        {
            if (failureCallback != null)
            {
                failureCallback.InvokeEvent(bundleObject, ShopPurchaseFailureType.OverPurchaseLimit);
            }
            return;
        }
        // Only triggered bundles need a fulfilled condition; an untriggered bundle skips both
        // trigger checks.
        if (bundleObject.IsEventTriggered)
        {
            if (bundleObject.CheckIsTriggerConditionFulfilled())
            {
                if (bundleObject.IsTriggerDurationOver(currentTime))
                {
                    if (failureCallback != null)
                    {
                        failureCallback.InvokeEvent(bundleObject, ShopPurchaseFailureType.EventTriggeredOverDue);
                    }
                    return;
                }
            }
            else
            {
                if (failureCallback != null)
                {
                    failureCallback.InvokeEvent(bundleObject, ShopPurchaseFailureType.EventTriggeredConditionNotFulfilled);
                }
                return;
            }
        }
        int cost = 0;
        // Promotion pricing applies only to event bundles; an event bundle on promotion charges
        // PromoCost instead of Cost.
        if (bundleObject.IsEvent)
        {
            if (bundleObject.IsOnPromotion(currentTime))
            {
                cost = bundleObject.PromoCost;
            }
            else
            {
                cost = bundleObject.Cost;
            }
        }
        else
        {
            cost = bundleObject.Cost;
        }
        // Not enough diamonds
        if (!player.isEnoughPremiumCurrency(cost))
        {
            if (failureCallback != null)
            {
                failureCallback.InvokeEvent(bundleObject, ShopPurchaseFailureType.NotEnoughPremiumCurrency);
            }
            return;
        }
        player.DeductPremiumCurrency(cost);
        bundleObject.PurchaseBundle();
        AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.BUNDLE, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY,
            cost, "bundle_" + bundleObject.BundleID.ToString(), 1);
        // Filtering runs before the trigger state is recomputed, so a bundle that just reached its
        // limit is already removed.
        FilterBundleInList();
        CheckAllBundlesTrigger(currentTime);
        
        if (successCallback != null)
        {
            successCallback.InvokeEvent(bundleObject);
        }
    }

	/// <summary>
	/// Cached in Awake and used by the purchase methods to refresh the HUD.
	/// </summary>
	private HUDService m_hud_service;
	#endregion
}

/// <summary>
/// Holds the permanent_bundle array read from a bundle response.
/// </summary>
public sealed class UpdatePermanentBundleResponse
{
    public System.Collections.Generic.List<BundleObject> permanent_bundle;
}

/// <summary>
/// Holds the event_bundle array read from the same response text.
/// </summary>
public sealed class UpdateEventBundleResponse
{
    public System.Collections.Generic.List<BundleObject> event_bundle;
}
