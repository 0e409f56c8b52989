/*
 * Enemy heal skill that is usable only once the enemy's HP has fallen to a threshold; when cast it
 * plays a sound, restores a percentage of actual max HP capped at that max, finishes the cast and
 * resets the enemy's action counter.
 */
using System.Collections;
using UnityEngine;
using EvbeDor;

public class SkillEnemyHeal : SkillEnemyBase
{
	private SkillEnemyHeal() { Priority = 0; NeedToInterruptPlayer = true; TriggerType = SkillTrigger.AttackSequence; }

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
		StartCoroutine(DoHeal());
	}
	
	private IEnumerator DoHeal()
	{
		Service.Get<SoundService>().Play("SFX023_Heals");
		EnemyController enemyController = gameObject.GetComponent<EnemyController>();
		// The heal rounds up, so max HP 333 with Others 10 adds 34.
		enemyController._HP += Mathf.CeilToInt((float)enemyController.GetActualMaxHP() * (float)Others / 100.0f);
		if (enemyController._HP > enemyController.GetActualMaxHP())
		{
			enemyController._HP = enemyController.GetActualMaxHP();
		}
		OnCastFinished();
		enemyController.ResetUnitActionCounter();
		yield return null;
	}
	
	public override bool CanUseSkill()
	{
		EnemyController enemyController = gameObject.GetComponent<EnemyController>();
		// NumberOfCast acts as an HP percent threshold: with 30, the skill is allowed once
		// HPPercent() times 100 is 30 or lower.
		if (NumberOfCast >= enemyController.HPPercent() * 100.0f)
		{
			return true;
		}
		return false;
	}
}
