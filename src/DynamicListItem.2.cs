/*
 * A pooled list entry that moves itself as its parent list scrolls. When it passes the bound
 * corners of the parent DynamicList, it jumps a whole pool's length to the opposite end, shifts
 * its row or column by the pool's row count, and asks the DynamicListHandler<T> on its parent for
 * the object at its new index. InitItem must run first to set the row, column and counts that
 * Update relies on, and OnEnable finds the handler and the parent's DraggablePanel. Vertical
 * recycling also fires the static ComputeNewBounds delegate.
 */
using UnityEngine;
using System.Collections;
using System;

public class DynamicListItem<T> : MonoBehaviour
{
    public delegate void BoundDelegate();
    public static ControlLayerDelegate GetDataFromControlLayer;
    public delegate object[] ControlLayerDelegate();

    /// <summary>
    /// Static, so one delegate is shared by every item of the same T; DynamicListHandler&lt;T&gt;
    /// subscribes to it while enabled.
    /// </summary>
    public static BoundDelegate ComputeNewBounds;
    /// <summary>
    /// Two corners read from the parent DynamicList each frame. Update uses element 0 for the
    /// bottom and left tests and element 1 for the top and right tests.
    /// </summary>
    protected Vector3[] m_boundPos = new Vector3[2];
    protected ListType m_listType;

    protected int m_currentIndex;
    protected int m_currentRow;
    protected int m_currentCol;
    /// <summary>
    /// Rows (vertical) or columns (horizontal) covered by the whole data set; this is the limit an
    /// index may move to without looping.
    /// </summary>
    protected int m_totalCreatedRowCol;
    protected int m_maxCol;
    /// <summary>
    /// Rows or columns spanned by the pooled items. A recycling item jumps by this many rows and by
    /// this many item sizes.
    /// </summary>
    protected int m_totalRealRowCol;
    protected int m_itemSize;
    protected bool m_loop;

    private EvbeDor.Task m_currentTask;
    private float offsetX;
    private float offsetY;
    private float referenceValue;
    private Vector4 m_clipRange;
    private Vector3 m_parentLocal;
    private Vector3 m_parentStartPos;
    private DraggablePanel m_draggablePanel;
    private DynamicListHandler<T> m_dynamicListHandler;
    /// <summary>
    /// InitItem sets this when every object already has its own item and the list does not loop,
    /// which turns off recycling in Update.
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
    
