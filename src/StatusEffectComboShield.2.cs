/*
 * Enemy status effect that, while active, cuts every incoming hit to 1 damage until more gem
 * matches than the mob skill's NumberOfCast have been counted. CheckMatchedGems adds one per match
 * and UpdateCounters clears the count, so the requirement must be met between two counter updates.
 * The effect shows a red shield icon labelled with the required count, and on detach it clears the
 * caster's reference so the casting skill sees the shield is gone.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectComboShield : StatusEffectBase
{
	private int _shieldComboDone;
	private int _shieldComboRequired;
	
	private SkillEnemyComboShield _skillEnemyCaster;
	
	public SkillEnemyComboShield SkillEnemyCaster { get { return _skillEnemyCaster; } set { _skillEnemyCaster = value; } }

	public StatusEffectComboShield()
	{
	}
	
	public override void Init()
	{
	}
	
	public void InitWithMobSkill(MMobSpecialSkill skillInfo)
	{
		TurnsLeft = -1;
		skillChancePercentage = 100;
		_shieldComboRequired = skillInfo.NumberOfCast;
		AddIconOnTray(string.Empty);
	}

	public override void Update()
	{
		base.Update();
	}

	public override int PreProcessIncomingDamageTest(int baseDamage, Tile.TileType sourceType)
	{
		if (!IsEffectActive(true)) return base.PreProcessIncomingDamageTest(baseDamage, sourceType);
		// The comparison is strict: with a requirement of 3, three matches still leave hits at 1
		// and the fourth lets full damage through.
		if (_shieldComboDone > _shieldComboRequired)
			return baseDamage;
		else
			return 1;
	}

	public override int PreProcessIncomingDamage(int baseDamage, Tile.TileType sourceType)
	{
		if (!IsEffectActive(true)) return base.PreProcessIncomingDamage(baseDamage, sourceType);
		// Same rule as the test variant, so damage previews match the damage actually taken.
		if (_shieldComboDone > _shieldComboRequired)
			return baseDamage;
		else
			return 1;
	}

	public override void UpdateCounters()
	{
		_shieldComboDone = 0;
	}
	
	public override void AddIconOnTray(string iconName)
	{
		// The icon comes from a fixed resource path rather than from iconName.
		statusIcon = Instantiate(Resources.Load("Puzzle/StatusIconColorShield")) as GameObject;
		
		if (statusIcon == null)
		{
			D.Log("icon not found");
			return;
		}
		
		StatusEffectsIconTray[] statusEffectIconTrayArray = GetComponentsInChildren<StatusEffectsIconTray>(true);
		
		// The loop breaks after the first tray, so at most one tray gets the icon.
		foreach (StatusEffectsIconTray statusTray in statusEffectIconTrayArray)
		{
			statusTray.AddToTray(statusIcon);
		    
			// only the first tray found gets the icon
		    break;
		}
			
		turnsLabel = statusIcon.GetComponentInChildren<UILabel>();
		if (turnsLabel) turnsLabel.text = _shieldComboRequired.ToString();
		
		// color shield to red until all combos has been met
		UISprite[] uisprites = statusIcon.GetComponentsInChildren<UISprite>(true);
		foreach (UISprite uisprite in uisprites)
		    uisprite.color = Color.red;
	}
	
	public override void DetachStatusEffect()
	{
		// The caster's reference is cleared before the base detach so the casting skill can see
		// the shield has gone.
		SkillEnemyCaster.ShieldComboStatusEffect = null;
		base.DetachStatusEffect();
	}

	public override void CheckMatchedGems(KeyValuePair<Tile.TileType, int> matchedGem)
	{
		if (!IsEffectActive(false)) return;

		// Only counted while active, so matches made while the effect is inactive do not count
		// toward opening the shield.
		_shieldComboDone++;
	}
}
