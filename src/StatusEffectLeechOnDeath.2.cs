using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

/// <summary>
/// Heals the player when an enemy of the affected colour dies from damage the player registers.
/// </summary>
public class StatusEffectLeechOnDeath : StatusEffectBase {
    public float HPLeech = 0;

    public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
    }

    public override void Init() {
        base.Init();
        // others == -1 switches hpPercentage from a percentage of the victim's max HP to a flat
        // heal amount.
        if (others != -1) {
            HPLeech = hpPercentage / 100.0f;
        } else {
            HPLeech = hpPercentage;
        }
    }

    public override void Update() {
        base.Update();
    }

	/// <summary>
	/// Mobs may be killed separately from this logic,
	/// but this should handle cases where multiple mobs are damaged at once.
	/// </summary>
	/// <param name="target">The target damaged.</param>
	/// <param name="dealer">The player.</param>
	/// <param name="damage">The incoming damage.</param>
    public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage) {
        // Heal the player if the skill chance procs, and the target is a valid leech target
        if (target.IsDead() && IsEffectChanceProc() && IsTargetLeechable(target)) {
            int healAmt;
            if (others != -1) {
                // Example: 0.1 leech on a 250 max HP enemy heals floor(25) = 25.
                healAmt = Mathf.FloorToInt(HPLeech * target.GetActualMaxHP());
            } else {
                healAmt = Mathf.FloorToInt(HPLeech);
            }
            // The heal is always at least 1 HP.
            if (healAmt < 1) healAmt = 1;

            GameObject particle = Instantiate(
                BattlePrefabsManager.Instance._particleProjectiles[(int)dealer.Type], 
                target.transform.position, 
                target.transform.rotation) as GameObject;

            // The heal is applied only when the particle tween finishes, 0.25 seconds later, and
            // the particle is then destroyed.
            HOTween.To(particle.transform, 0.25f, new TweenParms()
                .Prop("position", battleManager._attackPoint.transform.position)
                .OnComplete(OnCompleteLeechOnDeath, healAmt, particle));
        }
    }

    /// <summary>
    /// Determines whether the target is valid apply the leech on death effect.
    /// 
    /// Eg: <returns>true if target type is Red and target's color is red.</returns>
    /// </summary>
    /// <param name="target">Target mob.</param>
    private bool IsTargetLeechable(EnemyController target) {
        SkillManager.TargetEffectType targetType = (SkillManager.TargetEffectType)skillSubGroup.AffectTargetId;
        Tile.TileType tileType = GameUtility.ConvertTargetEffectTypeToTileType(targetType);

        // Compares the tile type's int value with the enemy's colour, so both must share
        // numbering.
        if ((int)tileType == target._color) {
            return true;
        } else {
            return false;
        }
    }

    private void OnCompleteLeechOnDeath(TweenEvent data) {
        // Heal player by healAmount
        int healAmount = (int)((object[])data.parms)[0];
        List<int> healAmountList = new List<int>();
        healAmountList.Add(healAmount);
        battleManager.UpdateHealValue(healAmountList);

        GameObject particle = ((object[])data.parms)[1] as GameObject;
        Destroy(particle);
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
