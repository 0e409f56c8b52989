/*
 * Boosts the attack, defense, HP and recovery modifiers of a card, or of an enemy, by configured
 * percentages, gated by the card's element or class and by the player's HP ratio. Init destroys
 * the component when the card does not match the target; otherwise it applies the boost and extra
 * max HP, or parks the effect on the status list. UpdateCounters reapplies the modifiers while the
 * HP test holds, and DetachStatusEffect takes back the HP that increaseHP added.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectIncreaseStats : StatusEffectBase {

	private bool hpIncreased = false;
	
	public StatusEffectIncreaseStats()
	{
	}
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;
		
		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();

		if (!IsModified())
		{
			// Unity's Destroy takes effect later in the frame, so the return is what stops the
			// rest of Init from running.
			Destroy(this);
			return;
		}

		if (IsEffectActive(true) && isHPConditionMet()) 
		{
			SkillCaster.AddToTargetList(this);
			modifyAttributes();
			// HP is raised only on this first application; UpdateCounters reapplies the modifiers
			// but never the HP.
			increaseHP();
		} 
		else if(IsEffectActive(false)) 
		{
			SkillCaster.AddStatusEffectToList(this);
		}

		toPlayEffectForProc = true;
	}

	public override void UpdateCounters ()
	{
		base.UpdateCounters ();

		if (IsEffectActive (true) && isHPConditionMet())
		{
			modifyAttributes ();

			// A proc is recorded only for chance-based skills or when both HP bounds are set, so a
			// fixed, unconditional boost is reapplied silently.
			if(skillChancePercentage != 100 || (skillSubGroup.WhenHPMoreThan!= 0 && skillSubGroup.WhenHPLessThan!= 0) )
			{
				SkillCaster.AddToTargetProcList(this);
			}
		}
	}

	protected void modifyAttributes()
	{
		if (playerCardAssignee != null)
		{
			// Percentages become fractions added on top of the current modifier, so an
			// attackPercentage of 20 adds 0.2, and each call adds again rather than setting a
			// value.
			playerCardAssignee.APModifier += attackPercentage / 100.0f;
			playerCardAssignee.DefenseModifier += defensePercentage / 100.0f;
			playerCardAssignee.HPModifier += hpPercentage / 100.0f;
			playerCardAssignee.RPModifier += recoveryPercentage / 100.0f;
		}

		// Enemies receive no recovery change.
		if (enemyAssignee != null)
		{
			enemyAssignee.APModifier += attackPercentage / 100.0f;
			enemyAssignee.DefenseModifier += defensePercentage / 100.0f;
			enemyAssignee.HPModifier += hpPercentage / 100.0f;
		}
	}

	protected void increaseHP()
	{
		if(playerCardAssignee != null && hpPercentage != 0)
		{
			// The amount is rounded up: 15 percent of a base HP of 1230 is 184.5, so 185 is added
			// to both current and max HP.
			battleManager.GetPlayer().ChangeCurrentAndMaxHP( Mathf.CeilToInt(hpPercentage / 100.0f * playerCardAssignee._baseHP));
			hpIncreased = true;
		}
	}

	public override void DetachStatusEffect ()
	{
		if(hpIncreased && playerCardAssignee != null && hpPercentage != 0)
		{
			// This subtracts the same rounded amount as increaseHP, so the two cancel only while
			// hpPercentage and _baseHP stay unchanged.
			battleManager.GetPlayer().ChangeCurrentAndMaxHP( -Mathf.CeilToInt(hpPercentage / 100.0f * playerCardAssignee._baseHP));
		}

		base.DetachStatusEffect ();
	}

	bool IsModified()
	{
		SkillManager.TargetEffectType targetEffectType = (SkillManager.TargetEffectType) skillSubGroup.AffectTargetId;
		
		// An effect assigned to an enemy, or to nothing, is never treated as modified, so Init
		// destroys it.
		if(playerCardAssignee == null)
		{
			return false;
		}
		
		bool isModified = false;
		
		switch(targetEffectType)
		{
		case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
			if(playerCardAssignee._type == Tile.TileType.kGreen)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
			if(playerCardAssignee._type == Tile.TileType.kRed)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
			if(playerCardAssignee._type == Tile.TileType.kBlue)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
			if(playerCardAssignee._type == Tile.TileType.kPurple)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
			if(playerCardAssignee._type == Tile.TileType.kYellow)
			{
				isModified = true;
			}
			break;
		// The class cases compare the card's class, mapped through ConvertClassTypeToTargetType,
		// with the case's own value.
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeI:
			if(ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeI)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeII:
			if(ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeII)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeIII:
			if(ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeIII)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeIV:
			if(ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeIV)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeV:
			if(ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeV)
			{
				isModified = true;
			}
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeVI:
			if(ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeVI)
			{
				isModified = true;
			}
			break;
		// All-elements and any other target fall through to true.
		default:
			isModified = true;
			break;
		}
		
		return isModified;
	}


	public override int GetExtraHP(PlayerCard playerCard)
	{
		if(playerCard)
		{
			// The result is floored: a BaseHP of 1000 with an HPModifier of 0.25 gives 250, and a
			// BaseHP of 999 gives 249.
			return Mathf.FloorToInt(playerCard.BaseHP * playerCard.HPModifier);
		}
		else
		{
			return 0;
		}
	}
	
	protected override void InitValidationLists()
	{
		// Unlike the other effects, this list also allows the six class targets.
		StatusEffectBase.listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>(); 
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeI);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeII);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeIII);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeIV);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeV);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeVI);
	}

	private SkillManager.TargetEffectType ConvertClassTypeToTargetType(Unit.enumClassType classType)
	{
		// Class values are shifted by 9 into the target-effect enum, so a class value of 2 becomes
		// 11, and the Type cases in IsModified only match if that shift lines up the two enums.
		return (SkillManager.TargetEffectType) ((int)classType + 9); 
	}

	bool isHPConditionMet()
	{
		int conditionMoreThan 	= skillSubGroup.WhenHPMoreThan;
		int conditionLessThan 	= skillSubGroup.WhenHPLessThan;
		// This gives the HP ratio as a percent, so 600 of 1000 gives 60.
		float currentHpRatio 	= (float)battleManager.GetPlayer().GetCurrentHP() / (float)battleManager.GetPlayer().GetMaxHP() * 100f;
		
		// WhenHPMoreThan wins when both bounds are set, and WhenHPLessThan is then ignored; both
		// tests are strict, so a ratio of 60 against a bound of 60 fails.
		if(conditionMoreThan != 0)
		{
			if(currentHpRatio > conditionMoreThan)
			{
				return true;
			}
			else
				return false;
		}
		else if(conditionLessThan != 0)
		{
			if(currentHpRatio < conditionLessThan)
			{
				return true;
			}
			
			return false;
		}
		
		// With both bounds at zero the condition always holds.
		return true;
	}

	public override void AddIconOnTray (string iconName = "")
	{
		base.AddIconOnTray ("attack_up");
	}
}
