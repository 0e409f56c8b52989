/*
 * Fills a shop bundle popup with the title, description, price, purchase limit, a countdown or
 * sale price, and one grid entry per item the bundle contains. Init needs a non-null bundle; with
 * null it returns and leaves the popup untouched. PopulateContentContainer adds an entry for each
 * currency amount above zero, then one for each evolution material and unit. It then repositions
 * the grid and refreshes every entry's icon. Purchase and close both close the topmost popup
 * first, and purchase passes the bundle to its action.
 */
using UnityEngine;

public class BundleInformationPopupHandler : MonoBehaviour 
{
	[SerializeField]	BundleObject m_bundleObject = null;
	public UILabel m_titleLabel;
	public UILabel m_descriptionLabel;
	public GameObject m_timeLeftObject;
	public GameObject m_limitObject;
	public GameObject m_promoObject;
	public GameObject m_originalCostObject;

	public UILabel m_timeLeftLabel;
	public UILabel m_limitLabel;
	public UILabel m_promoLabel;
	public UILabel m_costLabel;
	public UILabel m_originalCostLabel;
	public UITexture m_icon;
	public UIGrid m_itemGrid;
	public GameObject m_purchaseButton;
	public GameObject m_closeButton;

	private GalnovoAction m_purchaseAction;
	private GalnovoAction m_closeAction;

	void Start()
	{
		UIEventListener.Get(m_purchaseButton).onClick += OnPurchaseButtonClicked;
		UIEventListener.Get(m_closeButton).onClick += OnCloseButtonClicked;
	}
	
	public void Init(BundleObject bundleObject, GalnovoAction purchaseAction, GalnovoAction closeAction)
	{
		if(bundleObject == null)
			return;

		m_bundleObject = bundleObject;
		m_purchaseAction = purchaseAction;
		m_closeAction = closeAction;

		m_titleLabel.text = Text.Get(m_bundleObject.Name);
		m_descriptionLabel.text = Text.Get(m_bundleObject.Description);
		// The regular cost is shown first and is replaced by the promo cost further down if a sale
		// applies.
		m_costLabel.text = m_bundleObject.Cost.ToString();

		PopulateContentContainer();

		// Only a positive limit shows the limit row, along with the count left.
		if(m_bundleObject.PurchaseLimit > 0)
		{
			m_limitObject.SetActive(true);
			m_limitLabel.text = Text.Get("POPUP_SHOP_BUNDLE_LIMIT") + " " + m_bundleObject.GetPurchaseCountLeft();
		}

		// Exactly one countdown is chosen, in priority order: an event trigger wins over a
		// promotion, which wins over a plain event. A bundle with none of these shows no timer.
		if(m_bundleObject.IsEventTriggered)
		{
			m_timeLeftObject.SetActive(true);
			m_timeLeftLabel.text = m_bundleObject.GetEventTriggerTimeLeftAsString() + " " + Text.Get("POPUP_SHOP_BUNDLE_TIMELEFT");
		}
		else if(m_bundleObject.IsOnPromotion(EvbeDor.Service.Get<ShopService>().m_bundleLastUpdateTime))
		{
			// On sale the original cost moves to its own label and the promo cost takes the main
			// label, shifted to make room. The countdown then uses the promo end time.
			m_promoObject.SetActive(true);
			m_promoLabel.text = Text.Get("BUNDLE_SALE");
			m_originalCostObject.SetActive(true);
			m_costLabel.text = m_bundleObject.PromoCost.ToString();
			m_originalCostLabel.text = m_bundleObject.Cost.ToString();
			m_costLabel.gameObject.transform.localPosition = new Vector3(-28f, 10f, 0f);
			m_timeLeftObject.SetActive(true);
			m_timeLeftLabel.text = m_bundleObject.GetPromoTimeLeftAsString() + " " + Text.Get("POPUP_SHOP_BUNDLE_TIMELEFT");
		}
		else if(m_bundleObject.IsEvent)
		{
			m_timeLeftObject.SetActive(true);
			m_timeLeftLabel.text = m_bundleObject.GetTimeLeftAsString() + " " + Text.Get("POPUP_SHOP_BUNDLE_TIMELEFT");
		}
	}
	
