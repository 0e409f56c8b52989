/*
 * Gives an enemy a shield against one tile colour. Each hit of that colour is cut to 1 damage and
 * uses one charge, and at zero charges the shield detaches and clears its reference on the
 * SkillEnemyShield caster. Set-up runs through InitWithMobSkill, which takes charges from
 * NumberOfCast and builds a tinted tray icon whose label shows the charges left.
 * PreProcessIncomingDamageTest gives the same result without using a charge.
 */
using UnityEngine;

public class StatusEffectShield : StatusEffectIncreaseStats
{	
	public Tile.TileType ShieldColor;
	public int ShieldAmount;
	public int AttackBoost;

	private SkillEnemyShield _skillEnemyCaster;
	public SkillEnemyShield SkillEnemyCaster
	{
		get { return _skillEnemyCaster; }
		set { _skillEnemyCaster = value; }
	}

	public int CurrentShieldLeft;
	
	public StatusEffectShield():base()
	{
		
	}
	
	/// <summary>
	/// Empty, so the base set-up does not run; InitWithMobSkill does it instead.
	/// </summary>
	public override void Init()
	{
	}	
	
	public void InitWithMobSkill(MMobSpecialSkill skillInfo, Tile.TileType shieldType)
	{
		// Charges, not turns, end this shield; TurnsLeft is set to -1.
		TurnsLeft = -1;
		
		attackPercentage = skillInfo.DamageBoostOthers;
		
		skillChancePercentage = 100;
		ShieldAmount = skillInfo.NumberOfCast;
		ShieldColor = shieldType;
		CurrentShieldLeft = ShieldAmount;
		
		AddIconOnTray(string.Empty);
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	public override int PreProcessIncomingDamageTest (int baseDamage, Tile.TileType sourceType)
	{
		if(!IsEffectActive(true))
		{
			return base.PreProcessIncomingDamageTest(baseDamage, sourceType);
		}
		
		if(sourceType != ShieldColor)
		{
			return baseDamage;
		}
		
		// For example, a matching hit of 250 becomes 1.
		return 1;
	}
	
	public override int PreProcessIncomingDamage (int baseDamage, Tile.TileType sourceType)
	{
		if(!IsEffectActive(true))
		{
			return base.PreProcessIncomingDamage(baseDamage, sourceType);
		}
		
		if(sourceType != ShieldColor)
		{
			return baseDamage;	
		}
		
		// For example, with ShieldAmount 3 the third matching hit reaches 0 and detaches the
		// shield, and that hit still returns 1.
		CurrentShieldLeft--;
		if(turnsLabel)
		{
			turnsLabel.text = CurrentShieldLeft.ToString();
		}
		
		if(CurrentShieldLeft <= 0)
		{
			DetachStatusEffect();
		}
		
		return 1;
	}
	
	public override void UpdateCounters ()
	{
		if(enemyAssignee != null)
		{
			// Adds to the modifiers on every call. For example, attackPercentage 20 adds 0.2 to
			// APModifier each update.
			enemyAssignee.APModifier += attackPercentage/ 100.0f;			
			enemyAssignee.DefenseModifier += defensePercentage/ 100.0f;
			enemyAssignee.HPModifier += hpPercentage/ 100.0f;
		}		
	}
	
	public override void AddIconOnTray (string iconName)
	{
		statusIcon = Instantiate(Resources.Load("Puzzle/StatusIconColorShield")) as GameObject;
		
		if(!statusIcon)
		{
			D.Log("icon not found");	
			return;
		}		
		
		StatusEffectsIconTray[] iconTrays = GetComponentsInChildren<StatusEffectsIconTray>(true);
		
		// The break means only the first tray found receives the icon.
		foreach(StatusEffectsIconTray iconTray in iconTrays)
		{
			iconTray.AddToTray(statusIcon);
			break;
		}		
		
		turnsLabel = statusIcon.GetComponentInChildren<UILabel>();
		
		if(turnsLabel)
		{
			turnsLabel.text = CurrentShieldLeft.ToString();
		}
		
		UISprite[] colorSprites = statusIcon.GetComponentsInChildren<UISprite>(true);
		
		// Only the first sprite is tinted; a colour outside the five cases leaves it untouched.
		foreach(UISprite colorSprite in colorSprites)
		{
			switch(ShieldColor)
			{
			case Tile.TileType.kRed:
				colorSprite.color = Color.red;				
				break;
			case Tile.TileType.kBlue:
				colorSprite.color = Color.blue;
				break;
			case Tile.TileType.kGreen:
				colorSprite.color = Color.green;
				break;
			case Tile.TileType.kYellow:
				colorSprite.color = Color.yellow;
				break;
			case Tile.TileType.kPurple:
				colorSprite.color = Color.magenta;
				break;
			}
			
			break;		
		}
	}
	
	public override void DetachStatusEffect ()
	{
		// SkillEnemyCaster must be set before detaching, since it is dereferenced here.
		SkillEnemyCaster.ShieldStatusEffect = null;
		base.DetachStatusEffect ();
	}
}
