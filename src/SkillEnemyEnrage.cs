/*
 * Enemy skill that enrages the enemy once its HP falls to a threshold. After the popup,
 * ApplyEnrage adds a single enrage status effect linked to this caster, resets the action counter
 * and ends the cast. CanUseSkill also requires that no effect is held yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyEnrage : SkillEnemyBase 
{
	private SkillEnemyEnrage()
	{
		this.Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.CurrentHP;
		EnrageStatusEffect = null;
	}
	
	public StatusEffectEnrage 		EnrageStatusEffect{ get; set; }
	public Tile.TileType ShieldType { get; set; }
	// Use this for initialization
	public override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	public override void Update () 
	{
		base.Update();
	}
	
	protected override void OnPopupFinished ()
	{
		base.StartCoroutine(ApplyEnrage());
	}
	public override void StartSkill()
	{
		base.StartSkill();
	}
	
	private IEnumerator ApplyEnrage()
	{
		if(EnrageStatusEffect == null)
		{
			EnrageStatusEffect = this.gameObject.AddComponent<StatusEffectEnrage>();
			EnrageStatusEffect.InitWithMobSkill(this._mobSpecialSkill);
			EnrageStatusEffect.SkillEnemyCaster = this;
		}
		
		this.gameObject.GetComponent<EnemyController>().ResetUnitActionCounter();
		this.OnCastFinished();
		
		yield return null;
	}
	
	public override bool CanUseSkill()
	{	
		EnemyController enemyController = this.gameObject.GetComponent<EnemyController>();
		// HPPercent is scaled by 100 and compared with NumberOfCast as the threshold. With
		// NumberOfCast 30, an HPPercent of 0.25 gives 25 and passes, while 0.5 gives 50 and fails.
		if(this.EnrageStatusEffect == null && this.NumberOfCast >= enemyController.HPPercent() * 100f)
		{
			return true;
		}
		return false;
	}
}
