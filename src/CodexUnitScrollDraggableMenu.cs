/*
 * Drag panel for the unit codex list. Each frame it copies its drag bounds from the list handler
 * on the same object, so the drag limits follow the list's size. While enabled, it listens for
 * list item selection events and moves its stored constraint to the y value that comes with the
 * event.
 */
using EvbeDor;
using UnityEngine;

public class CodexUnitScrollDraggableMenu : DraggablePanel
{
    [SerializeField]
    private UIPanel m_panel;

    [SerializeField]
    private Vector4 m_initpanel;

    [SerializeField]
    private Vector3 m_constraint;

    [SerializeField]
    private Vector3 m_initPos;

    private DynamicListHandler<MUnit> m_udm;

    protected override void OnEnable()
    {
        CodexUnitScrollListItem.OnUnitScrollMenuSelected += CalculateConstrain;
    }

    protected override void OnDisable()
    {
        CodexUnitScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
    }

    private void Start()
    {
        m_udm = GetComponent<DynamicListHandler<MUnit>>();
    }

    private void Update()
    {
        if (m_udm != null)
        {
            // The handler's bound is recomputed as the list changes, so it is copied every frame
            // instead of once.
            bounds = m_udm.m_bound;
        }
    }

    private void ResetPos(params object[] data)
    {
        m_constraint = new Vector3(m_initPos.x, m_initPos.y, -1);
        transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, -1);
        m_panel.clipRange = m_initpanel;
    }

    private void CalculateConstrain(params object[] param)
    {
        // The second event argument must be a boxed float, or the cast throws; only y changes,
        // while x is kept.
        float y = (float)(param[1]);
        D.Log("Constraint Pos: " + m_constraint);
        m_constraint = new Vector3(m_constraint.x, y, -1);
    }
}
