/*
 * Builds the unit codex grid from the "unit_stats" meta table by ordering units by their numeric
 * key and handing the list to the dynamic list base. Refresh is the entry point: it clears the old
 * units and slots, rebuilds m_objectList, creates the slots, then Init binds one unit to each
 * slot. InitItemData handles the case where there is one slot per unit and passes every other case
 * to the base handler.
 */
using EvbeDor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;

public class CodexUnitDynamicListHandler : DynamicListHandler<MUnit>
{
    public static GalnovoAction RESET_POS;

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    private void Start()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if ((bool)panel)
        {
            float offset = EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight;
            if (offset > 0)
            {
            }
        }
        Refresh();
    }

    protected override void LocalCreateList(Dictionary<string, MUnit> objTable, bool loop, ListType type)
    {
        List<string> objKeys = objTable.Keys.ToList();
        // Keys are parsed as ints so the sort is numeric, giving "2" before "10" rather than after
        // it; a key that is not a number makes int.Parse throw.
        List<int> mapKeys = objKeys.ConvertAll(s => int.Parse(s));
        mapKeys.Sort();

        foreach (int key in mapKeys)
        {
            m_objectList.Add(objTable[key.ToString()]);
        }

        // Slots cover the visible rows plus one spare row, for example 4 visible rows and 3
        // columns give (4 + 1) * 3 = 15 slots.
        m_objcount = (m_visibleRowCol + 1) * m_maxCol;

        CreateList(m_objectList.Count, m_objcount, m_gap, m_maxCol, type, loop);
    }

    public void Refresh()
    {
        m_objectList.Clear();
        ClearList();

        var metaDataTable = GameUtility.GetMetaManager().GetMetaTable("unit_stats") as MetaTable<MUnit>;

        LocalCreateList(metaDataTable.data, false, ListType.Vertical);
        Init();
    }

    protected override void Init()
    {
        for (int i = 0; i < m_objcount && i < m_objectList.Count; ++i)
        {
            InitItemData(i, i, m_objectList[i]);
        }
    }

    public override void InitItemData(int index, int itemId, params object[] data)
    {
        // When the slot count equals the unit count, each slot gets its data and is initialised
        // here with the unit count plus one as its created total; otherwise the base handler sets
        // it up.
        if (m_objcount == m_objectList.Count) //AddButtonList
        {
            m_createdItems[index].GetComponent<DynamicListItem<MUnit>>().SetData(data);
            m_createdItems[index].GetComponent<DynamicListItem<MUnit>>().InitItem(
                    m_startPos,
                    index,
                    m_objectList.Count + 1,
                    m_displayCount,
                    m_maxCol,
                    m_size,
                    m_listType,
                    m_loop);
        }
        else
        {
            base.InitItemData(index, itemId, data);
        }
    }
}
