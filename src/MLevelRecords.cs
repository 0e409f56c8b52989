/*
 * Defines the record types behind several game tables: level rewards, level stats, master loot,
 * materials, material requests, mob groups and mob special comparisons. Each record copies its
 * short-keyed fields out of a DictionaryExtended in FromDict and writes them back under the same
 * keys in ToDict, adding to the base record's keys wherever it calls the base methods. MLevelStats
 * also reads other loaded tables through the meta manager. It joins mob_group and boss_group by
 * group id, resolves units from unit_stats, filters master_loot_list by loot id, and parses
 * delimited strings into reward maps, location lists and drop rate arrays. The comparers order
 * levels by node id, loot rows by loot number and mob groups by random list.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
/// <summary>
/// Holds a coin amount, a diamond amount, three unit ids and a type code lt, which is read back
/// through RewardType.
/// </summary>
public class MLevelReward : MBaseObject {
	public enum LevelRewardType {
		LevelRewardTypeSimple = 1,
		LevelRewardTypeEntire = 2,
	}
	public MLevelReward() {}

	/// <summary>
	/// Base fields load first, then each field under its own key. ToDict writes the same keys, so a
	/// record written and read back keeps its values.
	/// </summary>
	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict( info );
		coins = info.Get<int>("coins");
		dia = info.Get<int>("dia");
		un1 = info.Get<int>("un1");
		un2 = info.Get<int>("un2");
		un3 = info.Get<int>("un3");
		lt = info.Get<int>("lt");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = base.ToDict();
		d.Add("coins", coins);
		d.Add("dia", dia);
		d.Add("un1", un1);
		d.Add("un2", un2);
		d.Add("un3", un3);
		d.Add("lt", lt);
		return d;
	}
	public int Coins { get { return coins; } }
	public int Diamonds { get { return dia; } }
	public int Unit1Id { get { return un1; } }
	public int Unit2Id { get { return un2; } }
	public int Unit3Id { get { return un3; } }
	/// <summary>
	/// The cast does not check lt, so a stored value other than 1 or 2 gives an unnamed
	/// LevelRewardType value rather than an error.
	/// </summary>
	public LevelRewardType RewardType { get { return (LevelRewardType)lt; } }
	public int coins;
	public int dia;
	public int un1;
	public int un2;
	public int un3;
	public int lt;
	public override string getTableName() { return "level_rewards"; }
}

/// <summary>
/// One row of level_stats. The public fields hold the raw table values and the properties expose
/// them under longer names. The methods below join this row to the mob, boss, loot and unit tables.
/// </summary>
public class MLevelStats : MBaseObject
{
	public MLevelStats() {}

	/// <summary>
	/// Used for the gdc and bgdc arrays and for the uml location list. The reward strings also use
	/// ';' inside each '^'-separated entry.
	/// </summary>
	public const char ARRAY_SEPARATOR = ';';

	/// <summary>
	/// The six entries sum to 100 (5 × 17 + 15).
	/// </summary>
	static readonly public int[] DEFAULT_DROP_RATES = { 17, 17, 17, 17, 17, 15 };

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
	public string uml;
	public int pc;
	/// <summary>
	/// Stored in the table as separator-joined strings and parsed on load. These stay null when the
	/// source string is empty.
	/// </summary>
	public int[] gdc;
	public int[] bgdc;

	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict( info );
		// The value is read as an object and converted, so any stored numeric or numeric-string
		// type is accepted. Convert turns null into 0 and throws OverflowException for negative
		// values.
		ulocid = Convert.ToUInt32( info.Get<object>("ulocid") );
		locid = Convert.ToUInt32( info.Get<object>("locid") );
		pzid = Convert.ToUInt32( info.Get<object>("pzid") );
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

		uml = info.Get<string>("uml");
		// ParseIntArray returns null for a missing or empty string, so gdc and bgdc may be null
		// after loading.
		string valueString = info.Get<string>("gdc");
		gdc = ParseIntArray(valueString, ARRAY_SEPARATOR);
		valueString = info.Get<string>("bgdc");
		bgdc = ParseIntArray(valueString, ARRAY_SEPARATOR);
	}

	public override Dictionary<string, object> ToDict()
	{	
		Dictionary<string, object> d = base.ToDict();
		d.Add("ulocid", ulocid);
		d.Add("locid", locid);
		d.Add("pzid", pzid);
		d.Add("lvid", lvid);
		d.Add("nid", nid);
		d.Add("pz", pz);
		d.Add("ln", ln);
		d.Add("_nm", _nm);
		d.Add("_desc", _desc);
		d.Add("exp", exp);
		d.Add("money", money);
		d.Add("cs", cs);
		d.Add("mbc", mbc);
		d.Add("mbbl", mbbl);
		d.Add("nmgi", nmgi);
		d.Add("mld", mld);
		d.Add("fbgi", fbgi);
		d.Add("h", h);
		d.Add("mdd", mdd);
		d.Add("ebd", ebd);
		d.Add("bld", bld);
		d.Add("dlv", dlv);
		d.Add("sbsg", sbsg);
		d.Add("sbs", sbs);
		d.Add("loi", loi);
		d.Add("hql", hql);
		d.Add("sp", sp);
		d.Add("sr2", sr2);
		d.Add("sr2v", sr2v);
		d.Add("sr3", sr3);
		d.Add("sr3v", sr3v);
		d.Add("srhp", srhp);
		d.Add("sru", sru);
		d.Add("srem", srem);
		d.Add("srmi", srmi);
		d.Add("srd", srd);
		d.Add("src", src);
		d.Add("srsp", srsp);
		d.Add("pc", pc);
		d.Add("uxg", uxg);
		d.Add("hu", hu);
		d.Add("uml", uml);
		// A null array is left out rather than written, so saving a level without drop rates
		// leaves out the gdc or bgdc key entirely.
		if (gdc != null) {
			d.Add("gdc", SerializeIntArray(gdc, ARRAY_SEPARATOR));
		}
		if (bgdc != null) {
			d.Add("bgdc", SerializeIntArray(bgdc, ARRAY_SEPARATOR));
		}
		return d;
	}

	public uint UnlockLocationId { get { return ulocid; } }
	public uint LocationId { get { return locid; } }
	public uint ParentZoneId { get { return pzid; } }
	public int LevelId { get { return lvid; } }
	public int NodeId { get { return nid; } }
	public string ParentZone { get { return pz; } }
	public string LevelNode { get { return ln; } }
	public string StageName { get { return _nm; } }
	public string Description { get { return _desc; } }
	public int Exp { get { return exp; } }
	public int Money { get { return money; } }
	public int CostStamina { get { return cs; } }
	public int MaxBattleWaveCount { get { return mbc; } }
	public int MaxMobInBattleWave { get { return mbbl; } }
	public int NormalMobGroupId { get { return nmgi; } }
	public string MobLevelDifficulty { get { return mld; } }
	public int FinalBossGroupId { get { return fbgi; } }
	public string HeroList { get { return h; } }
	public int EnableMobDrop { get { return mdd; } }
	public int EnableBossDrop { get { return ebd; } }
	public string BossLevelDifficulty { get { return bld; } }
	public int DungeonLevelVariables { get { return dlv; } }
	public int SpecialBonusStageGroupId { get { return sbsg; } }
	public string SpecialBonusStage { get { return sbs; } }
	public int LootId { get { return loi; } }
	public int QuestLogId { get { return hql; } }
	public int Star2Type { get { return sr2; } }
	public int Star2Value { get { return sr2v; } }
	public int Star3Type { get { return sr3; } }
	public int Star3Value { get { return sr3v; } }
	public int RewardHeroPower { get { return srhp; } }
	public string RewardUnits { get { return sru; } }
	public string RewardEvoMaterials { get { return srem; } }
	public string RewardMaterials { get { return srmi; } }
	public int RewardDiamonds { get { return srd; } }
	public int RewardCoins { get { return src; } }
	public int RewardSocialPoints { get { return srsp; } }
	public int Diamond { get { return pc; } }
	public int UnitXPGain { get { return uxg; } }
	public int HeroUnlocked { get { return hu; } }
	public int[] GemDropRates { get { return gdc; } }
	public int[] BossGemDropRates { get { return bgdc; } }

	/// <summary>
	/// Walks every mob_group row and keeps those whose group id equals NormalMobGroupId and whose
	/// mob id is nonzero. It looks up each such unit in unit_stats and sets bit (element - 1). For
	/// example, units of element 1 and element 3 give 1 | 4 = 5, and repeated elements set the same
	/// bit once. Boss groups are not included.
	/// </summary>
	public byte getMobElementFlags() {
		byte elementFlags = 0;
		MetaTable<global::MMobGroup> metaMobTable = (MetaTable<MMobGroup>) GameUtility.GetMetaManager().GetMetaTable("mob_group");
		if( metaMobTable != null && metaMobTable.data != null) {
			foreach(var kvp in metaMobTable.data)
			{
				MMobGroup mobGroup = (MMobGroup)kvp.Value;
				
				//Check if we are reading the right data
				if(mobGroup.GroupId == NormalMobGroupId && mobGroup.mob_id > 0)
				{
					MUnit mobMUnit = (MUnit) GameLoader.Instance.MetaDataManager.GetMetaObject(mobGroup.MobId, "unit_stats");
					elementFlags |= (byte)(1 << ((int)mobMUnit.UnitElement - 1));
				}
			}
		}
		
		return elementFlags;
	}

	/// <summary>
	/// Expects entries separated by '^', each of the form "unitId;count". For example,
	/// "101;2^205;1" gives {101: 2, 205: 1}. An entry with no ';' or with a non-numeric part is
	/// skipped, and extra fields after the count are ignored. A null or empty string gives an empty
	/// map, never null. A repeated unit id makes Dictionary.Add throw.
	/// </summary>
	public Dictionary<uint, int> GetRewardUnits() {
		Dictionary<uint, int> rewards = new Dictionary<uint, int>();
		if (!string.IsNullOrEmpty( RewardUnits)) {
			// "^"[0] is the char '^', so this calls the Split(char) overload.
			string[] units = RewardUnits.Split("^"[0]);
			if (units != null && units.Length > 0) {
				for (int i = 0; i < units.Length; i++) {
					string[] pairs = units[i].Split(';');
					if (pairs != null && pairs.Length > 1) {
						uint unitId = 0;
						int rewardCount = 0;
						if (uint.TryParse(pairs[0], out unitId) 
							&& int.TryParse(pairs[1], out rewardCount)) {
							rewards.Add(unitId, rewardCount);
						}
					}
				}
			}
		}
		return rewards;
	}

	/// <summary>
	/// Uses the same "id;count^id;count" format and rules as GetRewardUnits, applied to srem and
	/// keyed by evolution material id.
	/// </summary>
	public Dictionary<uint, int> GetEvoMatReward() {
		Dictionary<uint, int> rewards = new Dictionary<uint, int>();
		if (!string.IsNullOrEmpty(RewardEvoMaterials)) {
			string[] units = RewardEvoMaterials.Split("^"[0]);
			if (units != null && units.Length > 0) {
				for (int i = 0; i < units.Length; i++) {
					string[] pairs = units[i].Split(';');
					if (pairs != null && pairs.Length > 1) {
						uint evoMatId = 0;
						int rewardCount = 0;
						if (uint.TryParse(pairs[0], out evoMatId) 
							&& int.TryParse(pairs[1], out rewardCount)) {
							rewards.Add(evoMatId, rewardCount);
						}
					}
				}
			}
		}
		return rewards;
	}

	/// <summary>
	/// Returns null when loi is zero or negative, or when the loot table is not loaded. It returns
	/// an empty list when no row matches. Otherwise it returns every master_loot_list row whose
	/// LootId equals loi, in the table's enumeration order; sorting with MMasterLoot.CompareLoots
	/// puts them in LootNumber order.
	/// </summary>
	public List<MMasterLoot> GetLootItems() {
		if (loi > 0) {
			MetaTable<global::MMasterLoot> metaMobTable = (MetaTable<MMasterLoot>) GameUtility.GetMetaManager().GetMetaTable("master_loot_list");
			if (metaMobTable != null && metaMobTable.data != null) {
				List<MMasterLoot> loots = new List<MMasterLoot>();
				foreach (var kvp in metaMobTable.data) {
					MMasterLoot loot = (MMasterLoot)kvp.Value;
					if (loot.LootId == loi) {
						loots.Add(loot);
					}
				}
				return loots;
			}
		}
		return null;
	}

	public override string getTableName()
	{
		return "level_stats";
	}
  	
	/// <summary>
	/// Builds a map from each meta key to a single-entry map of asset name to version. A key with
	/// no name under "k" is left out, so a level that names only a terrain gives {"btn": {name:
	/// version}}. The version is looked up with the device type key, so it can differ between
	/// device types.
	/// </summary>
	public override Dictionary<string, Dictionary<string, int>> GetResourceListAndVersions()
	{
		Dictionary<string, Dictionary<string, int>> res_list = new Dictionary<string, Dictionary<string, int>>();
		
		string[] assetsList = { "bbb", "nbb", "btn"}; // Boss Battle BGM - Normal Battle BGM - Battle Ground
		
		for(int x = 0; x < assetsList.Length; x++)
		{
			string baseName = GetAssetNameForKey(assetsList[x], "k");
			
			if(!string.IsNullOrEmpty(baseName))
			{
				Dictionary<string, int> temp_keyed_list = new Dictionary<string, int>();
                int version = GetAssetVersionForKey(assetsList[x], EvbeDorUtilities.GetDeviceTypeKey());
				temp_keyed_list.Add(baseName, version);
				res_list.Add(assetsList[x], temp_keyed_list);
			}
		}
		// create a list of assets keyed by the "real" meta table key (e.g. btn)
		return res_list;
	}
	public int GetStartPoint()
	{
		return sp;
	}
	/*
		Fetches the terrain key.
	*/
	public string GetTerrain() {
		return GetAssetNameForKey("btn", "k");
	}

	/*
		Fetches the normal battle sound key.
	*/
	public string GetNormalBattleSound() {
		return GetAssetNameForKey("nbb", "k");
	}

	/*
		Fetches the boss battle sound key.
	*/
	public string GetBossBattleSound() {
		return GetAssetNameForKey("bbb", "k");
	}

	/// <summary>
	/// Boss units come first, joined on FinalBossGroupId, followed by normal mobs joined on
	/// NormalMobGroupId. Every matching row adds its unit, so the same unit can appear more than
	/// once. Each table is skipped on its own when it is not loaded, so the result is an empty list
	/// rather than null.
	/// </summary>
	public List<MUnit> GetMobList() {
		List<MUnit> mobList = new List<MUnit>();

		// Boss 
		MetaTable<global::MBossGroup> metaBossTable = (MetaTable<MBossGroup>) GameUtility.GetMetaManager().GetMetaTable("boss_group");
		if( metaBossTable != null && metaBossTable.data != null) {
			foreach(var kvp in metaBossTable.data)
			{
				MBossGroup bossGroup = (MBossGroup)kvp.Value;
				
				//Check if we are reading the right data
				if(bossGroup.GroupId == FinalBossGroupId && bossGroup.BossId > 0)
				{
					// The unit is fetched from unit_stats by the boss id, and the result is cast
					// directly to MUnit.
					MUnit bossMUnit = (MUnit) GameLoader.Instance.MetaDataManager.GetMetaObject(bossGroup.BossId, "unit_stats");
					mobList.Add(bossMUnit);
				}
			}
		}

		// Normal
		MetaTable<global::MMobGroup> metaMobTable = (MetaTable<MMobGroup>) GameUtility.GetMetaManager().GetMetaTable("mob_group");
		if( metaMobTable != null && metaMobTable.data != null) {
			foreach(var kvp in metaMobTable.data)
			{
				MMobGroup mobGroup = (MMobGroup)kvp.Value;
				
				//Check if we are reading the right data
				if(mobGroup.GroupId == NormalMobGroupId && mobGroup.mob_id > 0)
				{
					MUnit mobMUnit = (MUnit) GameLoader.Instance.MetaDataManager.GetMetaObject(mobGroup.MobId, "unit_stats");
					mobList.Add(mobMUnit);
				}
			}
		}
		
		return mobList;
	}
	/// <summary>
	/// True when uml lists at least one location, which GetForkedLocations then parses.
	/// </summary>
	public bool HasForkedPath() {
		return !string.IsNullOrEmpty(uml);
	}

	/// <summary>
	/// Expects uml to be ';'-joined location ids; for example, "12;15" gives [12, 15]. Split is
	/// called on uml directly, so HasForkedPath should be true first. Convert.ToUInt32 throws
	/// FormatException on an empty or non-numeric piece, such as the one left by a trailing
	/// separator.
	/// </summary>
	public List<uint> GetForkedLocations() {
		List<uint> locations = new List<uint>();
		string[] umls = uml.Split(MLevelStats.ARRAY_SEPARATOR);
		foreach(var str in umls)
		{
			uint location = Convert.ToUInt32( str);
			locations.Add( location);
		}
		return locations;
	}

	/// <summary>
	/// A piece that fails to parse becomes 0, since TryParse leaves 0 in its out value. For
	/// example, "17;17;x" gives [17, 17, 0]. The array length always equals the number of pieces,
	/// and a null or empty string returns null.
	/// </summary>
	public int[] ParseIntArray( string valueString, char separator) 
	{
		int[] intArray = null;
		if (!string.IsNullOrEmpty(valueString)) {
			string[] values = valueString.Split(separator);
			intArray = new int[values.Length];
			if (intArray != null) {
				for(int i = 0; i < values.Length; ++i)
				{
					int value = 0;
					int.TryParse(values[i], out value);
					intArray[i] = value;
				}
			}
		}
		return intArray;
	}

	/// <summary>
	/// Appends each value followed by the separator, then cuts the string at the last separator.
	/// For example, [17, 15] becomes "17;15;" and then "17;15". A null array gives an empty string.
	/// For non-empty arrays the result parses back to the same values with ParseIntArray.
	/// </summary>
	public string SerializeIntArray(int[] values, char separator) {
		string serializedString = string.Empty;
		if (values != null) {		
			foreach(var value in values)
			{
				serializedString += value.ToString() + separator;
			}
			// delete last stuff ;
			serializedString = serializedString.Remove( serializedString.LastIndexOf(separator));
		}
		return serializedString;
	}
	
	#region DEBUG
	/// <summary>
	/// Passes a header and a subset of the fields, each prefixed by its key, to D.Log. The fields
	/// ln, h, mdd, ebd, hql, sp, uxg, hu, gdc and bgdc are not passed, and keys from sr2 onward
	/// have no space before the value.
	/// </summary>
	public void PrintData() {
		D.Log( "MLevelStats data -----------------------------------------");
		D.Log( "ID " + _id );
		D.Log( "ulocid " + ulocid );
		D.Log( "locid " + locid );
		D.Log( "pzid " + pzid );
		D.Log( "lvid " + lvid );
		D.Log( "nid " + nid );
		D.Log( "pz " + pz );
		D.Log( "nm " + _nm);
		D.Log( "_desc " + _desc );
		D.Log( "uml " + uml );
		D.Log( "exp " + exp );
		D.Log( "money " + money );
		D.Log( "cs " + cs );
		D.Log( "mbc " + mbc );
		D.Log( "mbbl " + mbbl );
		D.Log( "nmgi " + nmgi );
		D.Log( "mld " + mld );
		D.Log( "fbgi " + fbgi );
		D.Log( "bld " + bld );
		D.Log( "dlv " + dlv );
		D.Log( "sbsg " + sbsg );
		D.Log( "sbs " + sbs );
		D.Log( "loi " + loi );
		D.Log( "sr2" + sr2 );
		D.Log( "sr2v" + sr2v );
		D.Log( "sr3" + sr3 );
		D.Log( "sr3v" + sr3v );
		D.Log( "srhp" + srhp );
		D.Log( "sru"+sru );
		D.Log( "srem"+srem );
		D.Log( "srmi"+srmi );
		D.Log( "srd" + srd );
		D.Log( "src" + src );
		D.Log( "srsp" + srsp );
		D.Log( "pc" + pc );
	}
	#endregion
}


