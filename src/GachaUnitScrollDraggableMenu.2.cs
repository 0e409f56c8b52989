/*
 * Gives the unit strip a draggable panel whose snap target is set from outside. OnEnable restores
 * the serialized start position, target and clip range. CalculateConstrain changes the target's x,
 * and RestrictWithinBounds moves the panel to that target instead of clamping to content.
 */
using UnityEngine;

public class GachaUnitScrollDraggableMenu : DraggablePanel {

	[SerializeField] UIPanel m_panel;
	[SerializeField] Vector4 m_initpanel;
	[SerializeField] Vector3 m_constraint;
	[SerializeField] Vector3 m_initPos;
	
	protected override void OnEnable() {
		m_constraint = new Vector3 (m_initPos.x, m_initPos.y, -1);
		transform.localPosition = new Vector3 (m_initPos.x, m_initPos.y, -1);
		m_panel.clipRange = m_initpanel;
		D.Warn ("ClipRange: " + m_panel.clipRange);
	}

	protected override void OnDisable() {
	}

	public override bool RestrictWithinBounds (bool instant)
	{
		Vector3 constraint = m_constraint;

		if (constraint.magnitude > 0.001f || constraint.magnitude == 0) {
			if (!instant && dragEffect == DraggablePanel.DragEffect.MomentumAndSpring) {
				SpringPanel.Begin (m_Panel.gameObject, constraint, 13f);
			} else {
				// Without a spring, the panel jumps straight to the target, and momentum and
				// scroll are cleared so it does not drift afterwards.
				MoveRelative (constraint - m_Panel.transform.localPosition);
				m_Momentum = Vector3.zero;
				m_Scroll = 0f;
			}
			return true;
		}
		return false;
	}
	
	public void CalculateConstrain(int newX)
	{
		m_constraint = new Vector3 (newX, m_constraint.y, -1);
	}
}
