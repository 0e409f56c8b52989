/*
 * Handles touches on one item of the unit picture carousel. Pressing stops the carousel's timed
 * auto-scroll and releasing restarts it. A drag in between is forwarded to the draggable panel and
 * summed in m_diffX. On release the panel is sent to a whole-unit position through
 * GachaUnitScrollDraggableMenu. The unit size and the snap threshold of half a unit come from the
 * GachaUnitDynamicListHandler on the panel.
 */
using UnityEngine;

public class GachaUnitDragContent : DragContent
{
	#region Variables
	
	[SerializeField] private GachaUnitScrollListItem	m_item;
	
	private float 			m_diffX;
	private SwipeDirection	m_swipeDirection;
	private float			m_dragTreshold;
	
	int m_unitSize;
	
	#endregion
	
	#region Monobehaviors
	
	private void Start()
	{
		if(m_label != null)
		{
			m_label.gameObject.SetActive(false);
		}
		
		// If no panel is assigned, the nearest DraggablePanel up the hierarchy is used; it must
		// carry the list handler and scroll menu components read below.
		if(m_draggablePanel == null)
		{
			m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);
		
			D.Log("m_draggablePanel: " + m_draggablePanel);
		}
		
		m_unitSize = m_draggablePanel.GetComponent<GachaUnitDynamicListHandler>().m_unitSize;
		if(m_texture != null)
		{
			m_texture.transform.localScale = new Vector3(m_unitSize, m_unitSize, 1);
		}
		
		m_dragTreshold = m_draggablePanel.GetComponent<GachaUnitDynamicListHandler>().m_unitSize * 0.5f;
	}
	#endregion
	
	#region Public Methods

	public override void OnPress(bool pressed)
	{
		if (pressed) 
		{
			m_draggablePanel.Press(pressed); 
			m_draggablePanel.GetComponent<GachaUnitDynamicListHandler>().StopAutoScrollUnits();
		}
		else
		{
			m_draggablePanel.GetComponent<GachaUnitDynamicListHandler>().StartAutoScrollUnits();
			
			// A release without movement counts as a tap: the panel receives the release and no
			// snap target is set.
			if(m_diffX == 0)
			{
				m_swipeDirection = SwipeDirection.SwipeDirectionNone;
				m_draggablePanel.Press(pressed);
				return;
			}
			
			if(m_diffX > 0)
			{		
				m_swipeDirection = SwipeDirection.SwipeDirectionRight;
			}
			else if (m_diffX < 0)
			{
				m_swipeDirection = SwipeDirection.SwipeDirectionLeft;
			}
			
			// FindNextX rounds the same way as the shop pages but by unit size; e.g. with 220
			// units and a threshold of 110, -300 rounds to one unit, giving -220 on a left swipe
			// and 0 on a right swipe.
			int nextX = FindNextX((int)m_draggablePanel.transform.localPosition.x, m_swipeDirection);
			
			m_draggablePanel.GetComponent<GachaUnitScrollDraggableMenu>().CalculateConstrain(nextX);
					
			// The constraint is set first so that this call springs the panel to nextX.
			m_draggablePanel.GetComponent<GachaUnitScrollDraggableMenu>().RestrictWithinBounds(false);
			
			m_diffX = 0;
		}
	}
	
	public void OnClick()
	{
		
	}
 
	public override void OnDrag(Vector2 delta)
	{
		m_diffX += delta.x;
		m_draggablePanel.Drag(delta);
	}
	
	private int FindNextX(int currentX, SwipeDirection swipeDirection)
	{		
		int tmpX = Mathf.Abs(currentX);
		
		int nearestIndex = 0;
		int recalculateFactor = 0;
		
		while(true)
		{
			if(tmpX >= m_unitSize)
			{
				tmpX = tmpX - m_unitSize;
				++nearestIndex;
			}
			else
			{
				if(tmpX > m_dragTreshold)
				{
					++nearestIndex;
				}
				break;
			}
		}
		
		if(nearestIndex >= 1)
		{
			recalculateFactor = nearestIndex * (currentX >= 0 ? 1 : -1);
			
			if(swipeDirection == SwipeDirection.SwipeDirectionLeft)
			{
				if(currentX > 0)
				{
					recalculateFactor--;
				}
			}
			else if(swipeDirection == SwipeDirection.SwipeDirectionRight)
			{
				if(currentX < 0)
				{
					recalculateFactor++;
				}
			}
		}
		else
		{
			return 0;
		}
		return m_unitSize * recalculateFactor;
	}
	
	#endregion
}