//-----------------------------------------------------------------------------
// SortLevelsByNodeID
//-----------------------------------------------------------------------------
class SortLevelsByNodeID : System.Collections.Generic.IComparer<MLevelStats>
{
	public SortLevelsByNodeID(){}
	/// <summary>
	/// Orders levels by ascending NodeId, and equal ids compare as 0; for example, node 3 against
	/// node 7 gives -1. Comparing rather than subtracting keeps the sign correct for any NodeId
	/// values.
	/// </summary>
	public int Compare(MLevelStats lhs, MLevelStats rhs)
	{
		int ret = 0;
		
		if( lhs.NodeId < rhs.NodeId )
			ret = -1;
		else if( lhs.NodeId > rhs.NodeId )
			ret = 1;
		
		return ret;
	}
}

/// <summary>
/// One row of master_loot_list. Several rows can share li and together form the loot list that
/// MLevelStats.GetLootItems collects.
/// </summary>
public class MMasterLoot : MBaseObject {
	public enum LootItemType {
		LootItemNone = 0,
		LootItemMaterial = 1,
		LootItemEvoMaterial = 2,
		LootItemUnitChance = 3,
		LootItemGold = 4,
		LootItemNothing = 5,
	}
	public string _nm;
	public int li;
	public int ln;
	public int mi;
	public int emi;
	public int mc;
	public int bc;
	/// <summary>
	/// Raw reward code. The RewardType property returns it as an int, not as LootItemType, so
	/// callers cast it themselves.
	/// </summary>
	public int rt;

