/*
 * Decides whether a stage's two bonus-star goals were met. It reads counters from the
 * BattleAchievementTracker singleton and the player's selected formation. InitData is the single
 * entry point: it stores each goal's objective and required count, then runs ValidityCheck once
 * with starCheck at 0 and once at 1, so every helper reads and writes the matching slot of
 * m_starProgress. Most helpers treat the slot's existing value as earlier progress, copying it
 * into the tracker when the tracker is lower or empty, then overwrite the slot with the progress
 * to show. Stars already recorded in the player's node_rewards for the location are then forced
 * on.
 */
using System.Collections.Generic;
using STAR_OBJECTIVE = BattleData.STAR_OBJECTIVE;

public class StarGrading
{
    /// <summary>
    /// Required count for the second-star goal; its meaning depends on m_objType2, such as a gem
    /// total, a move ceiling, a unit count or a rarity tier.
    /// </summary>
    public SecureInt m_starReq2;
    public SecureInt m_starReq3;
    /// <summary>
    /// Progress per goal, index 0 for the second star and 1 for the third. It is public and the
    /// checks read it before they write it, so a value placed here before InitData acts as progress
    /// already made. After InitData it holds the figure to show, often capped at the requirement.
    /// </summary>
    public int[] m_starProgress = new int[2];

    /// <summary>
    /// Set only by InitData around each ValidityCheck call, and every helper indexes m_starProgress
    /// with it, so a helper called outside InitData uses whichever slot was last selected.
    /// </summary>
    int starCheck; //0 is star2 chk, 1 is star3 chk
    /// <summary>
    /// Result per star, with the same indexing as m_starProgress; true either from the check or
    /// from an earlier reward record.
    /// </summary>
    private bool[] star = new bool[2];

    private STAR_OBJECTIVE m_objType2;
    private STAR_OBJECTIVE m_objType3;
    
    public MLevelStats levelstats;
    
    public StarGrading(MLevelStats _levelstats)
    {
        levelstats = _levelstats;
    }

    public STAR_OBJECTIVE STAR2OBJECTIVE
    {
        get
        {
            return m_objType2;
        }
    }
    public STAR_OBJECTIVE STAR3OBJECTIVE
    {
        get
        {
            return m_objType3;
        }
    }
    /// <summary>
    /// Meaningful only after InitData; before it both flags read false.
    /// </summary>
    public bool STAR_TWO
    {
        get { return star[0]; }
    }
    public bool STAR_THREE
    {
        get { return star[1]; }
    }
    
    
    
    /// <summary>
    /// locationID keys the player's node_rewards. The second-star check runs before the third, and
    /// both may touch the same tracker counter: if both goals track combos, a restore made while
    /// checking star two is already in the tracker when star three is checked.
    /// </summary>
    public void InitData(uint locationID, STAR_OBJECTIVE objective2, SecureInt requiredCount2, STAR_OBJECTIVE objective3, SecureInt requiredCount3)
    {
        m_objType2 = objective2;
        m_objType3 = objective3;
        m_starReq2 = requiredCount2;
        m_starReq3 = requiredCount3;

        // starCheck must be set before each check because the helpers use it to pick their
        // progress slot.
        starCheck = 0;
        star[0] = ValidityCheck(m_objType2, m_starReq2);
        starCheck = 1;
        star[1] = ValidityCheck(m_objType3, m_starReq3);

        // A reward record only ever turns a star on here: a failed check never clears an earned
        // cond2 or cond3, and a missing record leaves the check results as they are.
        if (GameUtility.GetGamePlayer().node_rewards.ContainsKey(locationID))
        {
            Rewards rew = GameUtility.GetGamePlayer().node_rewards[locationID];
            if(rew.cond2)
                star[0] = true;
            if (rew.cond3)
                star[1] = true;
        }

    }

