/*
 * Horizontal menu panel that snaps to the team item that raised OnTeamMenuSelected. It keeps that
 * target in m_constraint for RestrictWithinBounds to use after a drag.
 */
using UnityEngine;

public class TeamMenuDraggablePanel : DraggablePanel {

    private Vector3 m_constraint;

    protected override void OnEnable()
    {
        TeamMenuItem.OnTeamMenuSelected += CalculateConstrain;
    }

    protected override void OnDisable()
    {
        TeamMenuItem.OnTeamMenuSelected -= CalculateConstrain;
    }

    public override bool RestrictWithinBounds(bool instant)
    {
        Vector3 constraint = m_constraint;
        // Uses the same test as the unit list, passing unless the magnitude lies between 0 and
        // 0.001 inclusive.
        if (constraint.magnitude > 0.001f || constraint.magnitude == 0)
        {
            if (!instant && dragEffect == DragEffect.MomentumAndSpring)
            {
                SpringPanel.Begin(m_Panel.gameObject, constraint, 13f);
            }
            else
            {
                MoveRelative(constraint - m_Panel.transform.localPosition);
                m_Momentum = Vector3.zero;
                m_Scroll = 0f;
            }

            return true;
        }
        return false;
    }

    void CalculateConstrain(object[] param)
    {
        GameObject item = param[0] as GameObject;
        // Only x is used, so an item at local x 240 gives (-240, 0, 0).
        m_constraint = new Vector3(-item.transform.localPosition.x, 0, 0);
    }
}
