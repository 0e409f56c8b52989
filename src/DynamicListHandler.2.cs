/*
 * Bridges a data list of T to the recycled list items. LocalCreateList stores the objects, sizes
 * the pool of created items and asks the base class to build it. Init then hands each created item
 * its object and layout values through InitItemData. While enabled, the handler listens to the
 * static ComputeNewBounds delegate shared by every DynamicListItem<T>, so items that recycle
 * vertically can make it recompute m_bound.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicListHandler<T> : DynamicList
{
    [SerializeField]
    protected int m_gap = 0;
       
    [SerializeField]
    protected int m_visibleRowCol = 0;

    /// <summary>
    /// Number of items that Init initialises; LocalCreateList sets it, so Init must run after
    /// LocalCreateList.
    /// </summary>
    protected int m_objcount = 0;
    protected List<T> m_objectList = new List<T>();
    public List<T> ObjectList { get { return m_objectList; } }

    public virtual void OnEnable()
    {
        DynamicListItem<T>.ComputeNewBounds += GetNewBounds;
    }

    public virtual void OnDisable()
    {
        DynamicListItem<T>.ComputeNewBounds -= GetNewBounds;
    }

    void GetNewBounds()
    {
        // Bounds of all child widgets, measured in this transform's own space.
        m_bound = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
    }

    #region protected methods
    protected virtual void Init()
    {
        for (int i = 0; i < m_objcount; i++)
        {
            InitItemData(i, i, m_objectList[i]);
        }
    }

    protected virtual void LocalCreateList(Dictionary<string, T> objTable, bool loop, ListType type)
    {
        foreach (var kvp in objTable)
        {
            var species = kvp.Value;
            m_objectList.Add(species);
        }

        // One row more than the visible ones, capped at the data size. For example, 4 visible rows
        // and 2 columns give 10, which is cut to 7 if only 7 objects exist.
        m_objcount = (m_visibleRowCol + 1) * m_maxCol;
        m_objcount = m_objcount > m_objectList.Count ? m_objectList.Count : m_objcount;
        CreateList(m_objectList.Count, m_objcount, m_gap, m_maxCol, type, loop);
    }

    protected void LocalCreateList(List<T> objList, bool loop, ListType type)
    {
        m_objectList.AddRange(objList);
        m_objcount = (m_visibleRowCol + 1) * m_maxCol;
        m_objcount = m_objcount > m_objectList.Count ? m_objectList.Count : m_objcount;
        CreateList(m_objectList.Count, m_objcount, m_gap, m_maxCol, type, loop);
    }

    public virtual void InitItemData(int index, int itemId, params object[] data)
    {
        if (index >= m_createdItems.Count)
            return;
        m_createdItems[index].GetComponent<DynamicListItem<T>>().SetData(data);
        m_createdItems[index].GetComponent<DynamicListItem<T>>().InitItem(m_startPos, 
        index, m_objectList.Count, m_displayCount, m_maxCol, m_size, m_listType, m_loop);
    }
    #endregion
}
