/*
 * A draggable list cell that wraps a Unit and can stop its DraggablePanel from scrolling past the
 * ends of a non-looping vertical list. InitDragContent and UpdateIndex set its row and the number
 * of created rows, and Start records the panel clip range and the parent position. When a drag
 * starts, the first or last row checks whether it already sits inside the clipped view and then
 * sets m_ShouldMove. Its unit data is re-read from the sibling UnitScrollListItem whenever either
 * dynamic list raises UPDATE_UNIT, and Disable blocks clicks.
 */
using UnityEngine;

public class UnitDragContent : DragContent
{
    [SerializeField] public UITexture m_marker;

    /// <summary>
    /// Copy of the parent UIPanel clip range taken in Start: x and y are the centre, z and w the
    /// width and height.
    /// </summary>
    private Vector4 m_clipRange;
    /// <summary>
    /// Row index compared against 0 and m_totalCreatedRowCol - 1 to detect the edge rows.
    /// </summary>
    private int m_currentRow;
    /// <summary>
    /// Cell size along the list; half of it is the margin at each edge, using integer division.
    /// </summary>
    private int m_size;
    private int m_totalCreatedRowCol;

    private ListType m_listtype;
    private bool m_loop;
    private bool m_disable;

    /// <summary>
    /// Parent local position captured once in Start and used as a fixed reference against the
    /// parent's current position.
    /// </summary>
    private Vector3 m_parent;

    public Unit UnitData
    {
        get { return (Unit)m_objectData; }
        set { m_objectData = value; }
    }
    public bool Disable
    {
        get { return m_disable; }
        set { m_disable = value; }
    }

    //-------------------------------------------------------------------------
    // UnityEngine methods
    //-------------------------------------------------------------------------
    public void OnEnable()
    {
        // The panel is looked up again on each enable, so re-parenting between enables is picked
        // up.
        m_draggablePanel = transform.parent.GetComponent<DraggablePanel>();
        UnitDynamicListHandler.UPDATE_UNIT += UpdateObjectData;
        UnitSellDynamicListHandler.UPDATE_UNIT += UpdateObjectData;
        if(m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
        }
    }
    public void OnDisable()
    {
        UnitDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;
        UnitSellDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;
        if(m_draggablePanel)
            m_draggablePanel.onDragStarted -= OnDragStarted;
    }

    //-------------------------------------------------------------------------
    private void Start()
    {
        UIPanel UIP = transform.parent.GetComponent<UIPanel>();
        if(UIP)
        {
            // Read only once, so later clip changes are not seen.
            m_clipRange = new Vector4( UIP.clipRange.x, UIP.clipRange.y, UIP.clipRange.z, UIP.clipRange.w );
        }
        UnitScrollListItem UDLI = this.GetComponent<UnitScrollListItem>();
        if(UDLI != null)
            m_objectData = UDLI.UnitData;
        m_parent = transform.parent.localPosition;
    }

    //-------------------------------------------------------------------------
    public void InitDragContent( int currentRow, int currentCol, int displayRowCol, int totalCreatedRowCol, int size, ListType type, bool loop)
    {
        m_currentRow = currentRow;
        m_totalCreatedRowCol = totalCreatedRowCol;

        m_listtype = type;
        m_loop = loop;
        m_size = size;
    }
    public void UpdateIndex(int currentRow, int currentCol)
    {
        m_currentRow = currentRow;
    }

    //-------------------------------------------------------------------------
    public void UpdateObjectData(params object[] data)
    {
        UnitScrollListItem UDLI = this.GetComponent<UnitScrollListItem>();
        if(UDLI != null)
            m_objectData = UDLI.UnitData;
    }

    //-------------------------------------------------------------------------
    public override void OnClick()
    {
        D.Log("Disable: " + m_disable);
        // While disabled, the base click handling does not run at all.
        if(!m_disable)
            base.OnClick();
    }

    //-------------------------------------------------------------------------
    private void OnDragStarted()
    {
        // Only non-looping vertical lists are limited, and only the first and last rows set
        // m_ShouldMove, so any other row leaves the previous value in place.
        if( m_loop == false && m_listtype == ListType.Vertical )
        {
            //if releative position is higher than the max height+ spacing
            float MaxHeight = m_clipRange.y + m_parent.y + m_clipRange.w / 2f - m_size / 2;
            // A negative y delta with the first row below MaxHeight stops the panel; otherwise it
            // may move.
            if(UICamera.currentTouch.delta.y < 0 && m_currentRow == 0 )
            {
                float RelativePos = transform.parent.localPosition.y + transform.localPosition.y;
                if( RelativePos < MaxHeight )
                {
                    m_draggablePanel.m_ShouldMove = false;
                }
                else
                {
                    m_draggablePanel.m_ShouldMove = true;
                }
            }

            else if(UICamera.currentTouch.delta.y > 0 && m_currentRow == m_totalCreatedRowCol -1 )
            {
                // By the same numbers MinHeight is 0 + 0 - 200 + 50 = -150. A positive delta with
                // the last row above it stops the panel.
                float MinHeight = m_clipRange.y + m_parent.y - m_clipRange.w / 2f + m_size / 2;
                float RelativePos = transform.parent.localPosition.y + transform.localPosition.y;
                if( RelativePos > MinHeight )
                {
                    m_draggablePanel.m_ShouldMove = false;
                }
                else
                {
                    m_draggablePanel.m_ShouldMove = true;
                }
            }
        }
    }
}
