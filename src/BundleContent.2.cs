/*
 * Shows one bundle entry's icon: RefreshIcon picks a texture from m_contentType, loading fixed
 * generic icons from Resources, evolution material thumbnails by m_key, or a unit's thumbnail
 * found by m_key in the unit_stats metadata, then assigns it to m_icon.
 */
using UnityEngine;

public class BundleContent : MonoBehaviour {
	public BundleContentType m_contentType;
	public int m_key = 0;
	[SerializeField]
	private UITexture m_icon;
	public UILabel m_quantityLabel;
	public UILabel m_nameLabel;
	
	//starlist for unit boxes only:
	[SerializeField]
	private GameObject[] m_starList;

	public void RefreshIcon() {
		Texture tex = null;
		
		switch(m_contentType) {
		case BundleContentType.Coins:
			tex = (Resources.Load("Textures/Generic/icon_coin") as Texture);
			break;
		case BundleContentType.SocialCurrency:
			tex = (Resources.Load("Textures/Generic/icon_social") as Texture);
			break;
		case BundleContentType.HeroPower:
			tex = (Resources.Load("Textures/Generic/icon_heropower") as Texture);
			break;
		case BundleContentType.Energy:
			tex = (Resources.Load("Textures/Generic/icon_energy") as Texture);
			break;
		case BundleContentType.InventorySpace:
			tex = (Resources.Load("Textures/Generic/icon_inventoryspace") as Texture);
			break;
		case BundleContentType.EvolutionMaterial:
			tex = (Resources.Load("Textures/EvolveMatThumbnails/" + m_key) as Texture);
			break;
		case BundleContentType.Units:
			MUnit unit = ((MUnit)GameUtility.GetMetaManager().GetMetaObject((long)m_key, "unit_stats"));
			if (unit != null) {
				tex = unit.GetIconThumbnailTexture();

				//initialize correct number of stars for rarity earned:
				for(int i = 0; i < unit.RarityTier; ++i) {
					// Turns on one star per rarity tier, starting at index 0, so m_starList must
					// hold at least RarityTier entries; stars are only switched on here and never
					// off.
					m_starList[i].SetActive(true);
				}
			}
			break;
		default:
			break;
		}
		
		// An unknown type, a missing resource or an unknown unit leaves tex null, so the icon
		// keeps the texture it already had.
		if (m_icon != null && tex != null) {
			m_icon.mainTexture = tex;
		}
	}
}
