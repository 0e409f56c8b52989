/*
 * Attached to each enemy, it rolls the skill's chance once at Init and then either cuts the
 * enemy's HP by a fixed share of its base HP or finishes it off. skillSubGroup.HP is read as a
 * percentage threshold. An enemy above it takes that share of its base HP as damage. An enemy at
 * or below it takes damage equal to its current HP, and the dead are then cleared from the board.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using System;

public class StatusEffectInstantKill : StatusEffectBase
{
	private float m_healthThreshold;

	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeAllEnemies:
				skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
				break;
		}
	}

	public override void Init()
	{
		base.Init();

		// Only enemies are affected; on any other host the component stays but does nothing.
		if (enemyAssignee == null)
		{
			return;
		}

		if (IsEffectChanceProc())
		{
			// Get the hp of the enemy and compare it to the percentage of health needed to self destruct.

			int hp = enemyAssignee._HP;
			int baseHp = enemyAssignee._baseHP; 
			m_healthThreshold = skillSubGroup.HP / 100f;
			float hpPercentage = hp / (float)baseHp;

			// Example: base HP 1000, current 600, HP 30 gives 0.6 > 0.3, so the enemy takes
			// CeilToInt(300) = 300 damage. At 250 current HP it takes 250 instead and dies.
			if (hpPercentage > m_healthThreshold)
			{
				int instaKillDamage = Mathf.CeilToInt(baseHp * m_healthThreshold);
				Damage deathDamage = new Damage(instaKillDamage);
				// The damage carries the enemy's own type.
				deathDamage.Type = enemyAssignee.Type;

				enemyAssignee.ReceiveDamage(deathDamage, false, true);
			}
			else
			{
				Damage deathDamage = new Damage(hp);
				deathDamage.Type = enemyAssignee.Type;

				enemyAssignee.ReceiveDamage(deathDamage, false, true);
				battleManager._puzzleObject.ClearDeadAfterSkillCast();
			}
			
			SkillCaster.AddToTargetList(this);
		}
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
		base.AddIconOnTray("icon_instant_kill");
	}
}
