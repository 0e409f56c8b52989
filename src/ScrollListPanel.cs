/*
 * Forwards press and drag input on this object to the serialized DraggablePanel, so the list
 * scrolls.
 */
using UnityEngine;

public class ScrollListPanel : MonoBehaviour {

	[SerializeField]
	private DraggablePanel  m_draggablePanel;

	void OnPress(bool pressed)
	{
		m_draggablePanel.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		m_draggablePanel.Drag(delta);
	}	
}
