/*
 * Buffs a squad member's attack, defense, HP and recovery modifiers by set percentages while its
 * turns run, as long as the squad holds one of the configured colors and an optional player HP
 * threshold holds. Init removes the component if it has no player card or no matching color.
 * Otherwise it applies the modifiers and raises the player's current and max HP at once.
 * UpdateCounters adds the modifiers again each active turn, and DetachStatusEffect takes back the
 * HP raise. The raise and its removal use the same ceiling formula on the card's base HP, so they
 * cancel only if hpPercentage and that base HP are unchanged in between.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectIncreaseStatsByColor : StatusEffectBase
{
	private bool hpRaised;

	/// <summary>
	/// Only group-member target ids attach this effect; any other target type falls through the
	/// switch and nothing is applied.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeGroupMember:
				skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
				break;
		}
	}

	public override void Init()
	{
		base.Init();

		// Destroy on a component only takes effect at the end of the frame, so the return is what
		// stops the rest of Init from running.
		if (playerCardAssignee == null)
		{
			Destroy(this);
			return;
		}


		if (!battleManager.IsSquadContainsSelectedColor(colorsToActivate))
		{
			Destroy(this);
			return;
		}

		// When the effect is active and the HP condition holds, the card is listed as a target and
		// gets its modifiers and the one-time HP raise; otherwise, if IsEffectActive(false) is
		// true, it only joins the status-effect list.
		if (IsEffectActive() && isHPConditionMet())
		{
			SkillCaster.AddToTargetList(this);
			modifyAttributes();
			increaseHP();
		}
		else if (IsEffectActive(false))
		{
			// Add stat buff to the list for immediate update
			SkillCaster.AddStatusEffectToList(this);
		}

		toPlayEffectForProc = true;
	}

	public override void UpdateCounters()
	{
		base.UpdateCounters();

		if (IsEffectActive())
		{
			if (isHPConditionMet() == false)
			{
				return;
			}

			// Each call adds the percentages again with +=; for example, attackPercentage 20 adds
			// another 0.2 to APModifier on every active turn that passes the HP check.
			modifyAttributes();

			if (skillChancePercentage != 100 || skillSubGroup.WhenHPMoreThan != 0 && skillSubGroup.WhenHPLessThan != 0)
			{
				SkillCaster.AddToTargetProcList(this);
			}
		}
	}

	/// <summary>
	/// Percentages become fractions added to the assignee's modifiers: attackPercentage 25 adds
	/// 0.25 to APModifier. Enemies get no recovery change.
	/// </summary>
	protected void modifyAttributes()
	{

		if (playerCardAssignee != null)
		{
			playerCardAssignee.APModifier += attackPercentage / 100f;
			playerCardAssignee.DefenseModifier += defensePercentage / 100f;
			playerCardAssignee.HPModifier += hpPercentage / 100f;
			playerCardAssignee.RPModifier += recoveryPercentage / 100f;
		}

		if (enemyAssignee != null)
		{
			enemyAssignee.APModifier += attackPercentage / 100f;
			enemyAssignee.DefenseModifier += defensePercentage / 100f;
			enemyAssignee.HPModifier += hpPercentage / 100f;
		}
	}

	/// <summary>
	/// Example: hpPercentage 10 and a card base HP of 455 give CeilToInt(45.5) = 46, added to both
	/// the player's current and max HP. The change goes to the shared player, not to the card.
	/// </summary>
	protected void increaseHP()
	{
		if (playerCardAssignee != null)
		{
			hpRaised = true;
			if (hpPercentage != 0)
				battleManager.GetPlayer().ChangeCurrentAndMaxHP(Mathf.CeilToInt((hpPercentage / 100f) * playerCardAssignee._baseHP));
		}
	}

	/// <summary>
	/// Subtracts the same ceiling amount that increaseHP added, before the base detach runs.
	/// </summary>
	public override void DetachStatusEffect()
	{
		if (playerCardAssignee != null && hpRaised)
		{
			if (hpPercentage != 0)
				battleManager.GetPlayer().ChangeCurrentAndMaxHP(-Mathf.CeilToInt((hpPercentage / 100f) * playerCardAssignee._baseHP));
		}

		base.DetachStatusEffect();
	}

	/// <summary>
	/// Extra HP is base HP times the card's whole HPModifier, floored: base 300 with modifier 0.15
	/// gives 45. A null or destroyed card gives 0.
	/// </summary>
	public override int GetExtraHP(PlayerCard playerCard)
	{
		if (playerCard)
		{
			return Mathf.FloorToInt(playerCard.BaseHP * playerCard.HPModifier); 
		}

		return 0;
	}

	protected override void InitValidationLists()
	{
		listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
	}

	private SkillManager.TargetEffectType ConvertClassTypeToTargetType(Unit.enumClassType classType)
	{
		return (SkillManager.TargetEffectType)classType + 9;
	}

	/// <summary>
	/// WhenHPMoreThan wins: if both thresholds are set, only the "more than" test is used, and zero
	/// means a threshold is unset. Example: a player at 30 of 120 HP is at 25%, which passes
	/// WhenHPLessThan 30 and fails WhenHPMoreThan 50. Both comparisons are strict.
	/// </summary>
	private bool isHPConditionMet()
	{
		int hpMoreThan = skillSubGroup.WhenHPMoreThan;
		int hpLessThan = skillSubGroup.WhenHPLessThan;
		float hpPercent = (battleManager.GetPlayer().GetCurrentHP() / (float)battleManager.GetPlayer().GetMaxHP()) * 100;

		if (hpMoreThan != 0)
		{
			if (hpPercent > hpMoreThan)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else if (hpLessThan != 0)
		{
			if (hpPercent < hpLessThan)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// The argument is ignored; the tray always shows attack_up.
	/// </summary>
	public override void AddIconOnTray(string iconName = "")
	{
		base.AddIconOnTray("attack_up");
	}
}
