/*
 * Enemy skill that heals the enemy by a percentage of its actual max HP after the popup, playing a
 * heal sound. It then ends the cast and resets the action counter. CanUseSkill fires when HP
 * percent times 100 is at or below NumberOfCast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyHeal : SkillEnemyBase 
{	
	private SkillEnemyHeal()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
	}
	
	// Use this for initialization
	public override void Start () {
		base.Start();	
	}
	
	// Update is called once per frame
	public override void Update () {
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
	}

	protected override void OnPopupFinished ()
	{
		base.StartCoroutine(DoHeal());
	}
	
	private IEnumerator DoHeal()
	{
		EvbeDor.Service.Get<SoundService>().Play("SFX023_Heals", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
		EnemyController ec = this.gameObject.GetComponent<EnemyController>();
		// Others is the heal percent, rounded up. Max HP 1000 and Others 15 add 150, and the next
		// check caps HP at the max.
		ec._HP += Mathf.CeilToInt((float)ec.GetActualMaxHP() * this.Others/100f);
		if ( ec._HP > ec.GetActualMaxHP())
		{
			ec._HP = ec.GetActualMaxHP();
		}
		this.OnCastFinished();
		ec.ResetUnitActionCounter();
		yield return null;
	}
	
	public override bool CanUseSkill()
	{	
		EnemyController enemyController = this.gameObject.GetComponent<EnemyController>();
		if(this.NumberOfCast >= enemyController.HPPercent() * 100f)
		{
			return true;
		}
		return false;
	}
}
