/*
 * Delays enemy attacks by adding the subgroup's Turn value to each target's TurnsBeforeAttack. It
 * marks the enemy Dirty and WithScale, and reports a counter change of 0 on init and on every
 * counter update. Only all-enemies targeting applies it.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectDelayTurns : StatusEffectBase
{
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType effectTarget = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
		switch (effectTarget)
		{
		case SkillManager.TargetType.enumTargetTypeAllEnemies:
			skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
			break;
		default:
			break;
		}
	}

    public override void Init()
	{
		base.Init();
	
		if (enemyAssignee == null) // this test was added because there was a crash here!
		{
			return;
		}
		
		// Example: an enemy due to attack in 2 turns with Turn 3 now attacks in 5.
		enemyAssignee.TurnsBeforeAttack += skillSubGroup.Turn;
		enemyAssignee.Dirty = true;
		enemyAssignee.WithScale = true;
		
		if (onTurnsCounterChange != null)
			onTurnsCounterChange(0);

        // Registration happens only when an enemy was assigned; the null case returns before this
        // line.
        SkillCaster.AddToTargetList(this);
	}
	
	protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }

    public override void AddIconOnTray(string iconName = "")
    {
		// just override and keep empty
    }
	
	public override void UpdateCounters()
	{
        base.UpdateCounters();
		
        // Listeners are told only after the base counters have advanced.
        if (onTurnsCounterChange != null)
			onTurnsCounterChange(0);
	}
}
