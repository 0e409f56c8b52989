/*
 * Enemy skill that, after its popup, makes the enemy attack ExtraAttackCount times in a row with
 * the multi-attack flag set. It waits 0.25 s between hits and stops once the player's HP reaches
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyExtraAttack : SkillEnemyBase 
{
	private SkillEnemyExtraAttack()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
		DamageMultiplier = 1.0f;
		ExtraAttackCount = 1;
	}
	
	public float DamageMultiplier { get; set; }
	public int ExtraAttackCount { get; set; }
	
	// Use this for initialization
	public override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	public override void Update () 
	{
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
	}

	protected override void OnPopupFinished ()
	{
		base.StartCoroutine(DoExtraAttack());
	}
	
	private IEnumerator DoExtraAttack()
	{
		this.controller.IsMultiAttackActive = true;
		for (int i = 0; i < this.ExtraAttackCount; i++)
		{
			// The total multiplier is split across the hits. Others 50 gives 1.5, and with 3 hits
			// each hit uses 0.5. An ExtraAttackCount of 0 skips the loop entirely.
			this.controller.AttackNormal(this.DamageMultiplier / this.ExtraAttackCount);
			yield return new WaitForSeconds(0.25f);
			
			if(battleManager._puzzleObject.player.GetCurrentHP() <= 0)
			{
				this.controller.IsMultiAttackActive = false;
				this.OnCastFinished();
				yield break;
			}
		}
		this.controller.IsMultiAttackActive = false;
		this.OnCastFinished();
	}
	
	public override void initWithMMobSpecialSkill(MMobSpecialSkill mobSpecialSkill)
	{		
		base.initWithMMobSpecialSkill(mobSpecialSkill);
		// NumberOfCast sets the hit count and Others sets the percent bonus on the total damage.
		ExtraAttackCount = this.NumberOfCast;
		DamageMultiplier = 1f + (this.Others / 100f);
	}
}
