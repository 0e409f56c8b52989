/*
 * Builds one shop bundle tile: Init picks an icon by item type, fills the quantity label through
 * GameUtility.ShortenNumberString and measures the tile's widget bounds into m_size, which the
 * layout reads through Size. Generic and evolution-material icons load at once from Resources.
 * Unit icons come from a coroutine that first asks UnitAssetService to load the unit's thumbnail
 * if it is not loaded yet, then sets the texture once that finishes.
 */
using UnityEngine;
using UnityExtensions;
using EvbeDor;
using System.Collections;

public class BundleItem : MonoBehaviour {
	[SerializeField]
	private UITexture m_icon;
	[SerializeField]
	private UILabel m_quantityLabel;
	
	[SerializeField]
	private Vector3 m_size;
	public Vector3 Size {
		get {
			return m_size;
		}
	}

	public void Init(BundleItemType type, int quantity, int key = 0) {
		Texture tex = null;
		
		if (type == BundleItemType.Coins) {
			tex = (Resources.Load("Textures/Generic/icon_coin") as Texture);
		} else if (type == BundleItemType.InventorySpace) {
			tex = (Resources.Load("Textures/Generic/icon_inventoryspace") as Texture);
		}  else if (type == BundleItemType.SocialCurrency) {
			tex = (Resources.Load("Textures/Generic/icon_social") as Texture);
		} else if (type == BundleItemType.HeroPower) {
			tex = (Resources.Load("Textures/Generic/icon_heropower") as Texture);
		} else if (type == BundleItemType.Energy) {
			tex = (Resources.Load("Textures/Generic/icon_energy") as Texture);
		} else if (type == BundleItemType.InventorySpace) {
			tex = (Resources.Load("Textures/Generic/icon_inventoryspace") as Texture);
		} else if (type == BundleItemType.EvolutionMaterial) {
			tex = (Resources.Load("Textures/EvolveMatThumbnails/" + key) as Texture);
		} else if (type == BundleItemType.PremiumCurrency) {
			tex = (Resources.Load("Textures/Generic/icon_premium") as Texture);
		} else if (type == BundleItemType.Units) {
			// The unit texture arrives later, so tex stays null for this branch and the bounds
			// below are measured before the unit icon is assigned.
			StartCoroutine(LoadUnitThumbnail(key));
		}
		
		if (m_icon != null && tex != null) {
			m_icon.mainTexture = tex;
		}
		
		m_quantityLabel.text = GameUtility.ShortenNumberString(quantity);
		
		// Measured after the label text is set, so the bounds include the label's current
		// contents.
		m_size = NGUIMath.CalculateRelativeWidgetBounds(transform).size;
	}
	
	private IEnumerator LoadUnitThumbnail(int key) {
		// Converts the key through its decimal text; a negative key makes uint.Parse throw.
		uint unitID = uint.Parse(key.ToString());
		Texture tex = null;
		
		// An unknown unit ID leaves tex null, so nothing is loaded and the icon stays unchanged.
		MUnit unitMeta = ((MUnit)GameUtility.GetMetaManager().GetMetaObject((long)unitID, "unit_stats"));
		if (unitMeta != null) {
			UnitAssetService unit_loader = Service.Get<UnitAssetService>();
			if (!unit_loader.isUnitLoaded(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
				// Waits for the thumbnail load to finish before reading the texture from the unit
				// metadata.
				yield return this.StartTask(unit_loader.loadSingleUnitFlow(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)).UntilDone;
			}
			tex = unitMeta.GetIconThumbnailTexture();
		}
		
		if (m_icon != null && tex != null) {
			m_icon.mainTexture = tex;
		}
		
		yield return null;
	}
}
