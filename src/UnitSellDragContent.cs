/*
 * Sell-list item that exposes the unit of its UnitScrollListItem and forwards press and drag input
 * to the enclosing DraggablePanel, so the list scrolls. Start hides the label and, when no panel
 * was assigned, looks one up among its parents.
 */
using UnityEngine;
using UnityExtensions;

public class UnitSellDragContent : DragContent
{
	[SerializeField]
	private UnitScrollListItem m_usl;	
	
	public Unit UnitData
	{
		get { return m_usl.UnitData; }
	}
	
	public static GalnovoAction OnUnitSellSelected; 
	public static GalnovoAction OnUnitSelllUnSelected;
	
    void Start()
    {
        if(m_label)
            m_label.gameObject.SetActive(false);
		
        if(m_draggablePanel == null)
        {
            m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(this.gameObject);
            D.Log("m_draggablePanel: " + m_draggablePanel);
        }
    }
	
    public override void OnPress(bool pressed)
    {
        m_draggablePanel.Press(pressed);
    }
	
    public void OnClick()
    {
	
    }
	
    public override void OnDrag(Vector2 delta)
    {
        m_draggablePanel.Drag(delta);
    }	
}
