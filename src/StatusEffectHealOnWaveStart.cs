/*
 * Works out a heal sized as a percentage of the player's max HP and returns it from GetHealValue
 * to whoever calls it; nothing here applies the heal itself. Only the group-member target type
 * attaches it, and it goes to the player controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectHealOnWaveStart : StatusEffectBase {
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;
		
		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();
	}

	public override void Update () 
	{
	}

	public virtual int GetHealValue()
	{
		// Returns 0 when the effect is inactive; otherwise it records the proc before computing
		// the amount.
		if (IsEffectActive(true)) 
		{
			SkillCaster.AddToTargetProcListImmediate(this);
			return HealValue();
		}
		
		return 0;
	}
	
	int HealValue()
	{
		if(playerAssignee)
		{
			// The amount is truncated: 5 percent of a 2400 max HP gives 120, and 5 percent of 30
			// gives 1.
			return (int)((hpPercentage / 100.0f) * playerAssignee.GetMaxHP());
		}
		// Without a player assignee the heal is 0, even though the proc was already recorded.
		return 0;
	}

	protected override void InitValidationLists()
	{
		StatusEffectBase.listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>(); 
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
	}
}
