/*
 * Recycling scroll list for NGUI. Only a few item objects are made from a template; as the panel
 * is dragged, the item leaving one edge moves to the other edge and takes a new data index.
 * CreateList sizes the item pool, lays the items out and sets the panel's scroll bounds to the
 * full data length, so the scrollbars act as if every row existed. Each frame Update checks the
 * first item's position against the clip area. Items are found by their names, which are their
 * pool indices, and m_FirstItemName tracks which one is first.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseDynamicSizeList : MonoBehaviour 
{
	/// <summary>
	/// Pool of item instances, reused across CreateList calls; entries beyond the current count are
	/// hidden.
	/// </summary>
	protected List<GameObject> m_createdItems = new List<GameObject>();
	[SerializeField] protected GameObject m_listItemTemplate;
	[SerializeField] protected DraggablePanel m_panel;
	
	protected ListType m_listType;
	protected int m_size;
	//vars
	
	protected int m_createdItemCnt;
	/// <summary>
	/// Total number of data rows, which may exceed the pool size.
	/// </summary>
	protected int m_dataCount;
	/// <summary>
	/// Handed unchanged to every item by RefreshListContent.
	/// </summary>
	object[] m_data;
    bool m_loop;

	//List mechanics
	protected int m_FirstItemName;
	/// <summary>
	/// Panel clip center, re-read from UIPanel each time an item position is measured.
	/// </summary>
	protected Vector3 m_ClippingPos;
	protected Vector3 m_ClippingSize;
	/// <summary>
	/// Clip center at Awake; positions are measured relative to it so the unscrolled first item
	/// sits near zero.
	/// </summary>
	protected Vector3 m_ClippingStartPos;
	protected Bounds m_TemplateBounds;
	/// <summary>
	/// Template size times data count, the length the scroll area must cover.
	/// </summary>
	protected Vector3 m_DataListSize;
	Bounds m_InitBound;
	
	/// <summary>
	/// First item's clip-relative position from the previous frame, used to tell the drag
	/// direction.
	/// </summary>
	Vector3 m_firstItemPos;
	protected bool       m_ListGoingUpOrLeft;
	
	#region LIST_FUNCTIONS
	/// <summary>
	/// Calls the Init hook first, hides the template so only its clones show, and records the
	/// starting clip center and size.
	/// </summary>
	void Awake()
	{
		Init();
		m_listItemTemplate.SetActive(false);
		Vector4 clipping = gameObject.GetComponent<UIPanel>().clipRange;
		m_ClippingPos = new Vector3(clipping.x, clipping.y, 0);
		m_ClippingStartPos = m_ClippingPos;
		m_ClippingSize = new Vector3(clipping.z, clipping.w, 0);
		
		m_firstItemPos = Vector3.zero;
		m_ListGoingUpOrLeft = true;
	}
	
	void Update()
	{
		UpdateList();
	}
	
	public void SetData(params object[] data)
	{
		m_data = data;
	}
	
	/// <summary>
	/// count is the wanted pool size and realCount the data length; the pool never exceeds the data
	/// length. In loop mode a pool smaller than three gets one extra item, e.g. 2 becomes 3.
	/// </summary>
	public void CreateList(int count, int realCount, ListType listType = ListType.Horizontal, bool loop = false)
	{
		m_dataCount = realCount;
		m_listType = listType;
		m_loop = loop;

		m_createdItemCnt = (count <= realCount)? count : realCount;

		//This is to make sure loop works as intended
		if(loop)
			m_createdItemCnt = (m_createdItemCnt >= 3) ? m_createdItemCnt : m_createdItemCnt + 1;
		
		InitializeList(m_createdItemCnt);
		
		m_TemplateBounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, m_listItemTemplate.transform, true);
		// E.g. a template 100 wide and 20 rows give 2000 along x; only the axis that matches the
		// list type is used below.
		m_DataListSize = m_TemplateBounds.extents * 2 * realCount;
		
		m_InitBound = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		UpdatePanelSimBound(m_DataListSize);
		
		if (listType != ListType.Horizontal)
			m_panel.m_ListSize = m_DataListSize.y;
		else
			m_panel.m_ListSize = m_DataListSize.x;
		
		m_panel.UpdateScrollbars(false);
	}
	
	/// <summary>
	/// Places items end to end from the origin, to the right for horizontal lists and downward for
	/// vertical ones, each offset by the measured size of the item before. Every item is named by
	/// its index and filled through RefreshListContent; extra pool items are hidden and the first
	/// item name resets to 0.
	/// </summary>
	public void InitializeList(int count)
	{
		int i;
		float RelativeWidth = 0;
		float RelativeHeight = 0;
		
		for (i = 0; i < count; i ++)
		{
			GameObject item = null;
			if (m_createdItems.Count > i)
			{
				item = m_createdItems[i];
			}
			else
			{
				item = Instantiate(m_listItemTemplate) as GameObject;
				m_createdItems.Add(item);
			}
			item.transform.parent = this.transform;
			item.transform.localPosition = Vector3.zero;
			item.transform.localPosition += new Vector3(RelativeWidth,RelativeHeight,0);
			item.transform.localScale = Vector3.one;
			item.SetActive(true);
			item.name = i.ToString();
			
			RefreshListContent(i);
			Bounds tempBounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, item.transform);

			RelativeWidth = (m_listType == ListType.Horizontal) ? RelativeWidth + tempBounds.extents.x * 2 : RelativeWidth;
			RelativeHeight = (m_listType != ListType.Vertical) ? RelativeHeight : RelativeHeight -  tempBounds.extents.y * 2;
		}
		
		for (int j = i; j < m_createdItems.Count; j++)
			m_createdItems[j].SetActive(false);
		
		m_FirstItemName = 0;
	}
	
	public virtual void Init()
	{
	}
	
	/// <summary>
	/// Passes the shared data, then the index, which InitItem stores as the item's data index.
	/// </summary>
	public virtual void RefreshListContent(int index)
	{
		m_createdItems[index].GetComponent<BaseDynamicSizeListItem>().SetData(m_data);
		
		//init item
		m_createdItems[index].GetComponent<BaseDynamicSizeListItem>().InitItem(index);
	}
	#endregion LIST_FUNCTIONS
	
	#region LIST_INNER_WORKINGS
	protected virtual void UpdateList()
	{
		UpdateWhenListDragging();
	}
	
	/// <summary>
	/// Finds a child by name, so item names must stay unique pool indices.
	/// </summary>
	protected GameObject GetItem(string itemName)
	{
		if (m_createdItemCnt <= 0)
			return null;
		
		return transform.FindChild(itemName).gameObject;
	}
	
	protected GameObject GetFirstItem()
	{
		if (m_createdItemCnt <= 0)
			return null;
		
		return GetItem(m_FirstItemName.ToString());
	}
	
	protected GameObject GetLastItem()
	{
		if (m_createdItemCnt <= 0)
			return null;
		
		// The last item is the one just before the first in pool order, e.g. with 4 items and
		// first 0 the last is 3, and with first 2 it is 1.
		int LastItemName = (m_FirstItemName + m_createdItemCnt - 1) % m_createdItemCnt;
		
		return GetItem(LastItemName.ToString());
	}
	
	/// <summary>
	/// The sign is flipped by orientation so both list types measure progress along the list from
	/// the starting clip center.
	/// </summary>
	protected Vector3 GetItemPosRelativeToClipping(GameObject item)
	{
		UpdateClippingPos();
		
		Vector3 returnVec = (m_listType != ListType.Horizontal) ? m_ClippingPos - item.transform.localPosition - m_ClippingStartPos :
		   item.transform.localPosition - m_ClippingPos + m_ClippingStartPos;
		
		return returnVec;
		
	}
	
	protected void UpdateClippingPos()
	{
		Vector4 newClipping = gameObject.GetComponent<UIPanel>().clipRange;
		m_ClippingPos = new Vector3(newClipping.x, newClipping.y, 0);
	}
	
	/// <summary>
	/// Horizontal lists extend right from the initial content's left edge by the data width;
	/// vertical lists extend down from its top edge by the data height. The panel scrolls over this
	/// range although only a few items exist.
	/// </summary>
	protected void UpdatePanelSimBound(Vector3 dataListSize)
	{
		Bounds initBound = m_InitBound;
		
		Vector3 topLeft, bottomRight;
		Bounds newBound = new Bounds();
		
		if (m_listType == ListType.Horizontal)
		{
			topLeft = initBound.min;
			bottomRight = new Vector3( initBound.min.x + dataListSize.x, initBound.max.y, initBound.max.z);
		}
		else
		{
			bottomRight = initBound.max;
			topLeft = new Vector3(initBound.min.x, initBound.max.y - dataListSize.y, initBound.min.z);
		}
		
		
		newBound.SetMinMax(topLeft, bottomRight);
		m_panel.bounds = newBound;
	}
	
	/// <summary>
	/// Each frame the first item is measured against the clip area. Once it passes one item size
	/// before the start (two when looping), the first item is moved to the end; once it moves past
	/// the start the other way, the last item is moved to the front. At most one item moves per
	/// frame.
	/// </summary>
	void UpdateWhenListDragging()
	{
		if (m_createdItemCnt <= 0)
			return;
		
		GameObject lastItem = GetLastItem();
		GameObject firstItem = GetFirstItem();
		
		Bounds firstBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, firstItem.transform);
		Bounds lastBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, lastItem.transform);
		
		Vector3 firstItemPos = GetItemPosRelativeToClipping(firstItem);
		
		Vector3 movingVec = m_firstItemPos - firstItemPos;
		
		if (m_listType == ListType.Horizontal)
			m_ListGoingUpOrLeft = movingVec.x > 0;
		else
			m_ListGoingUpOrLeft = movingVec.y > 0;
		
		int scrollCount = (m_loop) ? 2 : 1;
		
		bool onTopOrLeft, onBottomOrRight;
		if (m_listType == ListType.Horizontal){
			// Horizontal lists use the last item's width as the threshold, vertical lists the
			// first item's height.
			onTopOrLeft = firstItemPos.x <= -lastBounds.extents.x * 2 * scrollCount;
			onBottomOrRight = firstItemPos.x > 0;	
		}
		else{
			onTopOrLeft = firstItemPos.y <= -firstBounds.extents.y * 2 * scrollCount;
			onBottomOrRight = firstItemPos.y > 0;	
		}
		
		if (onTopOrLeft)
		{
			OnListHitTopOrLeft();
		}
		else if(onBottomOrRight)
		{
			OnListHitBottomOrRight();
		}
		
		// The first item may have changed, so its position is measured again to start the next
		// frame's comparison.
		firstItem = GetFirstItem();
		firstItemPos = GetItemPosRelativeToClipping(firstItem);
		
		m_firstItemPos = firstItemPos;
	}
	
	/// <summary>
	/// Moves the last item in front of the first: its data index drops by the pool size and it
	/// moves back by the whole content size. Without loop this only happens when the index is at
	/// least the pool size, e.g. pool 5 turns index 7 into 2; with loop a negative result gets the
	/// data count added back.
	/// </summary>
	void OnListHitBottomOrRight()
	{
		BaseDynamicSizeListItem lastItem = GetLastItem().GetComponent<BaseDynamicSizeListItem>();
		
		if (lastItem.m_dataIndex >= m_createdItemCnt || m_loop)
		{
			lastItem.m_dataIndex = lastItem.m_dataIndex - m_createdItemCnt;

			// 0 - 1 = 4 (array out of bound on fourth scroll left when using two sec pages)
			if(m_loop && lastItem.m_dataIndex < 0)
				lastItem.m_dataIndex += m_dataCount;

			lastItem.UpdateItem();
			Bounds selfBounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, this.transform);
			
			Vector3 movingVec;
			if (m_listType == ListType.Vertical)
				movingVec = new Vector3(0, selfBounds.extents.y * 2 , 0);
			else
				movingVec = new Vector3(-selfBounds.extents.x * 2 , 0 , 0);
			
		
			lastItem.gameObject.transform.localPosition += movingVec;
			// The moved item becomes the first one.
			m_FirstItemName = int.Parse(lastItem.gameObject.name);
		}
	}
	
	/// <summary>
	/// The reverse case: the first item moves past the last by the whole content size and its data
	/// index rises by the pool size, unless that would pass the end of the data. E.g. with 20 rows
	/// and pool 5, an item at index 15 or more stays put. With loop the index wraps modulo the data
	/// count.
	/// </summary>
	void OnListHitTopOrLeft()
	{
		BaseDynamicSizeListItem firstItem = GetFirstItem().GetComponent<BaseDynamicSizeListItem>();
		
		if (firstItem.m_dataIndex < m_dataCount - m_createdItemCnt || m_loop)
		{
			firstItem.m_dataIndex = firstItem.m_dataIndex + m_createdItemCnt;
			Bounds selfBounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, this.transform);
			
			if (m_loop)
				firstItem.m_dataIndex = firstItem.m_dataIndex % m_dataCount;

			firstItem.UpdateItem();
			
			Vector3 movingVec;
			if (m_listType == ListType.Vertical)
				movingVec = new Vector3(0, -selfBounds.extents.y * 2, 0);
			else
				movingVec = new Vector3(selfBounds.extents.x * 2 , 0 , 0);
			
	        firstItem.gameObject.transform.localPosition += movingVec;	
			// The next item in pool order becomes first.
			m_FirstItemName = (m_FirstItemName + 1) % m_createdItemCnt;
		}
	}
	#endregion //LIST_INNER_WORKINGS
}
