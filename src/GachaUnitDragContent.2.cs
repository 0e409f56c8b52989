/*
 * Handles touch on one item of the auto-scrolling gacha unit strip. Drags pass to the draggable
 * panel; pressing pauses the auto-scroll and releasing resumes it. A release after movement snaps
 * the strip to a whole unit through GachaUnitScrollDraggableMenu.
 */
using UnityEngine;

public class GachaUnitDragContent : DragContent {

	[SerializeField] GachaUnitScrollListItem m_item;
	
	float m_diffX = 0f;
	SwipeDirection m_swipeDirection;
	float m_dragTreshold;
	int m_unitSize;
	
	// Use this for initialization
	void Start() {
		
		if (m_label != null) {
			m_label.gameObject.SetActive(false);
		}

		if (m_draggablePanel == null) {
			m_draggablePanel = NGUITools.FindInParents<DraggablePanel> (gameObject);
			D.Log ("m_draggablePanel: "+m_draggablePanel);
		}

		// Needs a GachaUnitDynamicListHandler on the draggable panel's object. Its unit size sets
		// the square texture size and, halved, the snap threshold.
		m_unitSize = m_draggablePanel.GetComponent<GachaUnitDynamicListHandler> ().m_unitSize;
		if (m_texture != null) {
			m_texture.transform.localScale = new Vector3 (m_unitSize, m_unitSize, 1);
		}

		m_dragTreshold = m_draggablePanel.GetComponent<GachaUnitDynamicListHandler> ().m_unitSize * 0.5f;
	}

	public override void OnPress(bool pressed)
	{
		if(pressed) {
			m_draggablePanel.Press (pressed);
			m_draggablePanel.GetComponent<GachaUnitDynamicListHandler>().StopAutoScrollUnits();
		} else {
			m_draggablePanel.GetComponent<GachaUnitDynamicListHandler>().StartAutoScrollUnits();
			
			if(m_diffX == 0) //if user didn't move or move back to the original position
			{
				m_swipeDirection = SwipeDirection.SwipeDirectionNone;
				m_draggablePanel.Press(pressed);
				return;
			}
			else if(m_diffX > 0) //user is drag towards right
			{
				m_swipeDirection = SwipeDirection.SwipeDirectionRight;
			}
			else if(m_diffX < 0) //user is drag towards left
			{
				m_swipeDirection = SwipeDirection.SwipeDirectionLeft;
			}
			int nextX = FindNextX((int)m_draggablePanel.transform.localPosition.x, m_swipeDirection);
			
			// The target is stored first and then applied, because RestrictWithinBounds springs to
			// the stored constraint rather than computing bounds.
			m_draggablePanel.GetComponent<GachaUnitScrollDraggableMenu> ().CalculateConstrain (nextX);
			m_draggablePanel.GetComponent<GachaUnitScrollDraggableMenu> ().RestrictWithinBounds (false);
			m_diffX = 0;
		}
	}
	
	public void OnClick()
	{
	}
	
	public override void OnDrag(Vector2 delta) {
		m_diffX += delta.x;
		m_draggablePanel.Drag(delta);
	}
	
	/// <summary>
	/// Same rounding as the page swipe, in units. With unit size 220 (threshold 110), currentX -350
	/// gives -440 on a left swipe; a right swipe steps one unit back toward zero, giving -220.
	/// </summary>
	int FindNextX(int currentX, SwipeDirection swipeDirection)
	{
		int diffX = Mathf.Abs(currentX);
		
		//FIND MOD
		int mod = 0;
		int multiplier = 0;
		int nextX = 0;
		
		while(diffX >= m_unitSize)
		{
			diffX -= m_unitSize;
			multiplier++;
		}
		
		if(diffX > m_dragTreshold)
		{
			multiplier++;
		}
		
		if(multiplier >= 1)
		{
			nextX = multiplier;
			
			nextX = nextX * (currentX < 0 ? -1 : 1);
			if(swipeDirection == SwipeDirection.SwipeDirectionLeft && currentX > 0)
			{
				nextX--;
			}
			else if(swipeDirection == SwipeDirection.SwipeDirectionRight && currentX < 0)
			{
				nextX++;
			}
		}
		else
		{
			return 0;
		}
		return m_unitSize * nextX;
	}
}
