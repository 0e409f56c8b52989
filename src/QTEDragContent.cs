/*
 * A unit cell that raises the static OnUnitSelected event with itself and its unit on click. It
 * passes press and drag straight to the enclosing DraggablePanel, so dragging across a cell still
 * scrolls the list.
 */
using UnityEngine;
using UnityExtensions;

public class QTEDragContent : DragContent {

    [SerializeField] private QTEScrollListItem m_usl;

    public static GalnovoAction OnUnitSelected;

    public static GalnovoAction OnUnitUnSelected;

    public Unit UnitData { get { return m_usl.UnitData; } }

	// Use this for initialization
	void Start () {
        if (this.m_label != null)
        {
            m_label.gameObject.SetActive(false);
        }

        // When none is set in the inspector, the nearest DraggablePanel up the hierarchy is used.
        if(m_draggablePanel == null)
        { m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject); D.Log("m_draggablePanel: " + m_draggablePanel); }
	
	}

    public override void OnPress(bool pressed)
    {

        m_draggablePanel.Press(pressed);

    }

    public void OnClick()
    {
        OnUnitSelected.InvokeEvent(this, m_usl.UnitData);
    }

    public override void OnDrag(Vector2 delta)
    {
        m_draggablePanel.Drag(delta);
    }
}
