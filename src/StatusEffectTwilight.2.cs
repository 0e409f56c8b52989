/*
 * When damage dealt to a mob passes the chance roll, heals the player. The heal is the damage
 * value times hpPercentage, at least 1. A projectile tweens from the mob to the attack point and,
 * on completion, passes the heal to battleManager.UpdateHealValue, destroys itself and reports a
 * proc. Group-member targeting applies the effect to the player controller.
 */
using UnityEngine;
using Holoville.HOTween;

public class StatusEffectTwilight : StatusEffectBase
{
	private float healPercentage = 0f;

	public StatusEffectTwilight():base()
	{
	}
	
	public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetMode = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
		
		switch(targetMode)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
			break;
		}
	}

	public override void Init ()
	{
		base.Init();
		healPercentage = attackPercentage / 100f;
		toPlayEffectForProc = true;
	}

	public override void Update() 
	{
		base.Update();
	}
	
	
	public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
	{
		if(!IsEffectChanceProc())
		{
			return;
		}
		
		
		// For example, with hpPercentage 0.05, damage 40 heals 2, while damage 10 gives 0.5, which
		// floors to 0 and is raised to 1.
		int healRate = Mathf.FloorToInt((float)(damage.Value * hpPercentage));
		if(healRate < 1)
			healRate = 1;
		
		// The dealer's tile type indexes the projectile prefab array.
		GameObject instance = Instantiate(BattlePrefabsManager.Instance._particleProjectiles[(int)dealer.Type], target.transform.position, target.transform.rotation) as GameObject;
		HOTween.To(instance.transform, 0.25f, new TweenParms().Prop("position", battleManager._attackPoint.transform.position).OnComplete(OnCompleteTwilightEffect, healRate, instance));
		
	}
	
	void OnCompleteTwilightEffect(TweenEvent data)
	{
		// parms[0] is the healRate and parms[1] the projectile, in the order passed to OnComplete;
		// the list carries that single value.
		int healValue = (int)data.parms[0];		
		System.Collections.Generic.List<int> healMultiplier = new System.Collections.Generic.List<int>();
		healMultiplier.Add(healValue);
		battleManager.UpdateHealValue(healMultiplier);
		GameObject gameObject = data.parms[1] as GameObject;
		Destroy(gameObject);
		
		// The proc is reported when the tween ends, not at the moment of the hit.
		SkillCaster.AddToTargetProcListImmediate(this);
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
