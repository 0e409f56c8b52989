/*
 * Holds one owned unit's saved state on top of StateObject and ties it to two metadata rows: the
 * MUnit found by unit_id, cached in _ref, and the MClassType found from class type and rank.
 * ToDict and the DictionaryExtended constructor form the save and load pair, and the copy
 * constructor goes through that same pair. Level is derived from exp by scanning the "unit_xp"
 * table, and AddEXP and AddXP compare level before and after adding exp to add per-level stat
 * gains parsed from semicolon-separated MUnit strings. Total stats combine MUnit base values,
 * class multipliers and those gains, and EvolveUnit consumes materials before switching unit_id
 * and clearing the cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvbeDor;
using EvbeDor.Analytics;

/// <summary>
/// Class containing the Metadata and User State data about a unit
/// </summary>
public class Unit : StateObject
{

	/// <summary>
	/// The meta identifier of the unit. This is also used as the des id
	/// </summary>
	public uint unit_id;
	/// <summary>
	/// current EXP of the unit
	/// </summary>
	public int exp;
	/// <summary>
	/// Recovery gained from leveling up
	/// </summary>
	public int recovery_gained;
	/// <summary>
	/// HP gained from leveling up
	/// </summary>
	public int hp_gained;
	/// <summary>
	/// Defense gained from leveling up
	/// </summary>
	public int def_gained;
	/// <summary>
	/// Attack gained from leveling up
	/// </summary>
	public int attack_gained;
	/// <summary>
	/// The current level.
	/// </summary>
	public int level;
	/// <summary>
	/// Determine whether the unit is locked for fusion or not.
	/// </summary>
	public bool is_locked;
    /// <summary>
    /// isNew and fusionbonus are neither written by ToDict nor read by the dictionary constructor,
    /// so they are lost on save and load and on copy.
    /// </summary>
    public bool isNew;
	public bool isInSquad;
	public int fusionbonus;
	/// <summary>
	/// A collection of item currently equiped on the unit
	/// </summary>
	public Dictionary<string,Item> items;

	public int unit_leadership;
	public int unit_active_skill;
	/// <summary>
	/// Default for new units only; the dictionary constructor overwrites it with the stored value.
	/// </summary>
	public int skill_level = 1;
    /// <summary>
    /// eClassTypeEmpty (0) marks a unit with no class; GetMetaClassType subtracts 1 from the enum
    /// value, so eClassTypeI maps to offset 0.
    /// </summary>
    public enum enumClassType
    {
        eClassTypeEmpty,
        eClassTypeI,
        eClassTypeII,
        eClassTypeIII,
        eClassTypeIV,
        eClassTypeV,
        eClassTypeVI,
        eClassTypeMAX
    };
    public enumClassType class_type;
    /// <summary>
    /// Multiplied by 10 in GetMetaClassType, so each rank selects a separate block of class rows.
    /// </summary>
    public uint class_type_rank;
    /// <summary>
    /// Constructor
    /// </summary>
    public Unit()
    {
        // Starts at level 1 with exp 0; stat gains start at 0 and grow only through AddEXP or
        // AddXP.
        level = 1;

        // Random.Range with int arguments excludes the upper bound, so this picks 1 to 6
        // (eClassTypeI to eClassTypeVI). eClassTypeEmpty is never rolled here.
        int randVal = UnityEngine.Random.Range(1, 7);
        class_type = (enumClassType)randVal;
        class_type_rank = 1;

        GetMetaClassType();
    }

    /// <summary>
    /// Copy Constructor
    /// </summary>
    public Unit(Unit unit)
        : this(unit.ToDict())
    {
    }

    

    /// <summary>
    /// Chains to the parameterless constructor first, so this unit also gets a random class type at
    /// rank 1.
    /// </summary>
    public Unit(uint u_id) : this()
    {
        unit_id = u_id;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Unit"/> class.
    /// </summary>
    /// <param name="dictionary">Dictionary.</param>
    public Unit(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Unit"/> class.
    /// </summary>
    /// <param name="info">Info.</param>
    public Unit(DictionaryExtended info) : base(info)
    {
        // Convert accepts whatever numeric type the stored value has instead of requiring a uint;
        // class_type_rank below is read the same way.
        unit_id = Convert.ToUInt32( info.Get<object>("unit_id"));
        exp = info.Get<int>("exp");
        recovery_gained = info.Get<int>("recovery_gained");
        hp_gained = info.Get<int>("hp_gained");
        def_gained = info.Get<int>("def_gained");
        attack_gained = info.Get<int>("attack_gained");
        level = info.Get<int>("level");
        is_locked = info.Get<bool>("is_locked");
        isInSquad = info.Get<bool>("isInSquad");
        unit_leadership = info.Get<int>("unit_leadership");
        unit_active_skill = info.Get<int>("unit_active_skill");
        skill_level = info.Get<int>("skill_level");

        // ToDict stores the enum as an int, which is read back and cast here.
        class_type = (enumClassType)info.Get<int>("class_type");
        class_type_rank = Convert.ToUInt32(info.Get<object>("class_type_rank"));

        // Stored data with no class (0) gets a fresh random class at rank 1 on every load until it
        // is saved again with the rolled value.
        if (class_type == enumClassType.eClassTypeEmpty)
        {
            int randVal = UnityEngine.Random.Range(1, 7);
            class_type = (enumClassType)randVal;
            class_type_rank = 1;
        }

        // items stays null when the key is absent, and ToDict then omits the key, so a unit
        // without items round-trips unchanged.
        Dictionary<string, object> items_dict = info.Get<Dictionary<string, object>>("items");
        if (items_dict != null)
        {
            items = new Dictionary<string, Item>();
            foreach (KeyValuePair<string, object> kv in items_dict)
            {
                // A value that is not a Dictionary becomes null through the as cast and is passed
                // to Item as null.
                items.Add(kv.Key, new Item(kv.Value as Dictionary<string, object>));
            }
        }

        GetMetaClassType();
    }

    /// <summary>
    /// Converts the object to a dictionary instance
    /// </summary>
    /// <returns>Dictionary instance.</returns>
    public override Dictionary<string, object> ToDict()
    {
        // Fields are appended to the base dictionary with Add, which throws if the base has
        // already used one of these keys.
        Dictionary<string, object> dict = base.ToDict();

        dict.Add("unit_id", unit_id);
        dict.Add("exp", exp);
        dict.Add("recovery_gained", recovery_gained);
        dict.Add("hp_gained", hp_gained);
        dict.Add("def_gained", def_gained);
        dict.Add("attack_gained", attack_gained);
        dict.Add("level", level);
        dict.Add("is_locked", is_locked);
        dict.Add("isInSquad", isInSquad);
        dict.Add("unit_leadership", unit_leadership);
        dict.Add("unit_active_skill", unit_active_skill);
        dict.Add("skill_level", skill_level);
        dict.Add("class_type", Convert.ToInt32(class_type));
        dict.Add("class_type_rank", class_type_rank);
        
        if (items != null)
        {
            Dictionary<string, object> items_dict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, Item> kv in items)
            {
                items_dict.Add(kv.Key, kv.Value.ToDict());
            }
            dict.Add("items", items_dict);
        }


        return dict;
    }

    public enumClassType GetClassType()
    {
        return class_type;
    }

    public uint GetClassTypeRank()
    {
        return class_type_rank;
    }
    public MClassType GetMetaClassType()
    {
        // Class row id is (class_type - 1) + rank * 10; eClassTypeI rank 1 gives 10, eClassTypeVI
        // rank 2 gives 5 + 20 = 25.
        return (MClassType)GameLoader.Instance.MetaDataManager.GetMetaObject((uint)((int)class_type - 1 + (int)(class_type_rank * 10)), "class_type");

    }
    /// <summary>
    /// Fetches the corresponding MUnit object
    /// </summary>
    /// <returns>The meta unit.</returns>
    /// 
    public MUnit getMetaUnit()
    {
        // The row is cached in _ref after the first lookup; code that changes unit_id must also
        // set _ref to null, as EvolveUnit does, or stale metadata is returned.
        if(_ref == null)
        {
            _ref = GameLoader.Instance.MetaDataManager.GetMetaObject(this.unit_id, "unit_stats");
        }
        return (MUnit)_ref;
    }

    public virtual int GetTotalHP()
    {
        float classmul = 1.0f;
        // HP is ceil(hm * class HP multiplier + hp_gained), with multiplier 1 when no class row
        // exists; hm 100, multiplier 1.2, gained 5 gives 125. Attack and recovery below follow the
        // same form.
        MClassType classRes = GetMetaClassType();

        if (classRes == null)
            classmul = 1.0f;
        else
            classmul = classRes.HP;

        return Mathf.CeilToInt(this.getMetaUnit().hm  * classmul + this.hp_gained);
    }


    public virtual int GetTotalAttack()
    {
        float classmul = 1.0f;
        MClassType classRes = GetMetaClassType();

        if (classRes == null)
            classmul = 1.0f;
        else
            classmul = classRes.Attack;

        return Mathf.CeilToInt(this.getMetaUnit().am * classmul + (this.attack_gained));
    }

    public virtual int GetTotalRecovery()
    {
        float classmul;
        MClassType classRes = GetMetaClassType();

        if (classRes == null)
            classmul = 1.0f;
        else
            classmul = classRes.Recovery;

        return Mathf.CeilToInt(this.getMetaUnit().rm * classmul + (this.recovery_gained));
    }

    public virtual int GetTotalDef()
    {
        // Defense applies no class multiplier and no rounding, just base plus gains.
        return this.getMetaUnit().dm + (this.def_gained);
    }

    public virtual int GetCurrentLevel()
    {
        return level;
    }

	/// <summary>
	/// Walks levels 1..MaxLevel, skipping ones missing from the table, and returns the ID of the
	/// first row whose ExpMod-scaled threshold exceeds _exp. With thresholds 100, 250, 450, exp 120
	/// gives level 2. Exp past every threshold gives MaxLevel, and a missing or empty table gives
	/// 0.
	/// </summary>
	public int GetLevel(int _exp)
	{
		int _level = 0;
		int xpMod = this.getMetaUnit().ExpMod;
		
		MetaTable<MUnitLevel> metaTable = (MetaTable<MUnitLevel>)GameUtility.GetMetaManager().GetMetaTable("unit_xp");
		if (metaTable != null && metaTable.data != null && metaTable.data.Count > 0)
		{
			int maxLevel = this.getMetaUnit().MaxLevel;
			
			for (int levelCount = 1; levelCount <= maxLevel; levelCount++)
			{
				string levelString = levelCount.ToString();
				if (metaTable.data.ContainsKey(levelString))
				{
					MUnitLevel metaUnitLevel = metaTable.data[levelString];
					uint currentNextLevelXp = metaUnitLevel.GetXP(xpMod);
					if (_exp < currentNextLevelXp)
					{
						_level = (int)metaUnitLevel.ID;
						break;
					}
				}
			}
			
			if (_level == 0)
			{
				_level = maxLevel;
			}
		}
		
		return _level;

	}

	/// <summary>
	/// Same scan using the exp field, but it also writes the result into level, which is what
	/// GetCurrentLevel and GetCurrentLevelXP read.
	/// </summary>
	public virtual int GetLevel()
	{
		int _level = 0;
		int xpMod = this.getMetaUnit().ExpMod;

		MetaTable<MUnitLevel> metaTable = (MetaTable<MUnitLevel>)GameUtility.GetMetaManager().GetMetaTable("unit_xp");
		if (metaTable != null && metaTable.data != null && metaTable.data.Count > 0)
		{
			int maxLevel = this.getMetaUnit().MaxLevel;

			for (int levelCount = 1; levelCount <= maxLevel; levelCount++)
			{
				string levelString = levelCount.ToString();
				if (metaTable.data.ContainsKey(levelString))
				{
					MUnitLevel metaUnitLevel = metaTable.data[levelString];
					uint currentNextLevelXp = metaUnitLevel.GetXP(xpMod);

					if (exp < currentNextLevelXp)
					{
						_level = (int)metaUnitLevel.ID;
						break;
					}
				}
			}
			
			if (_level == 0)
			{
				_level = maxLevel;
			}
		}

		level = _level;

        return _level;

	}
	
	public uint GetNextLevelXP()
	{
		// GetLevel() also refreshes the level field as a side effect. Returns the current level's
		// unit_xp value, the threshold GetLevel uses to reach the next one; past MaxLevel 0.
		int _level = GetLevel() + 1;
		if (_level <= this.getMetaUnit().MaxLevel)
		{
			return GetXPForLevel(_level - 1);
		}
		return 0;
	}

	public uint GetLevelXP(int level)
	{
        // Returns the threshold stored on that level's row, i.e. the total exp needed to leave it;
        // above MaxLevel the result is 0.
        if(level <= this.getMetaUnit().MaxLevel)
        {
            return GetXPForLevel(level);
        }
		return 0;
	}
    /// <summary>
    /// Returns the file name to be used when saving. 
    /// All classes that implement the IDataEnitity Interface should override this to return a unique filename.
    /// </summary>
    /// <returns></returns>
    public override string GetFileName()
    {
        // Uses the runtime type name, so every Unit instance shares the name "Unit" and a subclass
        // gets its own.
        return this.GetType().Name;
    }
    /// <summary>
    /// Prints the data to console
    /// </summary>
    public void PrintData_DEBUG()
    {
        D.Log(string.Format("{0} : unit_meta_id = {1}, unit level = {2}, recovery_gained = {3}, hp_gained = {4}, def_gained = {5}, attack_gained = {6}, is_locked = {7}",
            this._id, this.unit_id, this.GetCurrentLevel(), this.recovery_gained, this.hp_gained, this.def_gained, this.attack_gained, this.is_locked));
    }
    public bool RemoveItem(uint item_id)
    {
        // Gives one of the item back to the player inventory, and drops it from this unit only
        // when AddItem returns an item; true is returned either way. Keys in items are item ids as
        // strings.
        Item itemRef = GameUtility.GetGamePlayer().AddItem(item_id,1);
        if (itemRef != null)
        {
            items.Remove(item_id.ToString());
        }

        return true;
    }
    /// <summary>
    /// Rejects negative xp. Returns true only when the level rises, adding each crossed level's
    /// gains from oldLevel+1 to newLevel, so going from 3 to 5 adds the level 4 and level 5 gains.
    /// </summary>
    public bool  AddEXP(int xp)
    {
        if (xp < 0)
            return false;

        int oldLevel = this.GetLevel();
        this.exp += xp;

        int newLevel = GetLevel();
        if (newLevel > oldLevel)
        {
            for (int i = oldLevel+1; i <= newLevel; i++)
            {
                int attack = GetAttackForLevel(i);
                int def = GetDefenceForLevel(i);

                int hp = GetHPForLevel(i);

                int recovery = GetRecoveryForLevel(i);

                this.attack_gained += attack;
                this.def_gained += def;
                this.hp_gained += hp;
                this.recovery_gained += recovery;
            }
            return true;
        }
        return false;
    }

	/// <summary>
	/// Same level-up loop as AddEXP without the negative check; returns null when no level is
	/// gained.
	/// </summary>
	public List<Dictionary<String, Double>> AddXP(int xp)
	{
		int oldLevel = this.GetLevel();
		this.exp += xp;
		
		int newLevel = GetLevel();
		if (newLevel > oldLevel)
		{
			int unitUpgrades = newLevel - oldLevel;
			List<Dictionary<String, Double>> result = new List<Dictionary<String, Double>>(unitUpgrades);
			
			for (int i = oldLevel+1; i <= newLevel; i++)
			{
				int attack = GetAttackForLevel(i);
				int def = GetDefenceForLevel(i);
				int hp = GetHPForLevel(i);
				int recovery = GetRecoveryForLevel(i);
				
				this.attack_gained += attack;
				this.def_gained += def;
				this.hp_gained += hp;
				this.recovery_gained += recovery;

				Dictionary<String, Double> attributes = new Dictionary<String, Double>();
				// Entries hold running totals rather than per-level increments; attack_gained 10
				// with gains of 2 at level 4 and 3 at level 5 yields "atk" 12 and then 15.
				attributes.Add("atk", this.attack_gained);
				attributes.Add("def", this.def_gained);
				attributes.Add("hp", this.hp_gained);
				attributes.Add("rec", this.recovery_gained);
				result.Add(attributes);
			}
			
			return result;
		}
		return null;
	}
	
	/// <summary>
	/// Evolve this unit to its next evolution.
	/// </summary>
	public bool EvolveUnit()
	{
		MUnit meta = getMetaUnit();
		// Requirements are found by the unit's rarity tier, then narrowed by its element.
		MEvolutionMaterialRequirement metaEvolutionRequirements = (MEvolutionMaterialRequirement)GameUtility.GetMetaManager().GetMetaObject(meta.RarityTier, "evo_material_requirements");
		if (metaEvolutionRequirements != null)
		{
			Dictionary<uint, int> evolveRequirement = metaEvolutionRequirements.GetEvolutionMaterialRequirement((int)meta.UnitElement);
			if (evolveRequirement != null)
			{
				//check if user has all materials
				GamePlayer gamePlayer = GameUtility.GetGamePlayer();
				// This first pass only checks stock, so a missing or short material returns false
				// before anything is deducted.
				foreach (KeyValuePair<uint, int> itemRequirement in evolveRequirement)
				{
					uint itemMetaID = itemRequirement.Key;
					int itemCount = itemRequirement.Value;
					EvolutionItem item = gamePlayer.GetEvolutionItemFromInventory(itemMetaID);
					if (item == null || item.amount < itemCount)
					{
						return false;
					}
				}

				List<uint> itemList = new List<uint>();
				foreach (KeyValuePair<uint, int> itemRequirement in evolveRequirement)
				{
					itemList.Add(itemRequirement.Key);
				}

				// Tracked before the deduction loop, while the player still holds every material.
				AnalyticsManager.trackUnitEvolution(this, meta.NextEvolve, itemList);
				
				//evolve unit
				foreach (KeyValuePair<uint, int> itemRequirement in evolveRequirement)
				{
					uint itemMetaID = itemRequirement.Key;
					EvolutionItem item = gamePlayer.GetEvolutionItemFromInventory(itemMetaID);
					// Each material is logged for analytics before its amount is deducted.
					AnalyticsManager.trackItems(item.itemId, item.ID, TrackingConstants.ITEM_TYPE.CONSUMABLE, TrackingConstants.AREA.UNITS, -1);
					int itemCount = itemRequirement.Value;
					gamePlayer.DeductEvolutionItem(itemMetaID, itemCount);
				}
				
				// Exp and level restart, but the accumulated stat gains are kept. _ref is cleared
				// so getMetaUnit loads the new unit's row, which the achievement call then reads.
				unit_id = meta.NextEvolve;
				exp = 0;
				level = 1;
                _ref = null;
				gamePlayer.SetPlayerUnitKnowledge(unit_id, UnitKnowledgeType.Possess, true);
				AchievementManager.UnitEvolve(getMetaUnit().RarityTier);

				return true;
			}
		}
		return false;
	}

    public int GetActiveSkillID()
    {
		return getMetaUnit().Active;
    }

    public int GetActiveSkillCooldown()
    {
        return getMetaUnit().SkillCooldown;
    }

    public int GetActiveSkillCooldownWithSkillLevel()
    {
        // Each skill level above 1 lowers the cooldown by one; base 8 with skill_level 3 gives 6.
        return getMetaUnit().SkillCooldown - (this.skill_level - 1);
    }

	/// <summary>
	/// The gain string holds ';'-separated integers, one per bracket of
	/// GameConstant.UNIT_LEVEL_JUMP. The first bracket with level below its bound is used, falling
	/// back to the last entry when the string is shorter or no bound is above level. With bounds
	/// {10, 20} and "2;3;5", level 5 gives 2, 15 gives 3 and 25 gives 5. Non-numeric parts make
	/// Convert.ToInt32 throw.
	/// </summary>
	private int GetRecoveryForLevel(int level)
	{
		string recoveryStr = getMetaUnit().GainRecovery;
		if (!String.IsNullOrEmpty(recoveryStr))
		{
			string[] recoverySplitStr = recoveryStr.Split(';');
			int recoveryVal = 0;
			bool wasFound = false;
			for (int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if (level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					wasFound = true;
					if (i < recoverySplitStr.Length)
					{
						recoveryVal = Convert.ToInt32(recoverySplitStr[i]);
					}
					else
					{
						recoveryVal = Convert.ToInt32(recoverySplitStr[recoverySplitStr.Length-1]);
					}
					
					break;
				}
			}
			
			if (!wasFound)
			{
				recoveryVal = Convert.ToInt32(recoverySplitStr[recoverySplitStr.Length-1]);
			}
			
			return recoveryVal;
		}
		return 0;
	}
	
	private int GetAttackForLevel(int level)
	{
		// Same bracket lookup as recovery, applied to the attack gain string.
		string attackStr = getMetaUnit().GainAttack;
		if (!String.IsNullOrEmpty(attackStr))
		{
			string[] attackSplitStr = attackStr.Split(';');
			int attackVal = 0;
			bool wasFound = false;
			for (int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if (level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					wasFound = true;
					if (i < attackSplitStr.Length)
					{
						attackVal = Convert.ToInt32(attackSplitStr[i]);
					}
					else
					{
						attackVal = Convert.ToInt32(attackSplitStr[attackSplitStr.Length-1]);
					}
					
					break;
				}
			}
			
			if (!wasFound)
			{
				attackVal = Convert.ToInt32(attackSplitStr[attackSplitStr.Length-1]);
			}
			
			return attackVal;
		}
		return 0;
    }

    private int GetDefenceForLevel(int level)
    {
		// Same bracket lookup as recovery, applied to the defence gain string.
		string defenceStr = getMetaUnit().GainDefence;
		if (!String.IsNullOrEmpty(defenceStr))
		{
			string[] defenceSplitStr = defenceStr.Split(';');
			int defenceVal = 0;
			bool wasFound = false;
			for (int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if (level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					wasFound = true;
					if (i < defenceSplitStr.Length)
					{
						defenceVal = Convert.ToInt32(defenceSplitStr[i]);
					}
					else
					{
						defenceVal = Convert.ToInt32(defenceSplitStr[defenceSplitStr.Length-1]);
					}
					
					break;
				}
			}
			
			if (!wasFound)
			{
				defenceVal = Convert.ToInt32(defenceSplitStr[defenceSplitStr.Length-1]);
			}
			
			return defenceVal;
		}
		return 0;
    }

    private int GetHPForLevel(int level)
    {
        
		// Same bracket lookup as recovery, applied to the HP gain string.
		string hpStr = getMetaUnit().GainHP;
		if (!string.IsNullOrEmpty(hpStr))
		{
			string[] hpSplitStr = hpStr.Split(';');
			int hpVal = 0;
			bool wasFound = false;
			for (int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if (level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					wasFound = true;
					if (i < hpSplitStr.Length)
					{
						hpVal = Convert.ToInt32(hpSplitStr[i]);
					}
					else
					{
						hpVal = Convert.ToInt32(hpSplitStr[hpSplitStr.Length-1]);
					}
					
					break;
				}
			}
			
			if (!wasFound)
			{
				hpVal = Convert.ToInt32(hpSplitStr[hpSplitStr.Length-1]);
			}
			
			return hpVal;
		}
		return 0;
    }
	
	public uint GetCurrentLevelXP()
	{
		// Returns the previous level's threshold, i.e. the exp at which the current level began;
		// level 1 gives 0. With thresholds 100, 250, level 3 gives 250. It reads the stored level,
		// which only GetLevel and the loaders refresh.
		if (level > 1)
		{
			int xpMod = getMetaUnit().ExpMod;
			MUnitLevel metaUnitLevel = (MUnitLevel)GameLoader.Instance.MetaDataManager.GetMetaObject((uint)(level-1), "unit_xp");
			if (metaUnitLevel != null)
			{
				return metaUnitLevel.GetXP(xpMod);
			}
		}
		return 0;
    }
	
	public uint GetXPForLevel(int level)
	{
		int xpMod = getMetaUnit().ExpMod;
		// Looks the row up by its level id and scales it by the unit's ExpMod; 0 when no row
		// exists.
		MUnitLevel metaUnitLevel = (MUnitLevel)GameLoader.Instance.MetaDataManager.GetMetaObject((uint)(level), "unit_xp");
		if (metaUnitLevel != null)
		{
			return metaUnitLevel.GetXP(xpMod);
		}
		return 0;
    }
	
	/// <summary>
	/// Same scan as GetLevel(int) for an unsigned exp value; the level field is left untouched.
	/// </summary>
	public int GetLevelForXP(uint xp)
	{
		int _level = 0;
		int xpMod = this.getMetaUnit().ExpMod;
		
		MetaTable<MUnitLevel> metaTable = (MetaTable<MUnitLevel>)GameUtility.GetMetaManager().GetMetaTable("unit_xp");
		if (metaTable != null && metaTable.data != null && metaTable.data.Count > 0)
		{
			int maxLevel = this.getMetaUnit().MaxLevel;
			
			for (int levelCount = 1; levelCount <= maxLevel; levelCount++)
			{
				string levelString = levelCount.ToString();
				if (metaTable.data.ContainsKey(levelString))
				{
					MUnitLevel metaUnitLevel = metaTable.data[levelString];
					uint currentNextLevelXp = metaUnitLevel.GetXP(xpMod);
					
					if (xp < currentNextLevelXp)
					{
						_level = (int)metaUnitLevel.ID;
						break;
					}
				}
			}
			
			if (_level == 0)
			{
				_level = maxLevel;
			}
		}
		
		return _level;
	}

	public Color GetUnitColor()
	{
		// These accessors forward to the cached MUnit row from getMetaUnit.
		return getMetaUnit().GetUnitColor();
	}

	public Color GetTextColor()
	{
		return getMetaUnit().GetTextColor();
	}

	public Texture GetBigFrameTexture()
	{
		return getMetaUnit().GetBigFrameTexture();
	}

	public Texture GetSmallFrameTexture()
	{
		return getMetaUnit().GetSmallFrameTexture();
	}
    
    public Texture GetIconThumbnailTexture()
    {
        return getMetaUnit().GetIconThumbnailTexture();
    }

    public Texture GetFullTexture()
    {
        return getMetaUnit().GetFullTexture();
    }

    public GameObject GetFullUnitPrefab()
    {
        return getMetaUnit().GetFullUnitPrefab();
    }

    public Texture GetCircleThumbnail()
    {
        return getMetaUnit().GetCircleThumbnail();
    }
}
