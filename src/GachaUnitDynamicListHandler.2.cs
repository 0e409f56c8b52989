/*
 * Drives the gacha unit strip built by the base list handler. Refresh rebuilds the items, shifts
 * them left, and starts a timed auto-scroll that moves the draggable menu one unit every three
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GachaUnitDynamicListHandler : DynamicListHandler<uint> {

	public GachaScene m_gachaScene;
	public GachaUnitScrollDraggableMenu m_draggablePanel;
	
	public int m_unitSize = 220;

	public override void OnEnable() {
	}

	public override void OnDisable() {
		base.OnDisable();
	}
	
	public void Refresh() {
		Init ();
		
		//move table to avoid 1st object
		int offset = 0;
		// One item stays in place, two shift by half a unit (110 at the default 220), and three or
		// more shift by a full unit.
		if (m_createdItems.Count == 1) {
			offset = 0;
		} else if (m_createdItems.Count == 2) {
			offset = m_unitSize / 2;
		} else {
			offset = m_unitSize;
		}
		
		for (int i = 0; i < m_createdItems.Count; ++i) {
			GameObject go = m_createdItems [i];
			
			go.transform.localPosition = new Vector3 (go.transform.localPosition.x - offset, go.transform.localPosition.y, go.transform.localPosition.z);
		}

		StartAutoScrollUnits ();
	}

	IEnumerator AutoScrollUnits()
	{
		while(true)
		{
			yield return new WaitForSeconds(3f);
			m_draggablePanel.Drag (new Vector2 (0, 0));

			// Integer division truncates toward zero: at x = -440 the factor is -3, so the target
			// is -660, one unit further left.
			int factor = ((int)m_draggablePanel.gameObject.transform.localPosition.x / m_unitSize) - 1;
			m_draggablePanel.CalculateConstrain (factor * m_unitSize);
			m_draggablePanel.RestrictWithinBounds (false);
		}
	}
	//use this functions to restart and stop the gacha unit dynamic list scroll
	public void StartAutoScrollUnits ()
	{
		StartCoroutine("AutoScrollUnits");
	}

	public void StopAutoScrollUnits()
	{
		// Stopping by name works because the coroutine was started by its name.
		StopCoroutine ("AutoScrollUnits");
	}
	
}
