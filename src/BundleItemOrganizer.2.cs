/*
 * Lays out a bundle's contents: Init spawns one BundleItem child per positive currency amount and
 * per unit or evolution material entry, lets the container's UIGrid arrange them, then sizes the
 * background to the number of rows and places the container near its top. The spawned objects
 * collect in m_bundleItemArray, whose count drives the row calculation, and the final widget
 * bounds are stored for Size.
 */
using UnityEngine;
using System.Collections.Generic;

public class BundleItemOrganizer : MonoBehaviour {
	[SerializeField]
	private UISlicedSprite m_background;
	[SerializeField]
	private GameObject m_itemContainer;
	
	[SerializeField]
	private Vector3 m_size;
	public Vector3 Size {
		get {
			return m_size;
		}
	}
	
	[SerializeField]
	private float m_widthLimit = 625; //the max width of the background in pixels
	[SerializeField]
	private float m_hGap = 20;
	[SerializeField]
	private float m_vGap = 10;
	
	[SerializeField]
	private List<GameObject> m_bundleItemArray = new List<GameObject>();
	[SerializeField]
	private List<List< GameObject>> m_organizedBundleItemArray = new List<List< GameObject>>();
	
	public void Init(BundleObject bundleObject) {
		// Currency kinds are added in this fixed order, each only when its amount is above zero.
		if (bundleObject.ItemCoins > 0) {
			AddBundleItem(BundleItemType.Coins, bundleObject.ItemCoins);
		} 
		if(bundleObject.ItemHeroPower > 0) {
			AddBundleItem(BundleItemType.HeroPower, bundleObject.ItemHeroPower);
		}
		if(bundleObject.ItemEnergy > 0) {
			AddBundleItem(BundleItemType.Energy, bundleObject.ItemEnergy);
		}
		if(bundleObject.ItemSocialCurrency > 0) {
			AddBundleItem(BundleItemType.SocialCurrency, bundleObject.ItemSocialCurrency);
		}
		if(bundleObject.ItemInventorySpace > 0) {
			AddBundleItem(BundleItemType.InventorySpace, bundleObject.ItemInventorySpace);
		}
		
		if(bundleObject.ItemUnit != null) {
			foreach(BundleItemUnit item in bundleObject.ItemUnit) {
				int key = item.UnitID;
				int quantity = item.Quantity;
				AddBundleItem(BundleItemType.Units, quantity, key);
			}
		}
		if(bundleObject.ItemEvoMaterial != null) {
			foreach(BundleItemEvoMaterial item in bundleObject.ItemEvoMaterial) {
				int key = item.EvoMaterialID;
				int quantity = item.Quantity;
				AddBundleItem(BundleItemType.EvolutionMaterial, quantity, key);
			}
		}

		// Runs after every child has been added so the grid positions all of them.
		m_itemContainer.GetComponent<UIGrid>().Reposition();
		
		// Assumes four items per row, rounded up: 5 items give Ceiling(1.25) = 2 rows, 0 items
		// give 0 rows.
		int rows = (int)System.Math.Ceiling(m_bundleItemArray.Count/4f);
		// With a cellHeight of 100 and 2 rows this gives 190, and the background below becomes 220
		// high.
		float items_height = m_itemContainer.GetComponent<UIGrid>().cellHeight * rows - 10f;

		m_background.transform.localScale = new Vector3(618, items_height + 30, 1);
		// The container's y is the background height minus 40, so this must follow the scale set
		// above.
		m_itemContainer.transform.localPosition = new Vector3(-295, m_background.transform.localScale.y-25-15, 0);
		
		m_size = NGUIMath.CalculateRelativeWidgetBounds(transform).size;
	}
	
	private void AddBundleItem(BundleItemType type, int quantity, int key = 0) {
		GameObject newItemObject = NGUITools.AddChild(m_itemContainer, (Resources.Load("Shop/BundleItem") as GameObject));
		newItemObject.GetComponent<BundleItem>().Init(type, quantity, key);
		// Items are only ever added to this list, so a second Init call counts the earlier items
		// too.
		m_bundleItemArray.Add(newItemObject);
	}
}