    private bool ValidityCheck(STAR_OBJECTIVE objective, SecureInt count)
    {
        // Maps each objective to a helper. Gem-colour goals build a list of tile types so that
        // single and multi-colour goals share BurstColorGem. Any objective not listed returns
        // false, so that star can then come only from a reward record.
        switch (objective)
        {
            case STAR_OBJECTIVE.BURST_RED_GEMS:
                List<Tile.TileType> tileTypeNormRed = new List<Tile.TileType>();
                tileTypeNormRed.Add(Tile.TileType.kRed);
                return BurstColorGem(tileTypeNormRed, count);
            case STAR_OBJECTIVE.BURST_BLUE_GEMS:
                List<Tile.TileType> tileTypeNormBlue = new List<Tile.TileType>();
                tileTypeNormBlue.Add(Tile.TileType.kBlue);
                return BurstColorGem(tileTypeNormBlue, count);
            case STAR_OBJECTIVE.BURST_GREEN_GEMS:
                List<Tile.TileType> tileTypeNormGreen = new List<Tile.TileType>();
                tileTypeNormGreen.Add(Tile.TileType.kGreen);
                return BurstColorGem(tileTypeNormGreen, count);
            case STAR_OBJECTIVE.BURST_YELLOW_GEMS:
                List<Tile.TileType> tileTypeNormYellow = new List<Tile.TileType>();
                tileTypeNormYellow.Add(Tile.TileType.kYellow);
                return BurstColorGem(tileTypeNormYellow, count);
            case STAR_OBJECTIVE.BURST_PURPLE_GEMS:
                List<Tile.TileType> tileTypeNormPurple = new List<Tile.TileType>();
                tileTypeNormPurple.Add(Tile.TileType.kPurple);
                return BurstColorGem(tileTypeNormPurple, count);
            case STAR_OBJECTIVE.BURST_HEAL_GEMS:
                List<Tile.TileType> tileTypeNormHeal = new List<Tile.TileType>();
                tileTypeNormHeal.Add(Tile.TileType.kHealing);
                return BurstColorGem(tileTypeNormHeal, count);
            case STAR_OBJECTIVE.BURST_RED_BLUE_GREEN_GEMS:
                List<Tile.TileType> tileTypeNormRBG = new List<Tile.TileType>();
                tileTypeNormRBG.Add(Tile.TileType.kRed);
                tileTypeNormRBG.Add(Tile.TileType.kBlue);
                tileTypeNormRBG.Add(Tile.TileType.kGreen);
                return BurstColorGem(tileTypeNormRBG, count);
            case STAR_OBJECTIVE.BURST_PURPLE_YELLOW_GEMS:
                List<Tile.TileType> tileTypeNormPY = new List<Tile.TileType>();
                tileTypeNormPY.Add(Tile.TileType.kPurple);
                tileTypeNormPY.Add(Tile.TileType.kYellow);
                return BurstColorGem(tileTypeNormPY, count);
            case STAR_OBJECTIVE.KILL_BOSS_WITHIN_MOVES:
                return KillBossWithinMoves(count);
            case STAR_OBJECTIVE.BURST_COMBO:
                return BurstCombo(count);
            case STAR_OBJECTIVE.WIN_WITHIN_MOVES:
                return WinWithinMoves(count);
            case STAR_OBJECTIVE.FORM_LINE_GEMS:
                return BurstLineGem(count);
            case STAR_OBJECTIVE.FORM_BLASTER_GEMS:
                return BurstBlasterGem(count);
            case STAR_OBJECTIVE.FORM_HYPER_GEMS:
                return BurstHyperGem(count);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_RED_UNITS:
                return CheckWithOnlyColor(MUnit.enumUnitElement.eRED);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_BLUE_UNITS:
                return CheckWithOnlyColor(MUnit.enumUnitElement.eBLUE);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_GREEN_UNITS:
                return CheckWithOnlyColor(MUnit.enumUnitElement.eGREEN);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_YELLOW_UNITS:
                return CheckWithOnlyColor(MUnit.enumUnitElement.eYELLOW);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_PURPLE_UNITS:
                return CheckWithOnlyColor(MUnit.enumUnitElement.ePURPLE);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_X_OR_LESS_STAR_UNITS:
                // count here is the highest rarity tier allowed, not an amount of anything.
                return CheckWithRarity((int)count);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_X_OR_LESS_UNITS:
                // count here is the largest number of formation units allowed.
                return CheckUnitCountBelow((int)count);
            case STAR_OBJECTIVE.KILL_BOSS_WITHOUT_RED_UNITS:
                return CheckWithoutColor(MUnit.enumUnitElement.eRED);
            case STAR_OBJECTIVE.KILL_BOSS_WITHOUT_BLUE_UNITS:
                return CheckWithoutColor(MUnit.enumUnitElement.eBLUE);
            case STAR_OBJECTIVE.KILL_BOSS_WITHOUT_GREEN_UNITS:
                return CheckWithoutColor(MUnit.enumUnitElement.eGREEN);
            case STAR_OBJECTIVE.KILL_BOSS_WITHOUT_YELLOW_UNITS:
                return CheckWithoutColor(MUnit.enumUnitElement.eYELLOW);
            case STAR_OBJECTIVE.KILL_BOSS_WITHOUT_PURPLE_UNITS:
                return CheckWithoutColor(MUnit.enumUnitElement.ePURPLE);
            case STAR_OBJECTIVE.TOTAL_MORE_THAN_X_DAMAGE:
                return DealTotalDamage(count);
            case STAR_OBJECTIVE.TOTAL_MORE_THAN_X_HEALING:
                return TotalHeal(count);
            case STAR_OBJECTIVE.BURST_POWER_GEMS:
                return BurstPowerGems(count);
            case STAR_OBJECTIVE.WIN_WITH_X_OR_MORE_HP_LEFT:
                return WinWithHP(count);
            case STAR_OBJECTIVE.USE_ANY_SKILL_X_AMOUNT_OF_TIMES:
                return UnitSkillUsed(count);
            case STAR_OBJECTIVE.KILL_BOSS_WITH_A_SKILL:
                return KillBossWithSkill(count);
            case STAR_OBJECTIVE.DO_NOT_USE_UNIT_SKILLS:
                return NoSkillUsed();
            default:
                return false;
        }
    }

