/*
 * Enemy skill that puts a combo shield status effect on its own unit. After the base popup,
 * OnPopupFinished adds and initialises a StatusEffectComboShield once and links it back to this
 * skill. It then resets the enemy's action counter and ends the cast. CanUseSkill allows a cast
 * only while no shield component is held.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillEnemyComboShield : SkillEnemyBase
{
	private StatusEffectComboShield _shieldComboStatusEffect = null;
	
	private Tile.TileType shieldType = Tile.TileType.kEmpty;
	
	private SkillEnemyComboShield()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
	}
	
	public StatusEffectComboShield ShieldComboStatusEffect
	{
		get { return _shieldComboStatusEffect; }
		set { _shieldComboStatusEffect = value; }
	}
	
	public Tile.TileType ShieldType
	{
		get { return shieldType; }
		set { shieldType = value; }
	}
	
	public int ComboRequired { get; set; }

	public override void Start()
	{
		base.Start();
	}
		
	public override void Update()
	{
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
	}

	protected override void OnPopupFinished()
	{
		StartCoroutine(ApplyShield());
	}

	private IEnumerator ApplyShield()
	{
		if (ShieldComboStatusEffect == null)
		{
			// Created only once; while this reference is set, CanUseSkill returns false.
			ShieldComboStatusEffect = gameObject.AddComponent<StatusEffectComboShield>();
			ShieldComboStatusEffect.InitWithMobSkill(_mobSpecialSkill);
			ShieldComboStatusEffect.SkillEnemyCaster = this;
		}
		
		gameObject.GetComponent<EnemyController>().ResetUnitActionCounter();

		OnCastFinished();
		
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
		// NumberOfCast from the master data is reused as the combo count the shield needs.
		ComboRequired = NumberOfCast;		// Combo required is defined by Number of Cast
	}
}
