/*
 * Removes a share of each living enemy's current HP. The effect attaches to the casting card, or
 * to the board for hero-skill casters. Init forces at least one turn and fires at once when the
 * effect is active and not from a leader skill. A turn count of -1 keeps the effect, which fires
 * again 0.2 s after every wave start and turn start; any other count detaches it right after a
 * firing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectGravity : StatusEffectBase
{
    public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        int targetType = skillSubGroup.TargetTypeId;
        PlayerCard pc;
        SkillHeroCastGeneric shcg;

        switch ((SkillManager.TargetType)targetType)
        {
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

        if (turnsLeft == 0)
        {
            turnsLeft = 1;
        }

        if (IsEffectActive() == true && skillCaster.isLeaderSkill() == false)
        {
            ActivateGravity();
        }
    }

    public void ActivateGravity()
    {
        // Damage is dealt only when the effect is attached to a card or the board; the detach
        // check below runs either way.
        if (playerCardAssignee != null || puzzleAssignee != null)
        {
            foreach (EnemyController enemy in battleManager._puzzleObject.waveManager.CurrentWave)
            {
                if (enemy && enemy.IsAlive())
                {

                    int hp = enemy._HP;
                    // Takes hpPercentage of the enemy's current _HP, truncated, e.g. 25 percent of
                    // 1203 HP gives 300. Results below 1 become 0.
                    int value = (int)(((float)((float)hp * (float)hpPercentage)) / 100f);

                    if (value < 1)
                        value = 0;

                    Damage damage = new Damage(value);
                    damage.Type = Tile.TileType.kEmpty;


                    enemy.ReceiveDamage(damage, true, true);
                    this.SkillCaster.AddToTargetProcListImmediate(this);
                }
            }
        }

        // Only an endless effect (-1) survives a firing.
        if (TurnsLeft != -1)
        {
            DetachStatusEffect();
        }

    }

    /// <summary>
    /// Empty override: nothing happens per frame.
    /// </summary>
    public override void Update()
    {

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

    public override void OnStartOfWave()
    {

        base.OnStartOfWave();

        if (IsEffectActive() == true)
        {
            StartCoroutine(SetDelayBeforeGravity(0.2f));
        }
    }
    public override void OnStartOfTurn()
    {
        base.OnStartOfTurn();

        if (IsEffectActive() == true)
        {
            StartCoroutine(SetDelayBeforeGravity(0.2f));
        }
    }

    IEnumerator SetDelayBeforeGravity(float delay)
    {
        yield return new WaitForSeconds(delay);
        ActivateGravity();
    }

    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray("icon_reduce_HP");
    }
}