    /// <summary>
    /// Fails if the ally's leader card or any non-null unit in the selected formation has the given
    /// element. The loop does not stop at the first match, and a missing ally or leader card just
    /// skips that part of the check.
    /// </summary>
    bool CheckWithoutColor(MUnit.enumUnitElement color)
    {
        bool systemValid = true;

        //check leader
        SocialPlayer sp = GameUtility.GetGamePlayer().battleData.ally;
        if (sp != null && sp.leaderCard != null && sp.leaderCard.getMetaUnit().UnitElement == color)
        { systemValid = false; }
        //check number of battle units involved.
        foreach (Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
        {
            if (unit == null)
                continue;

            if (unit.getMetaUnit().UnitElement == color)
            {
                systemValid = false;
            }
        }

        return systemValid;
    }

    /// <summary>
    /// Mirror of CheckWithoutColor: any leader or unit of another element fails it. With no ally
    /// leader and an all-null formation nothing is compared, so it returns true.
    /// </summary>
    bool CheckWithOnlyColor(MUnit.enumUnitElement color)
    {
        bool systemValid = true;

        //check leader
        SocialPlayer sp = GameUtility.GetGamePlayer().battleData.ally;
        if (sp != null && sp.leaderCard != null && sp.leaderCard.getMetaUnit().UnitElement != color)
        { systemValid = false; }
        //check number of battle units involved.
        foreach (Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
        {
            if (unit == null)
                continue;

            if (unit.getMetaUnit().UnitElement != color)
            {
                systemValid = false;
            }
        }

        return systemValid;
    }

    /// <summary>
    /// Passes when the leader and every formation unit have RarityTier at or below rarity; for
    /// rarity 3 a tier-4 unit fails it and tier-3 units pass.
    /// </summary>
    bool CheckWithRarity(int rarity)
    {
        bool systval = true;

        //check leader
        SocialPlayer sp = GameUtility.GetGamePlayer().battleData.ally;
        if (sp != null && sp.leaderCard != null && sp.leaderCard.getMetaUnit().RarityTier > rarity)
        { systval = false; }
        //check number of battle units involved.
        foreach (Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
        {
            if (unit == null)
                continue;

            if (unit.getMetaUnit().RarityTier > rarity)
            {
                systval = false;
            }
        }

        return systval;
    }

    /// <summary>
    /// Counts only non-null formation slots; the ally leader is not counted. The comparison is
    /// strict, so with count 3 a formation of 3 passes and a formation of 4 fails.
    /// </summary>
    bool CheckUnitCountBelow(int count)
    {
        bool systemValid = true;

        //check number of battle units involved.
        int sz = 0;
        foreach (Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
        {
            if (unit == null)
                continue;
            
            sz++;
        }
        if (sz > count)
        {
            systemValid = false;
        }
        // Progress stores the raw unit count, uncapped, so it shows the actual number used.
        m_starProgress[starCheck] = sz;
        return systemValid;
    }

    /// <summary>
    /// Each colour in the list must reach requiredNumber on its own; the counts are not summed. For
    /// a colour, the tracker value is first raised to the stored progress if lower, then the slot
    /// gets the smaller of count and requirement. Example with required 20: a tracker red of 25
    /// stays 25, the slot shows 20 and it passes; a tracker red of 12 with stored progress 15 is
    /// raised to 15, the slot shows 15 and it fails.
    /// </summary>
    bool BurstColorGem(List<Tile.TileType> tileType, SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;

        foreach (Tile.TileType t in tileType)
        {
            int sc = 0;
            switch (t)
            {
                case Tile.TileType.kRed:
                    if (bf.GemBurstRed < m_starProgress[starCheck])
                        bf.GemBurstRed = m_starProgress[starCheck];
                    // The slot is rewritten on each pass of the loop, so for a multi-colour goal
                    // it ends holding the capped count of the last colour in the list.
                    m_starProgress[starCheck] = bf.GemBurstRed > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstRed;
                    sc = bf.GemBurstRed;
                    break;
                case Tile.TileType.kGreen:
                    if (bf.GemBurstGreen < m_starProgress[starCheck])
                        bf.GemBurstGreen = m_starProgress[starCheck];
                    m_starProgress[starCheck] = bf.GemBurstGreen > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstGreen;
                    sc = bf.GemBurstGreen;
                    break;
                case Tile.TileType.kBlue:
                    if (bf.GemBurstBlue < m_starProgress[starCheck])
                        bf.GemBurstBlue = m_starProgress[starCheck];
                    m_starProgress[starCheck] = bf.GemBurstBlue > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstBlue;
                    sc = bf.GemBurstBlue;
                    break;
                case Tile.TileType.kYellow:
                    if (bf.GemBurstYellow < m_starProgress[starCheck])
                        bf.GemBurstYellow = m_starProgress[starCheck];
                    m_starProgress[starCheck] = bf.GemBurstYellow > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstYellow;
                    sc = bf.GemBurstYellow;
                    break;
                case Tile.TileType.kPurple:
                    if (bf.GemBurstPurple < m_starProgress[starCheck])
                        bf.GemBurstPurple = m_starProgress[starCheck];
                    m_starProgress[starCheck] = bf.GemBurstPurple > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstPurple;
                    sc = bf.GemBurstPurple;
                    break;
                case Tile.TileType.kHealing:
                    if (bf.GemBurstHeal < m_starProgress[starCheck])
                        bf.GemBurstHeal = m_starProgress[starCheck];
                    m_starProgress[starCheck] = bf.GemBurstHeal > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstHeal;
                    sc = bf.GemBurstHeal;
                    break;
                default:
                    // A tile type with no counter counts as met, so it never fails the goal.
                    sc = (int)requiredNumber;
                    break;
            }
            // The &= keeps a failure from an earlier colour even if later colours pass.
            systemValid &= sc >= requiredNumber;
        }
       
        return systemValid;
    }

    /// <summary>
    /// A lower-is-better goal: passes when the moves on the last wave are at most requiredNumber,
    /// and zero moves also passes. Progress is the raw move count, not capped.
    /// </summary>
    bool KillBossWithinMoves(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        // Stored progress replaces the tracker value only when the tracker reads zero; a nonzero
        // tracker value always wins, even if it is smaller.
        if (bf.MovesOnLastWave == 0 && m_starProgress[starCheck] > 0)
        {
            bf.MovesOnLastWave = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.MovesOnLastWave;
        systemValid = (bf.MovesOnLastWave) <= requiredNumber;
        return systemValid;
    }

    bool BurstCombo(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.ComboCount == 0 && m_starProgress[starCheck] > 0)
        {
            bf.ComboCount = m_starProgress[starCheck];
        }
        // Progress is capped at the requirement for display, while the pass test uses the uncapped
        // count: with required 5 and 8 combos the slot shows 5 and the goal passes.
        m_starProgress[starCheck] = bf.ComboCount > (int)requiredNumber ? (int)requiredNumber : bf.ComboCount;
        systemValid = (SecureInt)bf.ComboCount >= requiredNumber;
        return systemValid;
    }

    /// <summary>
    /// Same shape as KillBossWithinMoves but reads MoveCount: with required 15, 12 moves passes and
    /// shows 12, while 18 fails and shows 18.
    /// </summary>
    bool WinWithinMoves(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.MoveCount == 0 && m_starProgress[starCheck] > 0)
        {
            bf.MoveCount = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.MoveCount;
        systemValid = bf.MoveCount <= requiredNumber;
        return systemValid;
    }

    /// <summary>
    /// The line, blaster and hyper helpers share one pattern: restore an empty tracker counter from
    /// stored progress, cap the slot at the requirement, and pass when the uncapped count reaches
    /// it.
    /// </summary>
    bool BurstLineGem(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.GemBurstLine == 0 && m_starProgress[starCheck] > 0)
        {
            bf.GemBurstLine = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.GemBurstLine > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstLine;
        systemValid = (SecureInt)bf.GemBurstLine >= requiredNumber;
        return systemValid;
    }
    bool BurstBlasterGem(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.GemBurstBlaster == 0 && m_starProgress[starCheck] > 0)
        {
            bf.GemBurstBlaster = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.GemBurstBlaster > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstBlaster;
        systemValid = (SecureInt)bf.GemBurstBlaster >= requiredNumber;
        return systemValid;
    }
    bool BurstHyperGem(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.GemBurstHyper == 0 && m_starProgress[starCheck] > 0)
        {
            bf.GemBurstHyper = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.GemBurstHyper > (int)requiredNumber ? (int)requiredNumber : bf.GemBurstHyper;
        systemValid = (SecureInt)bf.GemBurstHyper >= requiredNumber;
        return systemValid;
    }
    /// <summary>
    /// Counts skill uses of any unit; the restore writes into UnitSkillsUsed, the same counter
    /// NoSkillUsed reads.
    /// </summary>
    bool UnitSkillUsed(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.UnitSkillsUsed == 0 && m_starProgress[starCheck] > 0)
        {
            bf.UnitSkillsUsed = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.UnitSkillsUsed > (int)requiredNumber ? (int)requiredNumber : bf.UnitSkillsUsed;
        systemValid = (SecureInt)bf.UnitSkillsUsed >= requiredNumber;
        return systemValid;
    }
    /// <summary>
    /// Ignores requiredNumber and the progress slot; the result is the tracker's flag alone, so
    /// this goal's progress entry keeps whatever it held.
    /// </summary>
    bool KillBossWithSkill(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        systemValid = bf.SkillKilledBoss;
        return systemValid;
    }
    /// <summary>
    /// Passes only when UnitSkillsUsed is zero. Any positive stored progress is copied into an
    /// empty counter, so a skill use recorded earlier keeps failing the goal.
    /// </summary>
    bool NoSkillUsed()
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.UnitSkillsUsed == 0 && m_starProgress[starCheck] > 0)
        {
            bf.UnitSkillsUsed = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.UnitSkillsUsed; 
        systemValid = (bf.UnitSkillsUsed == 0);
        return systemValid;
    }
    /// <summary>
    /// Works in whole percents: the tracker's end ratio times 100 is compared with stored progress
    /// and raised if lower, then truncated into the slot. A ratio of 0.456 gives 45.6, so the slot
    /// shows 45, and it passes a requirement of 45 because the test uses the untruncated 45.6.
    /// </summary>
    bool WinWithHP(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if ((bf.HPRatioOnEnd * 100) < m_starProgress[starCheck])
        {
            bf.HPRatioOnEnd = (float)m_starProgress[starCheck] / 100f;
        }
        m_starProgress[starCheck] = (int)(bf.HPRatioOnEnd * 100);
        systemValid = (bf.HPRatioOnEnd * 100) >= (int)requiredNumber;
        return systemValid;
    }

    /// <summary>
    /// Sums line, blaster and hyper bursts. Unlike the other counter helpers it never writes back
    /// to the tracker: a larger stored progress only replaces the local sum. Example: 3 line + 2
    /// blaster + 1 hyper gives 6; stored progress 8 makes it 8; with required 10 the slot shows 8
    /// and the goal fails.
    /// </summary>
    bool BurstPowerGems(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        int sc = bf.GemBurstBlaster + bf.GemBurstHyper + bf.GemBurstLine;

        if (m_starProgress[starCheck] > sc)
        {
            sc = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = sc>(int)requiredNumber?(int)requiredNumber:sc;
        systemValid = sc >= requiredNumber;
        return systemValid;
    }
    /// <summary>
    /// Total damage across the battle; progress is capped at the requirement, and the pass test
    /// uses the uncapped total.
    /// </summary>
    bool DealTotalDamage(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.DamageTotalBattle == 0 && m_starProgress[starCheck] > 0)
        {
            bf.DamageTotalBattle = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.DamageTotalBattle > (int)requiredNumber ? (int)requiredNumber : bf.DamageTotalBattle;
        systemValid = bf.DamageTotalBattle >= requiredNumber; 
        return systemValid;
    }
    /// <summary>
    /// Same pattern as DealTotalDamage, applied to the healing total.
    /// </summary>
    bool TotalHeal(SecureInt requiredNumber)
    {
        BattleAchievementTracker bf = BattleAchievementTracker.Instance;
        bool systemValid = true;
        if (bf.HealTotalBattle == 0 && m_starProgress[starCheck] > 0)
        {
            bf.HealTotalBattle = m_starProgress[starCheck];
        }
        m_starProgress[starCheck] = bf.HealTotalBattle > (int)requiredNumber ? (int)requiredNumber : bf.HealTotalBattle;
        systemValid = bf.HealTotalBattle >= requiredNumber; 
        return systemValid;
    }
}
