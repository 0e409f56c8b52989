/*
 * Fills a bundle's item container with one prefab child per reward the bundle grants, then sizes
 * the background and moves the container to fit the resulting grid. Init is the only entry point.
 * It adds the scalar rewards first and then the unit and evolution-material lists, has the UIGrid
 * lay the children out, and finally records the measured widget bounds so Size can report them.
 */
using System.Collections.Generic;
using UnityEngine;

// ################################################################################
/*! \class BundleItemOrganizer
 *
 * \brief Organize the bundle items in a nice layout.
 * 
 */
// ################################################################################

public class BundleItemOrganizer : MonoBehaviour
{
	
	// ################################################################################
	// INSPECTOR VARIABLES
	// ################################################################################
	
	//! Sliced sprite background
	[SerializeField] private UISlicedSprite m_background;
	//!	Item container
	[SerializeField] private GameObject m_itemContainer;
	
	/// <summary>
	/// Measured bounds of the whole organizer, set only at the end of Init; until then it keeps its
	/// inspector value.
	/// </summary>
	[SerializeField] private Vector3 m_size;
	
	[SerializeField] private float m_widthLimit = 625f;
	[SerializeField] private float m_hGap = 20f;
	[SerializeField] private float m_vGap = 10f;
	
	[SerializeField] private List<GameObject> m_bundleItemArray = new List<GameObject>();
	[SerializeField] private List<List<GameObject>> m_organizedBundleItemArray = new List<List<GameObject>>();
	
	// ================================================================================
	/*! \return m_size
	 * 
	 * \brief Size of this bundle item organizer.
	 * 
	 */
	// ================================================================================
	
	public Vector3 Size
	{
		get {
			return m_size;
		}
	}
	
	// ================================================================================
	/*! \brief Initialize the item in here.
	 * 
	 * \param bundleObject BundleObject to use.
	 */
	// ================================================================================
	
	public void Init(BundleObject bundleObject)
	{
		// Scalar rewards are added only when positive, so a zero or negative amount shows no item;
		// their key is always 0.
		if(bundleObject.ItemCoins > 0) {
			AddBundleItem(BundleItemType.Coins, bundleObject.ItemCoins, 0);
		}
		if(bundleObject.ItemHeroPower > 0) {
			AddBundleItem(BundleItemType.HeroPower, bundleObject.ItemHeroPower, 0);
		}
		if(bundleObject.ItemEnergy > 0) {
			AddBundleItem(BundleItemType.Energy, bundleObject.ItemEnergy, 0);
		}
		if(bundleObject.ItemSocialCurrency > 0) {
			AddBundleItem(BundleItemType.SocialCurrency, bundleObject.ItemSocialCurrency, 0);
		}
		if(bundleObject.ItemInventorySpace > 0) {
			AddBundleItem(BundleItemType.InventorySpace, bundleObject.ItemInventorySpace, 0);
		}
		// A null unit or evolution-material list means none. Each entry becomes its own item,
		// keyed by its ID, in list order after the scalar rewards.
		if(bundleObject.ItemUnit != null) {
			foreach(BundleItemUnit item in bundleObject.ItemUnit) {
				int iconIndex = item.UnitID;
				int count = item.Quantity;
				AddBundleItem(BundleItemType.Units, count, iconIndex);
			}
		}
		if(bundleObject.ItemEvoMaterial != null) {
			foreach(BundleItemEvoMaterial item in bundleObject.ItemEvoMaterial) {
				int itemID = item.EvoMaterialID;
				int count = item.Quantity;
				AddBundleItem(BundleItemType.EvolutionMaterial, count, itemID);
			}
		}
		
		m_itemContainer.GetComponent<UIGrid>().Reposition();
		// Rows assume four items per row: 5 items give 5 / 4f = 1.25, rounded up to 2 rows. With
		// no items numRow is 0, so yOffset is -10 and the background gets only the fixed extra
		// height.
		int numRow = (int)System.Math.Ceiling((double)(m_bundleItemArray.Count / 4f));
		
		float yOffset = m_itemContainer.GetComponent<UIGrid>().cellHeight * numRow - 10f;
		m_background.transform.localScale = new Vector3(618f, yOffset + 30f, 1f);
		// The container's y follows the background height computed just above, so the scale must
		// be set first.
		m_itemContainer.transform.localPosition = new Vector3(-295f, m_background.transform.localScale.y - 25f - 15f, 0f);
		
		m_size = NGUIMath.CalculateRelativeWidgetBounds(this.transform).size;
	}
	
	// ================================================================================
	/*! \param type
	 * 		Type of the item.
	 * \param quantity
	 * 		Amount of the item.
	 * \param key
	 * 		Key associated with this item. to locate the icon.
	 * 
	 * \brief Adding a bundle item to the container.
	 * 
	 */
	// ================================================================================
	
	private void AddBundleItem(BundleItemType type, int quantity, int key)
	{
		// Each call loads the prefab from Resources and parents a new instance under the item
		// container; tracking it in m_bundleItemArray feeds the row count used in Init.
		GameObject bundleItem = NGUITools.AddChild(m_itemContainer, Resources.Load("Shop/BundleItem") as GameObject);
		bundleItem.GetComponent<BundleItem>().Init(type, quantity, key);
		m_bundleItemArray.Add(bundleItem);
	}
}
