/*
 * Keeps one static selection of units shared by all instances, along with a rareUnit flag, and
 * shows it as a grid of cloned thumbnails. On enable the template is hidden, Init builds m_width ×
 * m_height hidden clones (once), and DisplaySelectedList turns on one clone per selected unit in list
 * order and hides the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitSelectedList : MonoBehaviour {

    public GameObject m_unit;
    public Transform m_startpos;
    public Transform m_parent;
    public float m_gap;
    public float m_hgap;
    public int m_width = 5;
    public int m_height = 5;
    public static bool rareUnit;
    protected List<GameObject> m_pool = new List<GameObject>();
    public static List<Unit> selectedList = new List<Unit>();

    protected virtual void OnEnable()
    {
        if(m_unit != null)
        {
            m_unit.SetActive(false);
  
        }
        Init();
        DisplaySelectedList();
    }
    
	public virtual void Init()
    {
        // The clones are made on the first enable only and reused afterwards.
        if (m_pool.Count > 0)
        {
            return;
        }
        for(int y = 0; y < m_height; y++)
        {
            for(int x = 0; x < m_width; x++)
            {
                GameObject created = CreateUnitVisual();
                // Clones step right by m_gap and down by m_hgap. With m_gap 100 and m_hgap 120, x
                // = 2 and y = 1 lands at the start position + (200, -120).
                created.transform.localPosition =  m_startpos.localPosition + new Vector3(x * m_gap, -(y * m_hgap));
                m_pool.Add(created);

            }
        }
    }

    protected GameObject CreateUnitVisual()
    { 
        GameObject unit = Object.Instantiate(m_unit) as GameObject; 
        unit.transform.parent = m_parent; 
        unit.transform.localScale = Vector3.one; 
        unit.SetActive(false);
        return unit; 
    }

    public static void AddUnitToList(Unit data)
    {
        // A rarity tier above 2 counts as rare. Adding the same unit twice adds a second entry.
        if (data.getMetaUnit().RarityTier > 2)
        {
            rareUnit = true;
        }
        selectedList.Add(data);
    }
    public static void RemoveUnitFromList(Unit data)
    {
        if (selectedList.Count < 1)
        {
            return;
        }

        // Remove drops only the first matching entry. rareUnit is then rebuilt from the whole
        // list, because another rare unit may remain.
        selectedList.Remove(data);
        rareUnit = false;
        for (int i = 0; i < selectedList.Count; i++)
        {
            if (selectedList[i].getMetaUnit().RarityTier > 2)
            {
                rareUnit = true;
            }
        }
    }
    public static void ClearList()
    {
        rareUnit = false;
        selectedList.Clear();
    }

    public virtual void DisplaySelectedList()
    {
        if (m_pool.Count <= 0)
        {
            return;
        }

        // Expects no more selections than pooled clones, one clone per entry.
        for (int i = 0; i < selectedList.Count; ++i)
        {
            m_pool[i].SetActive(true);
            UITexture texture = m_pool[i].GetComponentInChildren<UITexture>() as UITexture;
            if(texture != null)
                texture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(selectedList[i]));
        }

        for (int i = selectedList.Count; i < m_pool.Count; i++)
        {
            m_pool[i].SetActive(false);
        }
    }

}
