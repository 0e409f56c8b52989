/*
 * Applies a damage-over-time status to enemies. When it initializes on an enemy it detaches any
 * other DOT component already on that enemy, tints the enemy and sets a total damage pool from the
 * caster's attack power. Each counter update while the effect is active schedules a delayed tick
 * that deals the pool divided by the original turn count. The tick detaches the effect once no
 * turns are left. The damage element comes from the casting card, or from the current hero for
 * hero-skill casts.
 */
using System;
using System.Collections;
using UnityEngine;

public class StatusEffectDOT : StatusEffectBase
{
    /// <summary>
    /// Damage budget for the whole effect, set once in Init. Each tick deals totalDotDamage /
    /// originalTurns with integer division, e.g. 250 over 3 turns gives 83 per tick.
    /// </summary>
    int totalDotDamage;

    /// <summary>
    /// All-enemy targets get the effect on every enemy; single-enemy targets get it on the enemy
    /// from GetNextProbablyAliveTarget. Any other target type attaches nothing.
    /// </summary>
    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        switch ((SkillManager.TargetType)targetType)
        {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
                break;
            case SkillManager.TargetType.enumTargetTypeSingleEnemy:
                GameObject target = skillBase.BattleManager._puzzleObject.GetNextProbablyAliveTarget();
                skillBase.ApplyStatusEffectToEnemy(skillData, skillSubGroup, target.GetComponent<EnemyController>());
                break;
        }
    }

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }

    public override void Init()
    {
        this.blockRepeatedHeroSkillUsage = false;
        // Only one DOT stays on an enemy: every other StatusEffectDOT on the same object is
        // detached before base init, so a new cast replaces the old one instead of stacking.
        StatusEffectDOT[] componentsOfSameType = enemyAssignee.GetComponents<StatusEffectDOT>();
        foreach (StatusEffectDOT component in componentsOfSameType)
        {
            if (component != this)
            {
                component.DetachStatusEffect();
            }
        }
        base.Init();
        enemyAssignee.TweenTintBot(new Color(1,0.5f,0.5f), new Color(1,0.3f,0.3f));
        AddIconOnTray();

        // A card caster's actual AP is scaled by attackPercentage, e.g. AP 200 at 50 percent gives
        // (int)(200 * 1.5) = 300. A hero-skill caster sums AP over all player cards before the
        // same scaling. Any other caster leaves the pool at 0.
        PlayerCard pc = SkillCaster.GetComponent<PlayerCard>();
        if (pc != null)
        {
            totalDotDamage = pc.GetActualAP();
            totalDotDamage = (int)((float)totalDotDamage * (1f+ (attackPercentage / 100f)));
        }
        else
        { 
            SkillHeroCastGeneric shcg  = SkillCaster.GetComponent<SkillHeroCastGeneric>();
            if (shcg != null)
            {
                System.Collections.Generic.List<PlayerCard> playerCardsList = battleManager._puzzleObject.player.playerCardsList;
                 
                foreach (PlayerCard tPc in playerCardsList)
                {
                    totalDotDamage += tPc.GetActualAP();
                }
                totalDotDamage = (int)((float)totalDotDamage * (1f + (attackPercentage / 100f)));
            }
        }
    }

    public override void UpdateCounters()
    {
        // The proc is registered now, but the damage lands 0.7 s later, after base.UpdateCounters
        // has already run.
        if (IsEffectActive() == true)
        {
            StartCoroutine(SetDelayBeforeDOTDamage(0.7f));
            SkillCaster.AddToTargetProcList(this);
        }

        base.UpdateCounters();
    }

    IEnumerator SetDelayBeforeDOTDamage(float delay)
    {
        // Stays raised during the wait and is cleared in DealDamage once the hit is applied.
        enemyAssignee.willReceiveMoreDamage = true;
        yield return new WaitForSeconds(delay);
        DealDamage();
    }

    void DealDamage()
    {
        enemyAssignee.ResetTestDamage();

        Damage damage = new Damage(this.totalDotDamage / this.originalTurns);

        PlayerCard pc = SkillCaster.GetComponent<PlayerCard>();
        SkillHeroCastGeneric shcg = SkillCaster.GetComponent<SkillHeroCastGeneric>();
        if (pc != null)
        {
            damage.Type = pc.Type;
        }
        else if (shcg != null)
        {
            // For hero casts the current hero id picks the element: Hero.Fred gets kRed, and any
            // other hero gets kEmpty.
            Hero h = (Hero)Convert.ToInt32(QuestStatus.m_currenthID);
            if (h == Hero.Fred)
            {
                damage.Type = Tile.TileType.kRed;
            }
            else
                damage.Type = Tile.TileType.kEmpty;
        }
        else
            damage.Type = Tile.TileType.kEmpty;

        enemyAssignee.ReceiveDamage(damage, true, true);

        SkillCaster.AddToTargetProcListImmediate(this);
        enemyAssignee.willReceiveMoreDamage = false;
        // Dead enemies are cleared after each tick, so a lethal tick removes the target.
        battleManager._puzzleObject.ClearDeadAfterSkillCast();

        // Runs after the delay, so it sees TurnsLeft as left by the counter update. The last tick
        // also removes the tint and the effect.
        if(TurnsLeft == 0)
        {
            enemyAssignee.CancelTweenTintBot();
            DetachStatusEffect();
        }
    }


    /// <summary>
    /// Ignores the argument and always shows the poison icon.
    /// </summary>
    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray("poison");
    }
}
