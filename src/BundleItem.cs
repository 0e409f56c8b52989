/*
 * Fills one bundle item widget with an icon chosen by type and a shortened quantity, and records
 * its measured size. Unit icons arrive later through a coroutine that first loads the unit's
 * thumbnail asset.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using UnityExtensions;

public class BundleItem : MonoBehaviour {
    [SerializeField] private UITexture m_icon;
    [SerializeField] private UILabel m_quantityLabel;

    [SerializeField] private Vector3 m_size;
    
    public Vector3 Size {
        get { return m_size; }
    }

    public void Init(BundleItemType type, int quantity, int key = 0) {
        Texture tex = null;
        if (type == BundleItemType.Coins) {
                tex = Resources.Load<Texture>("Textures/Generic/icon_coin");
        }
        else if (type == BundleItemType.InventorySpace) {
                tex = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
        }
        else if (type == BundleItemType.SocialCurrency) {
            tex = Resources.Load<Texture>("Textures/Generic/icon_social");
        }
        else if (type == BundleItemType.HeroPower) {
            tex = Resources.Load<Texture>("Textures/Generic/icon_heropower");
        }
        else if (type == BundleItemType.Energy) {
            tex = Resources.Load<Texture>("Textures/Generic/icon_energy");
        }
        else if (type == BundleItemType.EvolutionMaterial) {
            tex = Resources.Load<Texture>("Textures/EvolveMatThumbnails/" + key);
        }
        else if (type == BundleItemType.PremiumCurrency) {
            tex = Resources.Load<Texture>("Textures/Generic/icon_premium");
        }
        else if (type == BundleItemType.Units) {
            // Unit icons load asynchronously, so tex stays null here and the icon is set later by
            // LoadUnitThumbnail.
            StartCoroutine(LoadUnitThumbnail(key));
        }
        else if (type == BundleItemType.SocialGachaTicket) {
            // Both gacha ticket types reuse the inventory space icon.
            tex = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
        }
        else if (type == BundleItemType.PremiumGachaTicket) {
            tex = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
        }
        
        if (m_icon != null && tex != null) {
            m_icon.mainTexture = tex;
        }

        m_quantityLabel.text = GameUtility.ShortenNumberString(quantity, 0);

        // Measured right after the label text is set, so the size reflects the new quantity text
        // but is taken before any unit thumbnail arrives.
        m_size = NGUIMath.CalculateRelativeWidgetBounds(this.transform).size;
    }

    System.Collections.IEnumerator LoadUnitThumbnail(int key) {
        // The int key becomes a uint by parsing its text; a negative key makes uint.Parse throw.
        uint unitID = uint.Parse(key.ToString());
        Texture tex = null;
        MUnit unitMeta = (MUnit)GameUtility.GetMetaManager().GetMetaObject(unitID, "unit_stats");

        if (unitMeta != null) {
            UnitAssetService unit_loader = Service.Get<UnitAssetService>();
            // Loads only the THUMB asset and waits for it before reading the texture; with no unit
            // meta the icon is left unchanged.
            if (unit_loader.isUnitLoaded(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) == false) {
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
