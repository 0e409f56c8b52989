/*
 * Makes player cards attack enemies at once, and again at each wave start and turn start while the
 * effect is active. ApplyStatusToTypeID attaches the effect to the casting card if there is one,
 * and otherwise to the board for hero-skill casters. Init forces at least one turn and hits
 * immediately when the chance procs and the caster is not a leader skill. After that first hit it
 * turns gem input off for good if the wave is cleared, or for one second otherwise. Card attacks
 * go through DealDamage, which writes predicted damage onto enemies before the attack starts.
 * Board attacks depend on the current hero: Hero.Hiro makes every party card attack, and Hero.Fred
 * uses DealHeroDamage on the summed party AP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectDirectDamage : StatusEffectBase
{
    /// <summary>
    /// Single-enemy and all-enemy types are handled alike here; DealDamage later reads TargetTypeId
    /// again to choose one target or the whole wave. Other target types, and a caster that is
    /// neither a card nor a hero-skill caster, attach nothing.
    /// </summary>
    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        PlayerCard pc;
        SkillHeroCastGeneric shcg;

        switch ((SkillManager.TargetType)targetType)
        {
            case SkillManager.TargetType.enumTargetTypeSingleEnemy:
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                pc = skillBase.GetComponent<PlayerCard>();
                if (pc != null)
                {
                    skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, pc);
                }
                else
                {
                    shcg = skillBase.GetComponent<SkillHeroCastGeneric>();
                    if (shcg != null)
                    {
                        skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
                    }
                    else
                        break;
                }
                break;
        }
    }

    public override void Init()
    {
        base.Init();

        // A turn count of zero is treated as one.
        if (TurnsLeft == 0)
        {
            TurnsLeft = 1;
        }

        // The immediate hit needs both a successful chance roll and a caster that is not a leader
        // skill.
        if (IsEffectChanceProc() == true && skillCaster.isLeaderSkill() == false)
        {
            if (playerCardAssignee != null)
            {
                DealDamage(playerCardAssignee);
                WaveManager waveManager = UnityEngine.Object.FindObjectOfType(typeof(WaveManager)) as WaveManager;
                PuzzleMain pm = UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;

                // Gems are switched off permanently when WaveManager reports every enemy dead;
                // otherwise they are disabled for one second.
                if (waveManager && waveManager.AreAllEnemiesDead())
                {
                    pm.SetGemState(false);
                }
                else
                {
                    StartCoroutine(pm.DisableGemForTime(1f));
                }
            }
            else if (puzzleAssignee != null && this.attackPercentage > 0)
            {
                Hero h = (Hero)Convert.ToInt32(QuestStatus.m_currenthID);
                if (h == Hero.Hiro)
                {
                    List<PlayerCard> playerCardsList = battleManager._puzzleObject.player.playerCardsList;

                    foreach (PlayerCard pc in playerCardsList)
                    {
                        DealDamage(pc);
                    }

                    WaveManager waveManager = UnityEngine.Object.FindObjectOfType(typeof(WaveManager)) as WaveManager;
                    PuzzleMain pm = UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;

                    if (waveManager && waveManager.AreAllEnemiesDead())
                    {
                        pm.SetGemState(false);
                    }
                    else
                    {
                        StartCoroutine(pm.DisableGemForTime(1f));
                    }
                }
                else if (h == Hero.Fred)
                {
                    DealHeroDamage(true);
                }

            }
        }

        // UpdateCounters runs at the end of every Init, whether or not damage was dealt.
        UpdateCounters();
    }

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }

    /// <summary>
    /// Each living enemy in the current wave takes the same percentage of the summed party AP,
    /// spread over the original turn count and optionally tinted red. The party total is recomputed
    /// for every enemy. Dead enemies are cleared once, after the loop.
    /// </summary>
    private void DealHeroDamage(bool tintBots = true)
    {

        foreach (EnemyController enemy in battleManager._puzzleObject.waveManager.CurrentWave)
        {
            if (enemy && enemy.IsAlive())
            {
                if (tintBots)
                {
                    enemy.TweenTintBot(new Color(1, 0.5f, 0.5f), new Color(1, 0.3f, 0.3f));
                }

                int missionItemsBash = 0;

                List<PlayerCard> playerCardsList = battleManager._puzzleObject.player.playerCardsList;
                foreach (PlayerCard pc in playerCardsList)
                {
                    missionItemsBash += pc.GetActualAP();
                }

                // Example: party AP 900, attackPercentage 40 and 2 original turns give 900 * 40 /
                // 100 / 2 = 180. The result is truncated, and anything below 1 becomes 0.
                int value = (int)(((float)((float)missionItemsBash * (float)attackPercentage)) / 100f / this.originalTurns);

                if (value < 1)
                    value = 0;

                Damage damage = new Damage(value);
                damage.Type = Tile.TileType.kEmpty;

                enemy.ReceiveDamage(damage, true, true);
                this.SkillCaster.AddToTargetProcListImmediate(this);
            }


        }
        battleManager._puzzleObject.ClearDeadAfterSkillCast();

    }


    void DealDamage(PlayerCard pc)
    {
        // The card's actual AP is raised by attackPercentage and floored, e.g. AP 150 at 20
        // percent gives 180.
        int value = Mathf.FloorToInt(pc.GetActualAP() * (1 + (attackPercentage / 100f)));

        // Only the all-enemies target type hits the whole wave; every other type picks one target.
        bool isAOE = false;
        int targetType = skillSubGroup.TargetTypeId;
        switch ((SkillManager.TargetType)targetType)
        {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                isAOE = true;
                break;
        }

        // Test damage is reset on every enemy in the wave before new predictions are written,
        // including enemies this attack will not hit.
        foreach (EnemyController enemy in battleManager._puzzleObject.waveManager.CurrentWave)
        {
            enemy.ResetTestDamage();
        }

        if (isAOE)
        {
            // Null, inactive and dead entries are skipped. For each remaining enemy the value
            // passes through PreProcessOutGoingDamage of every status effect on the card in turn,
            // and the result is recorded as test damage. The AOE attack itself is started with the
            // unmodified value.
            foreach (EnemyController enemy in battleManager._puzzleObject.waveManager.CurrentWave)
            {
                if (enemy == null)
                    continue;
                if (!enemy.gameObject.activeInHierarchy)
                    continue;
                if (!enemy.IsAlive())
                    continue;

                int newValue = value;
                StatusEffectBase[] components = pc.gameObject.GetComponents<StatusEffectBase>();
                foreach (StatusEffectBase component in components)
                {
                    newValue = component.PreProcessOutGoingDamage(newValue);
                }
                enemy.TestDamage(newValue, pc.Type);
            }
            pc.AttackAOE(value, battleManager._puzzleObject.waveManager.CurrentWave, battleManager._puzzleObject._AOEPoint.transform);
        }
        else
        {
            // The target is the next probably-alive enemy; if there is none, no attack happens but
            // the proc below is still recorded.
            GameObject enemyObject = battleManager._puzzleObject.GetNextProbablyAliveTarget();

            if (enemyObject != null)
            {
                int newValue = value;
                StatusEffectBase[] components = pc.gameObject.GetComponents<StatusEffectBase>();
                foreach (StatusEffectBase component in components)
                {
                    newValue = component.PreProcessOutGoingDamage(value);
                }

                Damage damage = new Damage(value);
                damage.Type = pc.Type;
                EnemyController enemy = enemyObject.GetComponent<EnemyController>();

                if (enemy != null)
                {
                    // The test damage and the normal attack both use value, with a 0.25 s duration
                    // and no pre-delay.
                    enemy.TestDamage(value, pc.Type);
                    float durationTime = 0.25f;
                    float preTime = 0;

                    pc.AttackNormal(value, enemyObject, durationTime, preTime);

                }
            }
        }

        // Recorded once per call, whichever branch ran.
        this.SkillCaster.AddToTargetProcListImmediate(this);
    }

    /// <summary>
    /// Repeat hits fire 1 s after a wave starts; OnStartOfTurn uses 0.7 s.
    /// </summary>
    public override void OnStartOfWave()
    {
        base.OnStartOfWave();

        if(IsEffectActive())
        {
            StartCoroutine(SetDelayBeforeDirectDamage(1f));
        }
    }

    public override void OnStartOfTurn()
    {
        base.OnStartOfTurn();

        if (IsEffectActive())
        {
            StartCoroutine(SetDelayBeforeDirectDamage(0.7f));
        }
    }

    /// <summary>
    /// After the wait, this runs the same assignee dispatch as Init. It skips the chance, leader
    /// and attackPercentage checks and leaves gem input alone.
    /// </summary>
    IEnumerator SetDelayBeforeDirectDamage(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (playerCardAssignee != null)
        {
            DealDamage(playerCardAssignee);
        }
        else if (puzzleAssignee != null)
        {
            Hero heroID = (Hero)Convert.ToInt32(QuestStatus.m_currenthID);
            if (heroID == Hero.Hiro)
            {
                List<PlayerCard> pcList = battleManager._puzzleObject.player.playerCardsList;

                foreach (PlayerCard pc in pcList)
                {
                    DealDamage(pc);
                }
            }
            else if (heroID == Hero.Fred)
            {
                DealHeroDamage(true);
            }
        }
    }


    public override void AddIconOnTray(string iconName = "")
    { 
        base.AddIconOnTray("enrage");
    }

    /// <summary>
    /// Any damage registered on an enemy triggers a clear of dead enemies.
    /// </summary>
    public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
    {
        battleManager._puzzleObject.ClearDeadAfterSkillCast();
    }

    public override void UpdateCounters()
    {
        base.UpdateCounters();
        // When a board assignment runs out of turns, the tint set by DealHeroDamage is cancelled
        // on every enemy in the wave.
        if (TurnsLeft == 0 && puzzleAssignee != null)
        {
            foreach (EnemyController enemy in battleManager._puzzleObject.waveManager.CurrentWave)
            {
                enemy.CancelTweenTintBot();
            }
        }
    }
}