	public MMasterLoot() {}
	
	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		// ----------------------- general
		_nm = info.Get<string>("_nm");
		li = info.Get<int>("li");
		ln = info.Get<int>("ln");
		mi = info.Get<int>("mi");
		emi = info.Get<int>("emi");
		mc = info.Get<int>("mc");
		bc = info.Get<int>("bc");
		rt = info.Get<int>("rt");
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = base.ToDict();
		d.Add("_nm", _nm);
		d.Add("li", li);
		d.Add("ln", ln);
		d.Add("mi", mi);
		d.Add("emi", emi);
		d.Add("mc", mc);
		d.Add("bc", bc);
		d.Add("rt", rt);
		return d;
	}

	public string Name { get { return _nm; } }
	public int LootId { get { return li; } }
	public int LootNumber { get { return ln; } }
	public int MaterialId { get { return mi; } }
	public int EvolveMaterialId { get { return emi; } }
	public int MobChance { get { return mc; } }
	public int BossChance { get { return bc; } }
	public int RewardType { get { return rt; } }
	
	public override string getTableName() {
		return "master_loot_list";
	}
	
	public override string ToString() {
		return string.Format("Loot Entry Name:{0} LootId:{1} LootNumber:{2} MaterialId:{3} EvoMaterial:{4} MobChance:{5} BossChance:{6}, RewardType:{7}", 
		                     Name, 
		                     LootId, 
		                     LootNumber,
		                     MaterialId,
		                     EvolveMaterialId,
		                     MobChance,
		                     BossChance,
		                     RewardType);
	}

	/// <summary>
	/// Fits Comparison&lt;MMasterLoot&gt; for List.Sort and orders by ascending LootNumber. Because
	/// List.Sort is not stable, rows with equal numbers keep no fixed order.
	/// </summary>
	public static int CompareLoots(MMasterLoot a, MMasterLoot b) {
		return a.LootNumber.CompareTo(b.LootNumber);
	}
}
/// <summary>
/// Unlike the other records, FromDict and ToDict here do not call the base methods, so only _nm, mr
/// and mp are read and written.
/// </summary>
public class MMaterial : MBaseObject
{
	public string _nm;
	public int mr;
	public int mp;

