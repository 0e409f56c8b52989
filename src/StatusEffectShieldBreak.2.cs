/*
 * On Init, removes the StatusEffectShield found on the assigned enemy by calling its
 * DetachStatusEffect, which also clears the shield's reference on its caster. It does nothing when
 * there is no enemy assignee or no shield. Only the component returned by GetComponent is removed.
 */
using UnityEngine;

public class StatusEffectShieldBreak : StatusEffectBase
{
	public StatusEffectShieldBreak():base()
	{
	}
	
	public override void Init()
	{
		base.Init();
			
		if(enemyAssignee == null) return;
		
		StatusEffectShield shield = enemyAssignee.GetComponent<StatusEffectShield>();
		
		if(shield == null) return;
		
		shield.DetachStatusEffect();
	}
	
	protected override void InitValidationLists()
	{
		listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);	
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);		
	}
}