    /// <summary>
    /// The handler passes its full object count as totalCreatedItem and its m_displayCount as
    /// totalRealItem. After this call, m_totalCreatedRowCol limits where an item may move and
    /// m_totalRealRowCol is the jump size.
    /// </summary>
    public virtual void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem,
    int maxcol, int itemSize, ListType listType, bool loop)
    {
        m_parentStartPos = startPos;
        m_currentIndex = index;
        m_maxCol = maxcol;
        m_itemSize = itemSize;
        m_listType = listType;
        m_loop = loop;
        // Returns with the row and column unset, since both divide by m_maxCol.
        if (m_maxCol < 1)
        {
            D.Warn("Max Row or Column should not be less than 1", false);
            return;
        }

        if (totalRealItem == totalCreatedItem && m_loop == false)
        {
            m_disable = true;
        }

        if (listType == ListType.Vertical)
        {
            // Rounds up: 10 objects over 3 columns gives 4 rows.
            m_totalRealRowCol = (int)Math.Ceiling(totalRealItem / (float)m_maxCol);
            m_totalCreatedRowCol = (int)Math.Ceiling(totalCreatedItem / (float)m_maxCol); 

        }
        else
        {
            m_totalRealRowCol = totalRealItem;
            // Horizontal lists count one column per object, so 6 created items allow column indices up to 5.
            m_totalCreatedRowCol = totalCreatedItem;
        }
        // Items are laid out row-major: index 7 with 3 columns is row 2, column 1.
        m_currentRow = index / m_maxCol;
        m_currentCol = index % m_maxCol;
    }

    public virtual void UpdateItem(int index)
    {
        // Past the end of the data the item gets default(T) instead of an out-of-range read.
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

    /// <summary>
    /// The panel and the handler are looked up on the direct parent only, so items must be its
    /// children.
    /// </summary>
    protected virtual void OnEnable()
    {
        m_draggablePanel = transform.parent.GetComponent<DraggablePanel>();
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
            m_draggablePanel.onDragFinished += OnDragEnded;
        }
        m_dynamicListHandler = transform.parent.GetComponent<DynamicListHandler<T>>();
        if (m_dynamicListHandler == null)
        {
            D.Warn("DynamicListHandler is missing", false);
        }
    }

    protected virtual void OnDisable()
    {
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted -= OnDragStarted;
            m_draggablePanel.onDragFinished -= OnDragEnded;
        }
    }

    /// <summary>
    /// The clip range and parent position are cached once here for the Horizontal and Vertical
    /// coroutines, so those coroutines do not see later changes to either.
    /// </summary>
    private void Start()
    {
        UIPanel uipanel = transform.parent.GetComponent<UIPanel>();
        if (uipanel)
        {
            m_clipRange = new Vector4(uipanel.clipRange.x, uipanel.clipRange.y, uipanel.clipRange.z, uipanel.clipRange.w);
        }
        m_parentLocal = transform.parent.localPosition;
    }

    private void Update()
    {
        // Runs before the disable check, so subclass positioning still happens when recycling is
        // off.
        UpdateTransformPos();
        if (m_disable == true)
        {
            return;
        }

        var DynamicList = GetComponentInParent<DynamicList>();
        if (DynamicList != null)
        {
            // Read every frame, so the corners follow changes in the parent list.
            m_boundPos = DynamicList.getBoundPos;
        }

        if (m_listType == ListType.Vertical)
        {
            // The item's y, taken as the parent's local y plus the item's local y, is compared
            // against the corners.
            referenceValue = transform.parent.localPosition.y + transform.localPosition.y;
            offsetX = 0;
            offsetY = m_totalRealRowCol * m_itemSize;
            var boundBottom = m_boundPos[0].y + m_itemSize;
            var boundTop = m_boundPos[1].y;

            // Jumps up by one pool height and back by one pool of rows. Example: with 4 data rows
            // and 2 pool rows, row 3 goes to row 1. With looping, row 1 would become -1 and wraps
            // to 3.
            if (referenceValue < boundTop && (m_currentRow - m_totalRealRowCol >= 0 || m_loop == true))
            {
                transform.localPosition += new Vector3(offsetX, offsetY);
                m_currentRow -= m_totalRealRowCol;
                if (m_loop == true && m_currentRow < 0)
                    m_currentRow += m_totalCreatedRowCol;
                m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
                UpdateItem(m_currentRow * m_maxCol + m_currentCol);
                if (ComputeNewBounds != null)
                    ComputeNewBounds();
            }
            else if (referenceValue > boundBottom)
            {
                // Moves down only if the target row stays inside the data, or wraps by modulo when
                // looping. With looping, row 3 plus 2 pool rows over 4 data rows wraps to row 1.
                if (m_currentRow + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
                {
                    transform.localPosition -= new Vector3(offsetX, offsetY);
                    m_currentRow += m_totalRealRowCol;
                    if (m_loop == true)
                        m_currentRow %= m_totalCreatedRowCol;
                    m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
                    UpdateItem(m_currentRow * m_maxCol + m_currentCol);
                    if (ComputeNewBounds != null)
                        ComputeNewBounds();
                }
            }
        }
        else
        {
            referenceValue = transform.parent.localPosition.x + transform.localPosition.x;
            offsetX = m_totalRealRowCol * m_itemSize;
            offsetY = 0;
            var boundRight = m_boundPos[1].x;
            float boundLeft = m_loop == true ? m_boundPos[0].x - m_itemSize : m_boundPos[0].x - m_itemSize;

            // The same jump along x: items past the right corner move left by one pool width and
            // take a lower column. Horizontal recycling does not fire ComputeNewBounds.
            if (referenceValue > boundRight && (m_currentCol - m_totalRealRowCol >= 0 || m_loop == true))
            {
                transform.localPosition -= new Vector3(offsetX, offsetY);
                m_currentCol -= m_totalRealRowCol;
                if (m_loop == true && m_currentCol < 0)
                    m_currentCol += m_totalCreatedRowCol;
                m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
                UpdateItem(m_currentIndex);
            }
            else if (referenceValue < boundLeft)
            {
                // Moving right is limited to columns below the data column count, unless the list
                // loops, in which case the column wraps by modulo.
                if (m_currentCol + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
                {
                    transform.localPosition += new Vector3(offsetX, offsetY);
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
        if (m_disable == true)
        {
            return;
        }
    }

    private void OnDragEnded()
    {
        if (m_currentTask != null && m_currentTask.Running)
        {
            m_currentTask.Kill();
        }
    }

    /// <summary>
    /// Recycles horizontally each frame, steered by drag direction. The direction is the panel's
    /// current x minus its x when the coroutine began.
    /// </summary>
    private IEnumerator Horizontal()
    {
        var previousXPosition = m_draggablePanel.transform.position.x;
        var currentXPosition = previousXPosition;
        while (true)
        {
            referenceValue = transform.parent.localPosition.x + transform.localPosition.x;
            offsetX = m_totalRealRowCol * m_itemSize;
            offsetY = 0;
            currentXPosition = m_draggablePanel.transform.position.x;
            var deltaX = currentXPosition - previousXPosition;
            if (deltaX > 0)
            {
                // The right edge of the cached clip area plus half an item, where m_itemSize / 2
                // is integer division. Example: clip centre 0, width 400, parent at 0 and item 101
                // give 200 + 50 = 250.
                float boundRight = (m_clipRange.x + m_parentLocal.x) + m_clipRange.z / 2f + m_itemSize / 2;
                if (referenceValue > boundRight)
                {
                    if (m_currentCol - m_totalRealRowCol >= 0 || m_loop == true)
                    {
                        transform.localPosition -= new Vector3(offsetX, offsetY);
                        m_currentCol -= m_totalRealRowCol;
                        if (m_loop == true && m_currentCol < 0)
                            m_currentCol += m_totalRealRowCol;
                        m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
                        UpdateItem(m_currentIndex);
                    }
                }
            }
            else
            {
                float boundLeft = (m_clipRange.x + m_parentLocal.x) - m_clipRange.z / 2f - m_itemSize / 2;
                if (referenceValue < boundLeft)
                {
                    if (m_currentCol + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
                    {
                        transform.localPosition += new Vector3(offsetX, offsetY);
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

    /// <summary>
    /// Vertical counterpart of Horizontal. A negative y delta checks the bottom edge of the cached
    /// clip area, anything else checks the top edge, and each recycle also fires ComputeNewBounds.
    /// </summary>
    private IEnumerator Vertical()
    {
        m_boundPos = GetComponentInParent<DynamicList>().getBoundPos;
        var previousYPosition = m_draggablePanel.transform.position.y;
        var currentYPosition = previousYPosition;
        while (true)
        {
            referenceValue = transform.parent.localPosition.y + transform.localPosition.y;
            offsetX = 0;
            offsetY = m_totalRealRowCol * m_itemSize;
            currentYPosition = m_draggablePanel.transform.position.y;
            var deltaY = currentYPosition - previousYPosition;
            if (deltaY < 0)
            {
                // The bottom edge of the clip area less half an item. Example: clip centre y 0,
                // parent at 0, height 600 and item 80 give -300 - 40 = -340.
                float boundBottom = (m_clipRange.y + m_parentLocal.y) - m_clipRange.w / 2f - m_itemSize / 2;
                if (referenceValue < boundBottom)
                {
                    if (m_currentRow - m_totalRealRowCol >= 0 || m_loop == true)
                    {
                        transform.localPosition += new Vector3(offsetX, offsetY);
                        m_currentRow -= m_totalRealRowCol;
                        if (m_loop == true && m_currentRow < 0)
                            m_currentRow += m_totalRealRowCol;
                        m_currentIndex = m_currentRow * m_maxCol + m_currentCol;
                        UpdateItem(m_currentRow * m_maxCol + m_currentCol);
                        if (ComputeNewBounds != null)
                            ComputeNewBounds();
                    }
                }
            }
            else
            {
                float boundTop = (m_clipRange.y + m_parentLocal.y) + m_clipRange.w / 2f + m_itemSize / 2;
                if (referenceValue > boundTop)
                {
                    if (m_currentRow + m_totalRealRowCol < m_totalCreatedRowCol || m_loop == true)
                    {
                        transform.localPosition -= new Vector3(offsetX, offsetY);
                        m_currentRow += m_totalRealRowCol;
                        if (m_loop == true)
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
