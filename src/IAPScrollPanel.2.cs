/*
 * Lists in-app purchase packs and runs their purchase flow. Start checks the network, asks
 * IAPService to load products, and polls until localized prices finish loading; only if they
 * loaded does it build one item per IAPObject. A click on an item, received through the static
 * event with a product ID, starts BuyProduct behind a polling popup, and IAPService's done or
 * cancelled events hide that popup and credit premium currency. In hero-power mode, set by
 * InitPurchaseForHeroPower, the pack must cover the hero-power price, and a successful purchase
 * converts part of it into hero power.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class IAPScrollPanel : MonoBehaviour
{
	[SerializeField]
	private UILabel m_heroPowerValueLabel;

	[SerializeField]
	private UILabel m_premiumCurrencyLabel;

	/// <summary>
	/// Normally set by InitPurchaseForHeroPower; the key is both the price-list lookup and the hero
	/// power that is granted.
	/// </summary>
	[SerializeField]
	private bool m_purchaseForHeroPower;

	[SerializeField]
	private bool m_purchaseForContinue;

	[SerializeField]
	private int m_heroPowerKey;

	public bool IsPurchaseForHeroPower
	{
		get
		{
			return m_purchaseForHeroPower;
		}
	}

	public bool IsPurchaseForContinue
	{
		get
		{
			return m_purchaseForContinue;
		}
	}

	/// <summary>
	/// The subscriptions are active only while the panel is enabled, so purchase results that
	/// arrive while it is disabled are not handled here.
	/// </summary>
	private void OnEnable()
	{
		IAPItemObject.OnIAPItemObjectClicked += OnIAPButtonClick;
		IAPService.OnPurchaseDone += IAPPurchaseDone;
		IAPService.OnPurchaseCancelled += IAPPurchaseCancelled;
	}

	private void OnDisable()
	{
		IAPItemObject.OnIAPItemObjectClicked -= OnIAPButtonClick;
		IAPService.OnPurchaseDone -= IAPPurchaseDone;
		IAPService.OnPurchaseCancelled -= IAPPurchaseCancelled;
	}

	private void Start()
	{
		StartCheckIsDownloadingIAPData(null);
	}

	public void InitPurchaseForHeroPower(int heroPowerKey)
	{
		m_purchaseForHeroPower = true;
		m_heroPowerKey = heroPowerKey;
	}

	public void InitPurchaseForContinue()
	{
		m_purchaseForContinue = true;
	}

	private void RefreshHeroPowerValue(object[] param)
	{
		if (m_heroPowerValueLabel != null)
		{
			m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
		}
		if (m_premiumCurrencyLabel != null)
		{
			m_premiumCurrencyLabel.text = GameUtility.GetGamePlayer().premium_currency.ToString();
		}
	}

	private void OnIAPButtonClick(object[] param)
	{
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable(null);
			return;
		}
		string productID = (string)param[0];
		AppstoreItem appstoreItem = EvbeDor.Service.Get<IAPService>().getItemWithProductID(productID);
		IAPObject iapObject = EvbeDor.Service.Get<IAPService>().GetIAPObject(productID);
		// If either lookup fails, the click does nothing and shows no popup.
		if (appstoreItem != null && iapObject != null)
		{
			D.Log("AttemptToPurchaseIAP");
			int amount = iapObject.Amount;
			// Counts the pack toward the hero-power price: a 100 pack plus 30 owned gives 130, so
			// a price of 150 opens the not-enough popup.
			int totalCurrency = amount + GameUtility.GetGamePlayer().premium_currency;
			int value = 1;
			if (m_purchaseForHeroPower)
			{
				if (!BH6Constants.SHOP_HERO_POWER_PRICE_LIST.TryGetValue(m_heroPowerKey, out value))
				{
					string okText = Text.Get("BUTTON_OK");
					EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_TITLE"), Text.Get("POPUP_SHOP_BUY_HERO_POWER_FAIL_DESCRIPTION"), ErrorType.OtherErrors, okText, delegate
					{
						EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
					}, string.Empty);
					return;
				}
				if (value > totalCurrency)
				{
					string okText = Text.Get("BUTTON_OK");
					EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GENERAL_FAILURE_TITLE"), Text.Get("POPUP_GENERAL_NOT_ENOUGH_PREMIUM_CURRENCY_MESSAGE"), ErrorType.OtherErrors, okText, delegate
					{
						EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
					}, Text.Get("BUTTON_CANCEL"), delegate
					{
						EvbeDor.Service.Get<PopupService>().CloseAllPopups();
						if (ShopBuyIAPPopupHandler.closeCallback != null)
						{
							ShopBuyIAPPopupHandler.closeCallback.InvokeEvent(new object[0]);
						}
					});
					return;
				}
			}
			// The polling popup stays up until IAPService raises the done or cancelled event.
			EvbeDor.Service.Get<PopupService>().ShowPolling();
			EvbeDor.Service.Get<IAPService>().BuyProduct(appstoreItem);
		}
	}

	private void StartCheckIsDownloadingIAPData(object[] param)
	{
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable(null);
		}
		else
		{
			EvbeDor.Service.Get<IAPService>().LoadProductList();
			StartCoroutine("CheckIsDownloadingIAPData");
		}
	}

	private IEnumerator CheckIsDownloadingIAPData()
	{
		// Checks every 0.2 s; if loading ends without LocalizedPriceLoaded, the panel stays empty.
		if (EvbeDor.Service.Get<IAPService>().LocalizedPriceLoading)
		{
			while (EvbeDor.Service.Get<IAPService>().LocalizedPriceLoading)
			{
				yield return new WaitForSeconds(0.2f);
			}
		}
		if (EvbeDor.Service.Get<IAPService>().LocalizedPriceLoaded)
		{
			SetupIAPPanel(null);
		}
		yield return null;
	}

	private void SetupIAPPanel(object[] param)
	{
		this.StartTask(SetupIAPPanel());
	}

	private IEnumerator SetupIAPPanel()
	{
		List<IAPObject> IAPObjectList = EvbeDor.Service.Get<IAPService>().IAPObjectList;
		// The store item is used when available so the localized price is shown; otherwise the
		// item falls back to the IAPObject's own fields.
		foreach (IAPObject obj in IAPObjectList)
		{
			GameObject IAPItem = NGUITools.AddChild(base.gameObject, Resources.Load("Shop/IAPItem") as GameObject);
			AppstoreItem item = EvbeDor.Service.Get<IAPService>().getItemWithProductID(obj.ProductID);
			if (item != null)
			{
				IAPItem.GetComponent<IAPItemObject>().Init(item);
			}
			else
			{
				IAPItem.GetComponent<IAPItemObject>().Init(obj);
			}
			IAPItem.transform.localScale = new Vector3(0.77f, 0.77f, 1f);
			// Applies each item's own root layer to all of its children.
			GameUtility.SetLayerRecursively(IAPItem, (BH6Constants.GameLayer)IAPItem.layer);
		}
		// Repositions once after all items are added, then waits one frame before logging.
		base.gameObject.GetComponent<UIGrid>().Reposition();
		yield return null;
		D.Log("Product List Load Complete");
	}

	private void IAPPurchaseCancelled(object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		string okText = Text.Get("BUTTON_OK");
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(string.Empty, Text.Get("POPUP_SHOP_PURCHASE_IAP_CANCEL_DESCRIPTION"), ErrorType.OtherErrors, okText, delegate
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}, string.Empty, null, false);
	}

	private void IAPPurchaseDone(object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		// Payload layout: param[0] is the success flag, and param[1] is the IAPObject on success
		// or an error string on failure.
		bool success = (bool)param[0];
		if (success)
		{
			IAPObject iapObject = (IAPObject)param[1];
			int amount = iapObject.Amount;
			GamePlayer gamePlayer = GameUtility.GetGamePlayer();
			gamePlayer.AddPremiumCurrency(amount);
			int value = 0;
			// The full pack is credited first, then the hero-power price is deducted: a 100 pack
			// with key 10 priced at 50 leaves +50 currency and +10 hero power.
			if (m_purchaseForHeroPower && m_heroPowerKey > 0 && BH6Constants.SHOP_HERO_POWER_PRICE_LIST.TryGetValue(m_heroPowerKey, out value))
			{
				gamePlayer.DeductPremiumCurrency(value);
				gamePlayer.AddHeroPower(m_heroPowerKey);
			}
			gamePlayer.IsDirty = true;
			EvbeDor.Service.Get<HUDService>().RefreshHUD();
			if (m_purchaseForHeroPower)
			{
				// Shows amount minus price; if the price lookup failed, value stays 0 and the full
				// amount is shown.
				EvbeDor.Service.Get<PopupService>().ShowShopSuccessPopupForHeroPowerAndIAP(m_heroPowerKey, amount - value, delegate
				{
					EvbeDor.Service.Get<PopupService>().CloseAllPopups();
					if (ShopBuyIAPPopupHandler.closeCallback != null)
					{
						ShopBuyIAPPopupHandler.closeCallback.InvokeEvent(new object[0]);
					}
				});
			}
			else
			{
				EvbeDor.Service.Get<PopupService>().ShowShopSuccessPopup(ShopConfirmationType.IAP, amount, delegate
				{
					EvbeDor.Service.Get<PopupService>().CloseAllPopups();
					if (ShopBuyIAPPopupHandler.closeCallback != null)
					{
						ShopBuyIAPPopupHandler.closeCallback.InvokeEvent(new object[0]);
					}
				});
			}
			return;
		}
		string errorMessage = (string)param[1];
		// An empty error message ends the purchase silently, with the polling popup already
		// hidden.
		if (!string.IsNullOrEmpty(errorMessage))
		{
			string okText = Text.Get("BUTTON_OK");
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE"), Text.Get("POPUP_SHOP_PURCHASE_IAP_FAIL_DESCRIPTION"), ErrorType.OtherErrors, okText, delegate
			{
				EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			}, string.Empty);
		}
	}
}
