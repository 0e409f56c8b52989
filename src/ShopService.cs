/*
 * Runs the premium-currency shop. Each purchase goes from a confirmation popup, through a local
 * check of player state and of the price read from the meta tables, to a server request shown
 * behind a polling overlay. A response handler then updates GamePlayer, refreshes the HUD and
 * shows a success, failure or insufficient-currency popup. Bundles live in m_bundleList, which
 * Awake seeds from the player's saved permanent bundles or two built-in defaults and which
 * GetBundleData later replaces with server data. Pending-purchase state (callbacks, m_location,
 * m_heroPowerPurchaseID, m_purchaseBundle) is kept in fields between a request and its response,
 * so a second request of the same kind sent before the first answers overwrites it.
 */
using EvbeDor;
using static HUDHandler;
using JsonFx.Json;


using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopService : CSingleton<ShopService>
{
	// when the shop is go open for real cash currency

	public static GalnovoAction     OnIAPListOpen;

	//when popup close from IAPList
	public static GalnovoAction     OnServiceClose;

	/// <summary>
	/// Set from the server response time on each successful bundle fetch and passed to
	/// CheckAllBundlesTrigger as the trigger activation time.
	/// </summary>
	public long					  m_bundleLastUpdateTime  = 0;
	/// <summary>
	/// Mirrors the HUD bundle alert. CheckAllBundlesTrigger sets it to true or false on every call.
	/// </summary>
	public bool					  m_eventBundleAvailable = false;
	/// <summary>
	/// Cached in Awake. The response handlers call RefreshHUD through it, so Awake must have run
	/// before any purchase response arrives.
	/// </summary>
	protected       HUDService    m_hud_service = null;
	/// <summary>
	/// When true, a failed bundle fetch shows no error popup; set from the background argument of
	/// GetBundleData.
	/// </summary>
	protected       bool          m_Background      = false;
	/// <summary>
	/// Written by PurchaseFriendCapacity, and by PurchaseHeroPower only once its request is sent.
	/// The response handlers read it to choose between the shop and the in-battle
	/// insufficient-currency popup.
	/// </summary>
	public          ShopActivityLocation m_location;
	/// <summary>
	/// True from the moment GetBundleData sends its request until OnGetBundleDataResponse finishes,
	/// on every outcome.
	/// </summary>
	bool m_isGettingEventBundleData = false;

	/// <summary>
	/// Stored when a hero power request is sent. Invoked once and cleared on a successful response.
	/// </summary>
	public GalnovoAction OnHeroPowerPurchaseCallback;
	/// <summary>
	/// Invoked on success, or handed to the in-battle insufficient-currency popup when the server
	/// reports too few gems.
	/// </summary>
	public GalnovoAction OnHeroPowerPurchaseCloseCallback;
	/// <summary>
	/// Index of the hero power item last requested. It is matched against the meta table _id on a
	/// NOT_ENOUGH_GEMS response and reset to 0 there.
	/// </summary>
	public uint 	  m_heroPowerPurchaseID = 0;
	/// <summary>
	/// Friend-slot success callback. It runs only after the success popup closes.
	/// </summary>
	private GalnovoAction m_OnPurchaseSuccessCallback;

    #region Bundle
    //Bundle props
    private List<BundleObject> m_bundleList = new List<BundleObject>();
	public List<BundleObject> BundleList
	{
		get {return m_bundleList;}
	}
	
	public bool IsGettingEventBundleData
	{
		get {return m_isGettingEventBundleData;}
	}
	/// <summary>
	/// The four fields below are written by PurchaseBundle just before its request and are cleared
	/// at the end of OnPurchaseBundleResponse on every path.
	/// </summary>
	private GalnovoAction OnBundlePurchaseSuccess;
	private GalnovoAction OnBundlePurchaseFailure;
	private long m_onBundlePurchaseCurrentTime;
	private BundleObject m_purchaseBundle;
	/// <summary>
	/// Invoked once and cleared after a successful fetch. On a failed fetch it stays set and is
	/// never invoked.
	/// </summary>
	public GalnovoAction m_getBundleCallback;
	#endregion


	void Awake()
	{
		// Bundle loading reads GameUtility.GetGamePlayer() directly, so a player must already
		// exist when this component wakes.
		m_hud_service = Service.Get<HUDService>();
		LoadDefaultBundlesIntoList ();
	}

	/***
		Purchase Diamond sccreen part		
	***/

	public void onInsufficientDiamondsInBattle(int required, GalnovoAction OnCloseCallback,
	                                           bool purchaseForHeroPower, int heroPowerKey, bool purchaseForContinue, bool purchaseForFriendSlot)
	{
		// Battle-time variant of the insufficient-currency prompt. The message shows the
		// shortfall, required minus the current total; for example, required 30 with 12 held shows
		// 18. OK clears every popup and routes to the IAP-unavailable popup, the network popup or
		// a buy-IAP popup. Cancel only reaches OnCloseCallback when purchaseForHeroPower is set.
		int users_diamonds = GameUtility.GetGamePlayer().premium_currency_total;
		int diamonds_needed = required - users_diamonds;
		PopupService pop = Service.Get<PopupService>();
		string Button_YES = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		pop.ShowGeneralPopup(
			Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE", TextSubjectVerbAgreement.SINGULAR),
			string.Format(Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_DESCRIPTION", diamonds_needed), diamonds_needed),
			ErrorType.OtherErrors, 
			Button_YES,
			delegate(object[] action)
			{
				// The whole popup stack is cleared, not just this popup, so the next popup opens
				// on an empty stack.
				Service.Get<PopupService>().CloseAllPopups();
				if (!AppstoreManager.CanMakePurchase())
				{
					// Only hero-power purchases pass their close callback to the IAP-unavailable
					// popup; the other cases pass null and nothing is called back.
					if (purchaseForHeroPower)
					{
						Service.Get<PopupService>().ShowIAPUnavailable(OnCloseCallback);
					}
					else
					{
						Service.Get<PopupService>().ShowIAPUnavailable(null);
					}
				}
				else if (EvbeDorUtilities.IsNetworkNotAvailable())
				{
					Service.Get<PopupService>().ShowNetworkUnAvailable(OnCloseCallback);
				}
				else
				{
					// Stored in a static on the handler before any buy popup opens, so that popup
					// can call it when it closes.
					ShopBuyIAPPopupHandler.closeCallback = OnCloseCallback;
					// The flags are checked in this order and only the first true one acts. If
					// none is true, OK just closes all popups and opens nothing.
					if (purchaseForHeroPower)
					{
						Service.Get<PopupService>().ShowShopBuyIAPPopupForHeroPower(heroPowerKey);
					}
					else if (purchaseForContinue)
					{
						Service.Get<PopupService>().ShowShopBuyIAPPopupForContinue();
					}
					else if (purchaseForFriendSlot)
					{
						Service.Get<PopupService>().ShowShopBuyIAPPopupForFriendSlot();
					}
				}
			},
			Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
			delegate(object[] action)
			{
				Service.Get<PopupService>().CloseAllPopups();
				// The outer null check alone does not fire the callback; it also needs
				// purchaseForHeroPower.
				if (OnCloseCallback != null)
				{
					if (purchaseForHeroPower)
					{
						if (OnCloseCallback != null)
						{
							OnCloseCallback.InvokeEvent();
						}
					}
				}
			},
			false, false);
	}

	/// <summary>
	/// Shop-screen variant of the insufficient-currency prompt. Callers pass the item cost, or 1
	/// when the cost is not known locally. OK closes only the top popup. If purchases are possible
	/// and the network is up, it fires OnIAPListOpen and then opens the shop through the HUD.
	/// </summary>
	public void OnInsufficientDiamonds(int required)
	{
		int users_diamonds = GameUtility.GetGamePlayer().premium_currency_total;
		int diamonds_needed = required - users_diamonds;
		PopupService pop = Service.Get<PopupService>();
		string Button_YES = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		pop.ShowGeneralPopup(
			Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE", TextSubjectVerbAgreement.SINGULAR),
			string.Format(Text.Get("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_DESCRIPTION", diamonds_needed), diamonds_needed),
			ErrorType.OtherErrors, 
			Button_YES,
			delegate(object[] action)
			{
				ClosePopup();
				if (!AppstoreManager.CanMakePurchase())
				{
					Service.Get<PopupService>().ShowIAPUnavailable(null);
				}
				else if (EvbeDorUtilities.IsNetworkNotAvailable())
				{
					Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				}
				else
				{
					SwitchToIAPList();
					Service.Get<HUDService>().TriggerShop ();
				}
			},
			Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
			delegate(object[] action)
			{
				ClosePopup();
			},
			false, false);
	}

	public  void OnShopButtonEnergy(string title = "")
	{
		// Confirming leads to PurchaseRestoreEnergy, which checks for full energy locally before
		// any server call.
		Service.Get<PopupService>().ShowShopConfirmationPopup(
			ShopConfirmationType.Energy,
			0, //energy quantity not required
			1, //energy cost not required
			title, 
			delegate(object[] action)
			{
				ClosePopup();
			},
			delegate(object[] action)
			{
				PurchaseRestoreEnergy();
			});
	}

	/**
	 * This method will work only if the slots were successfully loaded from the games meta.
	 */
	public void ShopButtonIncreaseUnitInventoryCapacity(string title = "")
	{
		// Only the first entry that the meta table's enumeration yields is used; isg and dp become
		// the popup's quantity and cost. When the table is empty, the method returns without
		// showing any popup.
		GameMetaManager meta = GameUtility.GetMetaManager();
		MShopInventorySlot slotObject = null;
		if(meta != null)
		{
			MetaTable<MShopInventorySlot> table = meta.GetMetaTable("shop_inventory_slots") as MetaTable<MShopInventorySlot>;
			//If more slot purchases are added to the table then sorting will need to be done on the server_id and get the latest. 
			foreach(KeyValuePair<string, MShopInventorySlot> pair in table.data)
			{
				slotObject = pair.Value;
				break;
			}
			if(slotObject == null)
			{
				D.Log("Price of inventory slot not found locally! unable to display proper value");
				return;
			}
		}

		// Confirming calls PurchaseUnitInventoryCapacity, which reads the same first entry again
		// rather than reusing this one.
		Service.Get<PopupService>().ShowShopConfirmationPopup(
			ShopConfirmationType.InventoryCapacity,
			(int)(slotObject.isg),
			(int)(slotObject.dp),
			title,
			delegate(object[] action)
			{
				ClosePopup();
			},
			delegate(object[] action)
			{
				PurchaseUnitInventoryCapacity();
			});
	}

	public  void ShopButtonIncreaseFriendCapacity(string title = "", ShopActivityLocation location = ShopActivityLocation.Shop, GalnovoAction OnPurchaseSuccessCallback = null, GalnovoAction OnPurchaseFailureCallback = null, GalnovoAction OnPurchaseCancelCallback = null)
	{
		// Same first-entry read as the inventory path, using shop_friend_slots and fsg. Cancel
		// runs OnPurchaseCancelCallback here; the success and failure callbacks are passed on to
		// PurchaseFriendCapacity.
		GameMetaManager meta = GameUtility.GetMetaManager();
		MShopFriendSlot slotObject = null;
		if(meta != null)
		{
			MetaTable<MShopFriendSlot> table = meta.GetMetaTable("shop_friend_slots") as MetaTable<MShopFriendSlot>;
			//If more slot purchases are added to the table then sorting will need to be done on the server_id and get the latest.
			foreach(KeyValuePair<string, MShopFriendSlot> pair in table.data)
			{
				slotObject = pair.Value;
				break;
			}
			if(slotObject == null)
			{
				D.Log("Price of purchasing friend slot not found locally! unable to display proper value");
				return;
			}
		}

		Service.Get<PopupService>().ShowShopConfirmationPopup(
			ShopConfirmationType.FriendCapacity,
			(int)(slotObject.fsg),
			(int)(slotObject.dp),
			title,
			delegate(object[] action)
			{
				ClosePopup();
				// Cancelling the confirmation is the only point where the cancel callback fires.
				if (OnPurchaseCancelCallback != null)
				{
					OnPurchaseCancelCallback.InvokeEvent();
				}
			},
			delegate(object[] action)
			{
				PurchaseFriendCapacity(location, OnPurchaseSuccessCallback,OnPurchaseFailureCallback,OnPurchaseCancelCallback);
			});
	}

	public void ShopButtonHeroPower(int quantity, int cost, uint itemIndex, string title = "", ShopActivityLocation location = ShopActivityLocation.Shop, GalnovoAction OnPurchaseCallback = null, GalnovoAction OnCancelCallback = null, GalnovoAction OnCloseCallback = null)
	{
		// Quantity and cost come from the caller, not from the meta table; itemIndex is what the
		// server request and the later lookup use.
		Service.Get<PopupService>().ShowShopConfirmationPopup(
			ShopConfirmationType.HeroPower,
			quantity,
			cost,
			title,
			delegate(object[] action)
			{
				ClosePopup();
				if (OnCancelCallback != null) {
					OnCancelCallback.InvokeEvent();
				}
			},
			delegate(object[] action)
			{
				// The confirmation is closed before the request, so the polling overlay and any
				// result popup appear without it.
				ClosePopup();
				PurchaseHeroPower(itemIndex, location, OnPurchaseCallback, OnCloseCallback);
			});
	}

	void PurchaseFriendCapacity(ShopActivityLocation location = ShopActivityLocation.Shop, GalnovoAction OnPurchaseSuccessCallback = null, GalnovoAction OnPurchaseFailureCallback = null, GalnovoAction OnPurchaseCancelCallback = null)
	{
		// Saved first because OnPurchaseFriend reads them when the response arrives. A later
		// friend purchase replaces them.
		m_location = location;
		m_OnPurchaseSuccessCallback = OnPurchaseSuccessCallback;
		Service.Get<PopupService>().CloseTopestPopup(false);

		GamePlayer player = GameUtility.GetGamePlayer();
		long remainingCapacity = player.friend_capacity_purchased;
		// Refused locally once friend_capacity_purchased reaches 25. The failure callback fires
		// only after the player presses OK.
		if(remainingCapacity >= 25L)
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_SHOP_PURCHASE_FRIEND_CAPACITY_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("POPUP_SHOP_PURCHASE_FRIEND_CAPACITY_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors, 
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				delegate(object[] action)
				{
					Service.Get<PopupService>().CloseTopestPopup(false);
					if (OnPurchaseFailureCallback != null) {
						OnPurchaseFailureCallback.InvokeEvent();
					}
				});
		}
		else
		{
			// Price check against the first meta entry's dp. On a shortfall, the shop location
			// gets the shop prompt. Other locations get the battle prompt with
			// purchaseForFriendSlot set, so its OK opens the friend-slot buy popup.
			GameMetaManager meta = GameUtility.GetMetaManager();
			MShopFriendSlot slotObject = null;
			if(meta != null)
			{
				MetaTable<MShopFriendSlot> table = meta.GetMetaTable("shop_friend_slots") as MetaTable<MShopFriendSlot>;
				//If more slot purchases are added to the table then sorting will need to be done on the server_id and get the latest.
				foreach(KeyValuePair<string, MShopFriendSlot> pair in table.data)
				{
					slotObject = pair.Value;
					break;
				}
				if(slotObject != null)
				{
					if(!player.isEnoughPremiumCurrency((int)slotObject.dp))
					{
						//Insufficient gems! open store?
						if(location == ShopActivityLocation.Shop)
						{
							this.OnInsufficientDiamonds((int)slotObject.dp);
						}
						else
						{
							this.onInsufficientDiamondsInBattle((int)slotObject.dp, null, false, 0, false, true);
						}
						return;
					}
				}
				else
				{
					D.Log("Price of inventory slot not found locally!");
				}

			}
			
			//http request
			if(Service.Get<ServerService>().FriendExtensionPurchase(0, slotObject._id, OnPurchaseFriend) == null)
			{
				// A null return means no request was sent. A synthetic UNKNOW_ERROR goes straight
				// to HandleErrorMessage, bypassing OnPurchaseFriend, so no overlay is shown and no
				// callback runs.
				HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
				//Handle the error message
				GameUtility.HandleErrorMessage(response.Status);
			}
			else
			{
				//brings up the polling gif to shield underlining ui - disable wrap content if you want to display text
				Service.Get<PopupService>().ShowPolling(string.Empty);
			}
		}
	}

	void OnPurchaseFriend(object[] param)
	{
		// Hidden first so the overlay clears whichever branch follows, including the early return.
		Service.Get<PopupService>().HidePolling();
		GameMetaManager meta = GameUtility.GetMetaManager();
		MShopFriendSlot slotObject = null;
		if(meta != null)
		{
			// The first meta entry is read again to know how much capacity the purchase granted
			// and what to ask for on a gem shortfall.
			MetaTable<MShopFriendSlot> table = meta.GetMetaTable("shop_friend_slots") as MetaTable<MShopFriendSlot>;
			//If more slot purchases are added to the table then sorting will need to be done on the server_id and get the latest.
			foreach(KeyValuePair<string, MShopFriendSlot> pair in table.data)
			{
				slotObject = pair.Value;
				break;
			}
			if(slotObject == null)
			{
				D.Log("Price of purchasing friend slot not found locally! unable to display proper value");
				return;
			}
		}

		// The server service passes the HttpResponse as the first element.
		HttpResponse response = param[0] as  HttpResponse;
		if(response.IsSuccess())
		{
			GamePlayer player = GameUtility.GetGamePlayer();

			// Local credit mirrors the server grant; for example, 20 purchased plus an fsg of 5
			// makes 25, after which PurchaseFriendCapacity refuses further purchases.
			player.friend_capacity_purchased += (int)slotObject.fsg;

			m_hud_service.RefreshHUD();

			Service.Get<PopupService>().ShowShopSuccessPopup(
				ShopConfirmationType.FriendCapacity,
				(int)(slotObject.fsg),
				delegate(object[] action)
				{
					ClosePopup();
					if (m_OnPurchaseSuccessCallback != null) {
						m_OnPurchaseSuccessCallback.InvokeEvent();
					}
				});
		}
		else if(response.Status == StatusCode.NOT_ENOUGH_GEMS)
		{
			//Insufficient gems! open store?
			if(m_location == ShopActivityLocation.Shop)
			{
				// m_location was saved when the request went out, so the prompt matches where the
				// purchase started.
				this.OnInsufficientDiamonds((int)slotObject.dp);
			}
			else
			{
				this.onInsufficientDiamondsInBattle((int)slotObject.dp, null, false, 0, false, true);
			}
		}
		else
		{
			//Handle the error message
			GameUtility.HandleErrorMessage(response.Status);
		}
	}

	void PurchaseUnitInventoryCapacity()
	{
		// The confirmation popup is closed before either the cap message or the server request.
		Service.Get<PopupService>().CloseTopestPopup(false);

		GamePlayer player = GameUtility.GetGamePlayer();
		long remainingCapacity = player.GetTotalUnitInventoryCapacityCap();
		// Refused locally when GetTotalUnitInventoryCapacityCap() is 500 or more; the server is
		// not called.
		if(remainingCapacity >= 500L)
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_SHOP_PURCHASE_UNIT_INVENTORY_CAPACITY_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("POPUP_SHOP_PURCHASE_UNIT_INVENTORY_CAPACITY_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors, 
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				delegate(object[] action)
				{
					ClosePopup();
				});
		}
		else
		{
			GameMetaManager meta = GameUtility.GetMetaManager();
			MShopInventorySlot slotObject = null;
			if(meta != null)
			{
				MetaTable<MShopInventorySlot> table = meta.GetMetaTable("shop_inventory_slots") as MetaTable<MShopInventorySlot>;
				//If more slot purchases are added to the table then sorting will need to be done on the server_id and get the latest. 
				foreach(KeyValuePair<string, MShopInventorySlot> pair in table.data)
				{
					slotObject = pair.Value;
					break;
				}
				if(slotObject != null)
				{
					// Unlike the friend path, a shortfall here always uses the shop-screen prompt,
					// since no location is tracked.
					if(!player.isEnoughPremiumCurrency((int)slotObject.dp))
					{
						//Insufficient gems! open store?
						this.OnInsufficientDiamonds((int)slotObject.dp);
						return;
					}
				}
				else
				{
					D.Log("Price of inventory slot not found locally!");
				}
				
			}
			
			//http request
			if(Service.Get<ServerService>().InventoryExtensionPurchase(0, slotObject._id, PurchaseUnitInventoryCapacityCallback) == null)
			{
				// No request was sent; the error is shown directly, and
				// PurchaseUnitInventoryCapacityCallback never runs.
				HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
				//Handle the error message
				GameUtility.HandleErrorMessage(response.Status);
			}
			else
			{
				//brings up the polling gif to shield underlining ui - disable wrap content if you want to display text
				Service.Get<PopupService>().ShowPolling(string.Empty);
			}
		}
	}
	
	public void PurchaseUnitInventoryCapacityCallback(object[] param)
	{
		// The overlay is hidden before the meta lookup, so an early return still clears it.
		Service.Get<PopupService>().HidePolling();
		GameMetaManager meta = GameUtility.GetMetaManager();
		MShopInventorySlot slotObject = null;
		if(meta != null)
		{
			MetaTable<MShopInventorySlot> table = meta.GetMetaTable("shop_inventory_slots") as MetaTable<MShopInventorySlot>;
			//If more slot purchases are added to the table then sorting will need to be done on the server_id and get the latest. 
			foreach(KeyValuePair<string, MShopInventorySlot> pair in table.data)
			{
				slotObject = pair.Value;
				break;
			}
			if(slotObject == null)
			{
				D.Log("Inventory slot data not found locally!");
				return;
			}
		}

		HttpResponse response = param[0] as  HttpResponse;
		if(response.IsSuccess())
		{
			GamePlayer player = GameUtility.GetGamePlayer();

			
			// For example, 40 purchased plus an isg of 10 gives 50; IsDirty then marks the player
			// as changed.
			player.unit_inventory_capacity_purchased += (int)slotObject.isg;
			player.IsDirty = true;
			
			m_hud_service.RefreshHUD();

			// Fired before the success popup so listeners can react while the popup is up.
			if(OnServiceClose != null)
				OnServiceClose.InvokeEvent();

			Service.Get<PopupService>().ShowShopSuccessPopup(
				ShopConfirmationType.InventoryCapacity,
				(int)(slotObject.isg),
				delegate(object[] action)
				{
					ClosePopup();
				});
		}
		else
		{
			if(response.Status == StatusCode.NOT_ENOUGH_GEMS)
			{
				//Insufficient gems! open store?
				this.OnInsufficientDiamonds((int)slotObject.dp);
			}
			else
			{
				//Handle the error message
				GameUtility.HandleErrorMessage(response.Status);
			}
		}
	}
	
	void PurchaseRestoreEnergy()
	{
		// Closes the confirmation before the full-energy check or the request.
		Service.Get<PopupService>().CloseTopestPopup(false);

		GamePlayer player = GameUtility.GetGamePlayer();
		int remainingEnergy = player.GetEnergy();

		// For example, with energy 60 and max 60 the server is never called and a fail popup
		// explains why.
		if(remainingEnergy >= player.GetMaxEnergy())
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_SHOP_RESTORE_ENERGY_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("POPUP_SHOP_RESTORE_ENERGY_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors, 
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				delegate(object[] action)
				{
					ClosePopup();
				});
		}
		else
		{
			//http request
			if(Service.Get<ServerService>().RefillQuestEnergy(0, OnPurchaseRefillEnergyCallback) == null)
			{
				// Unlike the friend and inventory paths, the synthetic error goes through the
				// normal response handler. HidePolling therefore runs even though no overlay was
				// shown.
				HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
				OnPurchaseRefillEnergyCallback(new object[]{response});
			}
			else
			{
				//brings up the polling gif to shield underlining ui - disable wrap content if you want to display text
				Service.Get<PopupService>().ShowPolling(string.Empty);
			}
		}
	}
	
	
	public void OnPurchaseRefillEnergyCallback(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as  HttpResponse;
		
		if(response.IsSuccess())
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			
			// Energy is set to the maximum locally; the response body is not read for an amount.
			player.RefillEnergyToMax();
			
			m_hud_service.RefreshHUD();
			
			Service.Get<PopupService>().ShowShopSuccessPopup(
				ShopConfirmationType.Energy,
				0, //energy quantity not required
				delegate(object[] action)
				{
					ClosePopup();
				});
		}
		else if(response.Status == StatusCode.NOT_ENOUGH_GEMS)
		{
			//Insufficient gems! open store?
			this.OnInsufficientDiamonds(1);
		}
		else
		{
			//Handle the error message
			GameUtility.HandleErrorMessage(response.Status);
		}
	}

	void PurchaseHeroPower(uint index, ShopActivityLocation location, GalnovoAction OnPurchaseCallback = null, GalnovoAction OnCloseCallback = null)
	{
		//http request
		if(Service.Get<ServerService>().HeroPowerPurchase(0, index, PurchaseHeroPowerResponse) == null)
		{
			HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
			PurchaseHeroPowerResponse(new object[]{response});
		}
		else
		{
			//brings up the polling gif to shield underlining ui - disable wrap content if you want to display text
			Service.Get<PopupService>().ShowPolling(string.Empty);
			// Stored only after the request is sent, because the response handler reads them.
			OnHeroPowerPurchaseCallback = OnPurchaseCallback;
			OnHeroPowerPurchaseCloseCallback = OnCloseCallback;
			m_heroPowerPurchaseID = index;
			m_location = location;
		}
	}

	public void PurchaseHeroPowerResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as  HttpResponse;

		if(response.IsSuccess())
		{
			// A body that does not deserialize into HeroPowerPurchaseResponse shows a fail popup;
			// the player is not credited and no callback runs.
			string bodyResponse = response.GetDecodedResponse();

			//Extract the response object
			HeroPowerPurchaseResponse res = JsonReader.Deserialize<HeroPowerPurchaseResponse>(bodyResponse);
			if(res == null)
			{
				Service.Get<PopupService>().ShowGeneralPopup(
					Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
					Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
					ErrorType.OtherErrors, 
					Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					delegate(object[] action)
					{
						ClosePopup();
					});
			}
			else
			{
				uint returnedServerId = res._id;
				//Get the name of the hp
				MShopHeroPower hp = null;
				// hp_granted is used only for the success popup's quantity. It comes from the meta
				// row whose _id equals the returned _id, or from res.hpg when no row matches.
				uint hp_granted = 0;
				GameMetaManager meta = GameUtility.GetMetaManager();
				if(meta != null)
				{
					MetaTable<MShopHeroPower> table = meta.GetMetaTable("shop_hero_power") as MetaTable<MShopHeroPower>;
					foreach(KeyValuePair<string, MShopHeroPower> pair in table.data)
					{
						if(pair.Value._id == returnedServerId)
						{
							hp = pair.Value;
							break;
						}
					}
				}
				if(hp == null)
				{
					hp_granted = res.hpg;
				}
				else
				{
					hp_granted = hp.hpg;
				}

				//Success response -> update model -> show confirmation -> call relevant update screen ui or close popup
				GamePlayer player = GameUtility.GetGamePlayer();
				
				// The player is credited with the amount from the server response.
				player.AddHeroPower((int)(res.hpg));

				// Cleared after use so a later purchase does not trigger it again.
				if(this.OnHeroPowerPurchaseCallback != null)
				{
					this.OnHeroPowerPurchaseCallback.InvokeEvent();
					this.OnHeroPowerPurchaseCallback = null;
				}

				// The close callback runs before the top popup is closed; the field itself is not
				// cleared here.
				if(this.OnHeroPowerPurchaseCloseCallback != null)
				{
					this.OnHeroPowerPurchaseCloseCallback.InvokeEvent();
					this.ClosePopup();
					this.OnHeroPowerPurchaseCallback = null;
				}

				m_hud_service.RefreshHUD();
				
				Service.Get<PopupService>().ShowShopSuccessPopup(
					ShopConfirmationType.HeroPower,
					(int)(hp_granted),
					delegate(object[] action)
					{
						ClosePopup();
					});
			}
		}
		else if(response.Status == StatusCode.NOT_ENOUGH_GEMS)
		{
			//Get the associated dp for the hp
			uint index = m_heroPowerPurchaseID;
			// Reset right after reading, so a later response cannot match against this index.
			m_heroPowerPurchaseID = 0;
			MShopHeroPower hp = null;
			GameMetaManager meta = GameUtility.GetMetaManager();
			if(meta != null)
			{
				MetaTable<MShopHeroPower> table = meta.GetMetaTable("shop_hero_power") as MetaTable<MShopHeroPower>;
				foreach(KeyValuePair<string, MShopHeroPower> pair in table.data)
				{
					if(pair.Value._id == index)
					{
						hp = pair.Value;
						break;
					}
				}
			}

			// If no meta row matches the stored index, or the location is neither Shop nor
			// DuringBattle, no insufficient-currency popup appears.
			if(hp != null)
			{
				//Insufficient gems! open store?
				if(m_location == ShopActivityLocation.Shop)
				{
					this.OnInsufficientDiamonds((int)hp.dp);
				}
				else if (m_location == ShopActivityLocation.DuringBattle)
				{
					// hpg is passed as heroPowerKey. purchaseForHeroPower and
					// purchaseForFriendSlot are both true, but hero power is checked first in the
					// OK handler, so the hero-power buy popup is the one shown.
					this.onInsufficientDiamondsInBattle((int)hp.dp, this.OnHeroPowerPurchaseCloseCallback, true, (int)hp.hpg, false, true);
				}
			}
		}
		else
		{
			//Handle the error message
			GameUtility.HandleErrorMessage(response.Status);
		}
	}
	
	private void ClosePopup()
	{
		// Closes only the topmost popup, unlike the CloseAllPopups used in the battle prompt.
		Service.Get<PopupService>().CloseTopestPopup(false);
	}

	private void SwitchToIAPList()
	{
		OnIAPListOpen.InvokeEvent();
	}

	#region Bundle

	/// <summary>
	/// Saves the permanant bundles to game player.
	/// </summary> 
	private void SavePermanantBundlesToGamePlayer()
	{
		// With no dictionary, nothing is saved. Otherwise the dictionary is rebuilt from scratch
		// from the permanent bundles in m_bundleList, keyed by BundleID. The one-entry-per-ID rule
		// of the list keeps these adds from colliding.
		if (GameUtility.GetGamePlayer ().bundleDictionary == null) 
			return;

		GameUtility.GetGamePlayer().bundleDictionary.Clear ();
		foreach (BundleObject bo in BundleList)
		{
			if (bo.Type == BundleType.Permanent)
			{
				GameUtility.GetGamePlayer().bundleDictionary.Add(bo.BundleID, bo);
			}
		}
		
		GameUtility.GetGamePlayer().IsDirty = true;
	}
	/// <summary>
	/// Lpad up all the default bunldes into the list
	/// </summary>
	private void LoadDefaultBundlesIntoList()
	{
		// A null dictionary leaves the list empty. An empty dictionary seeds two built-in bundles
		// and saves them. Otherwise the saved bundles are re-added through
		// LoadBundleObjectIntoList, which drops expired or over-limit ones.
		if (GameUtility.GetGamePlayer ().bundleDictionary == null) 
			return;
		if (GameUtility.GetGamePlayer ().bundleDictionary.Count == 0) {
			
			// The two defaults have bundle_id 1 and 2 and type 0; the save that follows keeps them
			// only if that type deserializes to BundleType.Permanent.
			string defaultBundle1= "{\"purchase_limit\":0,\"item_coins\":50000,\"item_hero_power\":3,\"_description\":\"NORMAL_BUNDLE_DESC_0001\",\"price\":3,\"item_energy\":50,\"_name\":\"NORMAL_BUNDLE_NAME_0001\",\"item_social_currency\":500,\"bundle_id\":1,\"_id\":2,\"type\":0}";
			string defaultBundle2= "{\"purchase_limit\":0,\"item_coins\":200000,\"item_hero_power\":10,\"_description\":\"NORMAL_BUNDLE_DESC_0002\",\"price\":10,\"item_energy\":200,\"_name\":\"NORMAL_BUNDLE_NAME_0002\",\"item_social_currency\":2000,\"bundle_id\":2,\"_id\":1,\"type\":0}";
			LoadBundleIntoList(defaultBundle1);
			LoadBundleIntoList(defaultBundle2);
			
			//save these 2 permanant default bundle to Game player
			SavePermanantBundlesToGamePlayer();
			
		}else {
			foreach (KeyValuePair<int, BundleObject> bundle in GameUtility.GetGamePlayer().bundleDictionary)
			{
				LoadBundleObjectIntoList (bundle.Value);
			}
		}
	}
	/// <summary>
	/// Deserialize the bundle json into list
	/// </summary>
	private void LoadBundleIntoList(string bundleData)
	{
		// The JSON field names must match BundleObject's mapping for the deserialized values to be
		// filled.
		BundleObject bundle = (BundleObject)(JsonReader.Deserialize<BundleObject>(bundleData));
		LoadBundleObjectIntoList (bundle);
	}
	
	/// <summary>
	/// Loads the single bundle to the list;
	/// If it is an event bundle, it will be put to the first item if it is not expired for
	/// </summary>
	public void LoadBundleObjectIntoList(BundleObject newBundle)
	{
		// index remembers where an existing bundle with the same BundleID sat, so a replacement
		// keeps its place. For example, in [A(id 5), B(id 7)] a new id-7 bundle removes B and is
		// inserted at position 1. A new event bundle with no match goes to position 0.
		int index = -1;
		
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			BundleObject bundle = m_bundleList[i];
			if (bundle.BundleID == newBundle.BundleID)
			{
				index = i;
				m_bundleList.Remove(bundle);
				break;
			}
		}
		
		// The old entry was already removed above. An expired or over-limit replacement therefore
		// takes the bundle out of the list.
		if (!newBundle.IsExpire() && !newBundle.IsOverPurchaseLimit())
		{
			if(newBundle.IsEvent || newBundle.IsEventTriggered)
			{
				if(newBundle.IsEventTriggered)
				{
					// A triggered event bundle is kept only while its trigger duration is still
					// running at the current time.
					long currentTime = Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
					if(!newBundle.IsTriggerDurationOver(currentTime))
					{
						m_bundleList.Insert((index != -1) ? index : 0, newBundle);
					}
				}//Move the bundle to the front of the list as priority
				else
				{
					m_bundleList.Insert((index != -1) ? index : 0, newBundle);
				}
			}
			else
			{
				// A permanent bundle with no earlier entry is appended to the end, after any event
				// bundles.
				if (index == -1)
				{
					m_bundleList.Add(newBundle);
				}
				else
				{
					m_bundleList.Insert(index, newBundle);
				}
			}
		}
	}
	
	/// <summary>
	/// Filters the bundle in list.
	/// </summary>
	public void FilterBundleInList()
	{
		long currentTime = Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
		
		// RemoveAt shifts later items down, so i is stepped back to examine the item that moved
		// into the freed slot. For example, removing index 2 of 5 means index 2 is checked again.
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			BundleObject bundle = (BundleObject)m_bundleList[i];
			if (bundle.IsExpire() || bundle.IsOverPurchaseLimit() || bundle.IsTriggerDurationOver(currentTime))
			{
				m_bundleList.RemoveAt(i);
				--i;
			}
		}
	}
	
	/// <summary>
	/// Checks all bundles in the list to see if there is any event bundle avaliable
	/// </summary>
	public void CheckAllBundlesTrigger(long serverTime, GalnovoAction callback = null)
	{
		// The loop stops at the first bundle that qualifies, in list order. Only that one
		// triggered bundle is activated per call, with serverTime as its start.
		bool showEvent = false;
		
		foreach(BundleObject bundle in BundleList)
		{
			if(bundle.IsEventTriggered && bundle.CheckIsTriggerConditionFulfilled())
			{
				bundle.ActivateTrigger(serverTime);
				showEvent = true;
				break;
			}
			else if(bundle.IsEvent && !bundle.IsExpire())
			{
				showEvent = true;
				break;
			}
		}
		
		// The HUD alert and m_eventBundleAvailable are set together, both on and off, so they
		// always agree after this call.
		if(showEvent)
		{
			Service.Get<HUDService>().EnableNewEventBundleObject(true, ShopTabAlertType.BundleNotifier);
			m_eventBundleAvailable = true;
		}
		else
		{
			Service.Get<HUDService>().EnableNewEventBundleObject(false, ShopTabAlertType.BundleNotifier);
			m_eventBundleAvailable = false;
		}
		
		// The callback runs whether or not an event was found.
		if(callback != null)
		{
			callback.InvokeEvent();
		}
	}
	
	/// <summary>
	/// Determines if the bundle is list empty. This will filter out bundle that is not expired and not reach purchased limits
	/// </summary>
	/// <returns><c>true</c> if the bundle is list empty otherwise, <c>false</c>.</returns>
	public bool IsBundleListEmpty()
	{
		D.Log("DEBUG_SHOP: bundle list count is " + m_bundleList.Count);

		// An empty list is reported as empty without reading the time. Otherwise the first bundle
		// that passes the check below makes the result false.
		if (m_bundleList.Count == 0)
		{
			return true;
		}
		
		long currentTime = Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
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
	/// Determines if the event bundle is exist in the bundle list
	/// </summary>
	/// <returns><c>true</c> if there is bundle instance of IsEvent true in bundle otherwise, <c>false</c>.</returns>
	public bool IsEventBundleExist()
	{
		long currentTime = Convert.ToInt64(EvbeDorUtilities.GetCurrentTime());
		foreach (BundleObject bundle in m_bundleList)
		{
			// Only event or triggered bundles count, and each must pass all three checks against
			// the current time.
			if(bundle.IsEvent || bundle.IsEventTriggered)
			{
				if (!bundle.IsExpire() && !bundle.IsOverPurchaseLimit() && !bundle.IsTriggerDurationOver(currentTime))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Grabs all bundles of all types from the server
	/// </summary>
	public void GetBundleData(GalnovoAction callback = null, bool background = true)
	{
		// Without a network the call returns at once: the callback is dropped, and the in-progress
		// flag and the background setting keep their previous values.
		if(EvbeDorUtilities.IsNetworkNotAvailable ())
			return;

		m_isGettingEventBundleData = true;
		m_getBundleCallback = callback;
		m_Background = background;
		
		// A null return means no request was sent; the synthetic error follows the same failure
		// path as a server error.
		if(Service.Get<ServerService>().GetBundleData(0, OnGetBundleDataResponse) == null)
		{
			HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
			OnGetBundleDataResponse(new object[]{response});
		}
	}
	
	/// <summary>
	/// Handles the response of getting the bundle from the server
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void OnGetBundleDataResponse(object[] param)
	{
		HttpResponse response = param[0] as HttpResponse;
		
		// Any result other than success takes the failure branch, and the list keeps its current
		// contents.
		if(response.IsSuccess())
		{
			// Server time, not device time, is what CheckAllBundlesTrigger later uses to start
			// triggers.
			m_bundleLastUpdateTime = response.Time();
			string body = response.GetDecodedResponse();
			D.Log(body);
			// The list is cleared so the server response is the only source; local defaults and
			// saved bundles are dropped before reloading.
			m_bundleList.Clear ();
			//Initial object	
			UpdatePermanentBundleResponse updatePermanentResponse = JsonReader.Deserialize<UpdatePermanentBundleResponse>(body);
			if(updatePermanentResponse.permanent_bundle != null) 
			{	
				foreach(BundleObject bundle in updatePermanentResponse.permanent_bundle)
				{
					LoadBundleObjectIntoList(bundle);
				}
			}
			
			UpdateEventBundleResponse updateEventResponse = JsonReader.Deserialize<UpdateEventBundleResponse>(body);
			if(updateEventResponse.event_bundle != null)
			{
				foreach(BundleObject bundle in updateEventResponse.event_bundle)
				{
					LoadBundleObjectIntoList(bundle);
				}
			}

			// The saved permanent bundles are replaced with the server's permanent set before
			// triggers are checked.
			SavePermanantBundlesToGamePlayer ();
			
			CheckAllBundlesTrigger(m_bundleLastUpdateTime);

			if(m_getBundleCallback != null)
			{
				m_getBundleCallback.InvokeEvent();
				m_getBundleCallback = null;
			}
		}
		else
		{
			if(!m_Background)
			{
				// The flag is reset before returning, so every path clears it.
				if(GameUtility.HandleErrorMessage(response.Status))
				{
					m_isGettingEventBundleData = false;
					return;
				}
			}
		}
		m_isGettingEventBundleData = false;
	}
	
	
	/// <summary>
	/// Purchases the currency bundle.
	/// </summary>
	/// <param name="bundleObject">Bundle object.</param>
	/// <param name="currentTime">Current time.</param>
	/// <param name="successCallback">Success callback.</param>
	/// <param name="failureCallback">Failure callback.</param>
	public void PurchaseBundle(BundleObject bundleObject, long currentTime = 0, GalnovoAction successCallback = null, GalnovoAction failureCallback = null)
	{
		// Local checks run in this order: expired, over limit, trigger condition, trigger overdue,
		// then currency. The first failure sends [bundle, failure type] to failureCallback and
		// returns without any server call. currentTime defaults to 0 and is passed to the trigger
		// and promotion checks.
		GamePlayer player = GameUtility.GetGamePlayer();

		if(bundleObject.IsExpire())
		{
			if (failureCallback != null) failureCallback.InvokeEvent(new object[]{bundleObject, ShopPurchaseFailureType.ItemExpired});
			return;
		}
		
		//if over purchase limit
		if(bundleObject.IsOverPurchaseLimit())
		{
			if (failureCallback != null) failureCallback.InvokeEvent(new object[]{bundleObject, ShopPurchaseFailureType.OverPurchaseLimit});
			return;
		}
		
		if(bundleObject.IsEventTriggered )
		{
			//if trigger condition not fulfilled
			if(!bundleObject.CheckIsTriggerConditionFulfilled())
			{
				if (failureCallback != null) failureCallback.InvokeEvent(new object[]{bundleObject, ShopPurchaseFailureType.EventTriggeredConditionNotFulfilled});
				return;
			}
			
			//if trigger is over due
			if(bundleObject.IsTriggerDurationOver(currentTime))
			{
				if (failureCallback != null) failureCallback.InvokeEvent(new object[]{bundleObject, ShopPurchaseFailureType.EventTriggeredOverDue});
				return;
			}
		}

		int cost = 0;

		// The promotional price applies only to event or triggered bundles on promotion at
		// currentTime. For example, Cost 10 and PromoCost 6 on promotion means 6 is checked.
		if(bundleObject.IsEvent || bundleObject.IsEventTriggered)
		{
			//if on promotion
			if(bundleObject.IsOnPromotion(currentTime))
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

		//if have enough money
		if(!player.isEnoughPremiumCurrency(cost))
		{
			if (failureCallback != null) failureCallback.InvokeEvent(new object[]{bundleObject, ShopPurchaseFailureType.NotEnoughPremiumCurrency});
			return;
		}

		int 		bundleID = bundleObject.BundleID;
		BundleType 	bundleType = bundleObject.Type;

		// Stored before the request because OnPurchaseBundleResponse reads them. The
		// synthetic-error path below also needs them.
		OnBundlePurchaseSuccess 	= successCallback;
		OnBundlePurchaseFailure 	= failureCallback;
		m_purchaseBundle			= bundleObject;
		m_onBundlePurchaseCurrentTime = currentTime;
		//http request
		if(Service.Get<ServerService>().BundlePurchase(0, bundleID, bundleType , OnPurchaseBundleResponse) == null)
		{
			HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
			OnPurchaseBundleResponse(new object[]{response});	
		}
		else
		{
			//brings up the polling gif to shield underlining ui - disable wrap content if you want to display text
			Service.Get<PopupService>().ShowPolling(string.Empty);
		}
	}
	
	private void OnPurchaseBundleResponse(object[] param)
	{
		// The overlay is hidden on every outcome, including the synthetic error where none was
		// shown.
		Service.Get<PopupService>().HidePolling();

		HttpResponse response = param[0] as  HttpResponse;
		
		if(response.IsSuccess())
		{
			// The bundle records its own purchase first, so FilterBundleInList can then drop it if
			// it has reached its limit.
			if(m_purchaseBundle != null)
			{
				m_purchaseBundle.PurchaseBundle();
			}

			//remove any unqualified bundle such as event or limited purchases
			FilterBundleInList();
			//refresh the Bundle tab
			CheckAllBundlesTrigger(m_onBundlePurchaseCurrentTime);
			
			if(OnBundlePurchaseSuccess != null)
				OnBundlePurchaseSuccess.InvokeEvent(new object[]{m_purchaseBundle});
		}
		else
		{
			// Only NOT_ENOUGH_GEMS reaches the failure callback; other errors go to
			// HandleErrorMessage without it.
			if(response.Status == StatusCode.NOT_ENOUGH_GEMS)
			{
				if(OnBundlePurchaseFailure != null)
					OnBundlePurchaseFailure.InvokeEvent(new object[]{m_purchaseBundle, ShopPurchaseFailureType.NotEnoughPremiumCurrency});
			}
			else
			{
				GameUtility.HandleErrorMessage(response.Status);
			}
		}
		
		// Pending state is cleared on every path, so a late or repeated response finds no bundle
		// or callbacks.
		m_purchaseBundle = null;
		OnBundlePurchaseSuccess = null;
		OnBundlePurchaseFailure = null;
		m_onBundlePurchaseCurrentTime = 0;
	}

	#endregion Bundle

	public  void OnShopButtonResearchPoints(string title = "")
	{
		// Confirming leads to PurchaseRestoreResearchPoints, which checks for a full pool before
		// any server call.
		Service.Get<PopupService>().ShowShopConfirmationPopup(
			ShopConfirmationType.ResearchPoint,
			0, //quantity not required
			1, //cost not required
			title, 
			delegate(object[] action)
			{
				ClosePopup();
			},
			delegate(object[] action)
			{
				PurchaseRestoreResearchPoints();
			});
	}

	private void PurchaseRestoreResearchPoints()
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		
		GamePlayer player = GameUtility.GetGamePlayer();
		int remainingResearchPoint = player.GetResearchPoint();
		
		// For example, 10 of 10 research points shows the fail popup and sends no request.
		if(remainingResearchPoint >= player.GetMaxResearchPoint())
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_RESEARCH_LAB_REFILL_TALENT_POINT_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("POPUP_RESEARCH_LAB_REFILL_TALENT_POINT_FAIL_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors, 
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				delegate(object[] action)
				{
					ClosePopup();
				});
		}
		else
		{
			//http request
			if(Service.Get<ServerService>().RefillPlayerTalentPoint(0, OnPurchaseRestoreResearchPointsCallback) == null)
			{
				// As in the energy path, the synthetic error goes through the normal handler,
				// which hides the overlay and shows the error.
				HttpResponse response = new HttpResponse(StatusCode.UNKNOW_ERROR, string.Empty);
				OnPurchaseRestoreResearchPointsCallback(new object[]{response});
			}
			else
			{
				//brings up the polling gif to shield underlining ui - disable wrap content if you want to display text
				Service.Get<PopupService>().ShowPolling(string.Empty);
			}
		}
	}

	public void OnPurchaseRestoreResearchPointsCallback(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;
		
		if(response.IsSuccess())
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			
			// Unlike energy's RefillEnergyToMax, this adds GetMaxResearchPoint() to the current
			// value through AddResearchPoint rather than setting it.
			player.AddResearchPoint(player.GetMaxResearchPoint());
			
			m_hud_service.RefreshHUD();
			
			Service.Get<PopupService>().ShowShopSuccessPopup(
				ShopConfirmationType.ResearchPoint,
				0, //quantity not required
				delegate(object[] action)
				{
					ClosePopup();
				});
		}
		else if(response.Status == StatusCode.NOT_ENOUGH_GEMS)
		{
			//Insufficient gems! open store?
			this.OnInsufficientDiamonds(1);
		}
		else
		{
			//Handle the error message
			GameUtility.HandleErrorMessage(response.Status);
		}
	}
}
