/*
 * Builds the list of hero power packs from the shop_hero_power meta table and turns a click on any
 * pack into a purchase request. Start creates one HeroPowerButton per table row, in ascending _id
 * order. OnEnable hooks the buttons' shared static click callback. OnHeroPowerButtonClick unpacks
 * the click's arguments and passes them to ShopService, together with RefreshHeroPowerValue for
 * the balance labels. m_location chooses the button scale, the label format and whether a close
 * callback is passed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

// ################################################################################
/*! \class HeroPowerScrollPanel
 *
 * \brief Hero power scroll panel.
 * 
 */
// ################################################################################

public class HeroPowerScrollPanel : MonoBehaviour
{
  	public delegate void closeClicked();

	// ################################################################################
	// INSPECTOR VARIABLES
	// ################################################################################
	
	[SerializeField] private ShopActivityLocation m_location;
	[SerializeField] private UILabel m_heroPowerValueLabel;
	[SerializeField] private UILabel m_premiumCurrencyLabel;
	
	public closeClicked callbackOnCloseClicked;
	
	void OnEnable()
	{
		// The callback is static, so every enabled panel receives clicks from every enabled
		// HeroPowerButton.
		HeroPowerButton.m_onClickCallback += OnHeroPowerButtonClick;
	}
	
	void OnDisable()
	{
		HeroPowerButton.m_onClickCallback -= OnHeroPowerButtonClick;
	}
		
	void Start () 
	{
		var metaManager = GameUtility.GetMetaManager();
		// Without a meta manager no buttons are created and the list stays empty.
		if(metaManager == null) {
			return;
		}
		
		var table = metaManager.GetMetaTable("shop_hero_power") as EvbeDor.MetaTable<MShopHeroPower>;
		
		// The SortedList orders packs by _id, and its Add throws ArgumentException on a duplicate
		// _id.
		var sortedList = new SortedList<uint, MShopHeroPower>();
		foreach(KeyValuePair<string, MShopHeroPower> item in table.data) {
			sortedList.Add(item.Value._id, item.Value);
		}
		
		foreach(KeyValuePair<uint, MShopHeroPower> item in sortedList) {
			var instance = NGUITools.AddChild(gameObject, Resources.Load("Shop/HeroPowerButton") as GameObject);
			instance.GetComponent<HeroPowerButton>().Init((int)item.Value.hpg, (int)item.Value.dp, item.Value._id);
			// Linking each button's drag contents to this panel lets a drag that starts on a
			// button scroll the list.
			instance.GetComponent<HeroPowerButton>().m_button.GetComponent<UIDragPanelContents>().draggablePanel = gameObject.GetComponent<UIDraggablePanel>();
			
			if(m_location == ShopActivityLocation.DuringBattle) {
				instance.transform.localScale = new Vector3(0.77f, 0.77f, 1f);
			}
			// Each instance and all its children are given this panel's layer.
			GameUtility.SetLayerRecursively(instance, (BH6Constants.GameLayer)gameObject.layer);
		}
		
		// Reposition runs only after every child exists, and ResetPosition then returns the scroll
		// view to its start.
		gameObject.GetComponent<UIGrid>().Reposition();
		gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	// ================================================================================
	/*! \brief Update the number.
	 * 
	 */
	// ================================================================================
	
	private void RefreshHeroPowerValue(params object[] param)
	{
		// In battle both labels show bare numbers. In the shop only the hero power label is set,
		// with the ': ' prefix. Unassigned labels are skipped, and other locations change nothing.
		if(m_location == ShopActivityLocation.DuringBattle) {
			if(m_heroPowerValueLabel != null) {
				m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
			}
			
			if(m_premiumCurrencyLabel != null) {
				m_premiumCurrencyLabel.text = GameUtility.GetGamePlayer().premium_currency_total.ToString();
			}
		} else if(m_location == ShopActivityLocation.Shop) {
			if(m_heroPowerValueLabel != null) {
				m_heroPowerValueLabel.text = ": " + GameUtility.GetGamePlayer().hero_power.ToString();
			}
		}
	}
	
	// ================================================================================
	/*! \param param
	 * 
	 * \brief Click button item.
	 * 
	 */
	// ================================================================================
	
	void OnHeroPowerButtonClick(params object[] param)
	{
		// Unboxing needs the exact types HeroPowerButton sends: int, int, uint.
		int quantity = (int)param[0];
		int cost = (int)param[1];
		uint itemIndex = (uint)param[2];
		
		// Only the battle purchase passes ShopBuyHeroPowerPopupHandler.closeCallback, and a
		// location other than Shop or DuringBattle sends no request.
		if(m_location == ShopActivityLocation.Shop) {
			EvbeDor.Service.Get<ShopService>().ShopButtonHeroPower(quantity, cost, itemIndex, string.Empty, ShopActivityLocation.Shop, RefreshHeroPowerValue, null, null);
		} else if(m_location == ShopActivityLocation.DuringBattle) {
			EvbeDor.Service.Get<ShopService>().ShopButtonHeroPower(quantity, cost, itemIndex,
														   	   		string.Empty,
														   			ShopActivityLocation.DuringBattle,
														   			RefreshHeroPowerValue,
														   			null,
														   			ShopBuyHeroPowerPopupHandler.closeCallback);
		}
	}
}
