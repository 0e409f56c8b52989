/*
 * Sets the icon of one bundle content slot from its type, using m_key as an evolution material
 * texture name or as a unit meta id, and lights rarity stars for units.
 */
using UnityEngine;

public class BundleContent : MonoBehaviour {
    public BundleContentType m_contentType;
    public int m_key;
    [SerializeField]
    private UITexture m_icon;
    public UILabel m_quantityLabel;
    public UILabel m_nameLabel;
    [SerializeField]
    private GameObject[] m_starList;

    public void RefreshIcon() {
        Texture tex = null;
        switch (m_contentType) {
            case BundleContentType.Coins:
                tex = Resources.Load<Texture>("Textures/Generic/icon_coin");
                break;
            case BundleContentType.SocialCurrency:
                tex = Resources.Load<Texture>("Textures/Generic/icon_social");
                break;
            case BundleContentType.HeroPower:
                tex = Resources.Load<Texture>("Textures/Generic/icon_heropower");
                break;
            case BundleContentType.Energy:
                tex = Resources.Load<Texture>("Textures/Generic/icon_energy");
                break;
            case BundleContentType.InventorySpace:
                tex = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
                break;
            case BundleContentType.EvolutionMaterial:
                // The key becomes the file name, e.g. key 12 loads
                // Textures/EvolveMatThumbnails/12.
                tex = Resources.Load<Texture>("Textures/EvolveMatThumbnails/" + m_key);
                break;
            case BundleContentType.Units:
                MUnit temp_unit = (MUnit)GameUtility.GetMetaManager().GetMetaObject(m_key, "unit_stats");
                if (temp_unit != null) {
                    tex = temp_unit.GetIconThumbnailTexture();
                    // Activates the first RarityTier stars, e.g. tier 3 turns on m_starList[0] to
                    // [2], so the array needs at least that many entries; stars already on are not
                    // turned off.
                    for (int i = 0; i < temp_unit.RarityTier; ++i) {
                        m_starList[i].SetActive(true);
                    }
                }
                break;
        }

        // A type without a case, a missing resource or an unknown unit meta leaves the current
        // texture in place.
        if (m_icon != null && tex != null) {
            m_icon.mainTexture = tex;
        }
    }
}
