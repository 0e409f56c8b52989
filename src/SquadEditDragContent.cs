/*
 * Draggable list item for squad editing that carries a Unit and stops the panel from scrolling
 * past either end of a non-looping vertical list. Its unit is read from the sibling
 * UnitScrollListItem on Start and again each time SquadEditDynamicListHandler raises
 * UPDATE_UNIT after a re-sort; SquadEditControl hands it the unit a scrolled row shows. The
 * list position and size come through InitDragContent and UpdateIndex.
 */
using UnityEngine;

public class SquadEditDragContent : DragContent
{
    /// <summary>
    /// The panel's clip area, captured on Start and used for the scroll limits.
    /// </summary>
    Vector4 m_clipRange;

    int m_currentRow;
    int m_size;
    int m_totalCreatedRowCol;
    ListType m_listtype;
    bool m_loop;
    Vector3 m_parent;


	public Unit UnitData
	{
        get { return (Unit)m_objectData; }
        set { m_objectData = value; }
    }

    public void OnEnable()
    {
        m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);
        
        SquadEditDynamicListHandler.UPDATE_UNIT += UpdateObjectData;

        if (m_draggablePanel)
            m_draggablePanel.onDragStarted += OnDragStarted;
    }

    public void OnDisable()
    {
        SquadEditDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;
        if (m_draggablePanel)
            m_draggablePanel.onDragStarted -= OnDragStarted;
    }

    void Start ()
    {
        UIPanel panel = transform.parent.GetComponent<UIPanel>();
		if(panel)
		{
			m_clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, panel.clipRange.w);
		}
		
        UnitScrollListItem temp = GetComponent<UnitScrollListItem>();
        if (temp != null)
		{
            m_objectData = temp.UnitData;
        }

        m_parent = transform.parent.localPosition;
    }

    public void UpdateObjectData(params object[] data)
    {
        UnitScrollListItem temp = GetComponent<UnitScrollListItem>();
        if (temp != null)
        {
            m_objectData = temp.UnitData;
        }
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

    
	/// <summary>
	/// Only the first row dragged up or the last row dragged down is checked. The item's y (parent
	/// plus local) is compared with the clip edge inset by half the item size: with clip y 0,
	/// height 400, parent y 0 and size 100, the top limit is 0 + 0 + 200 - 50 = 150, so an item at
	/// 120 stops the panel. m_size / 2 is integer division.
	/// </summary>
	void OnDragStarted()
	{
		if(!m_loop && m_listtype == ListType.Vertical )	
		{
			if(UICamera.currentTouch.delta.y < 0) //Up
        	{
                if(m_currentRow == 0)
                {
                    float limit = m_clipRange.y + m_parent.y + m_clipRange.w / 2f - m_size / 2;
                    
                    Vector3 pos = transform.parent.localPosition; 
                    float temp = pos.y + transform.localPosition.y;
					if(temp < limit) 
						m_draggablePanel.m_ShouldMove = false;
					else
						m_draggablePanel.m_ShouldMove = true;    
                }
        	}	
        	else if(UICamera.currentTouch.delta.y > 0) //Down
        	{	
        		if(m_currentRow == (m_totalCreatedRowCol - 1))
                {
                    float limit = m_clipRange.y + m_parent.y - m_clipRange.w / 2f + m_size / 2;
                    
                    Vector3 pos = transform.parent.localPosition; 
                    float temp = pos.y + transform.localPosition.y;
					if(temp > limit)
						m_draggablePanel.m_ShouldMove = false;
					else
						m_draggablePanel.m_ShouldMove = true;
                }
			}
		}
	}
}
