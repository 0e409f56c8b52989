/*
 * Keeps the quick-team selection as a map from slot number 1 to 5 onto unit ID, and mirrors it on
 * the list cells. A tap on a cell toggles its unit in or out of the map, numbering and greying the
 * cell. List items read the map through SendDataToListItem, then call back RefreshToSelected or
 * RefreshToUnselected to redraw a cell that now shows another unit. On confirm the map becomes a
 * five-entry team list for SquadSetup and is then cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtensions;

public class QTEControlLayer : MonoBehaviour {

    QTEDragContent m_cur;

    /// <summary>
    /// Maps slot number (1 to 5) to unit ID. A unit appears at most once, because a tap on a unit
    /// already present removes it instead of adding it.
    /// </summary>
    Dictionary<System.UInt32, System.UInt32> m_curDict = new Dictionary<uint, uint>();

    void Start ()
    {
	}

	void Update ()
    {
	}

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
        QTEScrollListItem item = (QTEScrollListItem)param[0];
        QTEDragContent content = (item).GetComponent<QTEDragContent>();

        SetUsed(content, false);

        if (content.m_label != null)
        {
            content.m_label.gameObject.SetActive(false);
        }
        content.GetComponent<UIButton>().isEnabled = true;
    }

    private void RefreshToSelected(object[] param)
    {
        QTEScrollListItem item = (QTEScrollListItem)param[0];
        QTEDragContent content = (item).GetComponent<QTEDragContent>();

        System.UInt32 key = System.UInt32.MaxValue;

        // Finds which slot holds this cell's unit. If no slot does, key stays at MaxValue and the
        // cell is left unchanged.
        for (uint i = 1; i <= 5; ++i)
        {
            if (m_curDict.ContainsKey(i) && m_curDict[i] == content.UnitData.ID)
            {
                key = i;
                break;
            }
        }

        if (key == System.UInt32.MaxValue)
        {
            return;
        }

        RefreshUnitDisplaySelected(content, key);

        SetUsed(content, true);

        if (content.m_label != null)
        {
            content.m_label.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the live dictionary itself, not a copy, so an item always sees the current
    /// selection.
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
            qteDragContent.Image.color = Color.grey;
        }
        else
        {
            qteDragContent.Image.color = Color.white;
        }
    }


    private void OnUnitSelected(object[] param)
    {
        m_cur = (QTEDragContent)param[0];

        if (m_curDict.ContainsValue(m_cur.UnitData.ID))
        {
            // Remove
            if (m_cur.UnitData != null)
            {
                RefreshUnitDisplayUnselected(m_cur);
            }

            // Removal relies on the label text being the slot number written by
            // RefreshUnitDisplaySelected. A unit in slot 3 shows "3", so Remove(3) frees that slot
            // for the next add.
            m_curDict.Remove(System.Convert.ToUInt32(m_cur.m_label.text));

            if (m_cur.m_label != null)
            {
                m_cur.m_label.gameObject.SetActive(false);
            }

            SetUsed(m_cur, false);
        }
        else
        {
            // With all five slots taken a further tap is ignored, so AddToDictionary is only
            // reached while a slot is free.
            if (m_curDict.Count >= 5)
                return;

            // Add
            uint key =  AddToDictionary(m_cur);
            if (m_cur.UnitData != null)
            {
                RefreshUnitDisplaySelected(m_cur, key);
            }

            if (m_cur.m_label != null)
            {
                m_cur.m_label.gameObject.SetActive(true);
            }

            SetUsed(m_cur, true);

        }
                
    }

    /// <summary>
    /// Fills the lowest free slot. With slots 1, 2 and 4 taken the unit goes into 3, so a removed
    /// unit's number is reused first. Returns MaxValue only when all five slots are taken.
    /// </summary>
    private uint AddToDictionary(QTEDragContent unitDragContent)
    {
        uint SelectedSquadNumber = System.UInt32.MaxValue;

        for (uint i = 1; i <= 5; ++i)
        {
            if (!m_curDict.ContainsKey(i))
            {
                m_curDict.Add(i, unitDragContent.UnitData.ID);
                SelectedSquadNumber = i;
                break;
            }
        }

        return SelectedSquadNumber;
    }

    private void RefreshUnitDisplayUnselected(QTEDragContent unitDragContent)
    {

    }

    public void RefreshUnitDisplaySelected(QTEDragContent unitDragContent, System.UInt32 key)
    {
        unitDragContent.m_label.text = key.ToString();
    }

    /// <summary>
    /// Builds five entries in slot order, with 0 for an empty slot: {1: 17, 3: 42} gives [17, 0,
    /// 42, 0, 0]. An ID above int.MaxValue makes Convert.ToInt32 throw OverflowException.
    /// </summary>
    private List<int> GetTeamListFromDictionary()
    {
        List<int> stock = new List<int>();

        for(uint i = 1; i <= 5; ++i)
        {
            stock.Add(0);
            if (m_curDict.ContainsKey(i))
            {
                D.Log("CONVERTING TO INT32" + System.Convert.ToInt32(i));
                stock[System.Convert.ToInt32(i) - 1] = System.Convert.ToInt32(m_curDict[i]);
            }
        }
        
        return stock;
    }

    /// <summary>
    /// The list is built before the map is cleared, and the clear means the next session starts
    /// with every slot empty.
    /// </summary>
    private void OnOKPressed()
    {
        transform.parent.GetComponent<SquadSetup>().TeamSelectedAtQuickEditPage(GetTeamListFromDictionary());
        m_curDict.Clear();
    }
}
