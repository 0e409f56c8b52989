/*
 * A scroll panel that snaps to a target position set by the list items rather than to its content
 * bounds. Each enable resets its position and clip range to the serialized starting values.
 * Whenever a list item reaches the selector, it sends a vertical offset through
 * OnUnitScrollMenuSelected, and that offset becomes the new target's y.
 */
using UnityEngine;

public class QTEScrollDraggableMenu : DraggablePanel
{
    [SerializeField]
    private UIPanel m_panel;

    [SerializeField]
    private Vector4 m_initpanel;
    
    [SerializeField]
    private Vector3 m_constraint;

    [SerializeField]
    private Vector3 m_initPos;

    protected override void OnEnable()
    {
        QTEScrollListItem.OnUnitScrollMenuSelected += CalculateConstrain;

        m_constraint = new Vector3(m_initPos.x, m_initPos.y, -1);
        transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, -1);

        m_panel.clipRange = m_initpanel;
        D.Warn("ClipRange: " + m_panel.clipRange);
    }

    protected override void OnDisable()
    {
        QTEScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
    }

    /// <summary>
    /// Restrict all scrolling effects to be within bounds.
    /// </summary>

    public override bool RestrictWithinBounds(bool instant)
    {
        Vector3 constraint = m_constraint;
        // Passes unless the target is a tiny nonzero vector, so a zero target still snaps.
        if (constraint.magnitude > 0.001f || constraint.magnitude == 0f)
        {
            if (!instant && dragEffect == DragEffect.MomentumAndSpring)
            {
                // Springs toward the target with strength 13 when momentum is in use and the move
                // isn't instant. Otherwise it jumps there and clears leftover momentum and scroll.
                SpringPanel.Begin(m_Panel.gameObject, constraint, 13f);
            }
            else
            {
                MoveRelative(constraint - transform.localPosition);
                m_Momentum = Vector3.zero;
                m_Scroll = 0f;
            }
            return true;
        }
        return false;
    }

    void CalculateConstrain(object[] param)
    {
        // param[1] is the distance between the item and the selector, sent by
        // QTEScrollListItem.IsSelected.
        float offset = (float)param[1];

        D.Log("Constraint Pos: " + m_constraint);

        m_constraint = new Vector3(m_constraint.x, offset, -1);
    }
}
