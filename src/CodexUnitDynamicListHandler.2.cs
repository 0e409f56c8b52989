/*
 * Builds the Codex unit list from the "unit_stats" meta table, ordered by numeric unit ID. The
 * entries are placed into a pool of reusable list items. Refresh clears the list and the created
 * items, rebuilds the ordered list, and fills the first pooled items with data. Sizing and
 * recycling come from the DynamicListHandler base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

public class CodexUnitDynamicListHandler : DynamicListHandler<MUnit>
{
    public static GalnovoAction    RESET_POS;

    // Use this for initialization
    void Start () {
	}

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void LocalCreateList( Dictionary<string, MUnit> objTable, bool loop, ListType type)
    {
        List<string> keyList = objTable.Keys.ToList();
        // Keys are unit IDs stored as strings. int.Parse throws if any key is not a plain integer.
        List<int> conList = keyList.ConvertAll<int>(s => int.Parse(s));
        // Sorting the parsed integers gives numeric order, so "10" follows "9" rather than "1".
        conList.Sort();
        foreach (int key in conList)
        {
            // The lookup turns the integer back into a string. A key written as "007" would parse
            // to 7, and then "7" would not be found.
            m_objectList.Add(objTable[key.ToString()]);
        }
		// Example: 4 visible rows and 3 columns give (4 + 1) * 3 = 15 pooled items. The extra row
		// covers partly scrolled views.
		m_objcount = (m_visibleRowCol + 1) * m_maxCol;
        CreateList( m_objectList.Count, m_objcount, m_gap, m_maxCol, type, loop);
    }

    public void Refresh()
    {
        m_objectList.Clear();
        ClearList();
        MetaTable<MUnit> content_list = (MetaTable<MUnit>)GameUtility.GetMetaManager().GetMetaTable("unit_stats");
        LocalCreateList(content_list.data, false, ListType.Vertical);
        Init();
    }

    protected override void Init()
    {
        // Only the pooled items that also have data are filled, so at most m_objcount items are
        // set up.
        for (int ii = 0; ii < m_objcount && ii < m_objectList.Count; ++ii)
        {
            // init dragable completely
            InitItemData(ii, ii, m_objectList[ii]);
        }
    }

    public override void InitItemData(int index, int itemId, params System.Object[] data)
    {
        // When the pool holds exactly one item per unit, each item is given its data and layout
        // here. Otherwise the base method handles it.
        if (m_objcount == m_objectList.Count)
        {
            m_createdItems[index].GetComponent<DynamicListItem<MUnit>>().SetData(data);
            m_createdItems[index].GetComponent<DynamicListItem<MUnit>>().InitItem( m_startPos, index, m_objectList.Count + 1, m_displayCount, m_maxCol, m_size, m_listType, m_loop);
        }
        else
        {
            base.InitItemData(index, itemId, data);
        }
    }
}
