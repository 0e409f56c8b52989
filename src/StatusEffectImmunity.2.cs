/*
 * Cuts incoming damage on a player controller when it comes from attackers of a chosen element.
 * Init registers the effect with the caster as active or as pending. PreProcessIncomingDamage
 * lowers the damage by lessDamage percent and records a proc when the dealer matches and the
 * effect is active; otherwise it passes the damage through unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectImmunity : StatusEffectBase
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
        if (IsEffectActive() == true)
        {
            SkillCaster.AddToTargetList(this);
        }
        else if (IsEffectActive(false) == true)
        {
            SkillCaster.AddStatusEffectToList(this);
        }
    }

    public override int PreProcessIncomingDamage(int damageValue, GameObject dealer)
    {
        if (IsImmume(dealer) == true && IsEffectActive() == true)
        {
            SkillCaster.AddToTargetProcListImmediate(this);
            // Example: 250 damage with lessDamage 40 gives floor(250 * 60 / 100) = 150; lessDamage
            // 100 blocks all of it.
            return Mathf.FloorToInt((float)damageValue * (float)(100 - lessDamage) / 100.0f);
        }
        return damageValue;
    }

    bool IsImmume(GameObject dealer)
    {
        SkillManager.TargetEffectType TargetEffectType = (SkillManager.TargetEffectType)skillSubGroup.AffectTargetId;

        // A dealer without an EnemyController always counts as a match.
        EnemyController handler =  dealer.GetComponent<EnemyController>();
        if (handler == null)
            return true;

        bool immume = false;

        // The enemy's _color is cast directly to a tile type and compared with the converted
        // AffectTargetId. AllElements matches every enemy.
        Tile.TileType dealerType = (Tile.TileType)handler._color;

        if (TargetEffectType == SkillManager.TargetEffectType.enumTargetEffectTypeAllElements)
        {
            immume = true;
        }
        else
        {
            Tile.TileType targetType = GameUtility.ConvertTargetEffectTypeToTileType(TargetEffectType);
            if (targetType == dealerType)
            {
                immume = true;
            }
        }

        return immume;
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

    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray("icon_chance_reduce_damage");
    }
}
