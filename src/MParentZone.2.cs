/*
 * Holds one parent zone record that is loaded from a dictionary and saved back to one. It also
 * finds the entries of the "level_stats" meta table that belong to this zone by matching their
 * ParentZoneId against this object's _id. Both query methods fetch that table from the meta
 * manager on each call and walk all of its entries, so results come out in the table's enumeration
 * order.
 */
using System.Collections.Generic;
using EvbeDor;

public class MParentZone : MBaseObject
{
	public	string	_nm;
	
	public MParentZone()
	{
	}

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        this._nm = info.Get<string>("_nm");
    }

    public override Dictionary<string, object> ToDict()
    {
        // Starts from the base class's dictionary, so Dictionary.Add throws if that dictionary
        // already holds "_nm".
        Dictionary<string, object> dict = base.ToDict ();
        
        dict.Add ("_nm", this._nm);
        
        return dict;
    }
    
    public string Name { get { return this._nm; } }	

	public override string getTableName()
	{
		return "parent_zone";
	}
	
	public List<MLevelStats> GetQuestsByBuilding(uint buildingId)
	{
		var metaManager = GameUtility.GetMetaManager();
		var levelStatsMeta = (MetaTable<MLevelStats>)metaManager.GetMetaTable("level_stats");
		// Returns null rather than an empty list when the table or its data is missing, so callers
		// can tell a missing table apart from a zone with no matching quests.
		if(levelStatsMeta == null)
			return null;
		Dictionary<string, MLevelStats> levelStatsDict = levelStatsMeta.data;
		if(levelStatsDict == null)
			return null;
		List<MLevelStats> levelStatsList = new List<MLevelStats>();
		foreach(var levelStat in levelStatsDict)
		{
			var questInfo = levelStat.Value;
			if(questInfo.ParentZoneId == _id && questInfo.NodeId == buildingId)
			{
				levelStatsList.Add(questInfo);
			}
		}
		return levelStatsList;
	}
	
	public List<MLevelStats> GetQuests(int zoneLevel)
	{
		var metaManager = GameUtility.GetMetaManager();
		var levelStatsMeta = (MetaTable<MLevelStats>)metaManager.GetMetaTable("level_stats");
		if(levelStatsMeta == null)
			return null;
		Dictionary<string, MLevelStats> levelStatsDict = levelStatsMeta.data;
		if(levelStatsDict == null)
			return null;
		List<MLevelStats> levelStatsList = new List<MLevelStats>();
		foreach(var levelStat in levelStatsDict)
		{
			var questInfo = levelStat.Value;
			if(questInfo.ParentZoneId == _id)
			{
				// A zoneLevel of zero or less turns off the level filter; with 3, entries whose
				// LevelId is 1, 2 or 3 are kept.
				if(zoneLevel>0)
				{
					if(questInfo.LevelId <= zoneLevel)
						levelStatsList.Add(questInfo);
				}
				else
				{
					levelStatsList.Add(questInfo);
				}
			}
		}
		return levelStatsList;
	}
}
