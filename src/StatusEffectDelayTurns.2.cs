/*
 * Delays enemy attacks. Applied to all enemies, Init adds the sub group's Turn value to each
 * enemy's TurnsBeforeAttack, marks the enemy for redraw and registers with the caster. The
 * turns-counter callback is fired with 0 after init and after every counter update, and no tray
 * icon is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectDelayTurns : StatusEffectBase
{
    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        switch ((SkillManager.TargetType)targetType)
        {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init()
    {
        base.Init();

        // base.Init runs first; without an enemy assignee nothing is delayed or registered.
        if (enemyAssignee == null)
            return;

        // Adds to the current wait rather than replacing it, e.g. an enemy 2 turns from attacking,
        // hit with Turn 3, now waits 5.
        enemyAssignee.TurnsBeforeAttack += skillSubGroup.Turn;
        enemyAssignee.Dirty = true;
        enemyAssignee.WithScale = true;

	    if (onTurnsCounterChange != null)
        	onTurnsCounterChange(0);

        SkillCaster.AddToTargetList(this);
    }

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }


    /// <summary>
    /// Left empty so this effect shows no icon.
    /// </summary>
    public override void AddIconOnTray(string iconName = "")
    {
    }

    public override void UpdateCounters()
    {
        base.UpdateCounters();
		    if (onTurnsCounterChange != null)
        		onTurnsCounterChange(0);
    }


}
