/*
 * Describes one level_stats row for a stage: FromDict fills the fields from a DictionaryExtended
 * and ToDict writes them back under the same keys. Helpers turn stored data into game objects: two
 * parse '^'- and ';'-delimited reward strings into id-to-count maps, while GetLootItems and
 * GetMobList scan other meta tables through the meta manager and keep the rows whose loot or group
 * id matches this level. The asset helpers read terrain and battle sound names, and
 * SortLevelsByNodeID orders levels by NodeId.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MLevelStats : MBaseObject
{
	/// <summary>
	/// The three location ids are unsigned and are read through Convert.ToUInt32 in FromDict rather
	/// than Get&lt;int&gt;.
	/// </summary>
	public uint ulocid;

	public uint locid;

	public uint pzid;

	public int lvid;

	public int nid;

	public string pz;

	public string ln;

	public string _nm;

	public string _desc;

	public int exp;

	public int money;

	public int cs;

	public int mbc;

	public int mbbl;

	public int nmgi;

	public string mld;

	public int fbgi;

	public string h;

	public int mdd;

	public int ebd;

	public string bld;

	public int dlv;

	public int sbsg;

	public string sbs;

	public int loi;

	public int hql;

	/// <summary>
	/// Exposed through GetStartPoint rather than a property.
	/// </summary>
	public int sp;

	public int uxg;

	public int hu;

	public int sr2;

	public int sr2v;

	public int sr3;

	public int sr3v;

	public int srhp;

	public string sru;

	public string srem;

	public string srmi;

	public int srd;

	public int src;

	public int srsp;

	public int pc;

	public uint UnlockLocationId
	{
		get
		{
			return ulocid;
		}
	}

	public uint LocationId
	{
		get
		{
			return locid;
		}
	}

	public uint ParentZoneId
	{
		get
		{
			return pzid;
		}
	}

	public int LevelId
	{
		get
		{
			return lvid;
		}
	}

	public int NodeId
	{
		get
		{
			return nid;
		}
	}

	public string ParentZone
	{
		get
		{
			return pz;
		}
	}

	public string LevelNode
	{
		get
		{
			return ln;
		}
	}

	public string StageName
	{
		get
		{
			return _nm;
		}
	}

	public string Description
	{
		get
		{
			return _desc;
		}
	}

	public int Exp
	{
		get
		{
			return exp;
		}
	}

	public int Money
	{
		get
		{
			return money;
		}
	}

	public int CostStamina
	{
		get
		{
			return cs;
		}
	}

	public int MaxBattleWaveCount
	{
		get
		{
			return mbc;
		}
	}

	public int MaxMobInBattleWave
	{
		get
		{
			return mbbl;
		}
	}

	public int NormalMobGroupId
	{
		get
		{
			return nmgi;
		}
	}

	public string MobLevelDifficulty
	{
		get
		{
			return mld;
		}
	}

	public int FinalBossGroupId
	{
		get
		{
			return fbgi;
		}
	}

	public string HeroList
	{
		get
		{
			return h;
		}
	}

	public int EnableMobDrop
	{
		get
		{
			return mdd;
		}
	}

	public int EnableBossDrop
	{
		get
		{
			return ebd;
		}
	}

	public string BossLevelDifficulty
	{
		get
		{
			return bld;
		}
	}

	public int DungeonLevelVariables
	{
		get
		{
			return dlv;
		}
	}

	public int SpecialBonusStageGroupId
	{
		get
		{
			return sbsg;
		}
	}

	public string SpecialBonusStage
	{
		get
		{
			return sbs;
		}
	}

	public int LootId
	{
		get
		{
			return loi;
		}
	}

	public int QuestLogId
	{
		get
		{
			return hql;
		}
	}

	public int Star2Type
	{
		get
		{
			return sr2;
		}
	}

	public int Star2Value
	{
		get
		{
			return sr2v;
		}
	}

	public int Star3Type
	{
		get
		{
			return sr3;
		}
	}

	public int Star3Value
	{
		get
		{
			return sr3v;
		}
	}

	public int RewardHeroPower
	{
		get
		{
			return srhp;
		}
	}

	public string RewardUnits
	{
		get
		{
			return sru;
		}
	}

	public string RewardEvoMaterials
	{
		get
		{
			return srem;
		}
	}

	public string RewardMaterials
	{
		get
		{
			return srmi;
		}
	}

	public int RewardDiamonds
	{
		get
		{
			return srd;
		}
	}

	public int RewardCoins
	{
		get
		{
			return src;
		}
	}

	public int RewardSocialPoints
	{
		get
		{
			return srsp;
		}
	}

	public int Diamond
	{
		get
		{
			return pc;
		}
	}

	public int UnitXPGain
	{
		get
		{
			return uxg;
		}
	}

	public int HeroUnlocked
	{
		get
		{
			return hu;
		}
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		// Convert.ToUInt32 accepts whatever boxed numeric type the source holds; a null converts
		// to 0 and a negative value throws OverflowException.
		ulocid = Convert.ToUInt32(info.Get<object>("ulocid"));
		locid = Convert.ToUInt32(info.Get<object>("locid"));
		pzid = Convert.ToUInt32(info.Get<object>("pzid"));
		lvid = info.Get<int>("lvid");
		nid = info.Get<int>("nid");
		pz = info.Get<string>("pz");
		ln = info.Get<string>("ln");
		_nm = info.Get<string>("_nm");
		_desc = info.Get<string>("_desc");
		exp = info.Get<int>("exp");
		money = info.Get<int>("money");
		cs = info.Get<int>("cs");
		mbc = info.Get<int>("mbc");
		mbbl = info.Get<int>("mbbl");
		nmgi = info.Get<int>("nmgi");
		mld = info.Get<string>("mld");
		fbgi = info.Get<int>("fbgi");
		h = info.Get<string>("h");
		mdd = info.Get<int>("mdd");
		ebd = info.Get<int>("ebd");
		bld = info.Get<string>("bld");
		dlv = info.Get<int>("dlv");
		sbsg = info.Get<int>("sbsg");
		sbs = info.Get<string>("sbs");
		loi = info.Get<int>("loi");
		hql = info.Get<int>("hql");
		sp = info.Get<int>("sp");
		sr2 = info.Get<int>("sr2");
		sr2v = info.Get<int>("sr2v");
		sr3 = info.Get<int>("sr3");
		sr3v = info.Get<int>("sr3v");
		srhp = info.Get<int>("srhp");
		sru = info.Get<string>("sru");
		srem = info.Get<string>("srem");
		srmi = info.Get<string>("srmi");
		srd = info.Get<int>("srd");
		src = info.Get<int>("src");
		srsp = info.Get<int>("srsp");
		pc = info.Get<int>("pc");
		uxg = info.Get<int>("uxg");
		hu = info.Get<int>("hu");
	}

	public override Dictionary<string, object> ToDict()
	{
		// Keys here must match those read in FromDict so a ToDict result can be fed back through
		// FromDict; adding a key twice throws, including one the base dictionary already holds.
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("ulocid", ulocid);
		dictionary.Add("locid", locid);
		dictionary.Add("pzid", pzid);
		dictionary.Add("lvid", lvid);
		dictionary.Add("nid", nid);
		dictionary.Add("pz", pz);
		dictionary.Add("ln", ln);
		dictionary.Add("_nm", _nm);
		dictionary.Add("_desc", _desc);
		dictionary.Add("exp", exp);
		dictionary.Add("money", money);
		dictionary.Add("cs", cs);
		dictionary.Add("mbc", mbc);
		dictionary.Add("mbbl", mbbl);
		dictionary.Add("nmgi", nmgi);
		dictionary.Add("mld", mld);
		dictionary.Add("fbgi", fbgi);
		dictionary.Add("h", h);
		dictionary.Add("mdd", mdd);
		dictionary.Add("ebd", ebd);
		dictionary.Add("bld", bld);
		dictionary.Add("dlv", dlv);
		dictionary.Add("sbsg", sbsg);
		dictionary.Add("sbs", sbs);
		dictionary.Add("loi", loi);
		dictionary.Add("hql", hql);
		dictionary.Add("sp", sp);
		dictionary.Add("sr2", sr2);
		dictionary.Add("sr2v", sr2v);
		dictionary.Add("sr3", sr3);
		dictionary.Add("sr3v", sr3v);
		dictionary.Add("srhp", srhp);
		dictionary.Add("sru", sru);
		dictionary.Add("srem", srem);
		dictionary.Add("srmi", srmi);
		dictionary.Add("srd", srd);
		dictionary.Add("src", src);
		dictionary.Add("srsp", srsp);
		dictionary.Add("pc", pc);
		dictionary.Add("uxg", uxg);
		dictionary.Add("hu", hu);
		return dictionary;
	}

	/// <summary>
	/// Parses RewardUnits as entries split by '^', each an id and a count split by ';'. For
	/// "101;2^205;1" the result is {101: 2, 205: 1}. Entries with fewer than two fields, a
	/// non-numeric part or a negative id are skipped, fields after the second are ignored, and a
	/// null or empty string gives an empty map.
	/// </summary>
	public Dictionary<uint, int> GetRewardUnits()
	{
		Dictionary<uint, int> rewardUnits = new Dictionary<uint, int>();
		if (!string.IsNullOrEmpty(RewardUnits))
		{
			string[] entries = RewardUnits.Split('^');
			if (entries != null && entries.Length > 0)
			{
				for (int i = 0; i < entries.Length; i++)
				{
					string[] fields = entries[i].Split(';');
					if (fields != null && fields.Length > 1)
					{
						uint unitId = 0u;
						int count = 0;
						if (uint.TryParse(fields[0], out unitId) && int.TryParse(fields[1], out count))
						{
							// Dictionary.Add throws ArgumentException if the same unit id appears
							// in two entries, so ids in the string must be distinct.
							rewardUnits.Add(unitId, count);
						}
					}
				}
			}
		}
		return rewardUnits;
	}

	/// <summary>
	/// Same format and rules as GetRewardUnits, applied to RewardEvoMaterials: "7;3^9;1" gives {7:
	/// 3, 9: 1}.
	/// </summary>
	public Dictionary<uint, int> GetEvoMatReward()
	{
		Dictionary<uint, int> evoMatRewards = new Dictionary<uint, int>();
		if (!string.IsNullOrEmpty(RewardEvoMaterials))
		{
			string[] entries = RewardEvoMaterials.Split('^');
			if (entries != null && entries.Length > 0)
			{
				for (int i = 0; i < entries.Length; i++)
				{
					string[] fields = entries[i].Split(';');
					if (fields != null && fields.Length > 1)
					{
						uint materialId = 0u;
						int count = 0;
						if (uint.TryParse(fields[0], out materialId) && int.TryParse(fields[1], out count))
						{
							// A repeated material id throws here as well.
							evoMatRewards.Add(materialId, count);
						}
					}
				}
			}
		}
		return evoMatRewards;
	}

	/// <summary>
	/// Returns null when loi is 0 or negative or the master_loot_list table or its data is missing;
	/// otherwise returns a list, possibly empty, of every loot row whose LootId equals loi, in the
	/// table's enumeration order.
	/// </summary>
	public List<MMasterLoot> GetLootItems()
	{
		if (loi > 0)
		{
			// The table comes back as a base type and is cast through object, so a table holding
			// another row type throws InvalidCastException here.
			MetaTable<MMasterLoot> metaTable = (MetaTable<MMasterLoot>)(object)GameUtility.GetMetaManager().GetMetaTable("master_loot_list");
			if (metaTable != null && metaTable.data != null)
			{
				List<MMasterLoot> lootItems = new List<MMasterLoot>();
				foreach (KeyValuePair<string, MMasterLoot> datum in metaTable.data)
				{
					MMasterLoot loot = datum.Value;
					if (loot.LootId == loi)
					{
						lootItems.Add(loot);
					}
				}
				return lootItems;
			}
		}
		return null;
	}

	public override string getTableName()
	{
		return "level_stats";
	}

	/// <summary>
	/// Builds a map from each asset key to a one-entry map of asset name to version for the current
	/// device type. Keys whose asset name is null or empty are left out, so with only "btn" set the
	/// result holds just {"btn": {name: version}}.
	/// </summary>
	public override Dictionary<string, Dictionary<string, int>> GetResourceListAndVersions()
	{
		Dictionary<string, Dictionary<string, int>> resources = new Dictionary<string, Dictionary<string, int>>();
		// These are the same keys read by GetBossBattleSound, GetNormalBattleSound and GetTerrain.
		string[] keys = new string[3] { "bbb", "nbb", "btn" };
		for (int i = 0; i < keys.Length; i++)
		{
			string assetName = GetAssetNameForKey(keys[i], "k");
			Dictionary<string, int> assetVersions = new Dictionary<string, int>();
			if (!string.IsNullOrEmpty(assetName))
			{
				// The version is looked up per device type, while the name lookup always passes
				// "k".
				int version = GetAssetVersionForKey(keys[i], EvbeDorUtilities.GetDeviceTypeKey());
				assetVersions.Add(assetName, version);
				resources.Add(keys[i], assetVersions);
			}
		}
		return resources;
	}

	public int GetStartPoint()
	{
		return sp;
	}

	public string GetTerrain()
	{
		return GetAssetNameForKey("btn", "k");
	}

	public string GetNormalBattleSound()
	{
		return GetAssetNameForKey("nbb", "k");
	}

	public string GetBossBattleSound()
	{
		return GetAssetNameForKey("bbb", "k");
	}

	/// <summary>
	/// Collects the final boss units first and then the normal mobs, each loaded from unit_stats by
	/// id. A row counts only if its group id matches FinalBossGroupId or NormalMobGroupId and its
	/// unit id is above 0; a missing table contributes nothing, and a unit appears once per
	/// matching row.
	/// </summary>
	public List<MUnit> GetMobList()
	{
		List<MUnit> mobs = new List<MUnit>();
		MetaTable<MBossGroup> bossGroupTable = (MetaTable<MBossGroup>)(object)GameUtility.GetMetaManager().GetMetaTable("boss_group");
		if (bossGroupTable != null && bossGroupTable.data != null)
		{
			foreach (KeyValuePair<string, MBossGroup> bossRow in bossGroupTable.data)
			{
				MBossGroup bossGroup = bossRow.Value;
				if (bossGroup.GroupId == FinalBossGroupId && bossGroup.BossId > 0)
				{
					MUnit boss = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(bossGroup.BossId, "unit_stats");
					mobs.Add(boss);
				}
			}
		}
		MetaTable<MMobGroup> mobGroupTable = (MetaTable<MMobGroup>)(object)GameUtility.GetMetaManager().GetMetaTable("mob_group");
		if (mobGroupTable != null && mobGroupTable.data != null)
		{
			foreach (KeyValuePair<string, MMobGroup> mobRow in mobGroupTable.data)
			{
				MMobGroup mobGroup = mobRow.Value;
				// mob_id and MobId return the same field; the unsigned GroupId and the int
				// NormalMobGroupId are compared as long, so a negative NormalMobGroupId matches no
				// row.
				if (mobGroup.GroupId == NormalMobGroupId && mobGroup.mob_id > 0)
				{
					MUnit mob = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(mobGroup.MobId, "unit_stats");
					mobs.Add(mob);
				}
			}
		}
		return mobs;
	}

	public void PrintData()
	{
		D.Log("MLevelStats data -----------------------------------------");
		D.Log("ID" + _id);
		D.Log("ulocid " + ulocid);
		D.Log("locid " + locid);
		D.Log("pzid " + pzid);
		D.Log("lvid " + lvid);
		D.Log("nid " + nid);
		D.Log("pz " + pz);
		D.Log("nm " + _nm);
		D.Log("_desc " + _desc);
		D.Log("exp " + exp);
		D.Log("money " + money);
		D.Log("cs " + cs);
		D.Log("mbc " + mbc);
		D.Log("mbbl " + mbbl);
		D.Log("nmgi " + nmgi);
		D.Log("mld " + mld);
		D.Log("fbgi " + fbgi);
		D.Log("bld " + bld);
		D.Log("dlv " + dlv);
		D.Log("sbsg " + sbsg);
		D.Log("sbs " + sbs);
		D.Log("loi " + loi);
		D.Log("sr2" + sr2);
		D.Log("sr2v" + sr2v);
		D.Log("sr3" + sr3);
		D.Log("sr3v" + sr3v);
		D.Log("srhp" + srhp);
		D.Log("sru" + sru);
		D.Log("srem" + srem);
		D.Log("srmi" + srmi);
		D.Log("srd" + srd);
		D.Log("src" + src);
		D.Log("srsp" + srsp);
		D.Log("pc" + pc);
	}
}

/// <summary>
/// Orders levels by NodeId ascending, returning -1, 1 or 0; equal NodeIds compare as 0, so
/// List.Sort may leave such levels in any order.
/// </summary>
internal class SortLevelsByNodeID : IComparer<MLevelStats>
{
	public int Compare(MLevelStats lhs, MLevelStats rhs)
	{
		if (lhs.NodeId < rhs.NodeId)
		{
			return -1;
		}
		if (lhs.NodeId > rhs.NodeId)
		{
			return 1;
		}
		return 0;
	}
}
