/*
 * Turns off cancelling on the scene's skill popup when the tutorial starts, and turns it back on
 * when asked.
 */
using UnityEngine;

public class HackSkillPopupNoCancel : MonoBehaviour {
    private SkillManager skillManager;
	// Use this for initialization
	public void InitExtraTutorialBehavior () {
        skillManager = FindObjectOfType(typeof(SkillManager)) as SkillManager;
        skillManager.isCancelEnabled = false;
	}

    public void RestorePopupCancel()
    {
        skillManager.isCancelEnabled = true;
    }
}
