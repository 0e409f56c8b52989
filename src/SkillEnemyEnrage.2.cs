/*
 * Enemy skill that adds an enrage status effect to its own unit once its health falls far enough,
 * following the same popup-then-apply flow as the other enemy skills.
 */
using UnityEngine;
using System.Collections;

public class SkillEnemyEnrage : SkillEnemyBase
{	
	private SkillEnemyEnrage()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.CurrentHP;
		EnrageStatusEffect = null;
	}

	public StatusEffectEnrage EnrageStatusEffect { get; set; }
		
	public Tile.TileType ShieldType { get; set; }
		
	public override void Start()
	{
		base.Start();
	}
		
	public override void Update()
	{
		base.Update();			
	}

	protected override void OnPopupFinished()
	{
		StartCoroutine(ApplyEnrage());
	}

	public override void StartSkill()
	{
		base.StartSkill();		
	}
	
	private IEnumerator ApplyEnrage()
	{
		if (EnrageStatusEffect == null)
		{
			EnrageStatusEffect = gameObject.AddComponent<StatusEffectEnrage>();
			EnrageStatusEffect.InitWithMobSkill(_mobSpecialSkill);
			EnrageStatusEffect.SkillEnemyCaster = this;
		}
		
		gameObject.GetComponent<EnemyController>().ResetUnitActionCounter();

		OnCastFinished();
		
		yield return null;
		
	}
	
	public override bool CanUseSkill()
	{
		EnemyController ec = gameObject.GetComponent<EnemyController>();
		// NumberOfCast acts as an HP threshold in percent: if HPPercent returns 0.25, the product
		// is 25, so a NumberOfCast of 30 allows the cast; while the effect reference is set, the
		// cast is refused.
		if (EnrageStatusEffect == null && NumberOfCast >= ec.HPPercent() * 100.0f)
		{
			return true;
		}
		return false;
	}
}
