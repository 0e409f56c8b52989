/*
 * Enemy skill that, once its popup has finished, puts a combo-shield status effect on the enemy's
 * own GameObject and ends the cast. ApplyShield adds the effect component, initializes it from the
 * mob skill data and links it back to this caster. It then resets the EnemyController action
 * counter and calls OnCastFinished. CanUseSkill is true only while no effect is referenced, and
 * ComboRequired is copied from NumberOfCast on init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyComboShield : SkillEnemyBase 
{
	private StatusEffectComboShield _shieldComboStatusEffect;
	Tile.TileType shieldType;
	
	private SkillEnemyComboShield()
	{
		this.Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
	}
	
	public StatusEffectComboShield 		ShieldComboStatusEffect{
		get {
			return _shieldComboStatusEffect;
		}
		set {
			_shieldComboStatusEffect = value;
		}
	}
	
	public Tile.TileType ShieldType {
		get {
			return shieldType;
		}
		set {
			shieldType = value;
		}
	}

	public int ComboRequired{ get; set; }
	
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
		base.StartCoroutine(ApplyShield());
	}
	
	private IEnumerator ApplyShield()
	{
		// The guard keeps a repeat run from adding a second component; nothing in this class sets
		// the field back to null.
		if(ShieldComboStatusEffect == null)
		{
			ShieldComboStatusEffect = this.gameObject.AddComponent<StatusEffectComboShield>();
			ShieldComboStatusEffect.InitWithMobSkill(_mobSpecialSkill);
			ShieldComboStatusEffect.SkillEnemyCaster = this;
			ShieldComboStatusEffect.SkillCaster = this;
		}
		
		this.gameObject.GetComponent<EnemyController>().ResetUnitActionCounter();
		this.OnCastFinished();
		
		yield return null;
	}
	
	public override bool CanUseSkill()
	{	
		if(ShieldComboStatusEffect == null)
		{
			return true;
		}
		return false;
	}
	
	public override void initWithMMobSpecialSkill(MMobSpecialSkill mmobSpecialSkill)
	{
		base.initWithMMobSpecialSkill(mmobSpecialSkill);
		ComboRequired = this.NumberOfCast;
	}
}
