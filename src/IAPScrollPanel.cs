/*
 * Builds a vertical list of store packs, starts a store purchase when a pack is clicked, and
 * applies the bought premium currency to the purpose the panel was set up for: hero power, a
 * continue or a friend slot. Start loads the product list and then the localized prices in two
 * chained coroutines before filling the list. Clicks and store results arrive through static
 * events hooked in OnEnable. For hero power and friend slots, a successful store result then makes
 * a server call, and its response handler updates the player and shows the success popup. The mode
 * flags, the hero power key and the currency amounts are shared fields carried from the click
 * through to those response handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class IAPScrollPanel : MonoBehaviour
{
	[SerializeField]
	private UILabel m_heroPowerValueLabel;
	
	[SerializeField]
	private UILabel m_premiumCurrencyLabel;
	
	/// <summary>
	/// The mode flags are not exclusive; IAPPurchaseDone tests hero power, then continue, then
	/// friend slot, and acts only on the first one that is set.
	/// </summary>
	[SerializeField]
	private bool m_purchaseForHeroPower = false;
	[SerializeField]
	private bool m_purchaseForContinue = false;
	[SerializeField]
	private bool m_purchaseForFriendSlot = false;
	/// <summary>
	/// Matched against the hpg column of shop_hero_power rows, not their _id; a value of 0 or less
	/// skips the cost lookup after a purchase.
	/// </summary>
	[SerializeField]
	private int m_heroPowerKey = 0;
	
	private uint m_purchasingHeroPowerID;

	private bool m_iapPurchasedIsSubscription = false;

	/// <summary>
	/// Set from the bought pack's promotional amount; success popups show it minus
	/// m_premiumCurrencyNeeded, so a 100 pack with a cost of 30 shows 70.
	/// </summary>
	private int m_purchasedPremiumCurrencyAmount = 0;
	/// <summary>
	/// Set to 1 for continue and friend slot purchases, so their popups show the pack amount minus
	/// one.
	/// </summary>
	private int m_premiumCurrencyNeeded = 0;

	public bool IsPurchaseForHeroPower { get { return m_purchaseForHeroPower; } }
	public bool IsPurchaseForContinue  { get { return m_purchaseForContinue; } }
	public bool IsPurchaseForFriendSlot{ get { return m_purchaseForFriendSlot; } }

	/// <summary>
	/// These events are static, so every enabled panel receives every item click and store result;
	/// unsubscribing in OnDisable keeps disabled panels from reacting.
	/// </summary>
	void OnEnable()
	{
		IAPItemObject.OnIAPItemObjectClicked += this.OnIAPButtonClick;
		IAPService.OnPurchaseDone += this.IAPPurchaseDone;
		IAPService.OnPurchaseCancelled += this.IAPPurchaseCancelled;
	}
	void OnDisable()
	{
		IAPItemObject.OnIAPItemObjectClicked -= this.OnIAPButtonClick;
		IAPService.OnPurchaseDone -= this.IAPPurchaseDone;
		IAPService.OnPurchaseCancelled -= this.IAPPurchaseCancelled;
	}
	// Use this for initialization
	void Start ()
	{
		// Without a network only the popup is shown and the list stays empty; nothing retries
		// later.
		if(EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable(null);
		}
		else
		{
			StartCoroutine("StartCheckIsDownloadingIAPData");
		}
	}
	/// <summary>
	/// Must run before the player clicks a pack, because the click handler reads the mode flag and
	/// the key.
	/// </summary>
	public void InitPurchaseForHeroPower(int heroPowerKey)
	{
		m_purchaseForHeroPower = true;
		m_heroPowerKey = heroPowerKey;
	}
	public void InitPurchaseForContinue()
	{
		m_purchaseForContinue = true;
	}
	public void InitPurchaseForFriendSlot()
	{
		m_purchaseForFriendSlot = true;
	}
	/// <summary>
	/// Copies the player's current hero power and premium total into the labels; an unassigned
	/// label is skipped and the param array is ignored.
	/// </summary>
	private void RefreshHeroPowerValue(object[] param)
	{
		if(m_heroPowerValueLabel != null)
		{
			m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
		}
		if(m_premiumCurrencyLabel != null)
		{
			m_premiumCurrencyLabel.text = GameUtility.GetGamePlayer().premium_currency_total.ToString();
		}
	}
	void OnIAPButtonClick(params object[] param)
	{
		if(EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable(null);
			return;
		}

		// The click event carries the product ID as its first element; a purchase starts only when
		// both the store item and the pack data exist, otherwise the click does nothing.
		string productID = (string)param[0];
		AppstoreItem item = Service.Get<IAPService>().getItemWithProductID(productID);
		MInAppPurchasePackData data = Service.Get<IAPService>().GetIAPPackData(productID);
		if(item != null && data != null)
		{
			D.Log("AttemptToPurchaseIAP");
			//do purchasing
			int promotionalAmount = data.PromotionalAmount;
			
			//save the current amount of premium currency
			//need WS to get the amount of  increment after verify the IAP purchsed
			int currentTotalPremiumCurrecny = promotionalAmount + GameUtility.GetGamePlayer().premium_currency_total;
			
			// The affordability check below compares the cost with the balance plus the pack's
			// promotional amount, so a balance of 20 and a 50 pack allow a cost of up to 70.
			m_premiumCurrencyNeeded = 1;
			
			if(this.m_purchaseForHeroPower)
			{
				GameMetaManager metaManager = GameUtility.GetMetaManager();
				
				// Without meta data the click is dropped with no popup and no purchase.
				if(metaManager == null)
					return;
				
				MetaTable<MShopHeroPower> shop_hero_power = metaManager.GetMetaTable("shop_hero_power") as MetaTable<MShopHeroPower>;
				
				bool hasFoundItemInData = false;
				// Takes the first row whose hpg equals the key and uses its dp as the premium
				// cost.
				foreach(var hp in shop_hero_power.data)
				{
					if(hp.Value.hpg == (uint)m_heroPowerKey)
					{
						m_premiumCurrencyNeeded = (int)hp.Value.dp;
						hasFoundItemInData = true;
						break;
					}
				}
				if(hasFoundItemInData == false)
				{
					Service.Get<PopupService>().ShowGeneralPopup(
						Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_TITLE"),
						Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_DESCRIPTION"),
						ErrorType.OtherErrors,
						Text.Get("BUTTON_OK"),
						(action) =>
						{
							EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
						},
						string.Empty,
						null);
				}
				else
				{
					// Still too little after the pack: OK closes only this popup so another pack
					// can be chosen, while Cancel closes all popups and runs the shop's close
					// callback.
					if(m_premiumCurrencyNeeded > currentTotalPremiumCurrecny)
					{
						Service.Get<PopupService>().ShowGeneralPopup(
						Text.Get("POPUP_GENERAL_FAILURE_TITLE"),
						Text.Get("POPUP_GENERAL_NOT_ENOUGH_PREMIUM_CURRENCY_MESSAGE"),
						ErrorType.OtherErrors,
						Text.Get("BUTTON_OK"),
						(action) =>
						{
							EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
						},
						Text.Get("BUTTON_CANCEL"),
						(action) =>
						{
							EvbeDor.Service.Get<PopupService>().CloseAllPopups();
							if (ShopBuyIAPPopupHandler.closeCallback != null)
							{
								ShopBuyIAPPopupHandler.closeCallback();
							}
						});
					}
					else
					{
						// The polling screen stays up until IAPService raises its done or
						// cancelled event, whose handlers hide it.
						Service.Get<PopupService>().ShowPolling(string.Empty);
						Service.Get<IAPService>().BuyProduct(item);
					}
				}
			}
			else
			{
				Service.Get<PopupService>().ShowPolling(string.Empty);
				Service.Get<IAPService>().BuyProduct(item);
			}
		}
	}
	/// <summary>
	/// Clears and reloads the product list behind a polling screen, waits on the service's wait
	/// object, then hands over to the price check.
	/// </summary>
	IEnumerator StartCheckIsDownloadingIAPData()
	{
		Service.Get<IAPService>().ClearProductList();
		Service.Get<IAPService>().LoadProductList();
		//show polling screen here to load product list
		Service.Get<PopupService>().ShowPolling(string.Empty);
		yield return Service.Get<IAPService>().LoadProductListUntilDone;
		Service.Get<PopupService>().HidePolling();
		
		StartCoroutine("CheckIsDownloadingIAPData");
	}
	IEnumerator CheckIsDownloadingIAPData()
	{
		// Polls every 0.2 seconds while prices load; the list is built only when loading ends with
		// prices loaded, so a failed load leaves the panel empty.
		if(Service.Get<IAPService>().LocalizedPriceLoading)
		{
			while(Service.Get<IAPService>().LocalizedPriceLoading)
			{
				yield return new WaitForSeconds(0.2f);
			}
		}
		if(Service.Get<IAPService>().LocalizedPriceLoaded)
		{
			SetupIAPPanel(null);
		}
		yield return null;
	}
	void SetupIAPPanel(object[] param)
	{
		this.StartTask(SetupIAPPanel());
	}
	IEnumerator SetupIAPPanel()
	{
		float currentHeight = 0f;
		// Stacks items downward from y 0: with scale 0.77 and an item 100 units tall in its own
		// space, currentHeight becomes -(100 + 15.4) = -115.4 and the next item sits at -115.4 ×
		// 0.77 ≈ -88.9.
		foreach(MInAppPurchasePackData data in Service.Get<IAPService>().IAPPackDataList)
		{
			if((CASH_BUNDLE_PACK_TYPE)data.type == CASH_BUNDLE_PACK_TYPE.NEW_GUEST_SURVEY)
				continue;
			
			GameObject IAPItem = NGUITools.AddChild(gameObject, Resources.Load("Shop/IAPItem") as GameObject);

			AppstoreItem item = Service.Get<IAPService>().getItemWithProductID(data.productID);
			// Store data is used when the store knows the product; otherwise the item is set up
			// from the pack data alone.
			if(item != null)
			{	
				IAPItem.GetComponent<IAPItemObject>().Init(item);
			}
			else
			{
				IAPItem.GetComponent<IAPItemObject>().Init(data);
			}

			IAPItem.transform.localScale = new Vector3(0.77f, 0.77f, 1f);
			IAPItem.transform.localPosition = new Vector3(0f, currentHeight * IAPItem.transform.localScale.x, 0f);
			currentHeight -= NGUIMath.CalculateRelativeWidgetBounds(IAPItem.transform).size.y + 20f * IAPItem.transform.localScale.x;
			GameUtility.SetLayerRecursively(IAPItem, (BH6Constants.GameLayer)IAPItem.layer);
		}
		yield return null;
		
		D.Log("Product List Load Complete");
	}
	void IAPPurchaseCancelled(params object[] param)
	{
		// A cancel only hides polling and tells the player; the mode and the amounts are left
		// unchanged.
		Service.Get<PopupService>().HidePolling();

		Service.Get<PopupService>().ShowGeneralPopup(
			string.Empty,
			Text.Get("POPUP_SHOP_PURCHASE_IAP_CANCEL_DESCRIPTION"),
			ErrorType.OtherErrors,
			Text.Get("BUTTON_OK"),
			(action) =>
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			});

	}
	void IAPPurchaseDone(params object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		
		// Element 0 is the success flag; on success element 1 is the pack data, on failure it is a
		// reason string, and the failure popup appears only when that reason is non-empty.
		bool success = (bool)param[0];
		if(success)
		{
			MInAppPurchasePackData data = (MInAppPurchasePackData)param[1];		
			
			m_purchasedPremiumCurrencyAmount = data.PromotionalAmount;

			//do different procedures here by differet IAP type
			GamePlayer player = GameUtility.GetGamePlayer();
			
			//purchase for HeroPower
			if(this.m_purchaseForHeroPower)
			{
				// Recomputes the cost from the same table so the popup's remaining amount uses the
				// row's dp; with a key of 0 or less the value from the click stays.
				if(m_heroPowerKey > 0)
				{
					//find corresponding shop_hero_power
					GameMetaManager metaManager = GameUtility.GetMetaManager();

					if(metaManager == null)
						return;

					MetaTable<MShopHeroPower> shop_hero_power = metaManager.GetMetaTable("shop_hero_power") as MetaTable<MShopHeroPower>;
					
					bool hasFoundItemInData = false;
					foreach(var hp in shop_hero_power.data)
					{
						if(hp.Value.hpg == (uint)m_heroPowerKey)
						{
							m_premiumCurrencyNeeded = (int)hp.Value.dp;
							hasFoundItemInData = true;
							break;
						}
					}
				}

				//Show actual IAP promotion type to confirmation screen
				if(data.PackPromotion != null && Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(data.PackPromotion.dpi ))
				{
					//this is a subscription + purchased promotion
					this.m_iapPurchasedIsSubscription = true;
				}
				else
				{
					this.m_iapPurchasedIsSubscription = false;
				}

				// A null return means no request was sent; a made-up UNKNOW_ERROR response goes
				// through the normal handler so its error path runs.
				if(Service.Get<ServerService>().HeroPowerPurchase(0, m_purchaseForHeroPower ? (uint)m_heroPowerKey : 0, PurchaseHeroPowerResponse) == null)
				{
					var response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
					this.PurchaseHeroPowerResponse(new object[]{response});
				}
				else
				{	
					Service.Get<PopupService>().ShowPolling(string.Empty);
				}
			}
			else if(this.m_purchaseForContinue)
			{
				// A continue needs no server call, so the success popup appears at once with the
				// pack amount minus 1.
				m_premiumCurrencyNeeded = 1;

				if(data.PackPromotion != null && Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(data.PackPromotion.dpi ))
				{
					//this is a subscription + purchased promotion
					this.m_iapPurchasedIsSubscription = true;
				}
				else
				{
					this.m_iapPurchasedIsSubscription = false;
				}
				
				Service.Get<PopupService>().ShowShopSuccessPopup(
					(this.m_iapPurchasedIsSubscription == false) ? ShopConfirmationType.PURCHASE_IAP : ShopConfirmationType.PURCHASE_IAP_FOR_SUBSCRIPTION,
					(m_purchasedPremiumCurrencyAmount - m_premiumCurrencyNeeded),
					(action) =>
					{
						EvbeDor.Service.Get<PopupService>().CloseAllPopups();
						if (ShopBuyIAPPopupHandler.closeCallback != null)
						{
							ShopBuyIAPPopupHandler.closeCallback();
						}
					}
				);
			}
			else if(this.m_purchaseForFriendSlot)
			{
				m_premiumCurrencyNeeded = 1;
				
				GameMetaManager metaManager = GameUtility.GetMetaManager();
				
				MShopFriendSlot friendSlot = null;
				
				if(metaManager != null)
				{
					MetaTable<MShopFriendSlot> shop_friend_slots = metaManager.GetMetaTable("shop_friend_slots") as MetaTable<MShopFriendSlot>;			

					// Only the first row of shop_friend_slots is used, here and in the response
					// handler; an empty table logs and returns, skipping the HUD refresh below.
					foreach(var fs in shop_friend_slots.data)
					{
						friendSlot = fs.Value;
						break;
					}
					
					if(friendSlot == null)
					{
						D.Log("Price of purchasing friend slot not found locally! unable to display proper value");
						return;
					}
				}

				//Show actual IAP promotion type to confirmation screen
				if(data.PackPromotion != null && Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(data.PackPromotion.dpi ))
				{
					//this is a subscription + purchased promotion
					this.m_iapPurchasedIsSubscription = true;
				}
				else
				{
					this.m_iapPurchasedIsSubscription = false;
				}
				
				// When no request was sent, the error goes straight to HandleErrorMessage instead
				// of through the response handler.
				if(Service.Get<ServerService>().FriendExtensionPurchase(0, friendSlot._id, PurchaseFriendSlotResponse) == null)
				{
					var response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
					GameUtility.HandleErrorMessage(response.Status);
				}
				else
				{	
					Service.Get<PopupService>().ShowPolling(string.Empty);
				}
			}
			// Reached after every success branch that does not return early, including when no
			// mode flag is set.
			player.IsDirty = true;
			Service.Get<HUDService>().RefreshHUD();
		}
		else //IAP service fail to finish purchase, show another message here
		{
			string reason = (string)param[1];
			if(!string.IsNullOrEmpty(reason))
			{
				Service.Get<PopupService>().ShowGeneralPopup(
					Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE"),
					Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_DESCRIPTION"),
					ErrorType.OtherErrors,
					Text.Get("BUTTON_OK"),
					(action) =>
					{
						EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
					});
			}
		}
	}
	/// <summary>
	/// Server reply to the hero power purchase: hides polling and, when the body parses, adds hero
	/// power and shows the combined popup with the key and the remaining currency.
	/// </summary>
	public void PurchaseHeroPowerResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		
		HttpResponse response = param[0] as HttpResponse;

		if(response.IsSuccess())
		{
			string decodedString = response.GetDecodedResponse();
			HeroPowerPurchaseResponse heroPowerPurchaseResponse = JsonFx.Json.JsonReader.Deserialize<HeroPowerPurchaseResponse>(decodedString);
			
			if (heroPowerPurchaseResponse == null)
			{
				Service.Get<PopupService>().ShowGeneralPopup(
					Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_TITLE"),
					Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_DESCRIPTION"),
					ErrorType.OtherErrors,
					Text.Get("BUTTON_OK"),
					(action) =>
					{
						EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
					});
						
				return;
			}

			// Looks up the shop row by _id for its grant amount and falls back to the response's
			// hpg when no row matches.
			uint hero_power_product_id = heroPowerPurchaseResponse._id;
			uint hero_power_grant_amount;

			MShopHeroPower outResult = null;

			GameMetaManager metaManager = GameUtility.GetMetaManager();
			if(metaManager != null)
			{
				MetaTable<MShopHeroPower> shopTable = metaManager.GetMetaTable("shop_hero_power") as MetaTable<MShopHeroPower>;
				foreach(var item in shopTable.data)
				{
					if(item.Value._id == hero_power_product_id)
					{
						outResult = item.Value;
						break;
					}
				}
			}
			//should NOT happen
			if(outResult == null)
			{
				hero_power_grant_amount = heroPowerPurchaseResponse.hpg;
			}
			else
			{
				hero_power_grant_amount = outResult.hpg;
			}
				
			// The player's hero power grows by the hpg taken from the response.
			GamePlayer player = GameUtility.GetGamePlayer();
			

			//update hero_power
			player.AddHeroPower((int)heroPowerPurchaseResponse.hpg);

				Service.Get<PopupService>().ShowShopSuccessPopupForHeroPowerAndIAP(
					(this.m_iapPurchasedIsSubscription == false) ? ShopConfirmationType.PURCHASE_IAP_FOR_HERO_POWER : ShopConfirmationType.PURCHASE_IAP_FOR_HEROPOWER_SUBSCRIPTION,
					m_heroPowerKey,
					(m_purchasedPremiumCurrencyAmount - m_premiumCurrencyNeeded),
					(action) =>
					{
						EvbeDor.Service.Get<PopupService>().CloseAllPopups();
						if (ShopBuyIAPPopupHandler.closeCallback != null)
						{
							ShopBuyIAPPopupHandler.closeCallback();
						}
					});
		}
		else
		{
			GameUtility.HandleErrorMessage(response.Status);

		}
	}
	/// <summary>
	/// Server reply to the friend slot purchase; it reads the first shop_friend_slots row before it
	/// looks at the response, and an empty table returns without any popup.
	/// </summary>
	public void PurchaseFriendSlotResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();

		GameMetaManager metaManager = GameUtility.GetMetaManager();
		
		MShopFriendSlot friendSlot = null;

		if(metaManager != null)
		{
			MetaTable<MShopFriendSlot> shop_friend_slots = metaManager.GetMetaTable("shop_friend_slots") as MetaTable<MShopFriendSlot>;			
			
			foreach(var fs in shop_friend_slots.data)
			{
				friendSlot = fs.Value;
				break;
			}
			
			if(friendSlot == null)
			{
				D.Log("Price of purchasing friend slot not found locally! unable to display proper value");
				return;
			}
		}
		
		HttpResponse response = param[0] as HttpResponse;

		if(response.IsSuccess())
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			// For example, fsg 5 raises purchased friend capacity from 10 to 15.
			player.friend_capacity_purchased += (int)friendSlot.fsg;
			Service.Get<PopupService>().ShowShopSuccessPopup(
				(this.m_iapPurchasedIsSubscription == false) ? ShopConfirmationType.PURCHASE_IAP : ShopConfirmationType.PURCHASE_IAP_FOR_SUBSCRIPTION,
				(m_purchasedPremiumCurrencyAmount - m_premiumCurrencyNeeded),
				(action) =>
				{
					EvbeDor.Service.Get<PopupService>().CloseAllPopups();
					if (ShopBuyIAPPopupHandler.closeCallback != null)
					{
						ShopBuyIAPPopupHandler.closeCallback();
					}
				});
		}
		else
		{
			GameUtility.HandleErrorMessage(response.Status);
		}
	}
}
