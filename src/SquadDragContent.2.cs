/*
 * Lets a squad list item carry its unit while dragged, and stops the surrounding DraggablePanel
 * from scrolling past the ends of a non-looping vertical list. Start records the parent panel's
 * clip range and the parent's position, and InitDragContent and UpdateIndex give the item its row.
 * OnDragStarted uses these values to set the panel's m_ShouldMove flag. When
 * SquadDynamicListHandler raises UPDATE_UNIT after re-sorting, UpdateObjectData re-reads the unit
 * from the sibling SquadScrollListItem.
 */
using UnityEngine;

public class SquadDragContent : DragContent
{
    #region public properties

    /// <summary>
    /// Reads and writes the base class's m_objectData, cast to Unit.
    /// </summary>
    public Unit UnitData{ get{ return (Unit)m_objectData; } set{ m_objectData = value; } }
    #endregion

    #region private variables
    private Vector4 m_clipRange = Vector4.one;
    private int m_currentRow = 0;

    private int m_size = 0;
    private int m_totalCreatedRowCol = 0;
    private ListType m_listtype = ListType.Horizontal;
    private bool m_loop = false;
    private Vector3 m_parent;
    #endregion
    #region public functions
    public void OnEnable()
    {
        // Looked up on each enable. If no panel is found, no drag handler is attached.
        m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(this.gameObject);

        SquadDynamicListHandler.UPDATE_UNIT += UpdateObjectData;

        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
        }
    }

    public void OnDisable()
    {
        SquadDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted -= OnDragStarted;
        }
    }

    private void Start()
    {
        UIPanel panel = transform.parent.GetComponent<UIPanel>();

        if (panel)
        {
            // Copied once, so later drags use the clip range as it was at Start: x and y are the
            // clip centre, and z and w its width and height.
            m_clipRange = new Vector4 (panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, panel.clipRange.w);
        }

        SquadScrollListItem scrollListItem = GetComponent<SquadScrollListItem>();
        if( scrollListItem != null )
        {
            m_objectData = scrollListItem.UnitData;
        }

        // Parent position at Start, used for the bound. OnDragStarted compares it with the
        // parent's position at drag time.
        m_parent = transform.parent.localPosition;
    }


    public void InitDragContent(int currentRow, int currentCol, int displayRowCol, int totalCreatedRowCol, int size, ListType type, bool loop)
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

    public void UpdateObjectData(params object[] data)
    {
        SquadScrollListItem scrollListItem = GetComponent<SquadScrollListItem>();
        if( scrollListItem != null )
        {
            m_objectData = scrollListItem.UnitData;
        }
    }

    /// <summary>
    /// Only the first row dragged downward and the last created row dragged upward are checked;
    /// every other drag leaves m_ShouldMove as it was.
    /// </summary>
    private void OnDragStarted()
    {
        if (!m_loop)
        {
            if(m_listtype == ListType.Vertical)
            {
                if (UICamera.currentTouch.delta.y < 0 && m_currentRow == 0)
                {
                    // The bound is the clip centre plus half the clip height, less half the item
                    // size, where m_size/2 is integer division. Example: clip y 0, parent y 0,
                    // height 400 and size 100 give 0 + 200 − 50 = 150, so an item below 150 stops
                    // the panel.
                    float f4 = (((m_clipRange.y + m_parent.y) + (m_clipRange.w/2)) - m_size/2);
                    float localpos = (this.transform.parent.localPosition.y + this.transform.localPosition.y);

                    if(localpos < f4)
                    {
                        m_draggablePanel.m_ShouldMove = false;
                    }
                    else
                    {
                        m_draggablePanel.m_ShouldMove = true;
                    }
                }
                else if (UICamera.currentTouch.delta.y > 0 && m_currentRow == (m_totalCreatedRowCol - 1))
                {
                   // Mirror of the upper bound: centre minus half the height plus half the size,
                   // which is −150 in the same example. An item above it stops the panel.
                   float f4 = (((m_clipRange.y + m_parent.y) - (m_clipRange.w/2)) + m_size/2);

                   float localpos = (this.transform.parent.localPosition.y + this.transform.localPosition.y);

                    if (localpos > f4)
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
    #endregion

}
