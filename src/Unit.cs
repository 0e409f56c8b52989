/*
 * Holds one owned unit's saved state and derives its game values from metadata. Stat totals
 * combine the unit_stats entry, fetched through getMetaUnit and cached in _ref, with a class-type
 * multiplier and the *_gained bonuses. Level is derived from exp through the unit_xp table, and
 * AddEXP or AddXP add per-level stat gains for every level crossed. EvolveUnit spends evolution
 * items, switches unit_id to the next form, resets exp and level, and clears the cache so later
 * metadata calls see the new form.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EvbeDor;

public class Unit : StateObject
{

	public enum enumClassType
	{
		eClassTypeEmpty     = 0,
		eClassTypeI       	= 1,
		eClassTypeII    	= 2,
		eClassTypeIII   	= 3,
		eClassTypeIV 		= 4,
		eClassTypeV 		= 5,
		eClassTypeVI 		= 6,
		eClassTypeMAX		= 7
	};

	public uint	unit_id; // the id of the unit tied to the metadata
	public int skill_level = 1; //A unit has an ability tied to it. We need to be able to level up that ability
	public int exp; // unit experience

	public int recovery_gained;
	public int hp_gained;	// amount of HP bought for the unit so far.
	public int def_gained;	// amount of Def bought for the unit so far.
	public int attack_gained;// amount of Atk bought for the unit so far.

	public int level; // current level

	public bool is_locked; // identifies if a unit is locked in the inventory
	public bool isNew;

	public bool isInSquad = false;  // if the unit is currently in a squad for hunt
	public int fusionbonus; // fusion bonus of the unit (set only when stuff is read from the server)

	/// <summary>
	/// Equipped items keyed by the item id as a string, which RemoveItem relies on. Stays null when
	/// the saved data had no items entry.
	/// </summary>
	public Dictionary<string,Item> items;

	public int unit_leadership;  // based on the unit's lead ability
	public int unit_active_skill;	// based on the unit's active skill

	public enumClassType class_type;	// the unit's class type
	/// <summary>
	/// Combined with class_type to form the class_type metadata key in GetMetaClassType.
	/// </summary>
	public uint class_type_rank;	// the level of the unit's class type

	public Unit()
	: base()
	{
		this.level = 1;

		//Random class selection
		int r = UnityEngine.Random.Range(1, 7);
		this.class_type = (enumClassType)r;
		this.class_type_rank = 1;
		GetMetaClassType();
	}

	/// <summary>
	/// Copies through a ToDict round trip, so only the saved fields carry over and items become new
	/// Item objects. isNew and fusionbonus are not in the dictionary and keep their defaults.
	/// </summary>
	public Unit(Unit unit)
		: this(unit.ToDict())
	{
	}

	/// <summary>
	/// this() runs first, so the unit starts at level 1 with a random class before the id is set.
	/// </summary>
	public Unit(uint u_id)
	:this()
	{
		this.unit_id = u_id;
	}

	public Unit(Dictionary<string,object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{
	}
	
	/// <summary>
	/// Does not chain to the parameterless constructor, so level, class and skill_level all come
	/// from the dictionary.
	/// </summary>
	public Unit(DictionaryExtended info)
	: base(info)
	{
		this.unit_id = Convert.ToUInt32( info.Get<System.Object>("unit_id") );
		this.exp = info.Get<int>("exp");

		this.recovery_gained = info.Get<int>("recovery_gained");
		this.hp_gained = info.Get<int>("hp_gained");
		this.def_gained = info.Get<int>("def_gained");
		this.attack_gained = info.Get<int>("attack_gained");

		this.level = info.Get<int>("level");
		
		this.is_locked = info.Get<bool>("is_locked");

		this.isInSquad = info.Get<bool>("isInSquad");
		this.unit_leadership = info.Get<int>("unit_leadership");
		this.unit_active_skill = info.Get<int>("unit_active_skill");
		this.skill_level = info.Get<int>("skill_level");

		this.class_type = (enumClassType)info.Get<int>("class_type");
		this.class_type_rank = Convert.ToUInt32( info.Get<System.Object>("class_type_rank") );
		if(this.class_type == enumClassType.eClassTypeEmpty)	//This is a temporary work around for old players that already have units that lack a class type.  We need to give them a class type
		{
			//Random class selection
			int r = UnityEngine.Random.Range(1, 7);
			this.class_type = (enumClassType)r;
			this.class_type_rank = 1;
		}

		Dictionary<string, object> items_dict = info.Get<Dictionary<string, object>>("items");
		if(items_dict != null)
		{
			this.items = new Dictionary<string, Item>();
			foreach(var pair in items_dict)
			{
				this.items.Add(pair.Key, new Item(pair.Value as Dictionary<string,object>));
			}
		}

		GetMetaClassType();
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> retDict = base.ToDict();
		retDict.Add("unit_id", unit_id);
		retDict.Add("exp", exp);


		retDict.Add("recovery_gained", recovery_gained);
		retDict.Add("hp_gained", hp_gained);
		retDict.Add("def_gained", def_gained);
		retDict.Add("attack_gained", attack_gained);
		retDict.Add("level", level);
		retDict.Add("is_locked",is_locked);
		retDict.Add("isInSquad",isInSquad);
		retDict.Add("unit_leadership",unit_leadership);
		retDict.Add("unit_active_skill",unit_active_skill);
		retDict.Add("skill_level", skill_level);
		// Stored as its int value, which matches the Get<int> read in the dictionary constructor.
		retDict.Add("class_type", Convert.ToInt32(class_type));
		retDict.Add("class_type_rank", class_type_rank);

		if(this.items != null)
		{
			Dictionary<string, object> items_dict = new Dictionary<string, object>();
			foreach(var pair in this.items)
			{
				items_dict.Add(pair.Key, pair.Value.ToDict());
			}
			retDict.Add("items", items_dict);
		}


		return retDict;
	}

	public enumClassType GetClassType()
	{
		return this.class_type;
	}

	public uint GetClassTypeRank()
	{
		return this.class_type_rank;
	}

	public MClassType GetMetaClassType()
	{
		// Key = (class_type − 1) + rank × 10; for example, class III at rank 2 gives 2 + 20 = 22.
		// When the result is not an MClassType, the cast yields null, and the stat totals then use
		// multiplier 1.
		return EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject((uint)((int)this.class_type - 1 + (int)(this.class_type_rank * 10)), "class_type") as MClassType;
	}


	public MUnit getMetaUnit()
	{
		// Cached in _ref; EvolveUnit clears it so the next call loads the new unit_id.
		if (this._ref == null)
		{
			this._ref = EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(this.unit_id, "unit_stats");
		}
		return this._ref as MUnit;
	}
	
	public virtual int GetTotalHP()
	{
		float multiplier = 1.0f;
		
		MClassType currentClassTypeMeta = this.GetMetaClassType();
		if (currentClassTypeMeta == null)
			multiplier = 1f;
		else
			multiplier = currentClassTypeMeta.HP;
		// Example: hm 100, class HP 1.2 and hp_gained 5 give ceil(125) = 125. The gained bonus is
		// added after the multiplier, so it is never scaled.
		return Mathf.CeilToInt( getMetaUnit().hm * multiplier + this.hp_gained);
	}
	
	/// <summary>
	/// Same calculation as GetTotalHP, over am, the class Attack factor and attack_gained.
	/// </summary>
	public virtual int GetTotalAttack()
	{
		float multiplier = 1.0f;

		MClassType currentClassTypeMeta = this.GetMetaClassType();
		if (currentClassTypeMeta == null)
			multiplier = 1f;
		else
			multiplier = currentClassTypeMeta.Attack;

		return Mathf.CeilToInt( this.getMetaUnit().am * multiplier + this.attack_gained);
	}
	
	/// <summary>
	/// Same calculation as GetTotalHP, over rm, the class Recovery factor and recovery_gained.
	/// </summary>
	public virtual int GetTotalRecovery()
	{
		float multiplier = 1.0f;

		MClassType currentClassTypeMeta = GetMetaClassType();
		if (currentClassTypeMeta == null)
			multiplier = 1f;
		else
			multiplier = currentClassTypeMeta.Recovery;
		return Mathf.CeilToInt( getMetaUnit().rm * multiplier + this.recovery_gained);
	}
	
	/// <summary>
	/// Defence uses no class multiplier and no rounding: meta dm plus def_gained.
	/// </summary>
	public virtual int GetTotalDef()
	{
		return getMetaUnit().dm + this.def_gained;
	}

	/// <summary>
	/// Returns the stored level without recomputing it from exp; GetLevel() refreshes that field.
	/// </summary>
	public virtual int GetCurrentLevel()
	{		
		return this.level;
	}

	/// <summary>
	/// Scans levels 1 to MaxLevel in the unit_xp table and returns the first level whose threshold,
	/// scaled by the unit's ExpMod, is above _exp; rows missing from the table are skipped. For
	/// example, thresholds 100 and 250 for levels 1 and 2 put 50 exp at level 1 and 150 exp at
	/// level 2.
	/// </summary>
	public int GetLevel(int _exp)
	{
		int ret = 0;
		int expMod = this.getMetaUnit().ExpMod;

		// lets find which level the unit is at first
		MetaTable<MUnitLevel> mLevel = (MetaTable<MUnitLevel>)GameUtility.GetMetaManager().GetMetaTable("unit_xp");
		if (mLevel != null && mLevel.data != null && mLevel.data.Count > 0)
		{
			int maxLevel = this.getMetaUnit().MaxLevel;
			for(int i=1; i<=maxLevel; i++)
			{
				string levelKey = i.ToString();
				if(mLevel.data.ContainsKey(levelKey))
				{
					MUnitLevel theLevel = mLevel.data[levelKey];
					uint xpReq = theLevel.GetXP(expMod);

					if(_exp < xpReq)
					{
						ret = (int) theLevel.ID;
						break;
					}
				}
			}

			// if we still do not know the level, that means we are at max level, so assign that
			if ( ret == 0 && _exp > 0 )
			{
				// Reached when no threshold was above _exp: any positive exp means MaxLevel, while
				// zero exp falls through to level 1 below. A missing or empty table skips all of
				// this and returns 0.
				ret = maxLevel;
			}
			else if ( ret == 0 && _exp == 0 )
			{
				ret = 1;
			}
		}

		return ret;
	}

	public int GetLevel()
	{
		// Writes the derived level back into the field, so any caller of this also refreshes what
		// GetCurrentLevel returns.
		this.level = GetLevel(this.exp);
		
		return this.level;
	}

	// The next level exp required.
	public uint GetNextLevelXP()
	{
		// Returns the unit_xp value of the current level, which is the threshold GetLevel uses to
		// reach the next one, or 0 once that level would pass MaxLevel. The GetLevel call also
		// refreshes the level field.
		int curlevel = this.GetLevel();
		if (curlevel + 1 > this.getMetaUnit().MaxLevel)
			return 0;
		else
			return this.GetXPForLevel(curlevel);
	}

	// The exp required for the given level.
	public uint GetLevelXP(int level)
	{
		// Returns 0 for a level above MaxLevel; otherwise it returns the same as GetXPForLevel.
		if (level > this.getMetaUnit().MaxLevel)
			return 0;
		else
			return this.GetXPForLevel(level);
	}
	
	// PUBLIC METHODS ////////////////////////////////////////////////////////
	
	// Return a filesystem-acceptable filename to this particular object.
	public override string GetFileName()
	{
		return this.GetType().Name;
	}

	public void PrintData_DEBUG()
	{
		D.Log.Invoke(String.Format("{0} : unit_meta_id = {1}, unit level = {2}, recovery_gained = {3}, hp_gained = {4}, def_gained = {5}, attack_gained = {6}, is_locked = {7}", this._id, this.unit_id, GetCurrentLevel(), this.recovery_gained, this.hp_gained, this.def_gained, this.attack_gained, this.is_locked));
	}

	public bool RemoveItem(uint item_id)
	{
		// The item goes back to the player's inventory first. The unit's entry is removed only
		// when AddItem returns an item, and true is returned in every case.
		Item itemAlreadyEquippedOnUnit = GameUtility.GetGamePlayer().AddItem(item_id, 1);
		if (itemAlreadyEquippedOnUnit != null)
		{
			this.items.Remove( item_id.ToString() );
		}
		return true;
	}

	public bool AddEXP(int xp)
	{
		// Negative xp is rejected before anything changes; AddXP has no such check.
		if(xp < 0)
		{
			return false;
		}

		// Both reads go through GetLevel, which also stores the level. exp is added even when no
		// level is gained.
		int initial_level = this.GetLevel();
		this.exp += xp;
		int updated_level = this.GetLevel();

		if (updated_level > initial_level) 
		{
			// Adds each crossed level's own gains; for example, going from level 3 to 5 adds the
			// gains for levels 4 and 5.
			for (int i = initial_level + 1; i <= updated_level; ++i) 
			{
				int totalAttackForLevel = this.GetAttackForLevel(i);
				int totalDefenceForLevel = this.GetDefenceForLevel(i);
				int totalHpForLevel = this.GetHPForLevel(i);
				int totalRecoveryForLevel = this.GetRecoveryForLevel(i);

				this.attack_gained += totalAttackForLevel;
				this.def_gained += totalDefenceForLevel;
				this.hp_gained += totalHpForLevel;
				this.recovery_gained += totalRecoveryForLevel;
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// Uses the same level-up accounting as AddEXP, without the negative check. It returns one
	/// entry per level gained, or null when no level was gained.
	/// </summary>
	public List<Dictionary<string,double>> AddXP(int xp)
	{
		int initial_level = this.GetLevel();
		this.exp += xp;
		int updated_level = this.GetLevel();

		if (updated_level > initial_level) 
		{
			int levelDifference = updated_level - initial_level;
			List<Dictionary<string, double>> unitAttributeChanges = new List<Dictionary<string, double>>(levelDifference);

			for (int i = initial_level + 1; i <= updated_level; ++i) 
			{
				int totalAttackForLevel = this.GetAttackForLevel(i);
				int totalDefenceForLevel = this.GetDefenceForLevel(i);
				int totalHpForLevel = this.GetHPForLevel(i);
				int totalRecoveryForLevel = this.GetRecoveryForLevel(i);

				this.attack_gained += totalAttackForLevel;
				this.def_gained += totalDefenceForLevel;
				this.hp_gained += totalHpForLevel;
				this.recovery_gained += totalRecoveryForLevel;

				// Each entry holds the running totals of the gained stats after that level, not
				// the amount added for it.
				Dictionary<string, double> levelUp = new Dictionary<string, double>();
				levelUp.Add("atk", (double)this.attack_gained);
				levelUp.Add("def", (double)this.def_gained);
				levelUp.Add("hp", (double)this.hp_gained);
				levelUp.Add("rec", (double)this.recovery_gained);
				unitAttributeChanges.Add(levelUp);
			}

			return unitAttributeChanges;
		}
		return null;
	}
	/// <summary>
	/// Returns false with nothing spent when the requirement data is missing or any item falls
	/// short.
	/// </summary>
	public bool EvolveUnit()
	{
		MUnit metaID = this.getMetaUnit();
		// Requirements are found by rarity tier first, then picked by the unit's element below.
		MEvolutionMaterialRequirement matReq = (MEvolutionMaterialRequirement)GameUtility.GetMetaManager().GetMetaObject(metaID.RarityTier, "evo_material_requirements");

		if(matReq != null){
			Dictionary<uint, int> dictReq = matReq.GetEvolutionMaterialRequirement((int)metaID.UnitElement);

			if(dictReq != null){
				//Check the player has all items to meet reqs
				GamePlayer player = GameUtility.GetGamePlayer();
				// Every requirement is checked before any item is deducted, so a shortfall leaves
				// the inventory untouched.
				foreach(KeyValuePair<uint, int> kvp in dictReq){
					uint reqItemID = kvp.Key;
					int reqItemCnt = kvp.Value;
					
					//Get the item inventory
					EvolutionItem iv = player.GetEvolutionItemFromInventory(reqItemID);
					if(iv != null){
						if(iv.amount < reqItemCnt){
							return false;
						}
					}else
						return false;	//No items, can't evolve
				}


				// track the unit evolution in analytics.
				System.Collections.Generic.List<uint> tracking_required_items = new System.Collections.Generic.List<uint>();
				foreach(KeyValuePair<uint, int> kvp in dictReq){
					tracking_required_items.Add(kvp.Key);
				}
				// Analytics record the evolution and its target unit id before any item is
				// removed.
				AnalyticsManager.trackUnitEvolution(this, metaID.NextEvolve, tracking_required_items);

				//All requirements met, deduct the items
				foreach (KeyValuePair<uint, int> kvp in dictReq) {
					uint reqItemID = kvp.Key;
					EvolutionItem item = player.GetEvolutionItemFromInventory(reqItemID);
                    AnalyticsManager.trackItems(item.itemId, item.ID, EvbeDor.Analytics.TrackingConstants.ITEM_TYPE.CONSUMABLE, EvbeDor.Analytics.TrackingConstants.AREA.UNITS, -1);
					int reqItemCnt = kvp.Value;
					player.DeductEvolutionItem(reqItemID, reqItemCnt);
				}
				
				//Yay! times to evolve then!
				//Level goes back to 1 and exp resets
				this.unit_id = metaID.NextEvolve;
				// exp and level restart, but the *_gained bonuses, class, skill level and items
				// are kept.
				this.exp = 0;
				this.level = 1;

				//Clears the current metaunit cache
				this._ref = null;

				//Reflect Unit Knowledge
				player.SetPlayerUnitKnowledge(this.unit_id, UnitKnowledgeType.Possess, true);

				// getMetaUnit reloads here because _ref was cleared, so the achievement gets the
				// evolved form's rarity tier.
				AchievementManager.UnitEvolve(getMetaUnit().RarityTier);
				return true;
			}
		}
		
		return false;
	}

	public int GetActiveSkillID()
	{
		return this.getMetaUnit().Active;
	}

	public int GetActiveSkillCooldown()
	{
		return this.getMetaUnit().SkillCooldown;
	}

	public int GetActiveSkillCooldownWithSkillLevel()
	{
		// Each skill level above 1 takes one off the base cooldown; for example, cooldown 8 at
		// skill_level 3 gives 6.
		return this.getMetaUnit().SkillCooldown - (this.skill_level - 1);
	}

	// ------------------------------
	// Private

	private int GetRecoveryForLevel(int level)
	{
		// GainRecovery is a ';'-separated list of whole numbers, one per level bracket of
		// GameConstant.UNIT_LEVEL_JUMP. A null or empty string gives no gain.
		string recoveryStr = getMetaUnit().GainRecovery;
		if(!String.IsNullOrEmpty(recoveryStr))
		{
			string[] multipliers = recoveryStr.Split(';');
			int multiplier = 0;

			bool isFound = false;
			for(int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				// The first bound above level picks the bracket. For example, with bounds 10 and
				// 20 and the string 3;5, level 9 gets 3 and level 15 gets 5.
				if(level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					isFound = true;
					if(i < multipliers.Length)
					{
						multiplier = Convert.ToInt32(multipliers[i]);
					}
					else
					{
						// A list shorter than the bracket count reuses its last entry for the
						// remaining brackets.
						multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
					}
					break;
				}
			}

			if(!isFound)
			{
				// Levels at or past every bound also take the last entry, so level 25 in that
				// example gets 5.
				multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
			}

			return multiplier;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Uses the same bracket lookup as GetRecoveryForLevel, over GainAttack.
	/// </summary>
	private int GetAttackForLevel(int level)
	{
		string attackStr = getMetaUnit().GainAttack;
		if(!String.IsNullOrEmpty(attackStr))
		{
			string[] multipliers = attackStr.Split(';');
			int multiplier = 0;

			bool isFound = false;
			for(int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if(level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					isFound = true;
					if(i < multipliers.Length)
					{
						multiplier = Convert.ToInt32(multipliers[i]);
					}
					else
					{
						multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
					}
					break;
				}
			}

			if(!isFound)
			{
				multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
			}

			return multiplier;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Uses the same bracket lookup as GetRecoveryForLevel, over GainDefence.
	/// </summary>
	private int GetDefenceForLevel(int level)
	{
		string defenceStr = getMetaUnit().GainDefence;
		if(!String.IsNullOrEmpty(defenceStr))
		{
			string[] multipliers = defenceStr.Split(';');
			int multiplier = 0;

			bool isFound = false;
			for(int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if(level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					isFound = true;
					if(i < multipliers.Length)
					{
						multiplier = Convert.ToInt32(multipliers[i]);
					}
					else
					{
						multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
					}
					break;
				}
			}

			if(!isFound)
			{
				multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
			}

			return multiplier;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Uses the same bracket lookup as GetRecoveryForLevel, over GainHP.
	/// </summary>
	private int GetHPForLevel(int level)
	{
		string hpStr = getMetaUnit().GainHP;
		if(!String.IsNullOrEmpty(hpStr))
		{
			string[] multipliers = hpStr.Split(';');
			int multiplier = 0;

			bool isFound = false;
			for(int i = 0; i < GameConstant.UNIT_LEVEL_JUMP.Length; ++i)
			{
				if(level < GameConstant.UNIT_LEVEL_JUMP[i])
				{
					isFound = true;
					if(i < multipliers.Length)
					{
						multiplier = Convert.ToInt32(multipliers[i]);
					}
					else
					{
						multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
					}
					break;
				}
			}

			if(!isFound)
			{
				multiplier = Convert.ToInt32(multipliers[multipliers.Length - 1]);
			}

			return multiplier;
		}
		else
		{
			return 0;
		}
	}

	public uint GetCurrentLevelXP()
	{
		// Returns the scaled unit_xp value of the level below the stored one, which is the
		// threshold GetLevel uses to reach this level; level 1 starts from 0. It reads the stored
		// level, not one recomputed from exp.
		if(this.level > 1)	//This indicates that everything but level 1 xp requirements will be from the table
		{
			int expMod = this.getMetaUnit().ExpMod;
			MUnitLevel mUnitLevel = (MUnitLevel)GameLoader.Instance.MetaDataManager.GetMetaObject(this.level - 1, "unit_xp");
			if(mUnitLevel != null)
			{
				return mUnitLevel.GetXP(expMod);
			}
		}
		return 0;
	}

	public uint GetXPForLevel(int level)
	{
		int expMod = this.getMetaUnit().ExpMod;
		
		// Unlike GetLevel, which reads the table's string keys, this asks the meta manager by int
		// level. A missing row gives 0.
		MUnitLevel mUnitLevel = (MUnitLevel)GameLoader.Instance.MetaDataManager.GetMetaObject(level, "unit_xp");
		
		if(mUnitLevel != null)
		{
			return mUnitLevel.GetXP(expMod);
			
		}
		return 0;
	}

	/// <summary>
	/// These display getters all go through getMetaUnit, so after EvolveUnit they return the
	/// evolved form's assets.
	/// </summary>
	public Color GetUnitColor()
	{
		return this.getMetaUnit().GetUnitColor();
	}

	public Color GetTextColor()
	{
		return this.getMetaUnit().GetTextColor();
	}

	public Texture GetBigFrameTexture()
	{
		return this.getMetaUnit().GetBigFrameTexture();
	}

	public Texture GetSmallFrameTexture()
	{
		return this.getMetaUnit().GetSmallFrameTexture();
	}

	public Texture GetIconThumbnailTexture()
	{
		return this.getMetaUnit().GetIconThumbnailTexture();
	}

	public Texture GetFullTexture()
	{
		return this.getMetaUnit().GetFullTexture();
	}

	public GameObject GetFullUnitPrefab()
	{
        return this.getMetaUnit().GetFullUnitPrefab();
	}

	public Texture GetCircleThumbnail()
	{
		return this.getMetaUnit().GetCircleThumbnail();
	}

}
