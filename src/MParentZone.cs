/*
 * A parent zone record carries only a name beyond its inherited base fields, and answers quest
 * lookups by scanning the shared level_stats meta table. Both lookups keep entries whose
 * ParentZoneId equals this zone's inherited _id. Each returns a new list in the table's
 * enumeration order. Each returns null rather than an empty list when the table or its data is
 * missing.
 */
using System.Collections.Generic;
using EvbeDor;

public class MParentZone : MBaseObject
{
	public string _nm;
	
	public MParentZone()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		_nm = info.Get<string>("_nm");
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "_nm", _nm);

		return ret;
	}
	
	public string Name
	{
		get { return _nm; }
	}

    public override string getTableName()
    {
		return "parent_zone";
    }

    /// <summary>
    /// Keeps quests that belong to this zone and sit on the given node. An empty list means the
    /// table loaded but nothing matched.
    /// </summary>
    public List<MLevelStats> GetQuestsByBuilding(uint buildingId)
    {
        var metaTable = (MetaTable<MLevelStats>)(GameUtility.GetMetaManager().GetMetaTable("level_stats"));
        if (metaTable != null)
        {
            var dict = metaTable.data;
            if (dict != null)
            {
                var retVal = new List<MLevelStats>();

                foreach (var item in dict)
                {
                    var levelStat = item.Value;
                    if (levelStat.ParentZoneId == _id && levelStat.NodeId == buildingId)
                    {
                        retVal.Add(levelStat);
                    }
                }

                return retVal;
            }
        }

        return null;
    }

    /// <summary>
    /// A positive zoneLevel caps quests by LevelId: with 3, levels 1 to 3 are kept and level 4 is
    /// dropped. Zero or a negative value returns every quest of the zone.
    /// </summary>
    public List<MLevelStats> GetQuests(int zoneLevel)
    {
        var metaTable = (MetaTable<MLevelStats>)(GameUtility.GetMetaManager().GetMetaTable("level_stats"));
        if (metaTable != null)
        {
            var dict = metaTable.data;
            if (dict != null)
            {
                var retVal = new List<MLevelStats>();

                foreach (var item in dict)
                {
                    var levelStat = item.Value;
                    if (levelStat.ParentZoneId == _id)
                    {
                        if (zoneLevel > 0)
                        {
                            if (levelStat.LevelId <= zoneLevel)
                            {
                                retVal.Add(levelStat);
                            }
                        }
                        else
                        {
                            retVal.Add(levelStat);
                        }
                    }
                }

                return retVal;
            }
        }

        return null;
    }
}