	public MMaterial() {}

	public override void FromDict( DictionaryExtended info )
	{
		_nm = info.Get<string>("_nm");
		mr = info.Get<int>("mr");
		mp = info.Get<int>("mp");
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		d.Add("_nm", _nm);
		d.Add("mr", mr);
		d.Add("mp", mp);
		return d;
	}
	
	public string material_name { get { return _nm; } }
	public int material_rarity { get { return mr; } }
	public int material_price { get { return mp; } }
	public override string getTableName() { return "material_list"; }
}

/// <summary>
/// Does not derive from MBaseObject and has no table name. It pairs a material id (mi) with a
/// requested amount (rv) and carries no base fields.
/// </summary>
public class MMaterialRequest {
	public MMaterialRequest() {}
	
	public void FromDict( DictionaryExtended info )
	{
		mi = info.Get<int>("mi");
		rv = info.Get<int>("rv");
	}
	
	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		d.Add("mi", mi);
		d.Add("rv", rv);
		return d;
	}

	public int MaterialId { get { return mi; } }
	public int RequestValue { get { return rv; } }

	public int mi;
	public int rv;
}

/// <summary>
/// One row of mob_group. Rows sharing gi form a group, which MLevelStats joins on NormalMobGroupId.
/// </summary>
public class MMobGroup : MBaseObject
{
	public uint mob_id;
	public int rl;
	public uint gi;
	public int rate;
	public int tr;
	public float enc_rate;
	public string msad1;
	public string msad2;
	public string msad3;
	public int ec;
	public int sc;
	/// <summary>
	/// Keyed by the skill number written as a decimal string, which is how GetMobSpecialSkill looks
	/// it up.
	/// </summary>
	public Dictionary<string, MMobSpecialSkill> special;
	
