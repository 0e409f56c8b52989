/*
 * Hands a non-null unit to its page's display and starts loading that unit's model.
 */
using UnityEngine;

public class UnitDetailListItem : MonoBehaviour {

	[SerializeField]
	private UnitDetailDisplay	m_unitdetaildisplay;
	
	public void SetData(Unit unit)
	{
		D.Log("Setting Data");
		if(unit != null){
			m_unitdetaildisplay.UnitData = unit;
			m_unitdetaildisplay.DisplayPrefab();
		}
	}
}
