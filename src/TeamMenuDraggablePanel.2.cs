/*
 * A draggable panel that snaps horizontally to whichever team menu item raised OnTeamMenuSelected.
 * The target is that item's x position negated, so an item at x 200 gives (-200, 0, 0) and is
 * brought to the origin. Before any selection the target is zero, which still passes the check and
 * snaps to the origin.
 */
using UnityEngine;

public class TeamMenuDraggablePanel : DraggablePanel
{
    private Vector3 m_constraint;

    protected override void OnEnable()
    {
        TeamMenuItem.OnTeamMenuSelected += CalculateConstrain;
    }

    protected override void OnDisable()
    {
        TeamMenuItem.OnTeamMenuSelected -= CalculateConstrain;
    }

    /// <summary>
    /// Restrict all scrolling effects to be within bounds.
    /// </summary>

    public override bool RestrictWithinBounds(bool instant)
    {
        Vector3 constraint = m_constraint;
        if (constraint.magnitude > 0.001f || constraint.magnitude == 0f)
        {
            if (!instant && dragEffect == DragEffect.MomentumAndSpring)
            {
                SpringPanel.Begin(m_Panel.gameObject, constraint, 13f);
            }
            else
            {
                // Moves by the gap between the target and the panel's current position, then
                // clears momentum and scroll.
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

        m_constraint = new Vector3(-item.transform.localPosition.x, 0, 0);
    }
}
