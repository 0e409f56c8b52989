/*
 * Queues the damage of each hit taken while active and, half a second after each hit, heals the
 * player by the oldest queued amount times m_factor.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

public class StatusEffectOnHitRecoverHP : StatusEffectBase {
    /// <summary>
    /// Used first in, first out: each coroutine consumes the front entry, so heals follow the order
    /// of the hits.
    /// </summary>
    public List<int> m_damageTaken = new List<int>();
    /// <summary>
    /// With 1.0 the heal equals the damage taken; a 120 damage hit later heals 120, truncated to an
    /// int.
    /// </summary>
    private float m_factor = 1.0f;

    public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        switch ((SkillManager.TargetType)skillSubGroup.TargetTypeId) {
            case SkillManager.TargetType.enumTargetTypeGroupMember:
                skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init() {
        base.Init();
    }

    public override void Update() {
    }

    public override int PreProcessIncomingDamage(int baseDamage, GameObject dealer) {
        if (IsEffectActive(true)) {
            D.Log(string.Format("OnHitRecoverHP: appending {0} damage to damage list", baseDamage), false);
            m_damageTaken.Add(baseDamage);
            
            StartCoroutine("RecoverHP");
        }

        // The hit lands in full; the heal only follows afterward.
        return baseDamage;
    }

    private IEnumerator RecoverHP() {
        yield return new WaitForSeconds(0.5f);
        // If the player is at 0 HP when the delay ends, the entry stays queued and the next
        // coroutine to run heals it instead.
        if(m_damageTaken.Count == 0 || playerAssignee.GetCurrentHP() <= 0) {
            yield break;
        }

        int recoverHP = (int)(m_damageTaken[0] * m_factor);
        playerAssignee.ApplyHeal(recoverHP);
        m_damageTaken.RemoveAt(0);

        yield return null;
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
