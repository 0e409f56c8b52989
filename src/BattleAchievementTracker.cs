/*
 * Per-battle tallies for achievement checks, kept on one scene object reached through the lazily
 * cached Instance. Wave sums and battle sums are raised together. ResetWaveCounters clears only
 * the wave sums, so battle totals build up across waves.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleAchievementTracker : MonoBehaviour {
	private static BattleAchievementTracker _instance;
	
	// 	GEM BURST
	public int GemBurstBlue = 0;
	public int GemBurstRed = 0;
	public int GemBurstGreen = 0;
	public int GemBurstYellow = 0;
	public int GemBurstPurple = 0;
	public int GemBurstHeal = 0;
	public int MovesOnLastWave = 0;
	public int MovesOnLevel = 0;
	public int GemBurstLine = 0;
	public int GemBurstBlaster = 0;
	public int GemBurstHyper = 0;
		
	// TOTAL DAMAGE
	public int DamageTotalBattle = 0;
	public int DamageTotalWave = 0;
	
	// TOTAL HEAL
	public int HealTotalWave = 0;
	public int HealTotalBattle = 0;
	
	// BATTLE
	public int HeroSkillsUsed = 0;
	public int UnitSkillsUsed = 0;
	public bool SkillKilledBoss = false;
	public float HPRatioOnEnd = 0;

	public int ComboCount = 0;
	public int MoveCount = 0;
	public Dictionary<uint,int> skillUses = new Dictionary<uint,int>();
	
	/// <summary>
	/// Finds the tracker in the scene on first use and caches it. It returns null if none exists.
	/// </summary>
	public static BattleAchievementTracker Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(BattleAchievementTracker)) as BattleAchievementTracker;
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Clears only the per-unit skill use counts; every other counter keeps its value.
	/// </summary>
	public void Reset() {
		skillUses.Clear();
	}
	
	public void ResetWaveCounters () {
		HealTotalWave = 0;
		DamageTotalWave = 0;
		MovesOnLastWave = 0;
	}
	
	public void IncrementDamageCounter (int damage) {
		DamageTotalBattle += damage;
		DamageTotalWave += damage;
	}
	
	public void IncrementHealCounter(int heal) {
		HealTotalWave += heal;
		HealTotalBattle += heal;
	}
	
	/// <summary>
	/// Counts skill uses per unit id: the first use stores 1, and each later use adds 1.
	/// </summary>
	public void AddSkillUse(uint unit_id) {
		if (skillUses.ContainsKey(unit_id)) {
			skillUses[unit_id]++;
		} else {
			skillUses[unit_id] = 1;
		}
	}
}
