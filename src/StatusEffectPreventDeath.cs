/*
 * Keeps the player alive at 1 HP. While the effect is active, a hit that would take the player to
 * 0 or below is cut so that exactly 1 HP remains. This only happens if the player's HP percentage
 * before the hit is above hpPercentage. The proc is shown at the moment it triggers.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectPreventDeath : StatusEffectBase
{
	/// <summary>
	/// Group-member and single-player target ids both put the effect on the player controller.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeGroupMember:
			case SkillManager.TargetType.enumTargetTypeSinglePlayer:
				skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
				break;
		}
	}

	public override void Init()
	{
		base.Init();

		if (IsEffectActive(false))
		{
			if (playerAssignee)
			{
				SkillCaster.AddToTargetList(this);
			}
		}
	}

	/// <summary>
	/// Left empty, so the base Update does not run.
	/// </summary>
	public override void Update()
	{
		
	}

	public override int PreProcessIncomingDamage(int baseDamage, GameObject dealer)
	{
		if (IsEffectActive() && playerAssignee != null)
		{
			// Example: hpPercentage 20 and a player at 50 of 200 HP (25%) taking 80 damage: 25 >
			// 20 and 50 - 80 <= 0, so the damage becomes 49 and the player ends at 1 HP. At 30 of
			// 200 (15%) the hit stays lethal. With hpPercentage 0, any HP above zero qualifies.
			if (playerAssignee.GetHPPercentage() * 100 > hpPercentage && playerAssignee.GetCurrentHP() - baseDamage <= 0)
			{
				// Show the buff proc
				SkillCaster.AddToTargetProcListImmediate(this);
				baseDamage = playerAssignee.GetCurrentHP() - 1;
			}
		}

		return baseDamage;
	}

	protected override void InitValidationLists()
	{
		listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
	}

	public override void AddIconOnTray(string iconName = "")
	{
		base.AddIconOnTray("icon_1HP");
	}
}
