/*
 * Draggable panel for the Codex unit list. Each frame it copies its scroll bounds from the
 * DynamicListHandler on the same object. It updates its constraint when a list item reports a
 * selection. ResetPos puts the position and clip back to the values set in the inspector.
 */
using System;
using EvbeDor;
using UnityEngine;

public class CodexUnitScrollDraggableMenu : DraggablePanel {

    [SerializeField]
    private UIPanel    m_panel = null;

    [SerializeField]
    private Vector4    m_initpanel;

    [SerializeField]
    private Vector3    m_constraint;
    [SerializeField]
    private Vector3    m_initPos;

    DynamicListHandler<MUnit>  m_udm = null;

    protected override void OnEnable()
    {
        CodexUnitScrollListItem.OnUnitScrollMenuSelected += CalculateConstrain;
    }

    protected override void OnDisable()
    {
        CodexUnitScrollListItem.OnUnitScrollMenuSelected -= CalculateConstrain;
    }

    void Start()
    {
        m_udm = GetComponent<DynamicListHandler<MUnit>>();
    }

    void Update()
    {
        if (m_udm != null)
        {
            // The bounds are copied every frame so that clamping follows the list as it grows or
            // shrinks.
            bounds = m_udm.m_bound;
        }
    }

    void ResetPos(params System.Object[] data)
    {
        m_constraint = new Vector3(m_initPos.x, m_initPos.y, -1);
        transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, -1);
        m_panel.clipRange = m_initpanel;
    }

    void CalculateConstrain(System.Object[] param)
    {
        // The second argument must be a boxed float, or this cast throws.
        float posY = (float)param[1];
        D.Log("Constraint Pos: " + m_constraint);
        m_constraint = new Vector3(m_constraint.x, posY, -1);
    }

}
