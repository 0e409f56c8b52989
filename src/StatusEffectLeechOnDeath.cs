/*
 * Heals the player each time a hit leaves an enemy of the configured color dead and the chance
 * roll succeeds. Init turns hpPercentage into HPLeech: a fraction of the dead enemy's max HP when
 * others is not -1, or a flat HP amount when it is -1. The hit handler spawns a particle in the
 * dealer's color and tweens it to the attack point over 0.25 s. The tween's completion callback
 * then applies the heal and destroys the particle, so the HP arrives when the particle lands.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class StatusEffectLeechOnDeath : StatusEffectBase
{
	public float HPLeech;

	/// <summary>
	/// Always applied to the player controller, whatever the target type id.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
	}

	public override void Init()
	{
		base.Init();

		if (others != -1)
		{
			HPLeech = hpPercentage / 100f;
		}
		else
		{
			HPLeech = hpPercentage;
		}
	}

	public override void Update()
	{
		base.Update();
	}

	public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
	{
		// The conditions short-circuit in order: the chance is rolled only for kills, and it is
		// rolled before the color check.
		if (target.IsDead() && IsEffectChanceProc() && IsTargetLeechable(target))
		{
			int hpInc;

			// Percentage value of mob's max HP or fixed value, depending on others
			if (others != -1)
			{
				// Example: HPLeech 0.05 on a mob with max HP 830 gives FloorToInt(41.5) = 41.
				// Results below 1 are raised to 1, so every proc heals at least 1 HP.
				hpInc = Mathf.FloorToInt(HPLeech * target.GetActualMaxHP());
			}
			else
			{
				hpInc = Mathf.FloorToInt(HPLeech);
			}

			if (hpInc < 1)
			{
				hpInc = 1;
			}

			//Create particle effect
			GameObject particle = Object.Instantiate(BattlePrefabsManager.Instance._particleProjectiles[(int)dealer.Type], target.transform.position, target.transform.rotation) as GameObject;
			HOTween.To(particle.transform, 0.25f, 
				new TweenParms().Prop("position", battleManager._attackPoint.transform.position)
				.OnComplete(OnCompleteLeechOnDeath, new object[] {hpInc, particle})
			);
		}
	}

	/// <summary>
	/// Converts the color in AffectTargetId to a tile type and compares it with the enemy's type.
	/// </summary>
	private bool IsTargetLeechable(EnemyController target)
	{
		SkillManager.TargetEffectType tType = (SkillManager.TargetEffectType)skillSubGroup.AffectTargetId;
		Tile.TileType leechType = GameUtility.ConvertTargetEffectTypeToTileType(tType);

		if (leechType == target.Type)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private void OnCompleteLeechOnDeath(TweenEvent data)
	{
		int hpInc = (int) ((object[])data.parms)[0];

		List<int> values = new List<int>();
		values.Add(hpInc);
		
		// The heal is passed to UpdateHealValue as a one-element list.
		battleManager.UpdateHealValue(values);
		
		GameObject particle = ((object[])data.parms)[1] as GameObject;
		Destroy(particle);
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
}
