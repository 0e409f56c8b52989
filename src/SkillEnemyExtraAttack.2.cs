/*
 * Enemy skill that, once its popup finishes, runs a coroutine of repeated normal attacks which
 * share one total damage multiplier, pausing a quarter second after each hit and stopping early
 * when the player's HP reaches zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyExtraAttack : SkillEnemyBase
{
	private SkillEnemyExtraAttack() { Priority = 0; NeedToInterruptPlayer = true; TriggerType = SkillTrigger.AttackSequence; DamageMultiplier = 1; ExtraAttackCount = 1; }
	public float DamageMultiplier { get; set; }
	public int ExtraAttackCount { get; set; }
	
	// Use this for initialization
	public override void Start () {
		base.Start ();
	}
	
	// Update is called once per frame
	public override void Update () {
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
	}
	
	protected override void OnPopupFinished()
	{
		StartCoroutine(DoExtraAttack());
	}
	
	private IEnumerator DoExtraAttack()
	{
		controller.IsMultiAttackActive = true;
		for (int i = 0; i < ExtraAttackCount; i++)
		{
			// Each hit gets an equal share of the total, so with Others 50 and NumberOfCast 2 the
			// total is 1.5 and each hit uses 0.75.
			controller.AttackNormal(DamageMultiplier / ExtraAttackCount);
			yield return new WaitForSeconds(0.25f);
			// On a dead player the puzzle interrupt is lifted here and the remaining hits are
			// skipped.
			if (battleManager._puzzleObject.player.GetCurrentHP() <= 0)
			{
				controller.IsMultiAttackActive = false;
				puzzle.LiftInterruptState();
				OnCastFinished();
				yield break;
			}
		}
		controller.IsMultiAttackActive = false;
		OnCastFinished();
	}
	
	public override void initWithMMobSpecialSkill(MMobSpecialSkill mobSpecialSkill)
	{
		base.initWithMMobSpecialSkill(mobSpecialSkill);
		ExtraAttackCount = NumberOfCast;
		DamageMultiplier = 1.0f + Others / 100.0f;
	}
}
