/*
 * Fills a scrollable grid with one HeroPowerButton per entry in the hero-power price list, where
 * each key is the quantity and each value is the cost. While enabled, it listens to the static
 * button click event and forwards the quantity and cost to ShopService along with its location.
 * For the battle location it also passes a close callback. RefreshHeroPowerValue is handed to
 * ShopService as the completion callback that updates the labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class HeroPowerScrollPanel : MonoBehaviour
{
	public delegate void closeClicked();

	[SerializeField]
	private HeroPowerScrollPanelLocation m_location;

	[SerializeField]
	private UILabel m_heroPowerValueLabel;

	[SerializeField]
	private UILabel m_premiumCurrencyLabel;

	public closeClicked callbackOnCloseClicked;

	private void OnEnable()
	{
		// The event is static, so every enabled panel handles clicks from any hero-power button.
		HeroPowerButton.m_onClickCallback += OnHeroPowerButtonClick;
	}

	private void OnDisable()
	{
		HeroPowerButton.m_onClickCallback -= OnHeroPowerButtonClick;
	}

	private void Start()
	{
		foreach (KeyValuePair<int, int> heroPowerPrice in BH6Constants.SHOP_HERO_POWER_PRICE_LIST)
		{
			GameObject heroPowerButton = NGUITools.AddChild(base.gameObject, Resources.Load("Shop/HeroPowerButton") as GameObject);
			heroPowerButton.GetComponent<HeroPowerButton>().Init(heroPowerPrice.Key, heroPowerPrice.Value);
			// Hooks each button into this panel's drag component so that dragging on a button
			// scrolls the list.
			heroPowerButton.GetComponent<HeroPowerButton>().m_button.GetComponent<UIDragPanelContents>().draggablePanel = base.gameObject.GetComponent<UIDraggablePanel>();
			if (m_location == HeroPowerScrollPanelLocation.BATTLE)
			{
				// In battle the buttons are shrunk to 77%.
				heroPowerButton.transform.localScale = new Vector3(0.77f, 0.77f, 1f);
			}
			// Every child of the new button gets this panel's layer.
			GameUtility.SetLayerRecursively(heroPowerButton, (BH6Constants.GameLayer)base.gameObject.layer);
		}
		// Grid layout and scroll reset happen once, after all buttons exist.
		base.gameObject.GetComponent<UIGrid>().Reposition();
		base.gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
	}

	private void RefreshHeroPowerValue(object[] param)
	{
		// Battle shows bare numbers plus premium currency; the shop shows hero power with the same
		// ": " prefix as HeroPowerPanel; any other location changes nothing.
		if (m_location == HeroPowerScrollPanelLocation.BATTLE)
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
		else if (m_location == HeroPowerScrollPanelLocation.SHOP && m_heroPowerValueLabel != null)
		{
			m_heroPowerValueLabel.text = ": " + GameUtility.GetGamePlayer().hero_power;
		}
	}

	private void OnHeroPowerButtonClick(object[] param)
	{
		// The casts follow HeroPowerButton's payload order: quantity first, then total cost.
		int quantity = (int)param[0];
		int totalCost = (int)param[1];
		if (m_location == HeroPowerScrollPanelLocation.SHOP)
		{
			EvbeDor.Service.Get<ShopService>().ShopButtonHeroPower(quantity, totalCost, string.Empty, HeroPowerScrollPanelLocation.SHOP, RefreshHeroPowerValue);
		}
		else if (m_location == HeroPowerScrollPanelLocation.BATTLE)
		{
			EvbeDor.Service.Get<ShopService>().ShopButtonHeroPower(quantity, totalCost, string.Empty, HeroPowerScrollPanelLocation.BATTLE, RefreshHeroPowerValue, null, ShopBuyHeroPowerPopupHandler.closeCallback);
		}
	}
}
