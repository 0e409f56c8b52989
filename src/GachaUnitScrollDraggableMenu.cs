/*
 * Scroll panel for the unit carousel that replaces NGUI's bounds check with a target x stored in
 * m_constraint. OnEnable returns the panel, its target and its clip range to the serialized start
 * values. CalculateConstrain sets a new x, and RestrictWithinBounds then moves there, springing at
 * strength 13 when the move is not instant and the drag effect is momentum and spring.
 */
using UnityEngine;

public class GachaUnitScrollDraggableMenu : DraggablePanel
{
	#region Variables
	
	[SerializeField]
	private UIPanel		m_panel;
	
	[SerializeField]
	private Vector4		m_initpanel;
	
	[SerializeField]
	private Vector3		m_constraint;
	
	[SerializeField]
	private Vector3		m_initPos;
	
	#endregion
	
	#region Monobehaviour
	
	protected override void OnEnable()
	{
		m_constraint = new Vector3(m_initPos.x, m_initPos.y, -1);
		transform.localPosition = new Vector3(m_initPos.x, m_initPos.y, -1);
		
		m_panel.clipRange = m_initpanel;
		
		D.Warn("ClipRange: " + m_panel.clipRange);
	}
	
	protected override void OnDisable()
	{
		
	}
	
	public override bool RestrictWithinBounds (bool instant)
    {
		Vector3 constraint = m_constraint;
		
		// The target is used unless its length is tiny but non-zero; an exact zero vector still
		// counts.
		if (constraint.magnitude > 0.001f || constraint.magnitude == 0f)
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
	
	public void CalculateConstrain(int newX)
	{
		// Only x changes; y is kept and z is fixed at -1.
		m_constraint = new Vector3(newX, m_constraint.y, -1);
	}
	
	#endregion
}
