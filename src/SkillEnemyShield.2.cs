/*
 * Enemy skill that attaches a StatusEffectShield component to its own enemy when cast, built from
 * the mob skill data and the tile type given at initialisation. The ShieldStatusEffect reference
 * is the link between the two: the skill is usable only while it is null, so clearing it lets the
 * skill be cast again. The two-argument initWithMMobSpecialSkill sets the shield type that the
 * shield is built with.
 */
using System.Collections;
using UnityEngine;

public class SkillEnemyShield : SkillEnemyBase
{
	private StatusEffectShield _shieldStatusEffect;
	private Tile.TileType shieldType;
	
	private SkillEnemyShield() { Priority = 0; NeedToInterruptPlayer = true; TriggerType = SkillTrigger.AttackSequence; DamageMultiplier = 1; }
	public StatusEffectShield ShieldStatusEffect { get { return _shieldStatusEffect; } set { _shieldStatusEffect = value; } }
	public Tile.TileType ShieldType { get { return shieldType; } set { shieldType = value; } }
	public float DamageMultiplier { get; set; }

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
		StartCoroutine(ApplyShield());
	}
	
	private IEnumerator ApplyShield()
	{
		// A cast while a shield already exists adds no component but still resets the action
		// counter and finishes the cast.
		if (ShieldStatusEffect == null)
		{
			ShieldStatusEffect = gameObject.AddComponent<StatusEffectShield>();
			ShieldStatusEffect.InitWithMobSkill(_mobSpecialSkill, shieldType);
			ShieldStatusEffect.SkillEnemyCaster = this;
		}
		gameObject.GetComponent<EnemyController>().ResetUnitActionCounter();
		OnCastFinished();
		yield return null;
	}
	
	public override bool CanUseSkill()
	{
		if (ShieldStatusEffect == null)
		{
			return true;
		}
		return false;
	}
	
	public void initWithMMobSpecialSkill(MMobSpecialSkill mmobSpecialSkill, Tile.TileType shieldEffectType)
	{
		base.initWithMMobSpecialSkill(mmobSpecialSkill);
		// Others is a percent bonus, so 25 gives a multiplier of 1.25.
		DamageMultiplier = 1.0f + Others / 100.0f;
		shieldType = shieldEffectType;
	}
}
