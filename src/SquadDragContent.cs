/*
 * Limits a squad list row's drag so the draggable panel does not scroll past the first or last
 * row. Start stores the parent panel's clip range and the parent's local position. InitDragContent
 * and UpdateIndex supply the row index, and OnDragStarted compares the row's position with the
 * clip edges. Unit data is read again from SquadScrollListItem whenever
 * SquadDynamicListHandler.UPDATE_UNIT fires.
 */
using UnityEngine;


public class SquadDragContent : DragContent
{
	private Vector4 m_clipRange;
	private int m_currentRow;
	private int m_size;
	private int m_totalCreatedRowCol;
	private ListType m_listtype;
	private bool m_loop;
	private Vector3 m_parent;

	public Unit UnitData
	{
		get {return (Unit)m_objectData;}
		set {m_objectData = value;}
	}

	public void OnEnable()
	{
		m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);

		SquadDynamicListHandler.UPDATE_UNIT += UpdateObjectData;

		if(m_draggablePanel)
		{
			m_draggablePanel.onDragStarted += OnDragStarted;
		}
	}

	public void OnDisable()
	{
		SquadDynamicListHandler.UPDATE_UNIT -= UpdateObjectData;
		if(m_draggablePanel)
		{
			m_draggablePanel.onDragStarted -= OnDragStarted;
		}
	}

	private void Start()
	{
		UIPanel panel = transform.parent.GetComponent<UIPanel>();
		if(panel)
		{
			m_clipRange = new Vector4(panel.clipRange.x,panel.clipRange.y,
			                          panel.clipRange.z,panel.clipRange.w);
		}
		SquadScrollListItem item = GetComponent<SquadScrollListItem>();
		if(item != null)
		{
			m_objectData = item.UnitData;
		}

		m_parent = transform.parent.localPosition;
	}

	public void InitDragContent(int currentRow,int currentCol,int displayRowCol,int totalCreatedRowCol,int size,ListType type,bool loop)
	{
		m_currentRow = currentRow;
		m_totalCreatedRowCol = totalCreatedRowCol;
		m_listtype = type;
		m_loop = loop;
		m_size = size;
	}

	public void UpdateIndex(int currentRow,int currentCol)
	{
		m_currentRow = currentRow;
	}

	public void UpdateObjectData(params object[] data)
	{
		SquadScrollListItem item = GetComponent<SquadScrollListItem>();
		if(item != null)
		{
			m_objectData = item.UnitData;
		}
	}

	/// <summary>
	/// Applies only to non-looping vertical lists, and only to the first or last created row.
	/// </summary>
	private void OnDragStarted()
	{
		if(!m_loop && m_listtype == ListType.Vertical)
		{
			//Scrolling Up Boundary//
			if(UICamera.currentTouch.delta.y < 0f && m_currentRow == 0)
			{
				// Top limit is the clip centre plus half the clip height minus half the item size,
				// where m_size/2 is integer division. For example, clip y 0, parent y 0, height
				// 400 and size 100 give 150, so a row at 120 stops the panel.
				float max = (m_clipRange.y + m_parent.y) + (m_clipRange.w/2f) - (m_size/2);
				float value = transform.parent.localPosition.y + transform.localPosition.y;

				if(value < max)
				{
					m_draggablePanel.m_ShouldMove = false;
				}
				else
				{
					m_draggablePanel.m_ShouldMove = true;
				}
			}
			//Scroll Down Boundary//
			else if(UICamera.currentTouch.delta.y > 0f && m_currentRow == (m_totalCreatedRowCol - 1))
			{
				float min = (m_clipRange.y + m_parent.y) - (m_clipRange.w/2f) + (m_size/2);
				float value = transform.parent.localPosition.y + transform.localPosition.y;

				if(value > min)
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
