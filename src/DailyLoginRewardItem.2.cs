/*
 * Shows one reward cell in the daily chest grid. SetData takes [type code, object, amount],
 * activates the cell and calls LoadTexture, which picks an icon and amount text by type code. Most
 * types load a fixed icon from Resources. Type 7 builds its path from the evolution material id,
 * and type 6 loads the unit thumbnail through UnitAssetService in a coroutine behind a polling
 * indicator.
 */
using UnityEngine;
using System.Collections;
using UTIL;
using UnityExtensions;
using EvbeDor;

public class DailyLoginRewardItem : MonoBehaviour {
    [SerializeField]
    UITexture m_texture;
    [SerializeField]
    UILabel m_amount;
    object m_objectData;
    int m_type;
    int m_amt;

    private void LoadTexture()
    {
        // With no texture or type 0, both the icon and the amount label are left as they were.
        if (m_texture == null || m_type == 0) 
        {
            return;
        }
        Texture tex = null;
        string path = string.Empty;
        D.Log("Object type: "+m_type);
        switch (m_type)
        {
            case 1: //coin
                path = "Textures/Generic/icon_coin";
                tex = Resources.Load<Texture>(path);

                if(m_amount!=null)
                {
                    if (m_amt < 1000)
                    {
                        m_amount.text = m_amt.ToString();
                    }
                    else
                    {
                        // Amounts of 1000 and up are shown in thousands, rounded; e.g. 1499 gives
                        // "1K", 12600 gives "13K" and 1000000 gives "1000K".
                        m_amount.text = string.Format("{0}K", Mathf.RoundToInt(m_amt*0.001f));
                    }
                }
                break;
            case 2: // social point
                path = "Textures/Generic/icon_social";
                tex = Resources.Load<Texture>(path);
                if (m_amount != null)
                {
                    m_amount.text = m_amt.ToString();
                }
                break;
            case 5: // premium
                path = "Textures/Generic/icon_premium";
                tex = Resources.Load<Texture>(path);
                if (m_amount != null)
                {
                    m_amount.text = m_amt.ToString();
                }
                break;
                
            case 6: // unit
                // Unit thumbnails may first need loading; the texture is set from the coroutine,
                // so the null set here comes first and is then replaced.
                m_texture.SetTexture(tex);
                // m_objectData must be a Unit here; the early return skips the shared SetTexture
                // below, so only the coroutine sets the final icon.
                this.StartTask(_LoadTexture(tex, ((Unit)m_objectData).unit_id));
                if (m_amount != null)
                {
                    m_amount.text = m_amt.ToString();
                }
                return;

            case 7: //star gem 
                if (m_objectData != null)
                {
                    // With no object, tex stays null and the amount label keeps its previous text.
                    path = "Textures/EvolveMatThumbnails/" + ((EvolutionItem)m_objectData).getEvolutionMaterial().ID.ToString();
                    tex = Resources.Load<Texture>(path);
                    if (m_amount != null)
                    {
                        m_amount.text = m_amt.ToString();
                    }
                }
                break;
            case 8: // stamina
                path = "Textures/Generic/icon_energy";
                tex = Resources.Load<Texture>(path);
                if (m_amount != null)
                {
                    m_amount.text = m_amt.ToString();
                }
                break;

            case 9: // hero power
                path = "Textures/Generic/icon_heropower";
                tex = Resources.Load<Texture>(path);
                if (m_amount != null)
                {
                    m_amount.text = m_amt.ToString();
                }
                break;
        }
        // Any type without a case, or a case that found nothing, clears the icon because tex is
        // still null.
        m_texture.SetTexture(tex);
    }

    IEnumerator _LoadTexture(Texture tex, uint id)
    {
        Service.Get<PopupService>().ShowPolling();
        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        // make sure the get assets is really called somewhere
        if (!unit_loader.isUnitLoaded(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
        {
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false)).UntilDone;
        }

        Service.Get<PopupService>().HidePolling();
        // Checked again after the load, which can span frames; it uses whatever object the cell
        // holds at that point.
        if(m_texture != null && m_objectData != null)
        {
            m_texture.SetTexture(((Unit)m_objectData).GetIconThumbnailTexture());
        }
        
        yield return null;
    }

    public void SetData(params object[] data)
    {
        if(data==null)
        {
            return;
        }
        gameObject.SetActive(true);
        // Each entry is unboxed, so data needs at least three entries, with ints at positions 0
        // and 2.
        m_type = (int)data[0];
        m_objectData = data[1];
        m_amt = (int)data[2];

        LoadTexture();
    }
}
