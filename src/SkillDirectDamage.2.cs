/*
 * Lets the player tap an enemy to hit it for a fixed 1000 damage through the caster's PlayerCard.
 * It then waits for that attack to finish before resetting the skill and sending the puzzle to its
 * CheckWin state.
 */
using UnityEngine;

public class SkillDirectDamage : SkillBase
{
	PlayerCard playerCard;
	GameObject target;
	
	public override void Start()
	{
		// Cached before base.Start so the card is ready for Update and DealDamageToTarget.
		playerCard = GetComponent<PlayerCard>();

		base.Start();
		skillData = new SkillData(100, "DealDamageToTarget",  "Direct Damage", "Deals direct damage to targetted unit. Select a unit to deal damage to");
	}
	
	public override void Update()
	{
		if (state == State.WaitingForInput)
		{
			if (Input.GetButtonDown("Fire1"))
			{
				GameObject enemyObject = puzzle.GetObjectUnderTouch();
				if(enemyObject == null){
					return;
				}
				
				// Check if its enemy
				EnemyController enemy = enemyObject.GetComponent<EnemyController>();
				// Taps on objects without an EnemyController are ignored and the skill keeps
				// waiting.
				if(enemy == null)
				{
					return;
				}
				
				//After getting the touch location, deal damage
				target = enemyObject;
				state = State.Animation;
				DealDamageToTarget(target);
			}
		}

		else if (state == State.Animation)
		{
			// Polled each frame; once the card's attack ends, only the base reset runs and the
			// puzzle moves on to checking for a win.
			if (!playerCard.IsAttacking())
			{
				base.ResetSkill();
				puzzle.NextState = PuzzleMain.PuzzleState.CheckWin;
			}		
			
		}
		
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();		
	}
	
	/// <summary>
	/// Deals direct damage to target
	/// </summary>
	/// <param name='target'>
	/// Target to deal damage to
	/// </param>
	private void DealDamageToTarget(GameObject target)
	{
		// The damage amount is fixed here and not read from skillData.
		playerCard.AttackNormal(1000, target);
		state = State.Animation;
	}
	
	protected override void ApplySkill()
	{
		
	}
}
