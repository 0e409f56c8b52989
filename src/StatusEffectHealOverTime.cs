/*
 * Heals the player by a percentage of max HP as soon as it initialises, and keeps itself listed
 * for later turns when it has more than one turn to run. Both group-member and single-player
 * targets attach it to the player controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectHealOverTime : StatusEffectBase {
	
	public StatusEffectHealOverTime()
	{
	}

	/// <summary>
	/// After a resume only the tray icon is restored; no heal is applied.
	/// </summary>
	public override void PostResumeInit ()
	{
		AddIconOnTray();
	}

	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;
		
		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
		case SkillManager.TargetType.enumTargetTypeSinglePlayer:
			skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();

		// A zero turn count is raised to 1 before the checks below.
		if(turnsLeft == 0)
		{
			turnsLeft = 1;
		}
		
		// A TurnsLeft of -1 skips the immediate heal.
		if (IsEffectActive(true) && TurnsLeft != -1) 
		{
			playerAssignee.ApplyHeal(GetHealValue());
			SkillCaster.AddToTargetProcListImmediate(this);

			if (turnsLeft > 1) 
				SkillCaster.AddStatusEffectToList(this);
		}
		
		// This runs whether or not the heal fired.
		UpdateCounters();
	}

	public virtual int GetHealValue()
	{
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
			return (int)((hpPercentage / 100.0f) * playerAssignee.GetMaxHP());
		}
		return 0;
	}

	protected override void InitValidationLists()
	{
		StatusEffectBase.listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>(); 
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
	}

	public override void AddIconOnTray (string iconName = "")
	{
		base.AddIconOnTray ("icon_recover_HP");
	}
}
