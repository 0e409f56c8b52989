/*
 * Poisons an enemy, dealing a fixed total damage split evenly over the effect's turns. Init
 * removes any other poison on the same enemy, tints the enemy and shows the poison icon. It then
 * computes the total from the casting card's AP, or from the summed AP of all cards when a hero
 * cast it, scaled by attackPercentage. While the effect is active, each UpdateCounters schedules
 * one tick after 0.7 seconds, and the last tick removes the tint and the effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectDOT : StatusEffectBase
{
	/// <summary>
	/// Damage across all ticks; each tick deals this divided by originalTurns.
	/// </summary>
	int totalDotDamage = 0;
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
 		SkillManager.TargetType effectTarget = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		GameObject targetGO;
		
		switch (effectTarget)
		{
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
                break;
				
            case SkillManager.TargetType.enumTargetTypeSingleEnemy:
                // A single-enemy cast hits whichever enemy GetNextProbablyAliveTarget returns.
                targetGO = skillBase.BattleManager._puzzleObject.GetNextProbablyAliveTarget();
                skillBase.ApplyStatusEffectToEnemy(skillData, skillSubGroup, targetGO.GetComponent<EnemyController>());
                break;
		}
	}

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }

    public override void Init()
	{
		blockRepeatedHeroSkillUsage = false;
		
		// An enemy holds only one poison at a time; older ones are detached before this one
		// initialises.
		StatusEffectDOT[] existingDOTInsideEnemy = enemyAssignee.GetComponents<StatusEffectDOT>();
		foreach (StatusEffectDOT dot in existingDOTInsideEnemy)
		{
			if (dot != this)
			{
				dot.DetachStatusEffect();
			}
		}
		
		base.Init();
		enemyAssignee.TweenTintBot(new Color(1f, 0.5f, 0.5f), new Color(1f, 0.3f, 0.3f));
		
		AddIconOnTray();
		
        PlayerCard pc = SkillCaster.GetComponent<PlayerCard>();
        if(pc != null)
        {       
            // Example: AP 200 with attackPercentage 50 gives (1 + 0.5) × 200 = 300 total.
            totalDotDamage = pc.GetActualAP();
            totalDotDamage = (int)((1f + attackPercentage / 100f) * totalDotDamage);
        }
        else
        {
            SkillHeroCastGeneric shcg = SkillCaster.GetComponent<SkillHeroCastGeneric>();
            if(shcg != null)   // All mobs in board applies this, if skill subgroup is from a caster
            {       
                // A hero cast adds up every card's AP: 100 + 150 + 250 = 500, which at 20% becomes
                // 600.
                List<PlayerCard> allPlayerCards = battleManager._puzzleObject.player.playerCardsList;
                
                foreach(PlayerCard pc2 in allPlayerCards)
                {
                    totalDotDamage += pc2.GetActualAP();
                }
                totalDotDamage = (int)((1f + attackPercentage / 100f) * totalDotDamage);
                return;
            }
        }
	}
	
	public override void UpdateCounters()
	{
		if (IsEffectActive())
		{
			// The tick is scheduled before base.UpdateCounters runs, so DealDamage sees the
			// TurnsLeft that base.UpdateCounters leaves.
			StartCoroutine(SetDelayBeforeDOTDamage(0.7f));
			SkillCaster.AddToTargetProcList(this);
		}
		
		base.UpdateCounters();
	}
	
	IEnumerator SetDelayBeforeDOTDamage(float delay)
	{
		// Marks the enemy as expecting more damage during the delay; DealDamage clears the mark
		// afterwards.
		enemyAssignee.willReceiveMoreDamage = true;
		
		yield return new WaitForSeconds(delay);
		
		DealDamage();
	}
	
	private void DealDamage()
	{
		enemyAssignee.ResetTestDamage();
		
		// Integer division drops any remainder: 300 over 3 turns is 100 per tick, and 301 over 3
		// is also 100.
		Damage temp = new Damage(totalDotDamage / originalTurns);
		
		PlayerCard playcard = SkillCaster.GetComponent<PlayerCard>();
        SkillHeroCastGeneric skillHeroCastGeneric = SkillCaster.GetComponent<SkillHeroCastGeneric>();
        
        if(playcard != null)
        {
            // The damage element comes from the card. A hero cast deals red damage only for Fred
            // and kEmpty otherwise.
            temp.Type = playcard.Type;
        }
        else if(skillHeroCastGeneric != null)
        {
            // Only fred's dirty tricks gives this status to leader.
            Hero playerHero = (Hero)GameUtility.GetGamePlayer().battleData.heroID;
            
            if(playerHero == Hero.Fred)
            {
                temp.Type = Tile.TileType.kRed;
            }
            else
            {
                temp.Type = Tile.TileType.kEmpty;
            }
        }
        else
        {
            temp.Type = Tile.TileType.kEmpty;
        }

        enemyAssignee.ReceiveDamage(temp, true);

        SkillCaster.AddToTargetProcListImmediate(this);

        enemyAssignee.willReceiveMoreDamage = false;
        
        // Removes enemies killed by this tick.
        battleManager._puzzleObject.ClearDeadAfterSkillCast();
        
        // After the final tick the tint and the effect are removed together.
        if (TurnsLeft == 0)
        {
            enemyAssignee.CancelTweenTintBot();
            DetachStatusEffect();
        }
	}

    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray("poison");
    }

    /// <summary>
    /// Rebuilds only the tint and the icon after a resume; totalDotDamage is not recomputed here.
    /// </summary>
    public override void ReInitDueToResume()
    {
		if (enemyAssignee)
		{
			enemyAssignee.TweenTintBot(new Color(1f, 0.5f, 0.5f), new Color(1f, 0.3f, 0.3f));
		}

		AddIconOnTray();
    }
}
