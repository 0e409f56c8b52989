/*
 * Vertical scroll panel that snaps toward the unit item under the selector. Each enable puts the
 * panel back at its inspector position and clip range. QTEScrollListItem then reports a y offset
 * through OnUnitScrollMenuSelected, and that offset becomes the y of m_constraint, which is used
 * when the panel is restricted after a drag.
 */
using UnityEngine;

public class QTEScrollDraggableMenu : DraggablePanel {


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


    public override bool RestrictWithinBounds(bool instant)
    {

        Vector3 constraint = m_constraint;
        // True for every vector except one whose magnitude lies between 0 and 0.001 inclusive, so
        // a zero constraint still passes.
        if (constraint.magnitude > 0.001f || constraint.magnitude == 0)
        {
            if (!instant && dragEffect == DragEffect.MomentumAndSpring)
            {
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
        // param[1] must be a boxed float, as raised by QTEScrollListItem.IsSelected. The x value
        // keeps what OnEnable set.
        float yPos = (float)param[1];
        D.Log("Constraint Pos: " + m_constraint);
        m_constraint = new Vector3(m_constraint.x, yPos, -1);
    }
}
