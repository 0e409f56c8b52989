/*
 * A clickable, draggable unit cell. Clicks raise the static OnUnitSelected with the cell itself
 * and its unit. Press and drag are forwarded to the enclosing DraggablePanel, so scrolling still
 * works when a touch starts on the cell. Unit data comes from the linked QTEScrollListItem.
 */
using UnityEngine;
using UnityExtensions;

public class QTEDragContent : DragContent
{
    [SerializeField]
    private QTEScrollListItem m_usl;

    public static GalnovoAction OnUnitSelected;
    public static GalnovoAction OnUnitUnSelected;

    public Unit UnitData
    {
        get { return m_usl.UnitData; }
    }

    private void Start()
    {
        if (m_label != null)
        {
            m_label.gameObject.SetActive(false);
        }
        if (m_draggablePanel == null)
        {
            m_draggablePanel = NGUITools.FindInParents<DraggablePanel>(gameObject);
            D.Log("m_draggablePanel: " + m_draggablePanel);
        }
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
