/*
 * A draggable panel for unit lists. Each frame it takes its scroll bounds from a
 * DynamicListHandler<Unit> on the same object. When any of the subscribed list handlers raises
 * RESET_POS, it snaps back to its initial position and clip range. Selecting a unit list item
 * stores that item's vertical position in m_constraint.
 */
using UnityEngine;

public class UnitScrollDraggableMenu : DraggablePanel
{
    [SerializeField]
    private UIPanel m_panel;

    [SerializeField]
    private Vector4 m_initpanel;

    [SerializeField]
    private Vector3 m_constraint;

    [SerializeField]
    private Vector3 m_initPos;

    [SerializeField]
    private Vector4 m_iphone5;

    DynamicListHandler<Unit> m_udm;

    protected override void OnEnable()
    {
        UnitScrollListItem.OnUnitScrollMenuSelected += CalculateConstrain;
        UnitSellDynamicListHandler.RESET_POS += ResetPos;
        SquadDynamicListHandler.RESET_POS += ResetPos;
        SquadEditDynamicListHandler.RESET_POS += ResetPos;
        UnitDynamicListHandler.RESET_POS += ResetPos;
    }

    protected override void OnDisable()
    {
        UnitScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
        SquadScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
        UnitSellDynamicListHandler.RESET_POS -= ResetPos;
        SquadDynamicListHandler.RESET_POS -= ResetPos;
        SquadEditDynamicListHandler.RESET_POS -= ResetPos;
        UnitDynamicListHandler.RESET_POS -= ResetPos;
    }

    void Start()
    {
        m_udm = GetComponent<DynamicListHandler<Unit>>();
    }

    void Update()
    {
        if (m_udm != null)
        {
            // The bounds are copied every frame, so they follow changes in the list's size without
            // any explicit notification.
            bounds = m_udm.m_bound;    
        }
    }

    /// <summary>
    /// Ignores its arguments. It puts the panel back at m_initPos with z set to -1, keeps
    /// m_constraint in step, and restores the initial clip range.
    /// </summary>
    void ResetPos(params object[] data)
    {

        m_constraint = new Vector3(m_initPos.x, m_initPos.y, -1);
        transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, -1);

        m_panel.clipRange = m_initpanel;
    }

    /// <summary>
    /// Expects param[1] to be a boxed float, which becomes the new y of the constraint; any other
    /// type throws InvalidCastException at the cast.
    /// </summary>
    private void CalculateConstrain(object[] param)
    {
        var pos = (float)param[1];
        D.Log("Constraint Pos: " + m_constraint);
        m_constraint = new Vector3(m_constraint.x, pos, -1);
    }

}
