/*
 * Turns off the skill popup's cancel option through SkillManager, and RestorePopupCancel turns it
 * back on.
 */
using UnityEngine;

public class HackSkillPopupNoCancel : MonoBehaviour 
{
	SkillManager skillManager;
	
	public void InitExtraTutorialBehavior()
	{
		skillManager = FindObjectOfType(typeof(SkillManager)) as SkillManager;
		skillManager.isCancelEnabled = false;
	}

	public void RestorePopupCancel()
	{
		skillManager.isCancelEnabled = true;
	}
}