	private void PopulateContentContainer()
	{
		// Currency entries use key 0 and an empty description, and each is added only for a
		// positive amount.
		if(m_bundleObject.ItemCoins > 0)
		{
			CreateBundleContentPrefab(BundleContentType.Coins,
			                                        m_bundleObject.ItemCoins,
			                                        "Coins",
			                                        "",
			                          				0);
		}
		
		if(m_bundleObject.ItemSocialCurrency > 0)
		{
			CreateBundleContentPrefab(BundleContentType.SocialCurrency,
			                          				m_bundleObject.ItemSocialCurrency,
			                          				"Social Currency",
			                          				"",
			                          				0);
		}
		
		if(m_bundleObject.ItemHeroPower > 0)
		{
			CreateBundleContentPrefab(BundleContentType.HeroPower,
			                          				m_bundleObject.ItemHeroPower,
			                          				"Hero Power",
			                          				"",
			                          				0);
		}
		
		if(m_bundleObject.ItemEnergy > 0)
		{
			CreateBundleContentPrefab(BundleContentType.Energy,
			                          				m_bundleObject.ItemEnergy,
			                          				"Energy",
			                          				"",
			                          				0);
		}
		
		if(m_bundleObject.ItemInventorySpace > 0)
		{
			CreateBundleContentPrefab(BundleContentType.InventorySpace,
			                          				m_bundleObject.ItemInventorySpace,
			                          				"Inventory Space",
			                          				"",
			                          				0);
		}

		// Materials are looked up in the evo_material_list meta table, and an ID with no meta
		// entry gets no grid entry.
		if(m_bundleObject.ItemEvoMaterial != null)
		{
			foreach(BundleItemEvoMaterial evoMaterial in m_bundleObject.ItemEvoMaterial)
			{
				MEvolutionMaterial mEvolutionMaterial = GameUtility.GetMetaManager().GetMetaObject(evoMaterial.EvoMaterialID, "evo_material_list") as MEvolutionMaterial;

				if(mEvolutionMaterial != null)
				{
					string name = mEvolutionMaterial.MaterialName;
					string description = string.Empty;

					CreateBundleContentPrefab(BundleContentType.EvolutionMaterial, 
					                                        			evoMaterial.Quantity,
					                                        			name,
					                                        			description,
					                          							evoMaterial.EvoMaterialID);
				}
			}
		}
		
		if(m_bundleObject.ItemUnit != null)
		{
			foreach(BundleItemUnit unit in m_bundleObject.ItemUnit)
			{
				// The unit ID becomes a uint by formatting it and parsing it back. A temporary
				// Unit is then built only to read its display name.
				uint id = uint.Parse(unit.UnitID.ToString());

				Unit controllableUnit = new Unit(id);
				string name = controllableUnit.getMetaUnit().UnitName;
				string description = string.Empty;
				string icon = string.Empty;

				CreateBundleContentPrefab(BundleContentType.Units, 
				                                        unit.Quantity,
				                                        name,
				                                        description,
				                          				unit.UnitID);
			}
		}

		// Reposition runs once all entries are added, so the grid lays them out together. Icons
		// are refreshed afterwards, for every child of the grid.
		m_itemGrid.Reposition();
		
		foreach(Transform trans in m_itemGrid.gameObject.transform)
		{
			trans.gameObject.GetComponent<BundleContent>().RefreshIcon();
		}
	}
	
	private GameObject CreateBundleContentPrefab(BundleContentType contentType, int quantity, string name, string description, int key = 0)
	{
		// The loaded prefab is configured before AddChild clones it, so the new child starts with
		// this type, key, quantity text and name.
		GameObject bundleContentPrefab = Resources.Load("Shop/BundleContent") as GameObject;
		
		bundleContentPrefab.GetComponent<BundleContent>().m_contentType = contentType;
		bundleContentPrefab.GetComponent<BundleContent>().m_key = key;
		// The quantity gets an x prefix, so 3 becomes x3.
		bundleContentPrefab.GetComponent<BundleContent>().m_quantityLabel.text = string.Format("x{0}", quantity);
		bundleContentPrefab.GetComponent<BundleContent>().m_nameLabel.text = name;
		
		return NGUITools.AddChild(m_itemGrid.gameObject, bundleContentPrefab);
	}

	/// <summary>
	/// The popup closes before the action runs, and the action receives the bundle object.
	/// </summary>
	private void OnPurchaseButtonClicked(GameObject param)
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		
		if(m_purchaseAction != null)
		{
			m_purchaseAction.InvokeEvent(m_bundleObject);
		}
	}
	
	private void OnCloseButtonClicked(GameObject param)
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		
		if(m_closeAction != null)
		{
			m_closeAction.InvokeEvent();
		}
	}
}
