/*
 * Removes gems of one colour from the board and turns the number removed into damage against
 * enemies. Start in the base class calls Init, which reads the colour to burst and the damage
 * element from the skill data and treats the configured turn count as a cap on gems, then runs
 * BurstGems once. BurstGems picks matching gems at random, puts an empty tile in each one's
 * gemArray slot, destroys the gem and counts it in gemsBurst. It then schedules a board refill,
 * calls DealDamage and resets the board if no move is left. DealDamage multiplies the card's
 * attack by the attack percentage and by gemsBurst, then hits one target or the whole wave.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectAssimilate : StatusEffectBase
{
    /// <summary>
    /// Colour of gem to burst, read from AffectTargetId in Init.
    /// </summary>
    Tile.TileType targetGemType;
    /// <summary>
    /// Upper bound on gems burst; int.MaxValue when the skill data gives zero turns.
    /// </summary>
    int maxGemToAssimilate;
    /// <summary>
    /// Element used for the damage and passed to the board refill, read from the Others field.
    /// </summary>
    Tile.TileType damageType;
    /// <summary>
    /// Running count of gems destroyed by BurstGems; it multiplies the damage in DealDamage and
    /// starts at zero.
    /// </summary>
    int gemsBurst;

    PuzzleMain puzzle;

    public StatusEffectAssimilate()
    {
    }

    /// <summary>
    /// Only all-enemies and single-enemy target types attach anything, and then only when the
    /// SkillBase object also carries a PlayerCard, which is passed to ApplyStatusEffectToPlayer as
    /// the holder.
    /// </summary>
    static new public void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        if (skillSubGroup == null || skillBase == null || skillData == null)
        {
            D.Warn("Parameters cannot be null.");
            return;
        }

        SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
        switch (targetType)
        {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
            case SkillManager.TargetType.enumTargetTypeSingleEnemy:
                {
                    PlayerCard targetPlayerCard = skillBase.GetComponent<PlayerCard>();
                    if (targetPlayerCard != null)
                    {
                        skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, targetPlayerCard);
                    }
                }
                break;
        }
    }

    public override void Init()
    {
        D.Log("Assimilate Called");
        base.Init();

        // The effect sits on a player card, so the board is found by searching the scene rather
        // than from the holder.
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        if (skillSubGroup == null)
        {
            D.Warn("skillSubGroup has not yet initialized.");
        }
        else
        {
            targetGemType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.AffectTargetId);
            damageType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.Others);
        }

        // Read after base.Init has filled TurnsLeft from the skill data; a configured value of 4
        // bursts at most 4 gems, and 0 means no cap.
        maxGemToAssimilate = TurnsLeft != 0 ? TurnsLeft : int.MaxValue;
        // With 1 turn, the UpdateCounters call below brings it to 0 and removes the tray icon; the
        // effect is only detached by a later UpdateCounters call that finds it at 0.
        TurnsLeft = 1; // Fixed for one time only...

        BurstGems();
        UpdateCounters();
    }

    protected override void InitValidationLists()
    {
        // The list is static and shared by every status effect, so it is rebuilt here right before
        // the base validation reads it; AllElements makes validation pass for any holder.
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
        if (listValidTargetEffectTypes != null)
            listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
    }

    private void DealDamage(PlayerCard pc)
    {
        if (null == pc || skillSubGroup == null) { return; }
        // Example: AP 100, attackPercentage 20 and 5 gems burst give floor(100 × 1.2 × 5) = 600.
        int damageAmt = Mathf.FloorToInt(pc.GetActualAP() * (1 + (float)attackPercentage / 100) * gemsBurst);

        bool isAllHit = false;
        SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
        // Only all-enemies targeting hits every mob; any other target type takes the single-target
        // branch.
        switch (targetType)
        {
            case SkillManager.TargetType.enumTargetTypeAllEnemies:
                isAllHit = true;
                break;
        }

        if (null == battleManager) { return; }

        // Reset mob healths.
        foreach (EnemyController mob in battleManager._puzzleObject.waveManager.CurrentWave)
        {
            // Each mob's test damage is reset before either branch below calls TestDamage.
            mob.ResetTestDamage();
        }

        if (isAllHit)
        {
            // Bug test damage
            foreach (EnemyController mob in battleManager._puzzleObject.waveManager.CurrentWave)
            {
                // Empty slots, inactive mobs and dead mobs get no test damage, but AttackAOE below
                // still receives the whole wave.
                if (null == mob)
                    continue;

                if (!mob.gameObject.activeInHierarchy)
                    continue;

                if (!mob.IsAlive())
                    continue;

                int damage = damageAmt;
                // Preprocess player side damage amounts
                StatusEffectBase[] statusEffects = pc.gameObject.GetComponents<StatusEffectBase>();
                foreach (StatusEffectBase statusEffect in statusEffects)
                {
                    // Each status effect on the card takes the previous result, so their changes
                    // chain in component order.
                    damage = statusEffect.PreProcessOutGoingDamage(damage);
                }
                mob.TestDamage(damage, damageType);
            }

            pc.AttackAOE(damageAmt, battleManager._puzzleObject.waveManager.CurrentWave, battleManager._puzzleObject._AOEPoint.transform, damageType);
        }
        else
        {
            // Nothing is dealt when no target is returned.
            GameObject target = battleManager._puzzleObject.GetNextProbablyAliveTarget();

            if (target != null)
            {
                // Preprocess player side damage amounts
                int damage = damageAmt;
                StatusEffectBase[] statusEffects = pc.gameObject.GetComponents<StatusEffectBase>();
                foreach (StatusEffectBase statusEffect in statusEffects)
                {
                    damage = statusEffect.PreProcessOutGoingDamage(damage);
                }

                Damage dmg = new Damage(damage);
                dmg.Type = damageType;
                EnemyController mob = target.GetComponent<EnemyController>();
                if (mob != null)
                {
                    mob.TestDamage(damage, dmg.Type);
                    // Quarter-second pause before the hit lands and none after it.
                    float delayBeforeDealDamage = 0.25f;
                    float delayAfterDealDamage = 0f;
                    pc.AttackNormal(damage, target, delayBeforeDealDamage, delayAfterDealDamage, damageType);
                }
            }
        }

        // Reached in both branches, including when no single target was found.
        SkillCaster.AddToTargetProcListImmediate(this);
    }

    public override void AddIconOnTray(string iconName = "")
    {
        // The argument is ignored; this effect always shows the enrage sprite.
        base.AddIconOnTray("enrage");
    }

    public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
    {
        // Whenever a hit from this effect is registered on a mob, dead enemies are cleared from
        // the puzzle.
        battleManager._puzzleObject.ClearDeadAfterSkillCast();
    }

    public override void UpdateCounters()
    {
        base.UpdateCounters();

        // Tints are only cancelled when the holder also has a PuzzleMain, since puzzleAssignee is
        // set only in that case.
        if (turnsLeft == 0 && puzzleAssignee != null)
        {
            foreach (EnemyController mob in battleManager._puzzleObject.waveManager.CurrentWave)
            {
                mob.CancelTweenTintBot();
            }
        }
    }

    void BurstGems()
    {
        List<GameObject> targetGems = new List<GameObject>();
        if (targetGems == null)
        {
            return;
        }

        // Populate with targeted gem Type.
        int x, y;
        // Every cell of BoardGems must hold an object, because GetComponent is called on it
        // directly.
        for (x = 0; x <= puzzle.BoardGems.GetUpperBound(0); x++)
        {
            for (y = 0; y <= puzzle.BoardGems.GetUpperBound(1); y++)
            {
                GameObject gemObject = puzzle.BoardGems[x, y];
                Tile gemTile = gemObject.GetComponent<Tile>();
                if (null == gemTile)
                    continue;

                if (gemObject.GetComponent<Tile>()._tileType == targetGemType)
                {
                    targetGems.Add(gemObject);
                }
            }
        }

        // The counter starts at the cap from Init and drops by one per gem burst.
        int counter = maxGemToAssimilate;
        GemFactory gemFactory = MonoSingleton<GemFactory>.instance;
        GemEffectManager gemEffectManager = MonoSingleton<GemEffectManager>.instance;
        if (null == gemFactory)
        {
            return;
        }

        // Example: 7 red gems with a cap of 4 bursts 4 random ones; 2 red gems with no cap bursts
        // both.
        while (targetGems.Count > 0 && counter > 0)
        {
            int index = UnityEngine.Random.Range(0, targetGems.Count);
            GameObject target = targetGems[index];
            Tile targetGem = target.GetComponent<Tile>();

            if (null == targetGem) { continue; }

            // Extract target gem type
            Tile.TileType gemType = targetGem.Type;
            // Player burst animation effect.
            if (null != gemEffectManager)
            {
                gemEffectManager.PlayBurstEffect(targetGem);
            }
            
            // Instantiate new matching "type" gem at the position of the old one to be destroyed.
            Tile newGem = gemFactory.InstantiateNewGem(targetGem.transform.position, targetGem.X, targetGem.Y, Tile.TileType.kEmpty, Tile.TilePower.kEmpty, 0);

            if (null != newGem)
            {
                // The empty placeholder takes the old gem's X,Y slot in gemArray and is flagged
                // for replacement.
                puzzle.gemArray[targetGem.X, targetGem.Y] = newGem.gameObject;
                newGem.ReplaceWithNewGem = true;
                newGem.InTransition = false;
            }

            // Remove target gem and decrement target counter.
            targetGems.Remove(target);
            // Removed from the list before destruction so it cannot be picked again.
            GameObject.Destroy(target);
            counter--;
            gemsBurst++;
        }

        // The refill is delayed by the coroutine, while damage is dealt straight away below with
        // the final gemsBurst count.
        StartCoroutine(RegenBoard());

		DealDamage(playerCardAssignee);

        WaveManager wave = FindObjectOfType(typeof(WaveManager)) as WaveManager;
        // If the burst killed the last enemy, the gem state is set to false.
        if ( (bool)wave && wave.AreAllEnemiesDead())
            puzzle.SetGemState (false);

        PuzzleHint ph = puzzle.GetComponent<PuzzleHint>();
        if(ph != null){
            ph.FindPotentialMatchGroups();
            // When the hint finder sees no possible match on the new board, the board is reset.
            if(!ph.DoMatchesExist()){
                puzzle.ResetBoard(true, false);
            }
        }
    }
	
	public IEnumerator RegenBoard(){

		// Waits GemBurstTime before regenerating the board with damageType.
		yield return new WaitForSeconds(PuzzleConstants.Instance.GemBurstTime);
		puzzle.ForceBoardRegen(damageType);
	}
}
