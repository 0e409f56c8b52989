/*
 * Builds the carousel's items and scrolls them one unit to the left every three seconds until a
 * press stops the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GachaUnitDynamicListHandler : DynamicListHandler<uint>
{
	#region Vars
	
	#region Public Var

	public GachaScene				m_gachaScene;
	public GachaUnitScrollDraggableMenu m_draggablePanel;

	public int m_unitSize = 220;
	#endregion
	#endregion

	#region Functions
	
	public override void OnEnable()
	{
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
	}
	
	public void Refresh()
	{
		// After Init creates the items, they are shifted left to centre the row: not at all for
		// one item, half a unit for two (e.g. 110 with size 220), and a full unit for three or
		// more.
		Init();
		int factor = 0;
		
		if(m_createdItems.Count == 1)
		{
			factor = 0;
		}
		else if(m_createdItems.Count == 2)
		{
			factor = m_unitSize / 2;
		}
		else
		{
			factor = m_unitSize;
		}
		
		for(int i = 0; i < m_createdItems.Count; i++)
		{
			GameObject item = m_createdItems[i];
			Vector3 currentLocalPosition = item.transform.localPosition;
			item.transform.localPosition = new Vector3(currentLocalPosition.x - factor, currentLocalPosition.y, currentLocalPosition.z);
		}
		
		StartAutoScrollUnits();
	}
	
	// Slide effect
	private IEnumerator AutoScrollUnits()
	{
		while(true)
		{
			yield return new WaitForSeconds(3f);
			
			Vector2 dummyVector;
			dummyVector = new Vector2(0f, 0f);
			
			m_draggablePanel.Drag(dummyVector);
			
			// Targets one unit left of the current slot; the integer division rounds toward zero,
			// so -220 gives -440 and -100 gives -220.
			int factor = (int)m_draggablePanel.gameObject.transform.localPosition.x / m_unitSize - 1;
			
			m_draggablePanel.CalculateConstrain(factor * m_unitSize);
					
			m_draggablePanel.RestrictWithinBounds(false);
		}
	}
	
	public void StartAutoScrollUnits()
	{
		// Started and stopped by name so the drag code can halt the loop while the player holds
		// the carousel.
		StartCoroutine("AutoScrollUnits");
	}
	
	public void StopAutoScrollUnits()
	{
		StopCoroutine("AutoScrollUnits");
	}
	
	#endregion
}
