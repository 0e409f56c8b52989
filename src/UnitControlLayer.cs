/*
 * Tracks the units picked from a scrolling list and numbers each pick from 1 up to m_limit.
 * m_curDict maps slot number to unit ID. A tap adds the unit to or removes it from the static
 * UnitSelectedList, and UpdateKeys then renumbers the dictionary in that list's order. List items
 * read the dictionary through GetDataFromControlLayer and ask RefreshToSelected to show their
 * number. ON_LIMIT_REACHED and ON_LIMIT_OFF tell listeners when the picks reach the limit or drop
 * below it, and disabling the layer clears the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityExtensions;


public class UnitControlLayer : MonoBehaviour 
{
    [SerializeField] private UILabel m_unitCount;
    [SerializeField] protected UnitSelectedList m_selectedList;
    [SerializeField] private DynamicListHandler<Unit> m_scrollList;
    /// <summary>
    /// Largest number of picks, and also the highest slot number used.
    /// </summary>
    [SerializeField] protected int m_limit;

    protected UnitDragContent m_cur;

    /// <summary>
    /// Static, so listeners hear these events from every instance of this layer.
    /// </summary>
    public static GalnovoAction ON_LIMIT_REACHED;
    public static GalnovoAction ON_LIMIT_OFF;

    /// <summary>
    /// Keys are slot numbers starting at 1 and values are unit IDs; a unit appears at most once
    /// among the values.
    /// </summary>
    protected Dictionary<uint, uint> m_curDict = new Dictionary<uint, uint>();

    /// <summary>
    /// Virtual so subclasses can add subscriptions. OnDisable removes each one and then clears the
    /// picks.
    /// </summary>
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
    /// Hides the number label and the marker on a list item that no longer shows a picked unit.
    /// </summary>
    void RefreshToUnselected(params object[] param)
    {
        UnitDragContent refreshee = ((UnitScrollListItem)param[0]).GetComponent<UnitDragContent>();

        if(refreshee.m_label != null)
            refreshee.m_label.gameObject.SetActive(false);

        if(refreshee.m_marker != null)
            refreshee.m_marker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scans slots 1 to m_limit for the unit's ID. If no slot holds it, the item is left as it is,
    /// so only picked units get a number.
    /// </summary>
    void RefreshToSelected(params object[] param)
    {
        UnitDragContent refreshee = ((UnitScrollListItem)param[0]).GetComponent<UnitDragContent>();
        Unit unit = (Unit)param[1];
        uint key = uint.MaxValue;
        for(uint i = 1; (long)i < m_limit+1; i++)
        {
            if(!m_curDict.ContainsKey(i))
                continue;
            if(m_curDict[i] == unit.ID)
            {
                key = i;
                break;
            }
        }
        if(key == uint.MaxValue) return;
        RefreshUnitDisplaySelected(refreshee, key);
    }

    /// <summary>
    /// Hands out the dictionary object itself, so items see every later change.
    /// </summary>
    private object[] SendDataToListItem()
    {
        object[] toSend = new object[1];
        toSend[0] = m_curDict;
        return toSend;
    }

    void RefreshUnitDisplayUnselected(UnitDragContent unitDragContent)
    {
        
    }

    /// <summary>
    /// The marker is optional but the label must be assigned. The label shows the slot number, for
    /// example "3".
    /// </summary>
    public void RefreshUnitDisplaySelected(UnitDragContent unitDragContent, uint key)
    {
        if (unitDragContent == null) 
        {
            return;
        }

        D.Warn("Refreshing Key: " + key);

        if (unitDragContent.m_marker != null)
            unitDragContent.m_marker.gameObject.SetActive(true);
        unitDragContent.m_label.gameObject.SetActive(true);
        unitDragContent.m_label.text = key.ToString();
    }

    /// <summary>
    /// Resyncs first, then takes the lowest free slot. With slots 1 and 2 taken and m_limit 10 it
    /// returns 3; with every slot taken it returns uint.MaxValue and adds nothing.
    /// </summary>
    protected uint AddToDictionary(UnitDragContent unitDragContent)
    {
        UpdateKeys(); // to account for the dynamic nature of the dictionary
        uint slot = uint.MaxValue;

        for(uint i = 1; i <= m_limit; i++)
        {
            if(!m_curDict.ContainsKey(i))
            {
                m_curDict.Add(i, unitDragContent.UnitData.ID);
                slot = i;
                break;
            }
        }

        return slot;
    }

    private void RemoveFromDictionary(UnitDragContent unitDragContent)
    {
        // If the ID is absent, FirstOrDefault yields key 0, and removing 0 changes nothing because
        // slots start at 1.
        uint key = m_curDict.FirstOrDefault(x => x.Value == unitDragContent.UnitData.ID).Key;
        m_curDict.Remove(key);
    }
    
    /// <summary>
    /// Renumbers from list order. For example, with picks A=1, B=2, C=3, removing B and its list
    /// entry leaves [A, C]; A is rewritten to 1 and C moves from 3 to 2, which closes the gap.
    /// </summary>
    protected void UpdateKeys()
    {
        List<Unit> selected = UnitSelectedList.selectedList;
        D.Warn("Selected Count: " + selected.Count);
        for(var i = 0; i < selected.Count; ++i)
        {
          uint key = System.Convert.ToUInt32(i+1);
          KeyValuePair<uint, uint> pair;
          if(!m_curDict.TryGetFirst(x=>x.Value==selected[i].ID, out pair))
            m_curDict.Add(key, selected[i].ID);
          else
          {  
            uint k = pair.Key;
            m_curDict.Remove(k);
            // replace the key if the key already exists,
            // obviously this should not happen unless we programmed it wrong,
            // but for safety i've put in a replacement clause
            if (m_curDict.ContainsKey(key)) {
                m_curDict[key] = selected[i].ID;
            } else {
                m_curDict.Add(key, selected[i].ID);
            }
          }
        }
    }

    protected void RefreshCountList()
    {
        if(m_unitCount != null)
            m_unitCount.text = string.Format("{0}/{1}", m_curDict.Count, m_limit);
    }

    /// <summary>
    /// Resets only the dictionary and the count label, not UnitSelectedList. ON_LIMIT_OFF fires so
    /// listeners drop any at-limit state.
    /// </summary>
    protected void ClearList()
    {
        m_curDict.Clear();

        if(m_unitCount != null)
            m_unitCount.text = string.Format("{0}/{1}", m_curDict.Count, m_limit);

        if(ON_LIMIT_OFF != null)
            ON_LIMIT_OFF();
    }
    
    protected virtual void OnUnitSelected(params object[] param)
    {
        m_cur = (UnitDragContent)param[0];

        // Empty cells and units with unit_id 0 are ignored.
        if(m_cur == null || m_cur.UnitData.unit_id == 0)
            return;
        
        if(m_curDict.ContainsValue(m_cur.UnitData.ID)) // Remove selected
        {
            RemoveFromDictionary(m_cur);
            UnitSelectedList.RemoveUnitFromList(m_cur.UnitData);
            UpdateKeys();

            if(ON_LIMIT_OFF != null)
                ON_LIMIT_OFF();
        }
        else
        {
            // At the limit a new pick is dropped silently.
            if(m_curDict.Count >= m_limit)
                return;

            // The dictionary gains the new unit through UpdateKeys, because the unit is already in
            // UnitSelectedList by then.
            UnitSelectedList.AddUnitToList(m_cur.UnitData);
            UpdateKeys();

            // Checked after renumbering. With m_limit 5 and four picks, this pick makes 5 and
            // fires ON_LIMIT_REACHED; any lower count fires ON_LIMIT_OFF.
            if(m_curDict.Count == m_limit)
            {
                if(ON_LIMIT_REACHED != null)
                    ON_LIMIT_REACHED();
            }
            else if(ON_LIMIT_OFF != null)
                ON_LIMIT_OFF();
        }

        RefreshCountList();
    }
}
