/*
 * Recycles a small pool of list items as the parent scroll panel is dragged. A drag start launches
 * a per-frame coroutine that compares this item's position on the scroll axis with the panel's
 * clip area. Once the item is more than one item size outside that area, it jumps by
 * m_totalCreatedItem * m_itemSize to the opposite end, and its data index shifts by
 * m_totalCreatedItem; in loop mode the index wraps around. UpdateItem then lets a subclass show
 * the new entry. InitItem must supply the counts and sizes, Start captures the panel, its clip
 * range and the parent position, and drag end kills the coroutine.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using System.Collections.Generic;

public class DListItem : MonoBehaviour
{
    /// <summary>
    /// Chooses which coroutine a drag starts: Horizontal for ListType.Horizontal, Vertical for any
    /// other value.
    /// </summary>
    protected ListType m_listType;

    /// <summary>
    /// Data index this item shows; it moves in steps of m_totalCreatedItem and, with m_loop set, is
    /// wrapped back into 0..m_totalRealItem-1.
    /// </summary>
    protected int m_currentIndex;

    /// <summary>
    /// Number of item objects sharing the list, so an item that scrolls off jumps this many slots
    /// to the far end.
    /// </summary>
    protected int m_totalCreatedItem;

    /// <summary>
    /// Number of data entries; without looping it caps how far the index may advance.
    /// </summary>
    protected int m_totalRealItem;

    /// <summary>
    /// Spacing between items on the scroll axis, also used as the extra margin past the clip edge
    /// before an item is recycled.
    /// </summary>
    protected int m_itemSize;

    private bool m_loop;

    [SerializeField]
    private Vector3 m_parentStartPos;

    private DraggablePanel m_draggablePanel;

    private Task m_currentTask;

    private float offsetX;
    private float offsetY;
    /// <summary>
    /// Item position on the scroll axis, parent local position plus item local position, compared
    /// against the clip bounds each frame.
    /// </summary>
    private float referenceValue;
    /// <summary>
    /// Clip range captured once in Start: x and y are the centre and z and w the width and height,
    /// so z/2 and w/2 are half extents.
    /// </summary>
    private Vector4 m_clipRange;

    /// <summary>
    /// Parent local position at Start; the bounds are built from it while referenceValue uses the
    /// live parent position, so moving the parent is what pushes items past the bounds.
    /// </summary>
    private Vector3 m_offset;

    public virtual int GetIndex()
    {
        return m_currentIndex;
    }

    public virtual void SetData(params object[] data)
    {
    }

    public virtual void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType = ListType.Horizontal, bool loop = false)
    {
        m_parentStartPos = startPos;
        m_totalCreatedItem = totalCreatedItem;
        m_totalRealItem = totalRealItem;
        m_itemSize = itemSize;
        m_currentIndex = index;
        m_listType = listType;
        m_loop = loop;
    }

    public virtual void UpdateItem(int index)
    {
        
    }

    public virtual void UpdateClippingRange()
    {
    }

    public virtual void UpdateTransformPos()
    {
    }

    /// <summary>
    /// Runs after Update each frame, so UpdateClippingRange sees the result of this frame's
    /// UpdateTransformPos.
    /// </summary>
    public virtual void LateUpdate()
    {
        UpdateClippingRange();
    }

    private void OnDisable()
    {
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted -= OnDragStarted;
            m_draggablePanel.onDragFinished -= OnDragEnded;
        }
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so on the first enable the panel is still null and Start
    /// subscribes instead; later re-enables re-subscribe here after OnDisable removed the handlers.
    /// </summary>
    private void OnEnable()
    {
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
            m_draggablePanel.onDragFinished += OnDragEnded;
        }
    }

    private void Start()
    {
        // Reference to the scroll view
        m_draggablePanel = transform.parent.GetComponent<DraggablePanel>();
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
            m_draggablePanel.onDragFinished += OnDragEnded;
        }

        // Reference to the panel of the scrollview
        UIPanel panel = transform.parent.GetComponent<UIPanel>();
        if (panel)
        {
            m_clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, panel.clipRange.w);
        }

        m_offset = transform.parent.localPosition;
    }

    private void Update()
    {
        UpdateTransformPos();
    }

    // Check if we need to update the position, when finger touch the screen and moving
    protected virtual void OnDragStarted()
    {
        if (m_listType == ListType.Horizontal)
        {
            // The task is kept so OnDragEnded can stop it; recycling only runs between drag start
            // and drag end.
            m_currentTask = Task.Create(this, Horizontal(), true);
        }
        else
        {
            m_currentTask = Task.Create(this, Vertical(), true);
        }
    }

    private void OnDragEnded()
    {
        if (m_currentTask != null && m_currentTask.Running)
        {
            m_currentTask.Kill();
        }
    }

    private IEnumerator Horizontal()
    {
        // Drag direction comes from the change in the panel's world x between frames, not from
        // input.
        float previousXPosition = m_draggablePanel.transform.position.x;
        float currentXPosition = previousXPosition;
        while (true)
        {
            referenceValue = transform.parent.localPosition.x + transform.localPosition.x;
            offsetX = m_totalCreatedItem * m_itemSize;
            offsetY = 0;

            currentXPosition = m_draggablePanel.transform.position.x;
            float deltaX = currentXPosition - previousXPosition;

            if (deltaX < 0)
            {
                // Left clip edge minus one item size; e.g. clip x 0, offset 0, width 600 and item
                // size 100 give -400, so the item must be fully outside before it moves.
                float boundLeft = m_clipRange.x + m_offset.x - m_clipRange.z / 2 - m_itemSize;
                if (referenceValue < boundLeft)
                {
                    // Without looping, an item only jumps forward while another block of data
                    // exists: with 20 entries and 5 items, index 14 becomes 19, but index 15 stays
                    // because 20 would be past the end.
                    if (m_currentIndex < m_totalRealItem - m_totalCreatedItem || m_loop)
                    {
                        transform.localPosition += new Vector3(offsetX, offsetY, 0);
                        m_currentIndex += m_totalCreatedItem;
                        D.Log("mLoop: "+m_loop);
                        if (m_loop)
                        {
                            // Wraps past the end; e.g. index 18 plus 5 is 23, and 23 % 20 gives 3.
                            m_currentIndex = m_currentIndex % m_totalRealItem;
                        }

                        UpdateItem(m_currentIndex);
                    }
                }
            }
            else if (deltaX > 0)
            {
                float boundRight = m_clipRange.x + m_offset.x + m_clipRange.z / 2 + m_itemSize;
                if (referenceValue > boundRight)
                {
                    // Stepping back needs the index minus m_totalCreatedItem to stay at or above
                    // zero unless looping; e.g. index 4 with 5 items stays put.
                    if (m_currentIndex >= m_totalCreatedItem || m_loop)
                    {
                        transform.localPosition -= new Vector3(offsetX, offsetY, 0);
                        m_currentIndex -= m_totalCreatedItem;

                        if (m_loop)
                        {
                            D.Log("mLoop: " + m_loop);
                            if(m_currentIndex<0)
                            {
                                // Wraps below zero; e.g. index 2 minus 5 is -3, and 20 + (-3)
                                // gives 17.
                                m_currentIndex = m_totalRealItem + m_currentIndex;
                            }
                        }

                        UpdateItem(m_currentIndex);
                    }
                }
            }

            previousXPosition = currentXPosition;
            // One check per frame; the previous position is stored just before, so the next delta
            // covers exactly one frame.
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator Vertical()
    {
        float previousYPosition = m_draggablePanel.transform.position.y;
        float currentYPosition = previousYPosition;
        while (true)
        {
            referenceValue = transform.parent.localPosition.y + transform.localPosition.y;
            offsetX = 0; 
            offsetY = m_totalCreatedItem* m_itemSize;
            // Both bounds lie one item size beyond the bottom and top of the clip area, measured
            // from its centre y.
            float boundBottom = m_clipRange.y + m_offset.y - m_clipRange.w / 2 - m_itemSize;
            float boundTop = m_clipRange.y + m_offset.y + m_clipRange.w / 2 + m_itemSize;

            currentYPosition = m_draggablePanel.transform.position.y;
            float deltaY = currentYPosition - previousYPosition;
            // The vertical mapping is reversed: moving down sends an item that left the bottom to
            // the top and steps its index back, while moving up sends a top item down and steps it
            // forward.
            if (deltaY < 0)
            {
                if (referenceValue < boundBottom)
                {
                    if (m_currentIndex >= m_totalCreatedItem || m_loop)
                    {
                        transform.localPosition += new Vector3(offsetX, offsetY, 0);
                        m_currentIndex -= m_totalCreatedItem;

                        if (m_loop)
                        {
                            if (m_currentIndex < 0)
                            {
                                m_currentIndex = m_totalRealItem + m_currentIndex;
                            }
                        }

                        UpdateItem(m_currentIndex);
                    }
                }
            }
            else if(deltaY > 0)
            {
                if (referenceValue > boundTop)
                {
                    if (m_currentIndex < m_totalRealItem - m_totalCreatedItem || m_loop)
                    {
                        transform.localPosition -= new Vector3(offsetX, offsetY, 0);
                        m_currentIndex += m_totalCreatedItem;

                        if (m_loop)
                        {
                            m_currentIndex = m_currentIndex % m_totalRealItem;
                        }

                        UpdateItem(m_currentIndex);
                    }
                }
            }

            previousYPosition = currentYPosition;
            yield return new WaitForEndOfFrame();
        }
    }
}
