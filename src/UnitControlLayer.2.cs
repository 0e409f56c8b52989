/*
 * Keeps a numbered multi-selection of units, capped at m_limit entries. m_curDict maps slot
 * numbers from 1 to unit IDs. UpdateKeys rebuilds it to follow the order of the static
 * UnitSelectedList, so slot numbers close up when a unit leaves. Taps toggle a unit in or out.
 * List items pull the dictionary through GetDataFromControlLayer and ask this layer to draw their
 * slot number. ON_LIMIT_REACHED and ON_LIMIT_OFF tell listeners whether the selection is full.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;

public class UnitControlLayer : MonoBehaviour
{
    [SerializeField] private UILabel m_unitCount;
    [SerializeField] protected UnitSelectedList m_selectedList;
    [SerializeField] private DynamicListHandler<Unit> m_scrollList;
    [SerializeField] protected int m_limit;

    
    protected UnitDragContent m_cur;
    /// <summary>
    /// Slot number, starting at 1, to unit ID.
    /// </summary>
    protected Dictionary<uint, uint> m_curDict = new Dictionary<uint, uint>();
    public static GalnovoAction ON_LIMIT_REACHED;
    public static GalnovoAction ON_LIMIT_OFF;

    protected virtual void OnEnable()
    {
        DragContent.OnUnitSelected += OnUnitSelected;
        DynamicListItem<Unit>.GetDataFromControlLayer += SendDataToListItem;
        UnitScrollListItem.RefreshToSelected += RefreshToSelected;
        UnitScrollListItem.RefreshToUnselected += RefreshToUnselected;
    }

    protected virtual void OnDisable()
    {
        DragContent.OnUnitSelected -= OnUnitSelected;
        DynamicListItem<Unit>.GetDataFromControlLayer -= SendDataToListItem;
        UnitScrollListItem.RefreshToSelected -= RefreshToSelected;
        UnitScrollListItem.RefreshToUnselected -= RefreshToUnselected;
        ClearList();
    }

    /// <summary>
    /// Hides the slot label and marker of a cell whose unit is not selected.
    /// </summary>
    void RefreshToUnselected( params object[] param )
    {
        UnitDragContent unitDrag = ((UnitScrollListItem)param[0]).GetComponent<UnitDragContent>();

        if (unitDrag.m_label != null)
            unitDrag.m_label.gameObject.SetActive(false);

        if (unitDrag.m_marker != null)
            unitDrag.m_marker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Finds the unit's slot by scanning keys 1 to m_limit; e.g. with {1:42, 2:77}, unit 77 gets
    /// key 2 and its label shows "2". UInt32.MaxValue means not found, and the cell is left
    /// untouched.
    /// </summary>
    void RefreshToSelected(params object[] param)
    {
        UnitDragContent unitDrag = ((UnitScrollListItem)param[0]).GetComponent<UnitDragContent>();
        Unit unit = (Unit)param[1];
        uint key = UInt32.MaxValue;

        for(uint i = 1; i < m_limit + 1; i++)
        {
            if (m_curDict.ContainsKey(i))
            {
                if (m_curDict[i] == unit.ID)
                {
                    key = i;
                    break;
                }
            }
        }

        if(key == UInt32.MaxValue)
        {
            return;
        }

        RefreshUnitDisplaySelected(unitDrag, key);
    }

    /// <summary>
    /// Hands list items the dictionary reference itself, so they see later changes without asking
    /// again.
    /// </summary>
    object[] SendDataToListItem()
    {
        object[] data = new object[1];
        data[0] = m_curDict;
        
        return data;
    }

    void RefreshUnitDisplayUnselected(UnitDragContent unitDragContent)
    {
    }

    /// <summary>
    /// The marker is optional, but the label is used without a null check.
    /// </summary>
    public void RefreshUnitDisplaySelected(UnitDragContent unitDragContent, uint key)
    {
        if(unitDragContent == null)
        {
            return;
        }

        D.Warn("Refreshing Key: " + key, false);

        if (unitDragContent.m_marker != null)
        {
            unitDragContent.m_marker.gameObject.SetActive(true);
        }

        unitDragContent.m_label.gameObject.SetActive(true);
        unitDragContent.m_label.text = key.ToString();
    }

    /// <summary>
    /// Renumbers first, then takes the lowest free slot from 1 to m_limit; returns UInt32.MaxValue
    /// when every slot is taken.
    /// </summary>
    protected uint AddToDictionary(UnitDragContent unitDragContent)
    {
        UpdateKeys();
        uint dictKey = UInt32.MaxValue;

        for (uint i = 1; i <= m_limit; i++)
        {
            if (!m_curDict.ContainsKey(i))
            {
                m_curDict.Add(i, unitDragContent.UnitData.ID);
                dictKey = i;
                break;
            }
        }

        return dictKey;
    }

    /// <summary>
    /// Only called after ContainsValue succeeds. With no match, FirstOrDefault would yield key 0,
    /// which is never a slot, so Remove would change nothing.
    /// </summary>
    void RemoveFromDictionary(UnitDragContent unitDragContent)
    {
        uint key = m_curDict.FirstOrDefault(x => x.Value == unitDragContent.UnitData.ID).Key;
        m_curDict.Remove(key);
    }

    /// <summary>
    /// Gives the i-th unit of UnitSelectedList slot i+1, moving its entry when it sat elsewhere.
    /// Example: {1:A,2:B,3:C} with B removed leaves {1:A,3:C}. A stays at 1 and C moves from 3 to
    /// 2, giving {1:A,2:C}.
    /// </summary>
    protected void UpdateKeys()
    {
        //iterate, update keys to new keys and put new keys in
        List<Unit> selected = UnitSelectedList.selectedList;
        D.Warn("Selected Count: " + selected.Count, false);

        for (int i = 0; i < selected.Count; i++)
        {
            uint key = Convert.ToUInt32(i + 1);
            KeyValuePair<uint, uint> oldEntry;
            oldEntry = new KeyValuePair<uint, uint>();

            if (!m_curDict.TryGetFirst(x => x.Value == selected[i].ID, out oldEntry))
            {
                m_curDict.Add(key, selected[i].ID);
            }

            else
            {
                uint oldKey = oldEntry.Key;

                m_curDict.Remove(oldKey);

                if (m_curDict.ContainsKey(key))
                {
                    m_curDict[key] = selected[i].ID;
                }

                else
                {
                    m_curDict.Add(key, selected[i].ID);
                }
            }
        }
    }

    /// <summary>
    /// Shows selected count over limit, e.g. "2/5".
    /// </summary>
    protected void RefreshCountList ()
    {
        if(m_unitCount != null)
            m_unitCount.text = m_curDict.Count + "/" + m_limit;
    }

    /// <summary>
    /// Empties the selection, resets the counter and signals the limit is off; runs from OnDisable.
    /// </summary>
    protected void ClearList()
    {
        m_curDict.Clear();

        if (m_unitCount != null)
            m_unitCount.text = m_curDict.Count + "/" + m_limit;

        if (ON_LIMIT_OFF != null)
            ON_LIMIT_OFF.InvokeEvent();
    }

    /// <summary>
    /// param[0] is the tapped cell, and empty cells (unit_id 0) are ignored. A selected unit is
    /// removed and the rest renumbered. Otherwise the unit is added only while fewer than m_limit
    /// are selected.
    /// </summary>
    protected virtual void OnUnitSelected( params object [] param )
    {
        m_cur = ( UnitDragContent )param [ 0 ];

        if(m_cur == null || m_cur.UnitData.unit_id == 0)
        {
            return;
        }
        
        if(m_curDict.ContainsValue(m_cur.UnitData.ID))
        {
            RemoveFromDictionary(m_cur);
            UnitSelectedList.RemoveUnitFromList(m_cur.UnitData);
            UpdateKeys();

            if (ON_LIMIT_OFF != null)
                ON_LIMIT_OFF.InvokeEvent();
        }
        
        else
        {
            if (m_curDict.Count >= m_limit)
            {                
                return;
            }
            
            UnitSelectedList.AddUnitToList(m_cur.UnitData);
            UpdateKeys();

            // REACHED fires exactly when this add fills the last slot, e.g. the third of three;
            // any other add fires OFF.
            if (m_curDict.Count == m_limit)
            {
                if (ON_LIMIT_REACHED != null)
                    ON_LIMIT_REACHED.InvokeEvent();
            }
            else if (ON_LIMIT_OFF != null)
                ON_LIMIT_OFF.InvokeEvent();
        }

        RefreshCountList();
    }
}
