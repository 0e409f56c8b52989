/*
 * Builds the enemy waves of a battle one at a time and keeps track of which wave is current.
 * GetNextWave destroys the previous wave's objects, advances the one-based CurrentWaveId and picks
 * a generator: random debug enemies, a fixed single enemy while tutorialStep is 0, or
 * GenerateWave, which loads up to five enemies from the player's battleData. In normal battles
 * each enemy gets a loot drop from RollForLoot, a weighted draw raised by the talent bonuses that
 * Init stores. In event battles the drop comes from the mob's own reward_item. ReOrderUnits then
 * sorts the wave by unit size before it is returned.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveManager : MonoBehaviour
{
    public int _totalWaves = 10;
    private int _currentWaveId;

	/// <summary>
	/// Enemies of the wave now on the field. GetNextWave and ResetWaveManager destroy their
	/// GameObjects.
	/// </summary>
	public List<EnemyController> _currentWave;
	/// <summary>
	/// Prefabs that DebugGenerateRandomWave picks from at random. _maxEnemiesPerWave is read only
	/// there.
	/// </summary>
	public GameObject[] _enemyPool;
	
	public int _maxEnemiesPerWave;

    /// <summary>
    /// Talent bonuses stored as fractions. RollForLoot adds the chance times this value, so 0.2
    /// turns a weight of 10 into 12. Both stay zero unless Init sets them.
    /// </summary>
    private float extraPartDropChance;
    private float extraUnitDropChance;
	
	/// <summary>
	/// One-based: 0 means no wave has been generated yet, and GenerateWave reads waveList at
	/// CurrentWaveId - 1.
	/// </summary>
	public int CurrentWaveId
    {
        get { return _currentWaveId; }
        private set { _currentWaveId = value; }
    }


    public int TotalWaves
    {
        get { return _totalWaves; }
        set { _totalWaves = value; }
    }

    public List<EnemyController> CurrentWave
    {
        get { return _currentWave; }

        private set { _currentWave = value; }
    }
    
    void Start()
	{
		Init();
	}
	
	void Update()
	{
	}

    /// <summary>
    /// Reads the player's talent levels and stores the drop bonus of each drop-rate talent as its
    /// per-level increase times its level, so 0.05 at level 3 gives 0.15. It returns early, leaving
    /// the bonuses unchanged, when there is no player or no TalentManager in the scene.
    /// </summary>
    void Init()
    {
        D.Log("Initializing Talent for Drop Rate Increase.");

        TalentManager talentManager = FindObjectOfType(typeof(TalentManager)) as TalentManager;
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();

        if (gamePlayer == null)
        {
            D.Warn("null == gamePlayer");
            return;
        }
        if(gamePlayer.GetTalents() != null)
        {
            if (null == talentManager)
            {
                D.Warn("null == talentManager");
                return;
            }
            foreach (KeyValuePair<int, int> pair in gamePlayer.GetTalents())
            {
                int level = pair.Value;
                if (level > 0)
                {
                    int id = pair.Key;
                    if (talentManager.GetTalentType(id) == TalentManager.TalentType.PartDropRateIncrease)
                    {
                        extraPartDropChance = talentManager.GetTalent(id).PartDropRateIncrease * level;
                    }
                    else if (talentManager.GetTalentType(id) == TalentManager.TalentType.BotDropRateIncrease)
                    {
                        extraUnitDropChance = talentManager.GetTalent(id).BotDropRateIncrease * level;
                    }
                }
            }
        }
        else
        {
            D.Log("WaveManager | Unable to Get Talents Level.");
        }
    }

    public List<EnemyController> DebugGenerateRandomWave()
    {
        List<EnemyController> newWave = new List<EnemyController>();

        for (int i = 0; i < _maxEnemiesPerWave; i++)
        {
            // GetUpperBound(0) + 1 is the array length, and integer Random.Range excludes its
            // maximum, so every prefab index can be picked.
            int id = Random.Range(0, _enemyPool.GetUpperBound(0) + 1);
            EnemyController newEnemy = (Instantiate(_enemyPool[id], Vector3.zero, transform.rotation) as GameObject).GetComponent<EnemyController>();
            newWave.Add(newEnemy);
        }

        return newWave;
    }

    /// <summary>
    /// Builds the one-enemy wave used while tutorialStep is 0, from fixed stats and a purple tile
    /// type.
    /// </summary>
    public List<EnemyController> GenerateNodeZeroWave() 
    {
        List<EnemyController> newWave = new List<EnemyController>();
        newWave.Add(EnemyController.LoadEnemyWithStats(238, 4800, 500, 3, Tile.TileType.kPurple));

        return newWave;
    }

	/// <summary>
	/// Reads the current wave's mob list from battleData, loads at most five enemies and gives each
	/// one its death loot.
	/// </summary>
	public List<EnemyController> GenerateWave()
	{		
		BattleData bd = GameUtility.GetGamePlayer().battleData;
        WaveData wd = bd.waveList[CurrentWaveId - 1];
		
		List<EnemyController> newWave = new List<EnemyController>();
        List<MMasterLoot> lootList = new List<MMasterLoot>();

        if (bd.lootTable != null)
        {
            // This is the battle data's own list, not a copy, so the removals below change
            // bd.lootTable for the rest of the battle.
            lootList = bd.lootTable;
        }

		int cntEnemies = 0;
        EnemyController enemy;
		foreach (MobUnit mob in wd.mobUnits)
		{ 
			// Only enemies that loaded count toward the cap of five. A mob whose file fails to
			// load is skipped.
			if (cntEnemies >= 5)
				break;
            
            enemy = EnemyController.LoadFromFile(mob);
            
            if (enemy)
            {
                if (!QuestStatus.isEvent)
                {
                    newWave.Add(enemy);

                    // Boss odds are used when the mob file name is boss_group.
                    enemy.lootOnDeath = RollForLoot(lootList, mob.GetMobGroup(), mob.GetFileName() == "boss_group");
                    //remove this item from the loot table so it can't drop again
                    if (enemy.lootOnDeath != null && (enemy.lootOnDeath.RewardType == 2 || enemy.lootOnDeath.RewardType == 3))
                    {
                        // Only reward types 2 and 3 are removed, so other loot can still drop from
                        // several enemies.
                        lootList.Remove(enemy.lootOnDeath);
                    }
                }
                else
                {
                    if (mob.reward_item != null)
                    {
                        // In event battles the drop is fixed by the mob's reward_item. Types 2 and
                        // 3 get an ln of 1, type 2 also takes emi from rw, and any other type sets
                        // ln to rw.
                        MMasterLoot loot = new MMasterLoot();
                        loot.rt = (int)mob.reward_item.rt;
                        
                        if (loot.RewardType == 2)
                        {
                            loot.ln = 1;
                            loot.emi = (int)mob.reward_item.rw;
                        }
                        else if (loot.RewardType == 3)
                        {
                            loot.ln = 1;
                        }
                        else
                        {
                            loot.ln = (int)mob.reward_item.rw;
                        }
                        
                        enemy.lootOnDeath = loot;

                    }
                    newWave.Add(enemy); 
                }
                
                // Marks the mob's unit as seen by the player, whether or not the battle is an
                // event.
                GameUtility.GetGamePlayer().SetPlayerUnitKnowledge(mob.unit_id, UnitKnowledgeType.Seen, true);
                cntEnemies++;
            }
		}
        //re-order the units
        
        return ReOrderUnits(newWave);
	}
    /// <summary>
    /// Sorts units into groups by metaUnit.UnitSize (1 huge, 2 large, 3 regular) and joins the
    /// groups in an order that depends on how many units of each size there are.
    /// </summary>
    private List<EnemyController> ReOrderUnits(List<EnemyController> newWave)
    {
        List<EnemyController> result = new List<EnemyController>();
        List<EnemyController> sizeRegular = new List<EnemyController>();
        List<EnemyController> sizeLarge = new List<EnemyController>();
        List<EnemyController> sizeHuge = new List<EnemyController>();

        foreach (var unit in newWave)
        {
            switch (unit.metaUnit.UnitSize)
            {
                case 1:
                    {
                        sizeHuge.Add(unit);
                        break;
                    }
                case 2:
                    {
                        sizeLarge.Add(unit);
                        break;
                    }
                case 3:
                    {
                        sizeRegular.Add(unit);
                        break;
                    }
            }
        }

        // With five or more units, the first rule that matches sets the order. Three large or
        // three huge units lead; otherwise a single regular, large or huge unit leads; otherwise
        // the order is regular, large, huge. For example, huge, huge, huge, regular, large matches
        // the second rule and gives the three huge, then the regular, then the large.
        if (newWave.Count >= 5)
        {
            if (sizeLarge.Count == 3)
            {
                result.AddRange(sizeLarge);
                result.AddRange(sizeRegular);
                result.AddRange(sizeHuge);
            }
            else if (sizeHuge.Count == 3)
            {
                result.AddRange(sizeHuge);
                result.AddRange(sizeRegular);
                result.AddRange(sizeLarge);
            }
            else if (sizeRegular.Count == 1)
            {
                result.AddRange(sizeRegular);
                result.AddRange(sizeLarge);
                result.AddRange(sizeHuge);
            }
            else if (sizeLarge.Count == 1)
            {
                result.AddRange(sizeLarge);
                result.AddRange(sizeRegular);
                result.AddRange(sizeHuge);
            }
            else if (sizeHuge.Count == 1)
            {
                result.AddRange(sizeHuge);
                result.AddRange(sizeRegular);
                result.AddRange(sizeLarge);
            }
            else
            {
                result.AddRange(sizeRegular);
                result.AddRange(sizeLarge);
                result.AddRange(sizeHuge);
            }
        }
        else
        {
            result.AddRange(sizeRegular);
            result.AddRange(sizeLarge);
            result.AddRange(sizeHuge);
        }

        return result;
    }

    /// <summary>
    /// Weighted draw: every loot entry goes into the pool as many times as its chance, and one slot
    /// is picked at random. With chances 3 and 1 the pool has four slots, so the first entry drops
    /// three times in four. Returns null, meaning no drop, only when every chance is zero;
    /// otherwise something always drops.
    /// </summary>
    private MMasterLoot RollForLoot(List<MMasterLoot> lootTable, MMobGroup mobGroup, bool isBoss)
    {
        BattleData bd = GameUtility.GetGamePlayer().battleData;
        Dictionary<int, MMasterLoot> pool = new Dictionary<int, MMasterLoot>();

        int poolSize = 0;

        foreach (MMasterLoot l in lootTable)
        {
            int lootChance = 0;
            
            //can this robot/unit drop
            if (l.RewardType == 3)
            {
                // Unit drops (type 3) are left out when the mob group disables drops, or for a
                // boss when the level stats' ebd is 0.
                if (mobGroup != null && mobGroup.IsMobDisableDrop())
                {
                    continue;
                }
                else if (isBoss && bd.GetLevelStats().ebd == 0)
                {
                    continue;
                }
            }

            if (isBoss)
            {
                lootChance += l.BossChance;
            }
            else
            {
                lootChance += l.MobChance;
            }

            //add droprate cahnce base on talents
            if (l.RewardType == 1 || l.RewardType == 2)
            {
                // The bonus is truncated to int, so small weights may gain nothing: 3 × 0.2 = 0.6
                // adds 0.
                lootChance += (int)(lootChance * extraPartDropChance);
            }
            else if (l.RewardType == 3)
            {
                lootChance += (int)(lootChance * extraUnitDropChance);
            }


            for (int i = 0; i < lootChance; ++i)
            {
                // Keys run from 0 to poolSize - 1 with no gaps, so any index below pool.Count is a
                // valid key.
                pool.Add(poolSize++, l);
            }
        }

        if (pool.Count == 0)
        {
            return null;
        }

        int idx = Random.Range(0, pool.Count);

        return pool[idx];
    }

	public List<EnemyController> GetNextWave()
	{
        // Returns null once the last wave has been handed out.
        if (TotalWaves == CurrentWaveId)
        {
            return null;
        }
        
        //get rid of previous wave
	    if (CurrentWave != null)
	    {
	        for (int i = 0; i < CurrentWave.Count; i ++ )
	        {
	            // Old enemies are destroyed before the new wave replaces the list.
	            Destroy(CurrentWave[i].gameObject);
	        }  
	    }

        // The id is raised before generating because GenerateWave reads waveList at CurrentWaveId
        // - 1.
        CurrentWaveId += 1;

        if (PuzzleConstants.Instance.UseFakeData)
        {
            CurrentWave = DebugGenerateRandomWave();
        }
        else if (GameUtility.GetGamePlayer().tutorialStep == 0)
        {
            CurrentWave = GenerateNodeZeroWave();
        }
        else
        {
            CurrentWave = GenerateWave();
        }
        return CurrentWave;
	}
    
    // If any one is alive or will revive, return false
    public bool AreAllEnemiesDead()
    {
        bool isDead = true;

        // Every unit is checked, and an empty wave counts as all dead.
        foreach (EnemyController unit in CurrentWave)
        {
            if (unit.IsAlive() || unit.WillRevive())
            {
                isDead = false;
            }
        }

        return isDead;
    }

    public bool IsLastWave()
    {
        // Same test that GetNextWave uses to stop producing waves.
        return TotalWaves == CurrentWaveId;
    }

    /// <summary>
    /// Restores a battle in progress: TotalWaves becomes the wave count and CurrentWaveId becomes
    /// the saved curr_wave, so the next GetNextWave builds waveList index curr_wave. Returns false
    /// when there is no battle data.
    /// </summary>
    public bool LoadBattleData()
    {
        BattleData bd = GameUtility.GetGamePlayer().battleData;
        if (bd == null)
        {
            return false;
        }
        //Set the parameters to resume this stage
        TotalWaves = bd.waveList.Count;
        CurrentWaveId = bd.curr_wave;

        return true;
    }

    private bool LoadNextWave()
    {
        BattleData bd = GameUtility.GetGamePlayer().battleData;

        if (bd == null)
        {
            return false;
        }
        
        // no more waves, battleData will return null
        if (CurrentWaveId >= bd.waveList.Count)
        {
            return false;
        }
        
        WaveData wd = bd.waveList[CurrentWaveId - 1];
        foreach (MobUnit mob in wd.mobUnits)
        {
        }
           
        return false;
    }
    /// <summary>
    /// Sets the wave counter back to 0 so the next GetNextWave builds wave 1, and destroys the
    /// current enemies' objects.
    /// </summary>
    public void ResetWaveManager()
    {
        CurrentWaveId = 0;
        if (CurrentWave != null)
        {
            for (int i = 0; i < CurrentWave.Count; i++)
            {
                Destroy(CurrentWave[i].gameObject);
            }
            CurrentWave = new List<EnemyController>();
        }
    }
}