	public int mdd;
	public int dui; // Display Unit Index.

	public MMobGroup() {}
	
	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict( info );
		// The ids are converted from objects for the same reason as in MLevelStats: any numeric
		// type is accepted, and null becomes 0.
		mob_id = Convert.ToUInt32( info.Get<object>("mob_id") );
		rl = info.Get<int>("rl");
		gi = Convert.ToUInt32( info.Get<object>("gi") );
		rate = info.Get<int>("rate");
		tr = info.Get<int>("tr");
		// Convert.ToSingle accepts an integer or a double stored value.
		enc_rate = Convert.ToSingle( info.Get<object>("enc_rate") );
		msad1 = info.Get<string>("msad1");
		msad2 = info.Get<string>("msad2");
		msad3 = info.Get<string>("msad3");
		ec = info.Get<int>("ec");
		sc = info.Get<int>("sc");
		mdd = info.Get<int>("mdd");
		dui = info.Get<int>("dui");
		// The special map is rebuilt only when the key is present; otherwise it stays null and
		// ToDict leaves it out. Each entry's value is wrapped in a new DictionaryExtended and
		// parsed by its own MMobSpecialSkill.
		Dictionary<string, object> specialDict = info.Get<Dictionary<string, object>>("special");
		if (specialDict != null) {
			special = new Dictionary<string, MMobSpecialSkill>();
			foreach(var kvp in specialDict) {
				MMobSpecialSkill specialSkill = new MMobSpecialSkill();
				specialSkill.FromDict( new DictionaryExtended( kvp.Value as Dictionary<string, object>));
				special.Add( kvp.Key, specialSkill);
			}
		} 
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = base.ToDict();
		d.Add("mob_id", mob_id);
		d.Add("rl", rl);
		d.Add("gi", gi);
		d.Add("rate", rate);
		d.Add("tr", tr);
		d.Add("enc_rate", enc_rate);
		d.Add("msad1", msad1);
		d.Add("msad2", msad2);
		d.Add("msad3", msad3);
		d.Add("ec", ec);
		d.Add("sc", sc);
		d.Add("mdd", mdd);
		d.Add("dui", dui);

