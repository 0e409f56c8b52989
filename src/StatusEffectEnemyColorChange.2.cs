/*
 * Temporarily changes an enemy's element and adds percentage stat modifiers. Init turns the stored
 * others value into a tile type. If the effect is active it applies the change and registers a
 * target, if it is only pending it registers with the caster, and otherwise the component destroys
 * itself. Every active counter update applies the type and modifiers again, while an inactive
 * update or a detach restores the enemy's base type.
 */
using System.Collections.Generic;

using UnityEngine;

public class StatusEffectEnemyColorChange : StatusEffectBase
{
    /// <summary>
    /// The element the enemy takes while the effect is active, set once in Init from others read as
    /// a unit element.
    /// </summary>
    Tile.TileType newType;

    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        switch ((SkillManager.TargetType)targetType)
        {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
                break;
            case SkillManager.TargetType.enumTargetTypeSingleEnemy:
                // The single target is the enemy returned by GetNextProbablyAliveTarget.
                EnemyController enemyController = skillBase.BattleManager._puzzleObject.GetNextProbablyAliveTarget().gameObject.GetComponent<EnemyController>();
                skillBase.ApplyStatusEffectToEnemy(skillData, skillSubGroup, enemyController);
                break;
        }
    }

    public override void Init()
    {
        base.Init();

        newType = battleManager.ConvertUnitElementTypeToTileType((MUnit.enumUnitElement)others);

        if (IsEffectActive() == true)
        {
            SkillCaster.AddToTargetList(this);
            modifyAttributes();
        }
        else if (IsEffectActive(false) == true)
        {
            SkillCaster.AddStatusEffectToList(this);
        }
        else
        {
            Destroy(this);
            return;
        }
    }

    /// <summary>
    /// Modifiers accumulate, because each call adds the percentages to the current values. For
    /// example, attackPercentage 20 applied at Init and at two later active updates raises
    /// APModifier by 0.6 in total. revertColor restores only Type.
    /// </summary>
    public void modifyAttributes()
    {
        if (enemyAssignee)
        {
            enemyAssignee.Type = newType;
            enemyAssignee.APModifier += (attackPercentage / 100f);
            enemyAssignee.DefenseModifier += (defensePercentage / 100f);
            enemyAssignee.HPModifier += (hpPercentage / 100f);
        }
    }

    public void revertColor()
    {
        if (enemyAssignee)
        {
            enemyAssignee.Type = enemyAssignee.BaseType;
        }
    }

    /// <summary>
    /// The base type is restored before the base detach runs.
    /// </summary>
    public override void DetachStatusEffect()
    {
        revertColor();
        base.DetachStatusEffect();
    }


    public override void UpdateCounters()
    {
        base.UpdateCounters();
        if (IsEffectActive() == true)
        {
            modifyAttributes();
            // The effect goes on the proc list at each active update only when the chance is
            // anything other than 100.
            if (skillChancePercentage != 100)
            {
                SkillCaster.AddToTargetProcList(this);
            }
        }
        else
        {
            revertColor();
        }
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


    /// <summary>
    /// The icon is enemy_ plus a colour chosen from others read as a TargetEffectType. Any other
    /// value, including AllElements, returns without showing an icon.
    /// </summary>
    public override void AddIconOnTray(string iconName = "")
    {
        string icon  = "enemy_";
        switch ((SkillManager.TargetEffectType)others)
        {
            case SkillManager.TargetEffectType.enumTargetEffectTypeRed: icon += "red"; break;
            case SkillManager.TargetEffectType.enumTargetEffectTypeBlue: icon += "blue"; break;
            case SkillManager.TargetEffectType.enumTargetEffectTypeGreen: icon += "green"; break;
            case SkillManager.TargetEffectType.enumTargetEffectTypeYellow: icon += "yellow"; break;
            case SkillManager.TargetEffectType.enumTargetEffectTypePurple: icon += "purple"; break;
            default: return;
        }
        base.AddIconOnTray(icon);
    }
}
