/*
 * Drag handle for a unit cell in a scrolling list. It keeps the cell's Unit as the base object
 * data and refreshes it from the sibling UnitScrollListItem at Start and on each UPDATE_UNIT from
 * either list handler. For non-looping vertical lists, it decides at drag start whether the parent
 * DraggablePanel may move. The check uses the clip range and parent position cached in Start plus
 * the row and size recorded by InitDragContent.
 */
using UnityEngine;
using EvbeDor;

public class UnitDragContent : DragContent
{
    private Vector4             m_clipRange;
    private int                 m_currentRow;
    private int                 m_size;
    private int                 m_totalCreatedRowCol;
    private ListType            m_listtype;
    private bool                m_loop;
    private Vector3             m_parent;

    [SerializeField] public UITexture m_marker;

    public Unit UnitData
    {
        get { return (Unit)m_objectData; }
        set { m_objectData = value; }
    }

    public void OnEnable()
    {
        // The panel is looked up on the direct parent at each enable; without one, no drag-start
        // check is attached.
        m_draggablePanel = ((Transform)this.transform.parent).GetComponent<DraggablePanel>();
        UnitDynamicListHandler.UPDATE_UNIT += UpdateObjectData;
        UnitSellDynamicListHandler.UPDATE_UNIT += UpdateObjectData;

        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
        }
    }

    public void OnDisable()
    {
        UnitDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;
        UnitSellDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;

        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted -= OnDragStarted;
        }
    }

    void Start()
    {
        UIPanel clipPanel = ((Transform)this.transform.parent).GetComponent<UIPanel>();

        if (clipPanel)
        {
           // Copied once at Start; an NGUI clip range holds centre x, y, then width and height. It
           // stays zero when the parent has no UIPanel.
           m_clipRange = new Vector4(clipPanel.clipRange.x, clipPanel.clipRange.y, clipPanel.clipRange.z, clipPanel.clipRange.w);
        }

        var scrollListItem = GetComponent<UnitScrollListItem>();
        if(scrollListItem!=null)
           m_objectData = scrollListItem.UnitData;

        m_parent = this.transform.parent.localPosition;
    }

    /// <summary>
    /// Keeps only row, total rows, cell size, list type and loop flag; the column and displayed
    /// count are not stored.
    /// </summary>
    public void InitDragContent(int currentRow, int currentCol, int displayRowCol, int totalCreatedRowCol, int size, ListType type, bool loop)
    {
        this.m_currentRow = currentRow;
        this.m_totalCreatedRowCol = totalCreatedRowCol;
        this.m_listtype = type;
        this.m_loop = loop;
        this.m_size = size;
    }

    public void UpdateIndex(int currentRow, int currentCol)
    {
        this.m_currentRow = currentRow;
    }

    public void UpdateObjectData( params object [ ] data )
    {
        UnitScrollListItem newData = this.GetComponent<UnitScrollListItem>();
        if(newData!=null)
           m_objectData = newData.UnitData;
    }

    /// <summary>
    /// Only the first row dragged downward or the last row dragged upward can stop the panel.
    /// </summary>
    void OnDragStarted()
    {
        if (!m_loop && m_listtype == ListType.Vertical)
        {
            if (UICamera.currentTouch.delta.y < 0 && this.m_currentRow == 0)
            {
                // Top limit is clip centre plus parent offset plus half the clip height minus half
                // a cell. E.g. centre 0, parent 0, height 600 and size 100 give 250. m_size / 2 is
                // integer division, so size 101 also subtracts 50.
                float last_top = m_clipRange.y + m_parent.y + m_clipRange.w / 2 - m_size / 2;
                float this_top = this.transform.parent.localPosition.y + this.transform.localPosition.y;
                if (this_top < last_top)
                {
                    // The first row sits below the top limit, so the panel is held still.
                    this.m_draggablePanel.m_ShouldMove = false;
                }
                else
                {
                    this.m_draggablePanel.m_ShouldMove = true;
                }
            }
            else if (UICamera.currentTouch.delta.y > 0 && this.m_currentRow == this.m_totalCreatedRowCol - 1)
            {
                // Mirror of the top limit at the bottom edge; the same numbers give -250, and the
                // panel stops when the last row sits above it.
                float last_bottom = m_clipRange.y + m_parent.y - m_clipRange.w / 2 + m_size / 2;
                float this_bottom = this.transform.parent.localPosition.y + this.transform.localPosition.y;

                if (this_bottom > last_bottom)
                {
                    this.m_draggablePanel.m_ShouldMove = false;
                }
                else
                {
                    this.m_draggablePanel.m_ShouldMove = true;
                }
            }
        }
    }
}
