/*
 * Shows the lock state of the unit in UnitSoloDisplay.unitdata through a sprite, and can toggle
 * that state.
 */
using UnityEngine;

public class UnitLockDisplay : MonoBehaviour {

    [SerializeField]
    private UISprite m_lockDisplay;

    void OnEnable()
    {
        if (m_lockDisplay != null && UnitSoloDisplay.unitdata != null)
        {
            m_lockDisplay.spriteName = (UnitSoloDisplay.unitdata.is_locked) ? "icon_lock" : "icon_unlock";
        }
    }

    /// <summary>
    /// Flips is_locked on the shared unit itself and then swaps the sprite to match; nothing
    /// happens when the sprite or the unit is missing.
    /// </summary>
    void LockDisplay()
    {
        if (m_lockDisplay != null && UnitSoloDisplay.unitdata != null)
        {
            UnitSoloDisplay.unitdata.is_locked = !UnitSoloDisplay.unitdata.is_locked;
            if (m_lockDisplay)
            {
                m_lockDisplay.spriteName = (UnitSoloDisplay.unitdata.is_locked) ? "icon_lock" : "icon_unlock";
            }
        }
    }
}