		if( special != null) {
			Dictionary<string, object> specialDict = new Dictionary<string, object>();
			foreach(var kvp in special) {
				specialDict.Add( kvp.Key, kvp.Value.ToDict());
			}
			d.Add("special", specialDict);
		}
		return d;
	}

	public uint MobId { get { return mob_id; } }
	public uint GroupId { get { return gi; } }
	public int RandomList { get { return rl; } }
	public int Tier { get { return tr; } }
	public int Rate { get { return rate; } }
	public float EncounterRate { get { return enc_rate; } }
	public string MobSpecialAttackDefence1 { get { return msad1; } }
	public string MobSpecialAttackDefence2 { get { return msad2; } }
	public string MobSpecialAttackDefence3 { get { return msad3; } }

	/// <summary>
	/// Turns the number into its decimal string, so 2 looks up "2". Returns null when there is no
	/// special map or no entry for that key.
	/// </summary>
	public MMobSpecialSkill GetMobSpecialSkill(int number) {
		string key = number.ToString();
		if (special != null && special.ContainsKey(key)) {
			return special[key];
		}
		return null;
	}
		
	public override string getTableName() { return "mob_group"; }

	/// <summary>
	/// Fits Comparison&lt;MMobGroup&gt; and orders groups by ascending RandomList.
	/// </summary>
	public static int CompareMobs(MMobGroup a, MMobGroup b) {
		return a.RandomList.CompareTo(b.RandomList);
	}

	public int GetStartCooldown() {
		return sc;
	}

	public int GetNormalCooldown() {
		return ec;
	}

	/// <summary>
	/// Only the exact value 1 disables drops; 0, 2 or any other value counts as enabled.
	/// </summary>
	public bool IsMobDisableDrop() {
		return mdd == 1;
	}

	public override string ToString() {
		return string.Format("mob_id {0}, rl {1} mdd {2}", mob_id, rl, mdd);
	}
}

