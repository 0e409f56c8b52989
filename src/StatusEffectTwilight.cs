/*
 * Heals the party from damage dealt to enemies. When a registered hit procs, part of its damage
 * becomes a heal value, which flies as a projectile from the enemy to the attack point. The battle
 * manager applies the heal when the tween finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;

public class StatusEffectTwilight : StatusEffectBase {
	private float healPercentage;
		
	/// <summary>
	/// Applies the status to skills with #rcv
	/// This should be registered to SkillManager.ApplyStatusEffect delegate.
	/// </summary>
	/// <param name="skillSubGroup">Skill sub group.</param>
	/// <param name="skillBase">Skill base.</param>
	/// <param name="skillData">Skill data.</param>
	public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		// Only group-member targets apply this effect, through the player controller. Other target
		// types are ignored.
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeGroupMember:
				// Affect all players.
				skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
				break;
		}
	}

	override public void Init()
	{ 
		base.Init();
		// The percentage is stored as a fraction. For example, 30 becomes 0.3.
		healPercentage = attackPercentage / 100f;
		toPlayEffectForProc = true;
	}

	override public void Update()
	{
		base.Update();
	}

	public override void OnRegisterDamageToMob (EnemyController target, PlayerCard dealer, Damage damage)
	{
		// Nothing happens unless the chance roll succeeds.
		if (!IsEffectChanceProc())
			return;

		// The heal is the damage times hpPercentage, rounded down, with a minimum of 1. For
		// example, 250 damage at 0.02 gives 5, and 20 damage gives 0, which is raised to 1.
		int healValue =  Mathf.FloorToInt(damage.Value * hpPercentage);
		if (healValue < 1) healValue = 1;
		
		//Animation
		GameObject particleObject = Instantiate(BattlePrefabsManager.Instance._particleProjectiles[((int)(dealer.Type))], target.transform.position , target.transform.rotation ) as GameObject;					

		// The heal value and the projectile are passed to the tween in that order.
		// OnCompleteTwilightEffect reads them back by index.
		HOTween.To(particleObject.transform, 0.25f, new TweenParms()
			.Prop("position", battleManager._attackPoint.transform.position)
		.OnComplete(OnCompleteTwilightEffect, healValue, particleObject));
	}

	private void OnCompleteTwilightEffect(TweenEvent data)
	{
		// The heal is applied only when the tween completes, as a list with a single entry.
		int healValue = (int)((data.parms as object[])[0]);
		List<int> values = new List<int>();
		values.Add(healValue);
		battleManager.UpdateHealValue(values);

		GameObject particleObject = (data.parms as object[])[1] as GameObject;
		Destroy(particleObject);

		// The proc is reported to the caster after the heal is applied.
		SkillCaster.AddToTargetProcListImmediate(this);
	}

	protected override void InitValidationLists ()
	{
		listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		// Accepts all elements and the five colors.
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
	}
}
