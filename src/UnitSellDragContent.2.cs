/*
 * A drag item in the sell list that sends press and drag input to its parent panel so the list
 * scrolls. It reads its unit from the linked list item.
 */
using UnityEngine;

public class UnitSellDragContent : DragContent {
	
	public static GalnovoAction OnUnitSellSelected;
	public static GalnovoAction OnUnitSelllUnSelected;
	
	[SerializeField] private UnitScrollListItem m_usl;
	
	public Unit UnitData {
		get { return m_usl.UnitData; }
	}
	
	// Use this for initialization
	void Start () {
		//default name
		if(m_label != null) {
			m_label.gameObject.SetActive(false);
		}
		
		if(m_draggablePanel == null) {
			// When no panel is assigned, it uses the nearest DraggablePanel among the parents.
			m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);
			D.Log("m_draggablePanel: " + m_draggablePanel);
		}
	}
	
	public override void OnPress(bool pressed) {
		m_draggablePanel.Press(pressed);
	}
	
	public void OnClick() {
		
	}
	
	public override void OnDrag(Vector2 delta) {
		m_draggablePanel.Drag(delta);
	}
}
