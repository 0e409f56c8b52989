/*
 * Shows one reward as an icon with an amount label. SetData takes a type code, an object and an
 * amount. Most codes map to a fixed icon under Resources, and code 7 builds its icon path from an
 * evolution material ID. Code 6 asks the unit for its thumbnail only after the unit's asset bundle
 * has loaded, and a polling indicator stays up during that load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class GeneralRewardItem : MonoBehaviour
{

    #region cached data
    [SerializeField] GameObject m_panel;
    [SerializeField] UITexture m_texture;
    [SerializeField] GameObject m_label;
    #endregion

    object m_objectData;
    /// <summary>
    /// Reward type code; a value of 0 means no icon is loaded.
    /// </summary>
    int m_type;

    public Bounds getBound()
    {
        // Measures the widgets under this item, including inactive ones, in the coordinate space
        // of m_panel.
        return NGUIMath.CalculateRelativeWidgetBounds(m_panel.transform, transform, true);
    }


    void LoadTexture()
    {
        // Codes that match no case fall through the switch and pass a null texture to SetTexture.
        if (m_texture == null || m_type == 0)
            return;

        Texture texture = null;

        string path = string.Empty;

        D.Log("Object type: " + m_type);

        if (m_label!=null)
            m_label.SetActive(true);

        switch(m_type)
        {
            case 1:
                path = "Textures/Generic/icon_premium";
                texture = Resources.Load<Texture>(path);
                break;
            case 2:
                path = "Textures/Generic/icon_social";
                texture = Resources.Load<Texture>(path);
                break;
            case 3:
                path = "Textures/Generic/icon_coin";
                texture = Resources.Load<Texture>(path);
                break;
            case 4:
                path = "Textures/Generic/icon_energy";
                texture = Resources.Load<Texture>(path);
                break;
            case 5:
                path = "Textures/Generic/icon_heropower";
                texture = Resources.Load<Texture>(path);
                break;

            case 6:
                // Expects the unit's thumbnail to be loaded already, which SetData ensures by
                // sending code 6 through PrecacheTexture.
                texture = ((Unit)m_objectData).getMetaUnit().GetIconThumbnailTexture();
                break;

            case 7:
                if (m_objectData != null)
                {
                    D.Warn("Loading");
                    // With no object data the texture stays null.
                    path = "Textures/EvolveMatThumbnails/" + ((EvolutionItem)m_objectData).getEvolutionMaterial().ID.ToString();
                    texture = Resources.Load<Texture>(path);
                }
                break;

            case 8:
                path = "Textures/Generic/icon_inventoryspace";
                texture = Resources.Load<Texture>(path);
                break;

            case 9:
                path = "Textures/Generic/icon_inventoryspace";
                texture = Resources.Load<Texture>(path);
                break;

            case 10:
                path = "Textures/Generic/icon_energy";
                texture = Resources.Load<Texture>(path);
                break;
        }

        m_texture.SetTexture(texture);
    }
    public void SetData(params object[] data)
    {
        if (data == null)
            return;

        gameObject.SetActive(true);

        // data must hold at least three entries: a boxed int type, the object, and a boxed int
        // amount; any other types make these casts throw.
        m_type = (int)data[0];
        m_objectData = data[1];
        m_label.GetComponent<UILabel>().text = GameUtility.ShortenNumberString((int)data[2], 0);

        if (m_type == 6)
        {
            // Unit icons wait for their bundle to load, while all other icons load at once.
            this.StartTask(PrecacheTexture(m_objectData));
        }
        else
        {
            LoadTexture();
        }
    }

    System.Collections.IEnumerator PrecacheTexture(object data)
    {
        EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
        UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
        Unit target_unit2 = (Unit)data;
        if (!unit_loader.isUnitLoaded(target_unit2.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
        {
            // Waits until the load task is done, so the indicator is hidden and LoadTexture runs
            // only after the thumbnail is available.
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(target_unit2.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
        }
        EvbeDor.Service.Get<PopupService>().HidePolling();
        LoadTexture();
    }
}