/// <summary>
/// A flat record of integer skill parameters for mob_special_comparison. It is read and written
/// under the same keys after the base fields.
/// </summary>
public class MMobSpecialComparison : MBaseObject
{
	public int sec;
	public int sbd;
	public int ar;
	public int c;
	public int aid;
	public int sbdp;
	public int md;
	public int ns;
	public int sp;
	public int nor;
	public int rh;

	public MMobSpecialComparison() {}
	
	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict( info );
		sec = info.Get<int>("sec");
		sbd = info.Get<int>("sbd");
		ar = info.Get<int>("ar");
		c = info.Get<int>("c");
		aid = info.Get<int>("aid");
		sbdp = info.Get<int>("sbdp");
		md = info.Get<int>("md");
		ns = info.Get<int>("ns");
		sp = info.Get<int>("sp");
		nor = info.Get<int>("nor");
		rh = info.Get<int>("rh");
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = base.ToDict();
		d.Add("sec", sec);
		d.Add("sbd", sbd);
		d.Add("ar", ar);
		d.Add("c", c);
		d.Add("aid", aid);
		d.Add("sbdp", sbdp);
		d.Add("md", md);
		d.Add("ns", ns);
		d.Add("sp", sp);
		d.Add("nor", nor);
		d.Add("rh", rh);
		return d;
	}

	public int SkillEffectCode { get { return sec; } }
	public int SkillBaseDamage { get { return sbd; } }
	public int AttackReduction { get { return ar; } }
	public int Chance { get { return c; } }
	public int AdditionalIntDamage { get { return aid; } }
	public int SkillBaseDamagePercentage { get { return sbdp; } }
	public int MPDrain { get { return md; } }	
	public int NumberOfShields { get { return ns; } }
	public int ShieldProtection { get { return sp; } }	
	public int NumberOfRevive { get { return nor; } }
	public int ReviveHP { get { return rh; } }

	public override string getTableName() { return "mob_special_comparison"; }
}
