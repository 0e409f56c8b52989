/*
 * Base for recycled rows in a scroll list. InitItem stores the layout values, and Start finds the
 * parent DraggablePanel and captures the UIPanel clip range and parent offset. While a drag runs,
 * a per-frame coroutine checks whether this row has left the clipped area by more than one item
 * size. If so, it jumps the row past all other created rows, shifts its data index by the created
 * count and calls UpdateItem. The drag-finished event kills that coroutine. Subclasses supply
 * content through SetData, UpdateItem, UpdateTransformPos and UpdateClippingRange.
 */
using UnityEngine;
using System.Collections;
using System;
using EvbeDor;

/// <summary>
/// Base Scroll List
/// Please this script for scroll list.
/// </summary>
public class DListItem : MonoBehaviour
{
    protected ListType			m_listType;

    /// <summary>
    /// Current Index
    /// </summary>
    protected int               m_currentIndex;

    /// <summary>
    /// Total Created Item
    /// </summary>
    protected int               m_totalCreatedItem;

    /// <summary>
    /// Total Real Item
    /// </summary>
    protected int               m_totalRealItem;

    /// <summary>
    /// Item Size
    /// </summary>
    protected int               m_itemSize;
	
	/// <summary>
	/// mLoop
	/// </summary>
	private bool 				m_loop;
	
	/// <summary>
	/// mParentStartPos
	/// </summary>
	[SerializeField]
	private Vector3				m_parentStartPos;
	
    /// <summary>
    /// Stays null until Start. The first OnEnable runs before Start and subscribes nothing, so
    /// Start makes the first subscription.
    /// </summary>
    private DraggablePanel      m_draggablePanel;
    /// <summary>
    /// Holds the coroutine started by the latest drag so that OnDragEnded can stop it.
    /// </summary>
    private Task                m_currentTask;
	private float				offsetX;
	private float				offsetY;
	private float				referenceValue;
	/// <summary>
	/// Copied once in Start: x and y are the clip center, z and w its width and height. Later panel
	/// changes are not picked up.
	/// </summary>
	private Vector4				m_clipRange;
	private	Vector3				m_offset;
	
	/// <summary>
	/// Returns index of given row or column.
	/// </summary>
	/// <returns>The index.</returns>
	public virtual int GetIndex()
	{
		return m_currentIndex;
	}
	
	/// <summary>
	/// Sets the list content.
	/// </summary>
	/// <param name="data">Data.</param>
	public virtual void SetData( params System.Object[] data )
	{
		
	}
	
	/// <summary>
	/// Init this instance.
	/// </summary>
	/// <param name="startPos">Start position.</param>
	/// <param name="index">Index.</param>
	/// <param name="totalCreatedItem">Total created item.</param>
	/// <param name="totalRealItem">Total real item.</param>
	/// <param name="itemSize">Item size.</param>
	/// <param name="listType">List type.</param>
	public virtual void InitItem( Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType = ListType.Horizontal, bool loop = false)
	{
		// Only stores values. The row is not moved and UpdateItem is not called.
		m_parentStartPos = startPos;
		m_totalCreatedItem = totalCreatedItem;
		m_totalRealItem = totalRealItem;
		m_itemSize = itemSize;
		m_currentIndex = index;
		m_listType = listType;
		m_loop = loop;
	}
	
	/// <summary>
	/// Updates the item.
	/// </summary>
	/// <param name="index">Index.</param>
	public virtual void UpdateItem( int index )
	{
		
	}

    /// <summary>
    /// Updates the clipping range.
    /// </summary>
    public virtual void UpdateClippingRange()
    {

    }

    /// <summary>
    /// Updates the transform position.
    /// </summary>
    public virtual void UpdateTransformPos()
    {
    }
    
    /// <summary>
    /// Lates the update.
    /// </summary>
    public virtual void LateUpdate()
    {
        // Runs every frame after Update, so subclasses can refresh clipping once rows have moved.
        UpdateClippingRange();
    }
    
