/*
 * Passes press and drag input on this object to the draggable list panel.
 */
using UnityEngine;

public class ScrollListPanel : MonoBehaviour {
	[SerializeField] private DraggablePanel m_draggablePanel;
	
	private void OnPress(bool pressed) {
		m_draggablePanel.Press(pressed);
	}
	
	private void OnDrag(Vector2 delta) {
		m_draggablePanel.Drag(delta);
	}
}
