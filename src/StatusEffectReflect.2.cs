/*
 * While active, passes incoming damage through unchanged but sends a share back to an enemy
 * dealer. Init turns others into a fraction. PreProcessIncomingDamage computes the reflected
 * amount. ReflectAttack plays a sound and tweens a projectile from the attack point to the dealer.
 * The tween's completion callback applies the damage and destroys the projectile, reading its
 * arguments by the order ReflectAttack passes them.
 */
using UnityEngine;
using Holoville.HOTween;

public class StatusEffectReflect : StatusEffectBase
{
	private float reflectPercentage;

	public float ReflectPercentage 
	{
		get
		{
			return reflectPercentage;
		}
		set
		{
			reflectPercentage = value;
		}
	}

	public StatusEffectReflect(): base()
	{		
	}	
	
	/// <summary>
	/// Group-member targeting applies this effect to the player controller rather than to each
	/// card.
	/// </summary>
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
		base.Init ();
		// For example, others 30 gives 0.3.
		reflectPercentage = others / 100f;
		if(IsEffectActive(false) && playerAssignee)
		{			
			SkillCaster.AddToTargetList(this);			
		}
	}
	
	public override int PreProcessIncomingDamage(int damageValue, GameObject dealer)
	{
		if(IsEffectActive(true))
		{
			EnemyController mob = dealer.GetComponent<EnemyController>();
			// Only dealers carrying an EnemyController are reflected at or counted as a proc.
			if(mob)
			{
				
				// For example, 0.3 of 45 is 13.5, which floors to 13.
				int reflectDamage = Mathf.FloorToInt(damageValue * reflectPercentage);
				ReflectAttack(reflectDamage, dealer);
				SkillCaster.AddToTargetProcListImmediate(this);
			}
		}
		
		// The player still takes the full hit; reflecting adds damage to the enemy without
		// reducing the player's damage.
		return damageValue;
	}	
	
	void ReflectAttack(int damageValue, GameObject target)
	{
		//This is the time delay before the first attack is made.
		float delay = 0f;
		//Set the time for each attack to happen in seconds (e.g. : 2 = Attack once every 2 seconds).
		float attackTime = 0.25f;
		// The caster's tile type, cast to int, indexes the projectile prefab array, so that array
		// must follow the enum order.
		int playerType = (int) SkillCaster.GetComponent<PlayerCard>().Type;//gets the player type reference;
		
		EvbeDor.Service.Get<SoundService>().Play("White_explosion", SoundOpt.None, "White_explosion", true, 1f, 1f, 128, delay, false);
		
		GameObject instance = Instantiate(BattlePrefabsManager.Instance._particleProjectiles[playerType], battleManager._attackPoint.transform.position, transform.rotation) as GameObject;
		
		Vector3 pos = Vector3.zero;
		Vector3 target3d = target.transform.position;
		Camera sourceCamera = null;
		Camera destinationCamera = null;
		
		// With a player assignee, the enemy position is projected to the screen through the enemy
		// camera, then back to world space through the main camera. Without one, the raw world
		// position is used.
		if(playerAssignee != null)
		{
			sourceCamera = battleManager._puzzleObject.enemyCamera;
			destinationCamera = Camera.main;
		}				
		
		if(sourceCamera == null)
		{
			pos = target3d;
		}
		else
		{
			Vector3 target2d = sourceCamera.WorldToScreenPoint (target3d);
			
			//translate it to the on screen position
			pos = destinationCamera.ScreenToWorldPoint(target2d);
		}
		
		
		HOTween.To(instance.transform, attackTime, new TweenParms().Prop("position", pos)				               
		           .Delay(delay)
		           .OnComplete(OnCompleteTweenAddExplodeParticles, new Damage(damageValue, false, SkillCaster.GetComponent<PlayerCard>().Type),instance,target));		
	}
	
	void OnCompleteTweenAddExplodeParticles(TweenEvent data)
	{
		if(data.parms!=null)
		{
			// Indexes follow the OnComplete arguments in ReflectAttack: 0 Damage, 1 projectile, 2
			// target.
			Damage damage = data.parms[0] as Damage;			
			GameObject target = data.parms[2] as GameObject;
			
			EnemyController mob = target.GetComponent<EnemyController>();
			
			mob.ReceiveDamage(damage, false, true);
			
			Destroy(data.parms[1] as GameObject);
		}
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
	
	public override void AddIconOnTray( string iconName = "" )
	{
		base.AddIconOnTray("reflect_damage");
	}
}
