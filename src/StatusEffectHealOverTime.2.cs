/*
 * Heals a player controller by a percentage of its max HP. Init forces at least one turn and heals
 * at once when the effect is active and not endless (-1). It registers with the caster's status
 * list when more than one turn remains, and always finishes by running UpdateCounters.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectHealOverTime : StatusEffectBase
{
    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        switch ((SkillManager.TargetType)targetType)
        {
            case SkillManager.TargetType.enumTargetTypeGroupMember:
            case SkillManager.TargetType.enumTargetTypeSinglePlayer:
                skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init()
    {
        base.Init();
        if (turnsLeft == 0)
        {
            turnsLeft = 1;
        }
        // An endless effect (TurnsLeft -1) skips the immediate heal.
        if (IsEffectActive() == true && TurnsLeft != -1)
        {
            // GetHealValue records a proc itself, and another is added right after.
            playerAssignee.ApplyHeal(GetHealValue());
            SkillCaster.AddToTargetProcListImmediate(this);
            if (turnsLeft > 1)
            {
                SkillCaster.AddStatusEffectToList(this);
            }
        }
        UpdateCounters();
    }

    public virtual int GetHealValue()
    {
        if (IsEffectActive() == true)
        {
            SkillCaster.AddToTargetProcListImmediate(this);
            return HealValue();
        }

        return 0;

    }

    int HealValue()
    {
        if (playerAssignee)
        {
            // Truncated toward zero, e.g. 10 percent of 1850 max HP gives 185.
            return (int)((hpPercentage / 100f) * playerAssignee.GetMaxHP());
        }

        return 0;
    }

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }

    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray("icon_recover_HP");
    }

}
