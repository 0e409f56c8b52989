/*
 * Shows one day of the daily reward calendar. SetData takes [type code, meta object, day number,
 * claimed flag]. It shows the day, turns the claimed marker on when the flag is true, and calls
 * LoadTexture. LoadTexture picks an icon by type and frames premium rewards (type 5) in gold and
 * every other non-zero type in silver. Unit icons come from a coroutine that loads the thumbnail
 * asset behind a polling indicator, and no amount is shown.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;
using EvbeDor;

public class DailyRewardItem : MonoBehaviour
{
    [SerializeField]
    UITexture m_texture;
    [SerializeField]
    UITexture m_frame;
    [SerializeField]
    UILabel m_daycount;
    [SerializeField]
    GameObject m_claimed = null;
    object m_objectData;
    int m_type;
    
    private void LoadTexture()
    {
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
                break;
            case 2: // social point
                path = "Textures/Generic/icon_social";
                tex = Resources.Load<Texture>(path);
                break; 
            // Types 3 and 4 find no icon, so the texture is cleared below.
            case 3:
                break;
            case 4:
                break;
            case 5: // premium
                path = "Textures/Generic/icon_premium";
                tex = Resources.Load<Texture>(path);
                break;
            case 6: // Unit
                // m_objectData must be an MUnit here; the coroutine sets the thumbnail once the
                // asset is loaded.
                this.StartTask(LoadTexture(tex, ((MUnit)m_objectData).ID));
                break;
            case 7: //star gem 
                if (m_objectData != null)
                {
                    path = "Textures/EvolveMatThumbnails/" + ((MEvolutionMaterial)m_objectData).ID.ToString();
                    tex = Resources.Load<Texture>(path);
                }
                
                break;
            case 8: // stamina
                path = "Textures/Generic/icon_energy";
                tex = Resources.Load<Texture>(path);
                break;

            case 9: // hero power
                path = "Textures/Generic/icon_heropower";
                tex = Resources.Load<Texture>(path);
                break;
        }
        m_texture.SetTexture(tex);

        // The frame depends only on the type, so it is set even when no icon was found; type 0
        // never gets here.
        if(m_type==5 && m_frame!=null)
        {
            path = "Textures/UnitUIFrame/frame_gold";
            m_frame.SetTexture(Resources.Load<Texture>(path));
        }
        else if (m_frame != null)
        {
            path = "Textures/UnitUIFrame/frame_silver";
            m_frame.SetTexture(Resources.Load<Texture>(path));
        }
    }

    IEnumerator LoadTexture(Texture tex, uint id)
    {
        Service.Get<PopupService>().ShowPolling();
        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        // make sure the get assets is really called somewhere
        if (!unit_loader.isUnitLoaded(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
        {
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false)).UntilDone;
        }

        Service.Get<PopupService>().HidePolling();
        // Cast again at this point, after the load, so the cell's current object must still be an
        // MUnit.
        var param = (MUnit)m_objectData;
        if (m_texture != null)
        {
            m_texture.SetTexture(param.GetIconThumbnailTexture());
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
        m_type = (int)data[0];
        m_objectData = data[1];
        // Position 2 must be a boxed int; the cell shows it as the day number.
        m_daycount.text = ((int)data[2]).ToString();

        // A false flag does not hide the marker, so a reused cell needs SetClaim(false) to clear
        // it.
        if ((bool)data[3])
        {
            m_claimed.SetActive(true);
        }

        LoadTexture();
    }

    public void SetClaim(bool value)
    {
        m_claimed.SetActive(value);
    }
}
