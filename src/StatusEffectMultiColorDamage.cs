/*
 * A one-turn attack cast from a player card that hits one enemy or all of them for the card's AP,
 * scaled by attackPercentage and by battleManager.DifferentColorCount. Init forces TurnsLeft to 1,
 * runs UpdateCounters and then deals the damage at once, so the whole effect happens inside Init.
 * Before the real attack it resets test damage on every wave enemy and records new test damage on
 * the targets. OnRegisterDamageToMob clears dead enemies off the board after each registered hit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class StatusEffectMultiColorDamage : StatusEffectBase
{
	/// <summary>
	/// Both target types attach the effect to the caster's own PlayerCard, taken from the skill's
	/// GameObject; with no card there, nothing is applied. DealDamage reads the target type again
	/// to choose the kind of attack.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeSingleEnemy:
				PlayerCard pc = skillBase.GetComponent<PlayerCard>();
				if (pc != null)
				{
					skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, pc);
				}
				break;
			case SkillManager.TargetType.enumTargetTypeAllEnemies:
				PlayerCard pc2 = skillBase.GetComponent<PlayerCard>();
				if (pc2 != null)
				{
					skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, pc2);
				}
				break;
		}
	}

	public override void Init()
	{
		D.Log.Invoke("Multi Color Damage Called");
		base.Init();
		// TurnsLeft is forced to 1 whatever the skill data holds, and the counter update runs once
		// before the damage is dealt.
		TurnsLeft = 1;
		UpdateCounters();
		DealDamage(playerCardAssignee);
	}

	protected override void InitValidationLists()
	{
		listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
	}

	private void DealDamage(PlayerCard pc)
	{
		// Example: actual AP 200, attackPercentage 50 and 3 different colors give FloorToInt(200 *
		// 1.5 * 3) = 900. With a color count of 0 the amount is 0.
		int amount = Mathf.FloorToInt(pc.GetActualAP() * (1 + attackPercentage / 100f) * battleManager.DifferentColorCount());

		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		// Every enemy in the wave has its test damage reset before new test damage is recorded for
		// this cast.
		foreach (EnemyController e in battleManager._puzzleObject.waveManager.CurrentWave)
		{
			e.ResetTestDamage();
		}

		if (targetType == SkillManager.TargetType.enumTargetTypeAllEnemies)
		{
			// Null, inactive and dead enemies are skipped when test damage is recorded.
			foreach (EnemyController target in battleManager._puzzleObject.waveManager.CurrentWave)
			{
				if (target == null)
				{
					continue;
				}
				
				if (!target.gameObject.activeInHierarchy)
				{
					continue;
				}

				if (!target.IsAlive())
				{
					continue;
				}

				int currentAmt = amount;
				// Each enemy's predicted damage passes through every status effect on the caster
				// in component order, each one taking the previous result.
				StatusEffectBase[] lists = pc.gameObject.GetComponents<StatusEffectBase>();
				foreach (StatusEffectBase seb in lists)
				{
					currentAmt = seb.PreProcessOutGoingDamage(currentAmt);
				}

				target.TestDamage(currentAmt, pc.Type);
			}

			// The real AOE attack is given the amount and the whole current wave.
			pc.AttackAOE(amount, battleManager._puzzleObject.waveManager.CurrentWave, battleManager._puzzleObject._AOEPoint.transform, Tile.TileType.kEmpty);
		}
		else
		{
			// Single-target mode picks the next enemy the puzzle expects to be alive. With none,
			// no attack is made, but the proc is still shown.
			GameObject target = battleManager._puzzleObject.GetNextProbablyAliveTarget();
			if (target != null)
			{
				int currentAmt = amount;
				StatusEffectBase[] lists = pc.gameObject.GetComponents<StatusEffectBase>();
				foreach (StatusEffectBase seb in lists)
				{
					currentAmt = seb.PreProcessOutGoingDamage(currentAmt);
				}

				EnemyController enemy = target.GetComponent<EnemyController>();
				if (enemy != null)
				{
					enemy.TestDamage(currentAmt, pc.Type);

					float interval = 0.25f;
					float offset = 0;

					pc.AttackNormal(amount, target, interval, offset, Tile.TileType.kEmpty);
				}
			}
		}

		// This is reached in both modes, so the proc display is queued even when no target was
		// found.
		SkillCaster.AddToTargetProcListImmediate(this);
	}

	public override void AddIconOnTray(string iconName = "")
	{
		base.AddIconOnTray("enrage");
	}

	public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
	{
		//post process the visual effect with clear dead enemies after skill cast
		battleManager._puzzleObject.ClearDeadAfterSkillCast();
	}

	public override void UpdateCounters()
	{
		base.UpdateCounters();

		// When the single turn has run out on a puzzle-assigned effect, the tint tweens on all
		// wave enemies are cancelled.
		if (TurnsLeft == 0 && puzzleAssignee != null)
		{
			foreach (EnemyController target in battleManager._puzzleObject.waveManager.CurrentWave)
			{
				target.CancelTweenTintBot();
			}
		}
	}
}
