/*
 * Shows and toggles the lock icon for UnitSoloDisplay.unitdata, doing nothing when the sprite or
 * the unit is missing.
 */
using UnityEngine;

public class UnitLockDisplay : MonoBehaviour
{
	[SerializeField]
	private UISprite m_lockDisplay;

	private void OnEnable()
	{
		if (m_lockDisplay != null && UnitSoloDisplay.unitdata != null)
		{
			m_lockDisplay.spriteName = UnitSoloDisplay.unitdata.is_locked ? "icon_lock" : "icon_unlock";
		}
	}

	private void LockDisplay ()
	{
		if (m_lockDisplay != null && UnitSoloDisplay.unitdata != null)
		{
			// The flag is flipped before the sprite is updated, so the icon matches the new state.
			UnitSoloDisplay.unitdata.is_locked = !UnitSoloDisplay.unitdata.is_locked;

			if (m_lockDisplay)
			{
				m_lockDisplay.spriteName = UnitSoloDisplay.unitdata.is_locked ? "icon_lock" : "icon_unlock";
			}
		}
	}
}
