/*
 * Shows the current unit's level as "Lv." plus the number each time the object is enabled.
 */
using UnityEngine;

public class UnitLevelDisplay : MonoBehaviour {
	
	[SerializeField] private UILabel m_label;
	
	private void OnEnable()
	{
		m_label.text = "Lv." + UnitSoloDisplay.unitdata.GetCurrentLevel().ToString();
	}
	
	
}
