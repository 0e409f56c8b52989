/*
 * Grants a power cell on the board while its turns last, at most once per turn for each generator.
 * The per-turn flag is cleared on every counter update. A caller asks GeneratePowerCell for
 * permission and, after generating, calls MarkAsDone so that later requests that turn are refused.
 * When a saved battle resumes, PostResumeInit adds the icon again.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectPowerCellGenerator : StatusEffectBase
{
	/// <summary>
	/// Set only by MarkAsDone and cleared only at the start of UpdateCounters.
	/// </summary>
	private bool generatedPowerCellForThisTurn;

	public override void PostResumeInit()
	{
		AddIconOnTray();
	}

	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeBoard:
				skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
				break;
		}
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

	public override void Init()
	{
		base.Init();
	}

	public override void UpdateCounters()
	{
		// Cleared before the base update, so each new turn allows one generation again.
		generatedPowerCellForThisTurn = false;
		base.UpdateCounters();
	}

	/// <summary>
	/// Asks for permission to generate a power cell.
	/// The superboard system only allows one gem to be generated per turn,
	/// so multiple StatusEffectPowerCellGenerator needs coordination
	/// to generate only one.
	/// </summary>
	public bool GeneratePowerCell()
	{
		if (generatedPowerCellForThisTurn)
		{
			// Someone has already generated the power cell for this turn
			return false;
		}
		// An expired generator also refuses, even when its flag is clear.
		if (turnsLeft <= 0)
		{
			return false;
		}
		// OK, permission given
		return true;
	}

	/// <summary>
	/// GeneratePowerCell does not set the flag itself; without this call the same generator would
	/// keep granting permission for the rest of the turn.
	/// </summary>
	public void MarkAsDone()
	{
		generatedPowerCellForThisTurn = true;
	}

	public override void AddIconOnTray(string iconName = "")
	{
		base.AddIconOnTray("match3power");
	}
}
