/*
 * Keeps the data objects behind a DynamicList and sizes its pool as (m_visibleRowCol + 1) *
 * m_maxCol views, capped at the data count, with m_gap as the cell size. It recomputes m_bound
 * whenever any item of the same type raises the shared static ComputeNewBounds event, and hands
 * each view its data and layout numbers through InitItemData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DynamicListHandler<T> : DynamicList
{
		[SerializeField]
		protected int m_gap;
		
		// Visible row and col
		[SerializeField]
		protected int m_visibleRowCol;
		
		protected int m_objcount;
		
		protected List<T> m_objectList = new List<T>();
		public List<T> ObjectList { get { return m_objectList;} }
		
		public virtual void OnEnable()
		{
			DynamicListItem<T>.ComputeNewBounds += GetNewBounds;
		}
		
		public virtual void OnDisable()
		{
			DynamicListItem<T>.ComputeNewBounds -= GetNewBounds;
		}
		
		private void GetNewBounds()
		{
			m_bound = NGUIMath.CalculateRelativeWidgetBounds(this.transform, this.transform);
		}
		
		protected virtual void Init()
		{
			for(int i = 0; i < m_objcount; ++i)
				InitItemData(i, i, m_objectList[i]);
		}

		protected virtual void LocalCreateList(Dictionary<string, T> objTable, bool loop, ListType type)
		{
			// Entries are appended to whatever m_objectList already holds, in the dictionary's
			// enumeration order.
			foreach (KeyValuePair<string, T> item in objTable)
			{
				m_objectList.Add(item.Value);
			}
			// With 4 visible rows and 3 columns, 15 views are pooled; with only 10 objects, 10.
			m_objcount = (m_visibleRowCol+1) * m_maxCol;
			m_objcount = m_objcount <= m_objectList.Count ? m_objcount : m_objectList.Count;
			CreateList( m_objectList.Count, m_objcount, m_gap, m_maxCol, type, loop );
		}

		protected void LocalCreateList(List<T> objList, bool loop, ListType type)
		{
			m_objectList.AddRange(objList);
			m_objcount = (m_visibleRowCol+1) * m_maxCol;
			m_objcount = m_objcount <= m_objectList.Count ? m_objcount : m_objectList.Count;
			CreateList( m_objectList.Count, m_objcount, m_gap, m_maxCol, type, loop );
		}
		
		public virtual void InitItemData(int index, int itemId, params object[] data)
		{
			// Indexes past the created pool are ignored.
			if (index >= m_createdItems.Count)
				return;
			m_createdItems[index].GetComponent<DynamicListItem<T>>().SetData(data);
			m_createdItems[index].GetComponent<DynamicListItem<T>>().InitItem(m_startPos, index, m_objectList.Count, m_displayCount, m_maxCol, m_size, m_listType, m_loop);
		}
}
