/*
 * Base list row holding its data index, which the list sets; subclasses redraw from it in
 * UpdateItem.
 */
using UnityEngine;


public class BaseDynamicSizeListItem : MonoBehaviour 
{
	public int m_dataIndex;
	[SerializeField] protected GameObject m_List;
	
	public virtual void SetData(params object[] data)
	{
	}
	
	public virtual void InitItem(int index)
	{
		m_dataIndex = index;
	}
	
	public virtual void UpdateItem()
	{
	}
}
