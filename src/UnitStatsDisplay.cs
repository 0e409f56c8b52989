/*
 * Shows one unit's level, stats, cost, ID, name and class in labels indexed by the DisplayStats
 * enum. Values are first stored by either SetData overload. DisplayData then writes them out,
 * builds a Unit from the stored ID for the thumbnail and, if m_displayPrefab is set, loads the
 * unit bundle and spawns its model under m_parent. OnDisable destroys the model and every child of
 * m_parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitStatsDisplay : MonoBehaviour
{
    /// <summary>
    /// Each member's value is its label index in m_statsDisplay, so the inspector array must follow
    /// this order.
    /// </summary>
    enum DisplayStats
    {
        LVL,
        HP,
        ATK,
        REC,
        COST,
        ID,
        NAME,
        TYPE
    }

    [SerializeField]
    UILabel[] m_statsDisplay;

    [SerializeField]
    UISprite m_logo;

    [SerializeField]
    UISprite m_lock;

    [SerializeField]
    UITexture m_thumbnail;

    [SerializeField]
    GameObject m_parent;

    int m_lvl;
    int m_maxlvl;
    int m_hp;
    int m_atk;
    int m_rec;
    int m_cost;

    uint m_ID;
    string m_name;
    string m_type;
    
    GameObject m_unitobj;

    // Do we show the prefab on this page? By default, yes.
    // Do we see the prefb on this page? Use this flag
    [SerializeField] private bool m_displayPrefab = true;

    void OnEnable()
    {
    }

    void OnDisable()
    {
        if (m_unitobj != null)
        {
            DestroyObject(m_unitobj);
        }

        if (m_parent != null && m_parent.transform.childCount > 0)
        {
            foreach (Transform child in m_parent.transform)
            {
                DestroyObject(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Name and type are stored as given and passed through Text.Get in DisplayData, so they are
    /// expected to be text keys, as the Unit overload supplies.
    /// </summary>
    public void SetData(int level, int maxlevel, int hp, int attack, int rec, int cost, uint ID, string name, string type)
    {
        m_lvl = level;
        m_maxlvl = maxlevel;
        m_hp = hp;
        m_atk = attack;
        m_rec = rec;
        m_cost = cost;
        m_ID = ID;
        m_name = name;
        m_type = type;
    }

    public void SetData(Unit unit)
    {
        m_lvl = unit.GetCurrentLevel();
        m_maxlvl = unit.getMetaUnit().MaxLevel;
        m_hp = unit.GetTotalHP();
        m_atk = unit.GetTotalAttack();
        m_rec = unit.GetTotalRecovery();
        m_cost = unit.getMetaUnit().Cost;
        m_ID = unit.unit_id;
        m_name = unit.getMetaUnit().UnitName;
        m_type = unit.GetMetaClassType().Name;
    }

    public void DisplayData()
    {
        if (m_statsDisplay[(int)DisplayStats.LVL])
        {
            m_statsDisplay[(int)DisplayStats.LVL].text = string.Format("{0}/{1}", m_lvl, m_maxlvl);
        }

        if (m_statsDisplay[(int)DisplayStats.HP])
        {
            m_statsDisplay[(int)DisplayStats.HP].text = m_hp.ToString();
        }

        if (m_statsDisplay[(int)DisplayStats.ATK])
        {
            m_statsDisplay[(int)DisplayStats.ATK].text = m_atk.ToString();
        }

        if (m_statsDisplay[(int)DisplayStats.REC])
        {
            m_statsDisplay[(int)DisplayStats.REC].text = m_rec.ToString();
        }

        if (m_statsDisplay[(int)DisplayStats.NAME])
        {
            m_statsDisplay[(int)DisplayStats.NAME].text = Text.Get(m_name);
        }

        if (m_statsDisplay[(int)DisplayStats.ID])
        {
            m_statsDisplay[(int)DisplayStats.ID].text = string.Format("#{0}", m_ID);
        }

        if (m_statsDisplay[(int)DisplayStats.COST])
        {
            m_statsDisplay[(int)DisplayStats.COST].text = m_cost.ToString();
        }

        if (m_statsDisplay[(int)DisplayStats.TYPE])
        {
            m_statsDisplay[(int)DisplayStats.TYPE].text = Text.Get(m_type);
        }


        // Only the ID is kept, so a fresh Unit is constructed from it to reach the thumbnail
        // texture.
        if (m_thumbnail != null)
        {
            Unit unit = new Unit(m_ID);
            m_thumbnail.SetTexture(unit.GetIconThumbnailTexture());
        }


        // Do we show the prefab on this page? By default, yes.
        if (m_displayPrefab) {
            this.StartTask(_DisplayData());
        }
    }

    /// <summary>
    /// Works like the solo display's flow but is keyed by ID. It waits for the NB bundle load,
    /// spawns on m_parent's layer, keeps the object for OnDisable and plays the appear sound.
    /// </summary>
    IEnumerator _DisplayData()
    {
        var unit_loader = EvbeDor.Service.Get<UnitAssetService>();

        yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_ID, UnitBundleLoader.UNIT_ASSET_TYPE.NB)).UntilDone;

        if (m_parent != null)
        {
            m_unitobj = GameGUIUtility.DisplayPrefab(m_parent.transform, m_ID, (BH6Constants.GameLayer)m_parent.gameObject.layer, false);
        }

        EvbeDor.Service.Get<SoundService>().Play("SFX_Robot_Appear_Gatcha");
    }
}
