/*
 * Damages one enemy the player taps. In WaitingForInput, a press over an object with an
 * EnemyController makes it the target and starts AttackNormal with 1000 on this card. In
 * Animation, the card is polled every frame and the skill resets once it stops attacking.
 */
using UnityEngine;

public class SkillDirectDamage : SkillBase {

	PlayerCard playerCard;
	GameObject target;

	#region implemented abstract members of SkillBase
	public override void Start ()
	{
		// Fetched before base.Start so the card is set before any base setup runs.
		playerCard = GetComponent<PlayerCard>();
		base.Start ();
		skillData = new SkillData(100,"DealDamageToTarget", "Direct Damage", 
		                           "Deals direct damage to targetted unit. Select a unit to deal damage to");
	}

	public override void Update ()
	{
		if(state == State.WaitingForInput)
		{
			if(Input.GetButtonDown("Fire1"))
			{
				GameObject enemyObject = puzzle.GetObjectUnderTouch();
				if(enemyObject == null)
				    return;
				EnemyController enemy = enemyObject.GetComponent<EnemyController>();
				if(enemy == null)
					return;
				
				target = enemyObject;
				state = State.Animation;
				DealDamageToTarget(target);
			}
		}
		else if(state == State.Animation)
		{
			if(!playerCard.IsAttacking())
				ResetSkill();
		}

		base.Update ();
	}
	
	public override void StartSkill ()
	{
		base.StartSkill ();
	}

	void DealDamageToTarget(GameObject target)
	{
		playerCard.AttackNormal(1000, target);
		state = State.Animation;
	}

	protected override void ApplySkill ()
	{
	}
	#endregion
}
