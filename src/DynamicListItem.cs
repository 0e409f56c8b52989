/*
 * Drives one pooled view of a wrapping list: every frame it compares its own position plus its
 * parent's with the first and last item positions held by the parent DynamicList. Once it scrolls
 * past one end, it jumps a full span to the other end, shifts its row or column index, and reloads
 * its data from the parent DynamicListHandler. InitItem must run before Update does useful work,
 * and OnEnable looks for the handler and an optional DraggablePanel on the direct parent. The
 * static delegates are shared by every item of the same T, so a vertical wrap notifies every
 * subscribed handler of that type.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;

public class DynamicListItem<T> : MonoBehaviour {
	
	public delegate void BoundDelegate();
	public delegate object[] ControlLayerDelegate();
	public static ControlLayerDelegate GetDataFromControlLayer;
	public static BoundDelegate ComputeNewBounds;

	protected ListType m_listType;
	
	protected int m_currentIndex;
	protected int m_currentRow;
	protected int m_currentCol;
	
	/// <summary>
	/// Span counts used for wrapping: rows in vertical lists, single items in horizontal ones.
	/// </summary>
	protected int m_totalCreatedRowCol;
	protected int m_maxCol;
	protected int m_totalRealRowCol;
	protected int m_itemSize;
	
	protected bool m_loop;
	
	private Task m_currentTask;
	protected Vector3[] m_boundPos = new Vector3[2];
	
	// Update positions based on current draggable panel
	private float offsetX = 0;
	private float offsetY = 0;
	private float referenceValue;
	
	private Vector4 m_clipRange;
	private Vector3	m_parentLocal;
	private Vector3 m_parentStartPos;
	
	private DraggablePanel m_draggablePanel;
	
	private DynamicListHandler<T> m_dynamicListHandler;
	
	/// <summary>
	/// Set by InitItem when the pool holds the whole data set and looping is off; Update then skips
	/// all wrapping.
	/// </summary>
	private bool m_disable = false;
	
	private T m_object;
	public virtual int GetIndex()
	{
		return m_currentIndex;
	}
	
	public virtual void SetData(params object[] data)
	{
	}
	
	public virtual void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxcol, int itemSize, ListType listType, bool loop)
	{
		m_parentStartPos = startPos;
		m_currentIndex = index;
		m_maxCol = maxcol;
		m_itemSize = itemSize;
		m_listType = listType;
		m_loop = loop;
		// An invalid column count returns before the span counts, row and column are computed, so
		// they keep their previous values.
		if(m_maxCol < 1)
		{
			D.Warn.Invoke("Max Row or Column should not be less than 1");
			return;
		}

		if(totalRealItem == totalCreatedItem && m_loop == false)
		{
			m_disable = true;
		}
		
		// Update RealRowCol and CreatedRowCol at first according to the list type
		if(listType == ListType.Vertical)
		{
			// Vertical counts are whole rows: 12 items in 3 columns is 4 real rows, and 10 created
			// items in 3 columns is ceil(10/3) = 4 created rows.
			m_totalRealRowCol = Mathf.CeilToInt((float)totalRealItem / (float)m_maxCol);
			m_totalCreatedRowCol = Mathf.CeilToInt((float)totalCreatedItem / (float)m_maxCol);
		}
		else
		{
			// Horizontal lists count single items.
			m_totalRealRowCol = totalRealItem;
			m_totalCreatedRowCol = totalCreatedItem;
		}
		
		// Index 7 with 3 columns is row 2, column 1.
		m_currentRow = index / m_maxCol;
		m_currentCol = index % m_maxCol;

	}
	
	public virtual void UpdateItem(int index)
	{
		// Requires the handler found in OnEnable; an index past the end of its ObjectList (a cell of a
		// partly filled last row) leaves the item with no object.
		m_object = index < m_dynamicListHandler.ObjectList.Count ? m_dynamicListHandler.ObjectList[index] : default(T);
	}
	
	public virtual void UpdateClippingRange()
	{
	}
	
	
	
	public virtual void LateUpdate()
	{
		UpdateClippingRange();
	}
	
	public virtual void UpdateTransformPos()
	{
	}
	
	protected virtual void OnEnable()
	{
		// Assumes the item sits directly under the list object; the drag events are optional, but
		// a missing handler is reported.
		m_draggablePanel = transform.parent.GetComponent<DraggablePanel>();
		if(m_draggablePanel)
		{
			m_draggablePanel.onDragStarted += OnDragStarted;
			m_draggablePanel.onDragFinished += OnDragEnded;
		}
		

		m_dynamicListHandler = transform.parent.GetComponent<DynamicListHandler<T>>();
		if(m_dynamicListHandler == null)
			D.Warn.Invoke("DynamicListHandler is missing");
	}
	
	protected virtual void OnDisable()
	{
		if(m_draggablePanel)
		{
			m_draggablePanel.onDragStarted -= OnDragStarted;
			m_draggablePanel.onDragFinished -= OnDragEnded;
		}
	}
	
	// Use this for initialization
	void Start () {
		// Snapshot of the parent panel's clip range and the parent's local position, taken once;
		// the Horizontal and Vertical coroutines measure their edges from these.
		UIPanel panel = transform.parent.GetComponent<UIPanel>();
		if(panel)
		{
			m_clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, panel.clipRange.w);
		}
		m_parentLocal = transform.parent.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// The subclass hook runs before the m_disable check, so it still runs when wrapping is
		// off.
		UpdateTransformPos();
		
		if(m_disable)
		{
			return;
		}
		
		// When DynamicList is rebuilt, update the bound pos written in DynamicList
		DynamicList dynamicList = GetComponentInParent<DynamicList>();
		// Bound positions are read again every frame so a rebuilt list takes effect without
		// initialising items again.
		if(dynamicList != null)
		{
			m_boundPos = dynamicList.getBoundPos;
		}
		
		// Logic calculation #1 (Transition by potion)
		if(m_listType == ListType.Vertical)
		{
			
			// Dragging moves the parent, so parent plus item offset gives the item's position
			// after scrolling.
			referenceValue = transform.parent.localPosition.y + transform.localPosition.y;
			offsetX = 0f;
			offsetY = m_totalRealRowCol * m_itemSize;
			
			// Example: item size 100, 4 real rows, first item at y 0 and last at y -300; the
			// window is -300 to 100, and an item reaching y -310 moves up 400 while its row drops
			// by 4.
			float boundTop = m_boundPos[0].y + m_itemSize;
			float boundBottom = m_boundPos[1].y;
			
			if(referenceValue < boundBottom)
			{
				// Bottom
				if(m_currentRow - m_totalRealRowCol >= 0 || m_loop == true)
				{
					transform.localPosition += new Vector3(offsetX, offsetY, 0);
					m_currentRow -= m_totalRealRowCol;
					// In a looping list, a row pushed below zero is brought back into range by the
					// created row count.
					if(m_loop && m_currentRow < 0)
						m_currentRow += m_totalCreatedRowCol;
					m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
					UpdateItem(m_currentRow * m_maxCol + m_currentCol);
					if (ComputeNewBounds != null)	// Compute new bound for NGUI clipping calculation
						ComputeNewBounds();
				}
			}
			else if(referenceValue > boundTop)
			{
				//Top
				if(m_currentRow + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
				{
					transform.localPosition -= new Vector3(offsetX, offsetY, 0);
					m_currentRow += m_totalRealRowCol;
					// Looping lists take the row modulo the created row count.
					if(m_loop == true)
						m_currentRow %= m_totalCreatedRowCol;
					m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
					UpdateItem(m_currentRow * m_maxCol + m_currentCol);
					if (ComputeNewBounds != null)	// Compute new bound for NGUI clipping calculation
						ComputeNewBounds();
				}
			}
		}
		else
		{
			referenceValue = transform.parent.localPosition.x + transform.localPosition.x;
			offsetX = m_totalRealRowCol * m_itemSize;
			offsetY = 0f;
			
			// Horizontal mirror of the vertical check: past the last item's x the view moves left
			// one span and its column drops, and one item before the first x it moves right and
			// its column rises.
			float boundRight = m_boundPos[1].x;
			float boundLeft = (m_loop == false) ? (m_boundPos[0].x - m_itemSize) : (m_boundPos[0].x - m_itemSize);
			
			
			if(referenceValue > boundRight)
			{
				// Right
				if(m_currentCol - m_totalRealRowCol >= 0 || m_loop == true)
				{
					transform.localPosition -= new Vector3(offsetX, offsetY, 0);
					m_currentCol-= m_totalRealRowCol;
					if (m_loop && m_currentCol < 0)
						m_currentCol += m_totalCreatedRowCol;
					m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
					UpdateItem(m_currentIndex);
				}
			}
			else if(referenceValue < boundLeft)
			{
				// Left
				if(m_currentCol + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
				{
					transform.localPosition += new Vector3(offsetX, offsetY, 0);
					m_currentCol += m_totalRealRowCol;
					if (m_loop == true)
						m_currentCol %= m_totalCreatedRowCol;
					m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
					UpdateItem(m_currentIndex);
				}
			}
		}
	}
	
	private void OnDragStarted()
	{
		if(m_disable)
		{
			return ;
		}
	}
	
	private void OnDragEnded()
	{
		// Stops the tracked task, if one is running, once dragging ends.
		if(m_currentTask != null && m_currentTask.Running)
		{	
			m_currentTask.Kill();
		}
	}
	
	// For draggable panel type only, for calculating according to the current position
	IEnumerator Horizontal()
	{
		// Polls the drag panel's x every frame; the sign of its change since previousXPosition
		// decides which edge is checked.
		Vector3 point = m_draggablePanel.transform.position;
		float previousXPosition = point.x;
		float currentXPosition = previousXPosition;
		while(true)
		{
			referenceValue = transform.parent.localPosition.x + transform.localPosition.x;
			offsetX = m_totalRealRowCol * m_itemSize;
			offsetY = 0f;
			
			currentXPosition = m_draggablePanel.transform.position.x;
			float deltaX = currentXPosition - previousXPosition;
			
			if(deltaX > 0)
			{
				// Left side is right
				float boundRight = m_clipRange.x + m_parentLocal.x + m_clipRange.z/2f + m_itemSize/2;
				// The edge is half a clip width plus half an item from the clip center: center 0,
				// parent 0, width 600 and item 100 give 350; m_itemSize/2 is integer division.
				if(referenceValue > boundRight)
				{
					// Right
					if(m_currentCol - m_totalRealRowCol >= 0 || m_loop == true)
					{
						transform.localPosition -= new Vector3(offsetX, offsetY, 0);
						m_currentCol-= m_totalRealRowCol;
						if (m_loop && m_currentCol < 0)
							m_currentCol += m_totalRealRowCol;
						m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
						UpdateItem(m_currentIndex);
					}
				}
			}
			else
			{
				float boundLeft = m_clipRange.x + m_parentLocal.x - m_clipRange.z/2f - m_itemSize/2;
				if(referenceValue < boundLeft)
				{
					// Left
					if(m_currentCol + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
					{
						transform.localPosition += new Vector3(offsetX, offsetY, 0);
						m_currentCol += m_totalRealRowCol;
						if (m_loop == true)
							m_currentCol /= m_totalRealRowCol;
						m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
						UpdateItem(m_currentIndex);
					}
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}
	// For draggable panel type only, for calculating according to the current position
	IEnumerator Vertical()
	{
		// Unlike Update, this reads bound positions only once, at start.
		m_boundPos = GetComponentInParent<DynamicList>().getBoundPos;
		Vector3 point = m_draggablePanel.transform.position;
		float previousYPosition = point.y;
		float currentYPosition = previousYPosition;
		while(true)
		{
			referenceValue = transform.parent.localPosition.y + transform.localPosition.y;
			offsetX = 0f;
			offsetY = m_totalRealRowCol * m_itemSize;
			
			currentYPosition = m_draggablePanel.transform.position.y;
			float deltaY = currentYPosition - previousYPosition;
			
			// Direction: Buttom
			if(deltaY < 0)
			{
				// Half a clip height plus half an item below the clip center: height 800, item 100
				// and centers 0 give -450.
				float boundBottom = m_clipRange.y + m_parentLocal.y - m_clipRange.w/2f - m_itemSize/2;
				if(referenceValue < boundBottom)
				{
					// Bottom
					if(m_currentRow - m_totalRealRowCol >= 0 || m_loop == true)
					{
						transform.localPosition += new Vector3(offsetX, offsetY, 0);
						m_currentRow -= m_totalRealRowCol;
						if(m_loop && m_currentRow < 0)
							m_currentRow += m_totalRealRowCol;
						m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
						UpdateItem(m_currentRow * m_maxCol + m_currentCol);
						if (ComputeNewBounds != null)
							ComputeNewBounds();
					}
				}
			}
			// Direction: Top
			else
			{
				float boundTop = m_clipRange.y + m_parentLocal.y + m_clipRange.w/2f + m_itemSize/2;
				if(referenceValue > boundTop)
				{
					//Top
					if(m_currentRow + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
					{
						transform.localPosition -= new Vector3(offsetX, offsetY, 0);
						m_currentRow += m_totalRealRowCol;
						if(m_loop == true)
							m_currentRow %= m_totalCreatedRowCol;
						m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
						UpdateItem(m_currentRow * m_maxCol + m_currentCol);
						if (ComputeNewBounds != null)
							ComputeNewBounds();
					}
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
}
