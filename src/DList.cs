/*
 * Scroll list that passes the list's shared data and layout values to the DListItem on each
 * created item.
 */
using System;
using UnityEngine;

/// <summary>
/// D list.
/// </summary>
public class DList : BaseScrollList
{
	/// <summary>
	/// Refreshs the list content.
	/// </summary>
	/// <param name="index">Index.</param>
	public override void RefreshListContent(int index)
	{
		// Every item receives the same m_data. InitItem then resets its index, counts, size, type
		// and loop flag. index must lie within m_createdItems.
		m_createdItems[index].GetComponent<DListItem>().SetData(m_data);
		m_createdItems[index].GetComponent<DListItem>().InitItem(m_startPos, index, m_count, m_realCount, m_size, m_listType, m_loop);
	}
		
	/// <summary>
	/// Sets the itemata.
	/// </summary>
	/// <param name="row">Row.</param>
	/// <param name="data">Data.</param>
	public void SetitemData(int row, params System.Object[] data)
	{
		// Replaces only that row's data. InitItem is not rerun, so the row's index and position
		// stay unchanged.
		m_createdItems[row].GetComponent<DListItem>().SetData(data);
	}
}
