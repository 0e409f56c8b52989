/*
 * Stops a hit from killing the player by cutting its damage to leave exactly 1 HP, but only while
 * the player's HP percentage before the hit is above hpPercentage.
 */
using UnityEngine;

public class StatusEffectPreventDeath : StatusEffectBase {
    public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        switch ((SkillManager.TargetType)skillSubGroup.TargetTypeId) {
            case SkillManager.TargetType.enumTargetTypeGroupMember:
            case SkillManager.TargetType.enumTargetTypeSinglePlayer:
                skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init() {
        base.Init();
        // Registered as a target only when active and a player is assigned.
        if (IsEffectActive(false) && playerAssignee) {
            SkillCaster.AddToTargetList(this);
        }
    }

    public override void Update() {
    }

    public override int PreProcessIncomingDamage(int baseDamage, GameObject dealer) {
        // GetHPPercentage is scaled by 100 to compare with hpPercentage. With hpPercentage 30, a
        // player at 400 of 1000 (40) taking 500 gets damage cut to 399, leaving 1 HP; at 250 of
        // 1000 (25) the hit is not reduced. A hit leaving exactly 0 also counts as lethal.
        if (IsEffectActive(true) && playerAssignee != null && (playerAssignee.GetHPPercentage() * 100 > hpPercentage) && (playerAssignee.GetCurrentHP() - baseDamage <= 0)) {
			SkillCaster.AddToTargetProcListImmediate(this);
            baseDamage = playerAssignee.GetCurrentHP() - 1;
        }

        return baseDamage;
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
    
    public override void AddIconOnTray(string iconName = "") {
        base.AddIconOnTray("icon_1HP");
    }
}
