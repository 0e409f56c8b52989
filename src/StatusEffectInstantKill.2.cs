/*
 * Applied to each enemy, and on a chance proc in Init it deals damage based on a threshold taken
 * from skillSubGroup.HP as a percentage. An enemy above the threshold loses that share of its max
 * HP; one at or below it takes damage equal to its current HP, after which dead enemies are
 * cleared. Nothing happens without an assigned enemy or a proc.
 */
using UnityEngine;

public class StatusEffectInstantKill : StatusEffectBase {
	private float m_healthThreshold;

	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        switch ((SkillManager.TargetType)skillSubGroup.TargetTypeId) {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init() {
        base.Init();
        if (enemyAssignee == null) {
            return;
        }

        if (IsEffectChanceProc()) {
            int currentEnemyHP = enemyAssignee._HP;
            int maxHP = enemyAssignee._baseHP;
            // Percentage to fraction, e.g. skillSubGroup.HP 25 becomes 0.25.
            m_healthThreshold = skillSubGroup.HP / 100.0f;
            float healthPercentage = currentEnemyHP / (float)maxHP;

            // With a 0.25 threshold and _baseHP 1000, an enemy at 300 (0.3) takes CeilToInt(250) =
            // 250, while one at 250 or 200 is not above the threshold and takes its full current
            // HP.
            if (healthPercentage > m_healthThreshold) {
                // The enemy is above the threshold: deal the threshold's share of its max HP as damage.
                int damageToApply = Mathf.CeilToInt(maxHP * m_healthThreshold);
                Damage damageObj = new Damage(damageToApply);
                damageObj.Type = enemyAssignee.Type;
                enemyAssignee.ReceiveDamage(damageObj, false, true);
            } else {
                // Inflict enough damage to make the enemy die immediately
                Damage damageObj = new Damage(currentEnemyHP);  // <- this line will make the enemy die or be killed
                damageObj.Type = enemyAssignee.Type;

				enemyAssignee.ReceiveDamage(damageObj, false, true); 
				// Clear dead enemies right away so the kill takes effect immediately.
				battleManager._puzzleObject.ClearDeadAfterSkillCast();
			}

			// Listed as a target only when the chance procs.
			SkillCaster.AddToTargetList(this);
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
    
    public override void AddIconOnTray(string iconName = "") {
        base.AddIconOnTray("icon_instant_kill");
    }
}
