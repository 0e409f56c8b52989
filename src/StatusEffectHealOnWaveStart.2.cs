/*
 * Supplies a heal amount for a player controller. The effect attaches only for the group-member
 * target type and does no per-frame work. When active, GetHealValue records a proc and returns
 * hpPercentage of the assignee's max HP. It returns 0 when the effect is inactive, and HealValue
 * gives 0 when there is no player assignee.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectHealOnWaveStart : StatusEffectBase
{
    
    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        switch ((SkillManager.TargetType)targetType)
        { 
            case SkillManager.TargetType.enumTargetTypeGroupMember:
                skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init()
    {
        base.Init();
    }

    public override void Update()
    {

    }

    /// <summary>
    /// Each call on an active effect records another proc, so callers should call it once per heal.
    /// </summary>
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
            // Truncated toward zero, e.g. 15 percent of 2000 max HP gives 300.
            return (int)((hpPercentage / 100f) * playerAssignee.GetMaxHP());
        }

        return 0;
    }

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
    }
}