    /// <summary>
    /// Raises the disable event.
    /// </summary>
    private void OnDisable()
    {
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted -= OnDragStarted;
            m_draggablePanel.onDragFinished -= OnDragEnded; 
        }
    }
    
    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable() 
    {
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
            m_draggablePanel.onDragFinished += OnDragEnded;        
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // The parent must exist. Without a DraggablePanel on it, no drag events arrive and the row
        // is never recycled.
        m_draggablePanel = transform.parent.GetComponent<DraggablePanel>();
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
            m_draggablePanel.onDragFinished += OnDragEnded;        
        }
        
        UIPanel panel = transform.parent.GetComponent<UIPanel>();
		if(panel)
		{
	        m_clipRange = new Vector4(panel.clipRange.x,panel.clipRange.y,panel.clipRange.z,panel.clipRange.w);
		}
		// The parent's start position is added to the clip center when the recycle bounds are
		// built.
		m_offset = this.transform.parent.localPosition;
    }
    
    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        UpdateTransformPos();
    }

    /// <summary>
    /// Raises the drag started event.
    /// </summary>
    protected virtual void OnDragStarted()
    {
        // Any list type other than Horizontal uses the vertical coroutine.
        if (m_listType == ListType.Horizontal)
        {
            m_currentTask = Task.Create(this,Horizontal(), true);
        }
        else
        {
            m_currentTask = Task.Create(this,Vertical(),true);
        }
    }

    /// <summary>
    /// Raises the drag ended event.
    /// </summary>
    private void OnDragEnded()
    {
        if (m_currentTask != null && m_currentTask.Running)
        {
            m_currentTask.Kill();
        }
    }
	
	/// <summary>
	/// Horizontal this instance.
	/// </summary>
	private IEnumerator Horizontal()
    {
        // Direction comes from the sign of the panel's world-position change between frames. A
        // frame with no movement recycles nothing.
        var position = m_draggablePanel.transform.position;
        float previousXPosition = position.x;
        float currentXPosition = previousXPosition;
        
		while( true )
        {
			// changing numbers is for changeable starting point cell set at inspector on panel.
			referenceValue = this.transform.parent.localPosition.x + this.transform.localPosition.x;
			// The jump distance spans every created row. For example, 5 rows of 100 give 500,
			// which places this row just past the last one.
			offsetX = m_totalCreatedItem * m_itemSize;
			offsetY = 0f;
			
			currentXPosition = m_draggablePanel.transform.position.x ;
			float deltaX = currentXPosition - previousXPosition;
			
			if (deltaX<0f) //going left
			{
				// One item beyond the left clip edge. Example: clip x 0, width 600, offset 0, size
				// 100 give -400.
				float boundLeft = (m_clipRange.x+m_offset.x) -(m_clipRange.z/2f) - m_itemSize;
				if (referenceValue < boundLeft)
				{
					// Without looping, the index only advances while a full set fits. With 20 real
					// and 5 created rows, index 14 becomes 19, while index 15 stays.
					if ( m_currentIndex < m_totalRealItem - m_totalCreatedItem ||
					     m_loop)
					{
                        this.transform.localPosition +=  new Vector3(offsetX, offsetY, 0f);
                        m_currentIndex += m_totalCreatedItem;
						D.Log("mLoop: " + m_loop);
						if( m_loop )
						{
							// Wraps forward, so 18 + 5 = 23 becomes 3 with 20 real rows. A count
							// of zero would make the modulo throw.
							m_currentIndex %= m_totalRealItem;
						}
                        UpdateItem(m_currentIndex);   
					}
				}
			}
			else if (deltaX>0f) //going right
			{
				float boundRight = (m_clipRange.x+m_offset.x) +(m_clipRange.z/2f) + m_itemSize;
				if (referenceValue > boundRight)
				{
                    // Without looping, the index only goes back while it is at least the created
                    // count.
                    if (m_currentIndex >= m_totalCreatedItem ||
					    m_loop )
					{
                        this.transform.localPosition -=  new Vector3(offsetX, offsetY, 0f);
						
                        m_currentIndex -= m_totalCreatedItem;
						if( m_loop )
						{
							D.Log("mLoop: " + m_loop);
							if( m_currentIndex < 0 )
							{
								// Wraps backward, so 2 - 5 = -3 becomes 17 with 20 real rows.
								m_currentIndex = m_totalRealItem + m_currentIndex;
							}
						}
                        UpdateItem(m_currentIndex);
					}
				}	
			}

			previousXPosition = currentXPosition;
			
			// Rechecked once per frame, after rendering, until OnDragEnded kills the task.
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Vertical this instance.
	/// </summary>
	private IEnumerator Vertical()
    {
        // Vertical mirror of Horizontal. A row below the bottom bound jumps up with a lower index,
        // and a row above the top bound jumps down with a higher index.
        var position = m_draggablePanel.transform.position;     
        float previousYPosition = position.y ;
        float currentYPosition = previousYPosition;
		
		while( true )
        {
			
			referenceValue = this.transform.parent.localPosition.y + this.transform.localPosition.y;
			offsetX = 0f;
			offsetY = m_totalCreatedItem * m_itemSize;
			
			// Both bounds sit one item beyond the clip edges, taken from the clip center y, the
			// parent offset and half the clip height.
			float boundBottom = (m_clipRange.y+m_offset.y) -(m_clipRange.w/2f) - m_itemSize;
			float boundTop = (m_clipRange.y+m_offset.y)+(m_clipRange.w/2f) + m_itemSize;
			
			currentYPosition = m_draggablePanel.transform.position.y;
			float deltaY = currentYPosition - previousYPosition;
			
			if (deltaY<0.0f) //going down
			{
				if ( referenceValue < boundBottom )
				{
					// Without looping, the index only goes back while it is at least the created
					// count. With looping, a negative result wraps by adding the real count.
					if ( m_currentIndex >= m_totalCreatedItem ||
					     m_loop)
					{
                        this.transform.localPosition +=  new Vector3(offsetX, offsetY, 0f);
                        m_currentIndex -= m_totalCreatedItem;
						if (m_loop && m_currentIndex<0)
						{
							m_currentIndex = m_totalRealItem+m_currentIndex;
						}
                        UpdateItem( m_currentIndex );   
					}
				}
			}
			else if (deltaY>0f) //going up
			{
				if (referenceValue > boundTop )
				{
					// Without looping, the index only advances while a full set fits before
					// m_totalRealItem. With looping, it wraps modulo the real count.
					if ( m_currentIndex < m_totalRealItem - m_totalCreatedItem ||
					     m_loop)
					{
                        this.transform.localPosition -=  new Vector3(offsetX, offsetY, 0f);
                        m_currentIndex += m_totalCreatedItem;
						if( m_loop )
						{
							m_currentIndex %= m_totalRealItem;
						}
                        UpdateItem( m_currentIndex );
					}
				}
			}
			
			// Stored so the next frame's delta measures only that frame's movement.
			previousYPosition = currentYPosition;
			
			yield return new WaitForEndOfFrame();
		}
    }
}
