/*
 * Deals direct skill damage from a player card or from the hero. A card caster applies the effect
 * to itself; a hero caster applies it to the board. Init makes the duration at least one turn,
 * then deals damage once, but only if the chance procs and the caster is not a leader. In that hit
 * a card uses its own AP; Hiro makes every card attack; Fred damages every live enemy from summed
 * AP. While active, the same damage repeats at the start of each turn and wave. When a board-held
 * effect expires, the whole wave is untinted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectDirectDamage : StatusEffectBase
{
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType effectTarget = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (effectTarget)
		{
		case SkillManager.TargetType.enumTargetTypeSingleEnemy:
		// Both target types follow the same route; DealDamage later reads TargetTypeId to choose
		// AOE or single target.
		case SkillManager.TargetType.enumTargetTypeAllEnemies:

			PlayerCard pc = skillBase.GetComponent<PlayerCard>();
			if (null != pc)
			{
				skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, pc);
			}
			else // hero
			{
				SkillHeroCastGeneric shcg = skillBase.GetComponent<SkillHeroCastGeneric>();
				if (null != shcg)
				{
					skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
				}
			}
				
			break;
		}
	}

	public override void Init()
	{
		base.Init();
		
		// A zero duration becomes one turn.
		if (TurnsLeft == 0)
			TurnsLeft = 1;
		
		if (IsEffectChanceProc() && !skillCaster.isLeaderSkill())
		{
			if (playerCardAssignee != null)
	        {
				DealDamage(playerCardAssignee);
				
	            WaveManager w = FindObjectOfType(typeof(WaveManager)) as WaveManager;
	            PuzzleMain pm = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
	            // If the wave is cleared, gems are switched off; otherwise they are disabled for
	            // 1.
	            if (w && w.AreAllEnemiesDead())
	            {
	                pm.SetGemState(false);
	            }
	            else
	            {
	                StartCoroutine(pm.DisableGemForTime(1));
	            }
	        }
	        else if (puzzleAssignee != null && attackPercentage > 0)
			{
	            Hero playerHero = (Hero)(GameUtility.GetGamePlayer().battleData.heroID);
	            if (playerHero == Hero.Hiro)
	            {
	                List<PlayerCard> allPlayerCards = battleManager._puzzleObject.player.playerCardsList;
					
					foreach(PlayerCard pc2 in allPlayerCards)
						DealDamage(pc2);
					
	                WaveManager w = FindObjectOfType(typeof(WaveManager)) as WaveManager;
	                PuzzleMain pm = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
	                if (w && w.AreAllEnemiesDead())
	                {
	                    pm.SetGemState(false);
	                }
	                else
	                {
	                    StartCoroutine(pm.DisableGemForTime(1));
	                }
	            }
	            else if (playerHero == Hero.Fred)
	            {
	            	DealHeroDamage();
				}
			}
		}
		
		// Counters advance right after the first hit.
		UpdateCounters();
	}
	
	protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }
	
	/// <summary>
	/// For each live enemy, damage is summed card AP × attackPercentage / 100 / originalTurns,
	/// truncated. Example: 500 AP at 30% over 3 turns gives 50 per enemy, with element kEmpty.
	/// </summary>
	void DealHeroDamage(bool tintBots = true)
	{
		foreach(EnemyController controller in battleManager._puzzleObject.waveManager.CurrentWave)
		{
			if (controller && controller.IsAlive())
			{
				if (tintBots)
				{
					controller.TweenTintBot(new Color(1f, 0.5f, 0.5f), new Color(1f, 0.3f, 0.3f));
				}
				
	            List<PlayerCard> allPlayerCards = battleManager._puzzleObject.player.playerCardsList;
	            int basePower = 0;
	            
	            foreach(PlayerCard pc2 in allPlayerCards)
				{
					basePower += pc2.GetActualAP();
				}
				
				int damageToBeTaken = (int)(basePower * attackPercentage / 100.0f / originalTurns);

				// Truncation already makes any positive share below 1 equal to 0, so this only
				// changes negative results.
				if (damageToBeTaken < 1)
				{
				    damageToBeTaken = 0;
				}
				
				Damage temp = new Damage(damageToBeTaken);
				temp.Type = Tile.TileType.kEmpty;
				controller.ReceiveDamage(temp, true);

				SkillCaster.AddToTargetProcListImmediate(this);
			}
		}
		
		battleManager._puzzleObject.ClearDeadAfterSkillCast();
	}
	
	void DealDamage(PlayerCard pc)
	{
		// Example: AP 120 with attackPercentage 25 gives floor(120 × 1.25) = 150.
		int basePower = Mathf.FloorToInt(pc.GetActualAP() * (1f + attackPercentage / 100f));
		
		bool isApplyingToAllEnemies = false;
		SkillManager.TargetType effectTarget = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (effectTarget)
		{
		case SkillManager.TargetType.enumTargetTypeAllEnemies:
				
			isApplyingToAllEnemies = true;
			break;
		}	
	                
	    // Clears predicted damage on the whole wave before new TestDamage predictions are made.
	    foreach (EnemyController c in battleManager._puzzleObject.waveManager.CurrentWave)
	    {
			c.ResetTestDamage();
	    }
	
	    if (isApplyingToAllEnemies)
	    {
	        foreach (EnemyController t in battleManager._puzzleObject.waveManager.CurrentWave)
			{
				// Null, inactive and dead enemies get no prediction.
				if ((null == t) || !t.gameObject.activeInHierarchy || !t.IsAlive())
	            	continue;
	            
	            int modifiedDamage = basePower;
	            StatusEffectBase[] statusEffectsOnDealer = pc.gameObject.GetComponents<StatusEffectBase>();
	            foreach (StatusEffectBase ste in statusEffectsOnDealer)
				{
					// Each status effect on the dealer transforms the running value in turn.
					modifiedDamage = ste.PreProcessOutGoingDamage(modifiedDamage);
				}

				// Predicts damage per enemy and reports whether it kills; a predicted boss kill is
				// recorded for achievements.
				bool killedTarget = t.TestDamage(modifiedDamage, pc.Type);
				
				if (t.isBoss)
				{
					if (killedTarget)
					{
						BattleAchievementTracker.Instance.SkillKilledBoss = true;
					}
				}
	    	}

	        // check if talent bonus is in place on the unit applying the status
	        StatusEffectTalentBonus steTalentBonus = pc.gameObject.GetComponent<StatusEffectTalentBonus>();
	        if (null != steTalentBonus)
	        {
	            // The talent bonus is applied after the predictions, so it affects only the real
	            // AOE attack.
	            basePower = steTalentBonus.GetNukeSkillDamage(basePower);
	        }
			pc.AttackAOE(basePower, battleManager._puzzleObject.waveManager.CurrentWave, battleManager._puzzleObject._AOEPoint.transform, Tile.TileType.kEmpty);
		
	    }
	    else
	    {
			GameObject nextTarget = battleManager._puzzleObject.GetNextProbablyAliveTarget();
			
			if (nextTarget != null)
			{
				int tempModifiedDamage = basePower;
				StatusEffectBase[] statusEffectsOnDealer = pc.gameObject.GetComponents<StatusEffectBase>();
				foreach (StatusEffectBase ste in statusEffectsOnDealer)
				{
					tempModifiedDamage = ste.PreProcessOutGoingDamage(tempModifiedDamage);
				}

                StatusEffectTalentBonus steTalentBonus = pc.gameObject.GetComponent<StatusEffectTalentBonus>();
                if (null != steTalentBonus)
                {
                    basePower = steTalentBonus.GetNukeSkillDamage(basePower);
                }
				EnemyController target = nextTarget.GetComponent<EnemyController>();
                if (target != null)
                {
					// The prediction uses the damage after the status effects, as the AOE branch does;
					// the attack uses basePower, after any talent bonus.
					target.TestDamage(tempModifiedDamage, pc.Type);

                    float delayFactor = 0.25f;
                    float delayAdd = 0;

                    pc.AttackNormal(basePower, nextTarget, delayFactor, delayAdd, Tile.TileType.kEmpty);
                }
			}
	    }

		// Registered once per DealDamage call, whichever branch ran.
		SkillCaster.AddToTargetProcListImmediate(this);
	}
	
	public override void OnStartOfWave()
    {
        base.OnStartOfWave();
		
		if (IsEffectActive())
		{
	        // Waits 1 second at wave start and 0.7 at turn start. The delayed hit skips the
	        // chance, leader and gem-disabling steps that Init uses.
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
	
	IEnumerator SetDelayBeforeDirectDamage(float delay)
	{
		yield return new WaitForSeconds(delay);
        
        if (playerCardAssignee != null)
        {
            DealDamage(playerCardAssignee);
        }
        else if (puzzleAssignee != null)
        {
            Hero playerHero = (Hero)(GameUtility.GetGamePlayer().battleData.heroID);
            if (playerHero == Hero.Hiro)
            {
                List<PlayerCard> allPlayerCards = battleManager._puzzleObject.player.playerCardsList;
				
				foreach(PlayerCard pc in allPlayerCards)
					DealDamage(pc);
            }
            else if (playerHero == Hero.Fred)
            {
				DealHeroDamage();
			}
        }
	}

    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray("enrage");
    }
	
	/// <summary>
	/// Whenever this effect registers damage to an enemy, the dead are cleared.
	/// </summary>
	public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
    {
        battleManager._puzzleObject.ClearDeadAfterSkillCast();
    }
	
	public override void UpdateCounters()
	{
		base.UpdateCounters();
		
		// Only a board-held effect untints the wave, undoing the tint from DealHeroDamage.
		if (TurnsLeft == 0 && puzzleAssignee != null)
		{
			foreach(EnemyController controller in battleManager._puzzleObject.waveManager.CurrentWave)
			{
				controller.CancelTweenTintBot();
			}
		}
	}
}
