/*
 * Accumulates battle statistics in public counters and a per-unit skill-use table, reached through
 * a cached scene lookup. Damage and healing each add to both a wave total and a battle total. Wave
 * totals and the moves-on-last-wave count are cleared between waves, while Reset clears only the
 * skill table.
 */
using UnityEngine;

public class BattleAchievementTracker : MonoBehaviour 
{	
	private static BattleAchievementTracker _instance = null;
	
	public System.Collections.Generic.Dictionary<uint, int> skillUses = new System.Collections.Generic.Dictionary<uint, int>(); 
	
	public int GemBurstBlue;
	public int GemBurstRed;
	public int GemBurstGreen;
	public int GemBurstYellow;
	public int GemBurstPurple;
	public int GemBurstHeal;
	public int MovesOnLastWave;
	public int MovesOnLevel;
	public int GemBurstLine;
	public int GemBurstBlaster;
	public int GemBurstHyper;
	public int DamageTotalBattle;
	
	public int DamageTotalWave;
	public int HealTotalWave;
	public int HealTotalBattle;
	public int HeroSkillsUsed;
	public int UnitSkillsUsed;
	public bool SkillKilledBoss;
	public float HPRatioOnEnd;
	public int ComboCount;
	public int MoveCount;

	public static BattleAchievementTracker Instance
	{
		get
		{
			// The scene search repeats on each access until a tracker is found; while none exists,
			// null is returned.
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(BattleAchievementTracker)) as BattleAchievementTracker;

			}
			return _instance;
		}
	}	
	
	public void Reset()
	{
		skillUses.Clear();
	}

	public void ResetWaveCounters(){
		HealTotalWave = 0;
		DamageTotalWave = 0;
		MovesOnLastWave = 0;
	}

	public void IncrementDamageCounter(int damage){
		DamageTotalBattle += damage;
		DamageTotalWave += damage;		
	}

	public void IncrementHealCounter(int heal){
		HealTotalWave += heal;
		HealTotalBattle += heal;
	}
	
	public void AddSkillUse(uint unit_id){
		if (skillUses.ContainsKey (unit_id)) {
			skillUses[unit_id]++;
		} else {  
			skillUses[unit_id] = 1;
		}
	}

}
