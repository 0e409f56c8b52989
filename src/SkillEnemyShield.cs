/*
 * Enemy skill that gives the enemy a shield status effect of a chosen tile type after its popup.
 * initWithMMobSpecialSkill stores that type, and ApplyShield passes it on when it adds the effect
 * component and links it to this caster. The action counter is then reset and the cast ends.
 * CanUseSkill is true only while no shield effect is referenced, and no code in this class clears
 * that reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyShield : SkillEnemyBase 
{
	private StatusEffectShield _shieldStatusEffect;
	Tile.TileType shieldType;
	
	private SkillEnemyShield()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
		DamageMultiplier = 1.0f;
	}
	
	public StatusEffectShield 		ShieldStatusEffect{
		get {
			return _shieldStatusEffect;
		}
		set {
			_shieldStatusEffect = value;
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
	
	public float DamageMultiplier { get; set; }
	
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
		if(ShieldStatusEffect == null)
		{
			ShieldStatusEffect = this.gameObject.AddComponent<StatusEffectShield>();
			ShieldStatusEffect.InitWithMobSkill(this._mobSpecialSkill, this.shieldType);
			ShieldStatusEffect.SkillEnemyCaster = this;
			ShieldStatusEffect.SkillCaster = this;
		}
		
		this.gameObject.GetComponent<EnemyController>().ResetUnitActionCounter();
		this.OnCastFinished();
		
		yield return null;
	}
	
	public override bool CanUseSkill()
	{	
		if(ShieldStatusEffect == null)
		{
			return true;
		}
		return false;
	}
	
	public void initWithMMobSpecialSkill(MMobSpecialSkill mmobSpecialSkill, Tile.TileType shieldEffectType)
	{
		base.initWithMMobSpecialSkill(mmobSpecialSkill);
		// Others is read as a percentage bonus, so Others 20 gives 1.2.
		DamageMultiplier = 1f + (this.Others / 100f);
		shieldType = shieldEffectType;
	}
}
