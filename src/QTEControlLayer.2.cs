/*
 * Tracks up to five units picked for a quick team edit, mapping slot numbers 1 to 5 to unit IDs.
 * Clicks arrive through QTEDragContent.OnUnitSelected and toggle a unit into the lowest free slot
 * or out of its slot, updating its number label and gray tint. List items pull the live dictionary
 * through GetDataFromControlLayer when they bind data. They then raise RefreshToSelected or
 * RefreshToUnselected so this layer restyles them to match. OnOKPressed turns the slots into an
 * ordered list for SquadSetup and clears the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QTEControlLayer : MonoBehaviour
{
    private QTEDragContent m_cur;

    /// <summary>
    /// Maps a slot number (1 to 5) to a unit ID. An ID sits in at most one slot, because clicking a
    /// unit whose ID is already present removes it instead of adding it again.
    /// </summary>
    private Dictionary<uint, uint> m_curDict = new Dictionary<uint, uint>();

    private void Start()
    {

    }

    private void Update()
    {

    }

    /// <summary>
    /// The events are static, so handlers are added here and removed in OnDisable. This keeps a
    /// disabled layer from receiving clicks or list refreshes.
    /// </summary>
    private void OnEnable()
    {
        QTEDragContent.OnUnitSelected += OnUnitSelected;
        DynamicListItem<Unit>.GetDataFromControlLayer += SendDataToListItem;

        QTEScrollListItem.RefreshToSelected += RefreshToSelected;
        QTEScrollListItem.RefreshToUnselected += RefreshToUnselected;
    }

    private void OnDisable()
    {
        QTEDragContent.OnUnitSelected -= OnUnitSelected;
        DynamicListItem<Unit>.GetDataFromControlLayer -= SendDataToListItem;

        QTEScrollListItem.RefreshToSelected -= RefreshToSelected;
        QTEScrollListItem.RefreshToUnselected -= RefreshToUnselected;
    }

    private void RefreshToUnselected(object[] param)
    {
        QTEDragContent unitDragContent = ((QTEScrollListItem)param[0]).GetComponent<QTEDragContent>();

        SetUsed(unitDragContent, false);
        if (unitDragContent.m_label != null)
        {
            unitDragContent.m_label.gameObject.SetActive(false);
        }
        unitDragContent.GetComponent<UIButton>().isEnabled = true;
    }

    private void RefreshToSelected(object[] param)
    {
        QTEDragContent unitDragContent = ((QTEScrollListItem)param[0]).GetComponent<QTEDragContent>();

        // uint.MaxValue marks "not found". If the unit holds no slot, the item is left untouched.
        uint key = uint.MaxValue;
        for (uint count = 1; count < 6; count++)
        {
            if (m_curDict.ContainsKey(count) && m_curDict[count] == unitDragContent.UnitData.ID)
            {
                key = count;
                break;
            }
        }
        if (key == uint.MaxValue)
        {
            return;
        }
        RefreshUnitDisplaySelected(unitDragContent, key);
        SetUsed(unitDragContent, true);
        if (unitDragContent.m_label != null)
        {
            unitDragContent.m_label.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hands out the dictionary itself, not a copy, so items always see the current selection.
    /// </summary>
    private object[] SendDataToListItem()
    {
        object[] param = new object[1];
        param[0] = m_curDict;

        return param;
    }

    private void SetUsed(QTEDragContent qteDragContent, bool use)
    {
        if (use)
        {
            qteDragContent.Image.color = Color.gray;
        }
        else
        {
            qteDragContent.Image.color = Color.white;
        }
    }

    void OnUnitSelected(object[] param)
    {
        m_cur = (QTEDragContent)param[0];

        // Clicking a unit that already holds a slot deselects it.
        if (m_curDict.ContainsValue(m_cur.UnitData.ID))
        {
            if (m_cur.UnitData != null)
            {
                RefreshUnitDisplayUnselected(m_cur);
            }

            // The label holds the slot number written by RefreshUnitDisplaySelected, so parsing it
            // gives the key to remove. For example, label "3" removes slot 3 and leaves the other
            // slot numbers unchanged.
            m_curDict.Remove(Convert.ToUInt32(m_cur.m_label.text));

            if (m_cur.m_label != null)
            {
                m_cur.m_label.gameObject.SetActive(false);
            }

            SetUsed(m_cur, false);
        }
        else
        {
            // Five slots is the limit, so a sixth pick is ignored.
            if (m_curDict.Count >= 5)
            {
                return;
            }

            uint textIndex = AddToDictionary(m_cur);
            if (m_cur.UnitData != null)
            {
                RefreshUnitDisplaySelected(m_cur, textIndex);
            }
            if (m_cur.m_label != null)
            {
                m_cur.m_label.gameObject.SetActive(true);
            }
            SetUsed(m_cur, true);
        }
    }

    private uint AddToDictionary(QTEDragContent unitDragContent)
    {
        uint storedIndex = uint.MaxValue;

        // Takes the lowest free slot. After slot 2 is removed from {1,2,3}, the next pick fills
        // slot 2 again.
        for (uint index = 1; index < 6; index++)
        {
            if (!m_curDict.ContainsKey(index))
            {
                m_curDict.Add(index, unitDragContent.UnitData.ID);
                storedIndex = index;
                break;
            }
        }
        return storedIndex;
    }

    private void RefreshUnitDisplayUnselected(QTEDragContent unitDragContent)
    {

    }

    public void RefreshUnitDisplaySelected(QTEDragContent unitDragContent, uint key)
    {
        unitDragContent.m_label.text = key.ToString();
    }

    /// <summary>
    /// Always returns five entries, with slot n at index n-1 and 0 for an empty slot. For example,
    /// {1:42, 3:7} gives [42,0,7,0,0].
    /// </summary>
    private List<int> GetTeamListFromDictionary()
    {
        List<int> intList = new List<int>();

        for (uint count = 1; count < 6; count++)
        {
            intList.Add(0);
            if (m_curDict.ContainsKey(count))
            {
                D.Log("CONVERTING TO INT32" + Convert.ToInt32(count));
                intList[(Convert.ToInt32(count) - 1)] = Convert.ToInt32(m_curDict[count]);
            }
        }

        return intList;
    }

    private void OnOKPressed()
    {
        // The list is built before Clear so the chosen team reaches SquadSetup, which must sit on
        // the parent object.
        transform.parent.GetComponent<SquadSetup>().TeamSelectedAtQuickEditPage(GetTeamListFromDictionary());
        m_curDict.Clear();
    }
}
