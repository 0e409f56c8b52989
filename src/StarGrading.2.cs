/*
 * Grades a battle's two optional star objectives. InitData stores each objective type and required
 * count, evaluates both at once through ValidityCheck, and caches the results that STAR_TWO and
 * STAR_THREE return. Gem, move, combo, damage, heal, HP and skill objectives read counters from
 * BattleAchievementTracker.Instance. Unit objectives inspect the player's selected formation and
 * the leader card in QuestStatus.m_currentaID. Because results are computed only inside InitData,
 * it must run after the counters and the formation reflect the finished battle.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarGrading
{
	/// <summary>
	/// Required counts for the two-star and three-star objectives, in the same order as star[0] and
	/// star[1].
	/// </summary>
	public SecureInt m_starReq2;
	public SecureInt m_starReq3;
	private BattleData.STAR_OBJECTIVE m_objType2;
	private BattleData.STAR_OBJECTIVE m_objType3;
	
	public MLevelStats levelstats;
	
	public StarGrading(MLevelStats _levelstats)
	{
		levelstats = _levelstats;
	}
	
	// getters
	public BattleData.STAR_OBJECTIVE STAR2OBJECTIVE
	{ get { return m_objType2; } }
	public BattleData.STAR_OBJECTIVE STAR3OBJECTIVE
	{ get { return m_objType3; } }
	
	/// <summary>
	/// star[0] holds the two-star result and star[1] the three-star result; both stay false until
	/// InitData runs.
	/// </summary>
	private bool[] star = new bool[2];
	public bool STAR_TWO { get { return star[0]; } }
	public bool STAR_THREE { get { return star[1]; }	}
	
	public void InitData(	BattleData.STAR_OBJECTIVE objective2, SecureInt requiredCount2,
						 	BattleData.STAR_OBJECTIVE objective3, SecureInt requiredCount3)
	{
		this.m_objType2 = objective2;
		this.m_objType3 = objective3;
		
		this.m_starReq2 = requiredCount2;
		this.m_starReq3 = requiredCount3;	
		
		//Check validity of the objectives
		star[0] = ValidityCheck(m_objType2, m_starReq2);
		star[1] = ValidityCheck(m_objType3, m_starReq3);
	}	
	
	/// <summary>
	/// Routes an objective to its check and passes count through. Objective types with no case
	/// return false, so that star is not awarded. The color-based unit checks ignore count, while
	/// the rarity and unit-count checks cast it to int.
	/// </summary>
	bool ValidityCheck(BattleData.STAR_OBJECTIVE objective, SecureInt count)
	{
		switch (objective)
		{
		case BattleData.STAR_OBJECTIVE.BURST_RED_GEMS:
			List<Tile.TileType> red = new List<Tile.TileType>();
			red.Add(Tile.TileType.kRed);
			return BurstColorGem(red, count);
		case BattleData.STAR_OBJECTIVE.BURST_BLUE_GEMS:
			List<Tile.TileType> blue = new List<Tile.TileType>();
			blue.Add(Tile.TileType.kBlue);
			return BurstColorGem(blue, count);
		case BattleData.STAR_OBJECTIVE.BURST_GREEN_GEMS:
			List<Tile.TileType> green = new List<Tile.TileType>();
			green.Add(Tile.TileType.kGreen);
			return BurstColorGem(green, count);
		case BattleData.STAR_OBJECTIVE.BURST_YELLOW_GEMS:
			List<Tile.TileType> yellow = new List<Tile.TileType>();
			yellow.Add(Tile.TileType.kYellow);
			return BurstColorGem(yellow, count);
		case BattleData.STAR_OBJECTIVE.BURST_PURPLE_GEMS:
			List<Tile.TileType> purple = new List<Tile.TileType>();
			purple.Add(Tile.TileType.kPurple);
			return BurstColorGem(purple, count);
		case BattleData.STAR_OBJECTIVE.BURST_HEAL_GEMS:
			List<Tile.TileType> heal = new List<Tile.TileType>();
			heal.Add(Tile.TileType.kPink);
			return BurstColorGem(heal, count);
		// A multi-color objective needs each listed color to reach count on its own. With count 30
		// and red 30, blue 25, green 40 bursts, blue fails and the star is lost.
		case BattleData.STAR_OBJECTIVE.BURST_RED_BLUE_GREEN_GEMS:
			List<Tile.TileType> area = new List<Tile.TileType>();
			area.Add(Tile.TileType.kRed);
			area.Add(Tile.TileType.kBlue);
			area.Add(Tile.TileType.kGreen);	
			return BurstColorGem(area, count);		
		case BattleData.STAR_OBJECTIVE.BURST_PURPLE_YELLOW_GEMS:
			List<Tile.TileType> aoe = new List<Tile.TileType>();
			aoe.Add(Tile.TileType.kPurple);
			aoe.Add(Tile.TileType.kYellow);
			return BurstColorGem(aoe, count);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHIN_MOVES:
			return KillBossWithinMoves(count);
		case BattleData.STAR_OBJECTIVE.BURST_COMBO:
			return BurstCombo(count);
		case BattleData.STAR_OBJECTIVE.WIN_WITHIN_MOVES:
			return WinWithinMoves(count);
		case BattleData.STAR_OBJECTIVE.FORM_LINE_GEMS:
			return BurstLineGem(count);
		case BattleData.STAR_OBJECTIVE.FORM_BLASTER_GEMS:
			return BurstBlasterGem(count);
		case BattleData.STAR_OBJECTIVE.FORM_HYPER_GEMS:
			return BurstHyperGem(count);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_RED_UNITS:
			return CheckWithOnlyColor(MUnit.enumUnitElement.eRED);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_BLUE_UNITS:
			return CheckWithOnlyColor(MUnit.enumUnitElement.eBLUE);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_GREEN_UNITS:
			return CheckWithOnlyColor(MUnit.enumUnitElement.eGREEN);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_YELLOW_UNITS:
			return CheckWithOnlyColor(MUnit.enumUnitElement.eYELLOW);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_ONLY_PURPLE_UNITS:
			return CheckWithOnlyColor(MUnit.enumUnitElement.ePURPLE);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_X_OR_LESS_STAR_UNITS:
			return CheckWithRarity((int)count);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_X_OR_LESS_UNITS:
			return CheckUnitCountBelow((int)count);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHOUT_RED_UNITS:
			return CheckWithoutColor(MUnit.enumUnitElement.eRED);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHOUT_BLUE_UNITS:
			return CheckWithoutColor(MUnit.enumUnitElement.eBLUE);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHOUT_GREEN_UNITS:
			return CheckWithoutColor(MUnit.enumUnitElement.eGREEN);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHOUT_YELLOW_UNITS:
			return CheckWithoutColor(MUnit.enumUnitElement.eYELLOW);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITHOUT_PURPLE_UNITS:
			return CheckWithoutColor(MUnit.enumUnitElement.ePURPLE);
		case BattleData.STAR_OBJECTIVE.TOTAL_MORE_THAN_X_DAMAGE:
			return DealTotalDamage(count);
		case BattleData.STAR_OBJECTIVE.TOTAL_MORE_THAN_X_HEALING:
			return TotalHeal(count);
		case BattleData.STAR_OBJECTIVE.BURST_POWER_GEMS:
			return BurstPowerGems(count);
		case BattleData.STAR_OBJECTIVE.WIN_WITH_X_OR_MORE_HP_LEFT:
			return WinWithHP(count);
		case BattleData.STAR_OBJECTIVE.USE_ANY_SKILL_X_AMOUNT_OF_TIMES:
			return UnitSkillUsed(count);
		case BattleData.STAR_OBJECTIVE.KILL_BOSS_WITH_A_SKILL:
			return KillBossWithSkill(count);
		case BattleData.STAR_OBJECTIVE.DO_NOT_USE_UNIT_SKILLS:
			return NoSkillUsed();
		default:
			return false;
		}
	}
	
	bool CheckWithoutColor(MUnit.enumUnitElement color)
	{
		// Any single unit of the given element makes the result false. The leader card is checked
		// only when both QuestStatus.m_currentaID and its leaderCard are set.
		bool Success = true;
		//Check leaderUnit
		if(QuestStatus.m_currentaID != null 
		&& QuestStatus.m_currentaID.leaderCard != null 
		&& QuestStatus.m_currentaID.leaderCard.getMetaUnit().UnitElement == color)
		{
			Success = false;
		}
		foreach(Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
		{
			// Empty formation slots are skipped, so an empty formation with no leader passes.
			if(unit == null)
			{
				continue;
			}
			if(unit.getMetaUnit().UnitElement == color)
				Success = false;
		}
		return Success;
	}
	
	/// <summary>
	/// Passes only when the leader, if present, and every non-empty formation slot have the given
	/// element.
	/// </summary>
	bool CheckWithOnlyColor(MUnit.enumUnitElement color)
	{
		bool Success = true;
		//Check leaderUnit
		if(QuestStatus.m_currentaID != null 
		&& QuestStatus.m_currentaID.leaderCard != null 
		&& QuestStatus.m_currentaID.leaderCard.getMetaUnit().UnitElement != color)
		{
			Success = false;
		}
		foreach(Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
		{
			if(unit == null)
			{
				continue;
			}
			if(unit.getMetaUnit().UnitElement != color)
				Success = false;
		}
		return Success;
	}
	
	/// <summary>
	/// Fails if the leader or any formation unit has a RarityTier above the limit. With a limit of
	/// 3, one tier-4 unit fails the check, while tier-3 units pass.
	/// </summary>
	bool CheckWithRarity(int rarity)
	{
		bool Success = true;
		//Check leaderUnit
		if(QuestStatus.m_currentaID != null 
		&& QuestStatus.m_currentaID.leaderCard != null 
		&& QuestStatus.m_currentaID.leaderCard.getMetaUnit().RarityTier > rarity)
		{
			Success = false;
		}
		foreach(Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
		{
			if(unit == null)
			{
				continue;
			}
			if(unit.getMetaUnit().RarityTier > rarity)
				Success = false;
		}
		return Success;
	}
	
	/// <summary>
	/// Counts only non-null formation slots, not the leader, and passes when that count is at most
	/// the limit: 4 units against a limit of 4 pass, while 5 fail.
	/// </summary>
	bool CheckUnitCountBelow(int count)
	{
		bool Success = true;
		int unitCount = 0;
		foreach(Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
		{
			if(unit != null)
			{
				unitCount++;
			}
		}
		if(unitCount > count)
		{
			Success = false;
		}
		return Success;
	}
	

	
	/// <summary>
	/// Starts true and ANDs in one result per listed tile type, so an empty list yields true.
	/// </summary>
	bool BurstColorGem(List<Tile.TileType> tileType, SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		bool Success = true;
		foreach (Tile.TileType type in tileType)
		{
			bool sucess2 = true;
			switch(type)
			{
			case Tile.TileType.kRed:
				sucess2 = battleCount.GemBurstRed >= requiredNumber;
				break;
			case Tile.TileType.kGreen:
				sucess2 = battleCount.GemBurstGreen >= requiredNumber;
				break;
			case Tile.TileType.kBlue:
				sucess2 = battleCount.GemBurstBlue >= requiredNumber;
				break;
			case Tile.TileType.kYellow:
				sucess2 = battleCount.GemBurstYellow >= requiredNumber;
				break;
			case Tile.TileType.kPurple:
				sucess2 = battleCount.GemBurstPurple >= requiredNumber;
				break;
			case Tile.TileType.kPink:
				sucess2 = battleCount.GemBurstHeal >= requiredNumber;
				break;
			default:
				// A tile type with no case leaves sucess2 true, so it never causes failure.
				break;
			}
			Success &= sucess2;
		}
		return Success;
	}

	bool KillBossWithinMoves(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		// Passes when the moves counted on the last wave are at most the limit, for example 6
		// moves against a limit of 8.
		return battleCount.MovesOnLastWave <= requiredNumber;
	}
	
	bool BurstCombo(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.ComboCount >= requiredNumber;
	}
	
	bool WinWithinMoves(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.MoveCount <= requiredNumber;
	}
	
	bool BurstLineGem(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.GemBurstLine >= requiredNumber;
	}
	
	bool BurstBlasterGem(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.GemBurstBlaster >= requiredNumber;
	}
	
	bool BurstHyperGem(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.GemBurstHyper >= requiredNumber;
	}
	
	bool UnitSkillUsed(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.UnitSkillsUsed >= requiredNumber;
	}
	
	bool KillBossWithSkill(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		// The required number is ignored; the result is whether the tracker recorded the boss
		// being killed by a skill.
		return battleCount.SkillKilledBoss;
	}
	
	bool NoSkillUsed()
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		// Passes only when the tracker counts no unit skill uses in the battle.
		return battleCount.UnitSkillsUsed == 0;
	}
	
	bool WinWithHP(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		// HPRatioOnEnd is scaled by 100 before the comparison, so a ratio of 0.45 gives 45, which
		// fails a requirement of 50.
		return battleCount.HPRatioOnEnd * 100.0f >=  (int)requiredNumber;
	}
	
	bool BurstPowerGems(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		int blaster = battleCount.GemBurstBlaster;
		int hyper = battleCount.GemBurstHyper;
		int line = battleCount.GemBurstLine;
		// Line, blaster and hyper bursts count toward one total, so 2 + 1 + 3 = 6 meets a
		// requirement of 5.
		int addUp = blaster + hyper + line;
		return addUp >= requiredNumber;
	}
	
	bool DealTotalDamage(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.DamageTotalBattle >= requiredNumber;
	}
	
	bool TotalHeal(SecureInt requiredNumber)
	{
		BattleAchievementTracker battleCount = BattleAchievementTracker.Instance;
		return battleCount.HealTotalBattle >= requiredNumber;
	}
}
