using System.Collections.Generic;

using EvbeDor;

/// <summary>
/// Player progress within one parent zone, keyed by world_id.
/// </summary>
public class ParentZone : StateObject
{
    public uint world_id; // MparentZone Object Id
    public uint reached_quest_id; // Current progressing questid
    public uint quest_log_unlocked;
    public uint last_played_quest_id; // Last played quest id
    public uint prev_reached_quest_id; // prev reached ended quest id
    public bool b_reached_quest_clicked;
    public uint end_of_node_seen;
    /// <summary>
    /// The furthest node reached on each path of the zone as "path,node;" pairs; a path is named by
    /// its first node, so a fork's target starts a path of its own.
    /// </summary>
    public string reached_forked_nodes = string.Empty;

    public ParentZone() {}

    public ParentZone(uint zoneId) 
    {
        world_id = zoneId;
    }

    public ParentZone(Dictionary<string,object> dictionary) : this( new DictionaryExtended( dictionary ) ) {}

    /// <summary>
    /// quest_log_unlocked is neither read here nor written by ToDict, so it keeps its default after
    /// a load.
    /// </summary>
    public ParentZone(DictionaryExtended info) : base(info) 
    {
        world_id = System.Convert.ToUInt32(info.Get<object>("world_id"));
        reached_quest_id = System.Convert.ToUInt32(info.Get<object>("reached_quest_id"));
        prev_reached_quest_id = System.Convert.ToUInt32(info.Get<object>("prev_reached_quest_id"));
        b_reached_quest_clicked = System.Convert.ToBoolean(info.Get<object>("b_reached_quest_clicked"));
        end_of_node_seen = System.Convert.ToUInt32(info.Get<object>("end_of_node_seen"));
        last_played_quest_id = System.Convert.ToUInt32(info.Get<object>("last_played_quest_id"));
        reached_forked_nodes = info.Get<string>("reached_forked_nodes") ?? string.Empty;
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();        
        dictionary.Add("world_id", world_id);
        dictionary.Add("reached_quest_id", reached_quest_id);
        dictionary.Add("prev_reached_quest_id", prev_reached_quest_id);
        dictionary.Add("b_reached_quest_clicked", b_reached_quest_clicked);
        dictionary.Add("end_of_node_seen", end_of_node_seen);
        dictionary.Add("last_played_quest_id", last_played_quest_id);
        dictionary.Add("reached_forked_nodes", reached_forked_nodes);

        return dictionary;
    }

    public MParentZone GetMParentZone()
    {
        // The meta zone is looked up once and cached in _ref.
        if(_ref == null) {
            _ref = GameLoader.Instance.MetaDataManager.GetMetaObject(world_id, "parent_zone");
        }
        return (MParentZone)_ref;
    }

    public MLevelStats GetLevelStatsByID(uint _id)
    {
        return (MLevelStats)GameLoader.Instance.MetaDataManager.GetMetaObject(_id, "level_stats");
    }

    /// <summary>
    /// The stats for the quest currently being progressed, found through reached_quest_id.
    /// </summary>
    public MLevelStats GetLevelStats()
    {
        return (MLevelStats)GameLoader.Instance.MetaDataManager.GetMetaObject(reached_quest_id, "level_stats");
    }

    public List<MLevelStats> GetZoneQuestsByBuilding(uint _bid)
    {
        return GetMParentZone().GetQuestsByBuilding(_bid);
    }

    /// <summary>
    /// A level of -1 asks the zone for all quests. Otherwise the quests are filtered by the level
    /// of the reached quest.
    /// </summary>
    public List<MLevelStats> GetZoneQuests(bool allQuest = false)
    {
        int levelId = allQuest? -1 : GetLevelStats().LevelId;
        return GetMParentZone().GetQuests(levelId);
    }

    List<KeyValuePair<uint, uint>> ReachedNodes()
    {
        var reachedNodes = new List<KeyValuePair<uint, uint>>();
        foreach (string pair in reached_forked_nodes.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            string[] ids = pair.Split(',');
            reachedNodes.Add(new KeyValuePair<uint, uint>(uint.Parse(ids[0]), uint.Parse(ids[1])));
        }
        return reachedNodes;
    }

    /// <summary>Moves the reached node of the path to locationID, starting the path if it is new.</summary>
    public void UnlockNewLocation(uint pathID, uint locationID)
    {
        var nodes = ReachedNodes();
        int index = nodes.FindIndex(n => n.Key == pathID);
        if (index >= 0) nodes[index] = new KeyValuePair<uint, uint>(pathID, locationID);
        else nodes.Add(new KeyValuePair<uint, uint>(pathID, locationID));
        reached_forked_nodes = string.Join("", nodes.ConvertAll(n => n.Key + "," + n.Value + ";").ToArray());
    }

    /// <summary>The path whose reached node is locationID, or 0.</summary>
    public uint GetPathFromLocationID(uint locationID)
    {
        return ReachedNodes().Find(n => n.Value == locationID).Key;
    }

    /// <summary>The reached node of the path that starts at pathID, or 0 when it is not started.</summary>
    public uint GetReachedForkedNode(uint pathID)
    {
        return ReachedNodes().Find(n => n.Key == pathID).Value;
    }

    /// <summary>Whether locationID is the reached node of one of the paths.</summary>
    public bool IsLocationReached(uint locationID)
    {
        return ReachedNodes().Exists(n => n.Value == locationID);
    }

    public override string GetFileName()
    {
        return GetType().Name;
    }

    #region Debug Methods
    /// <summary>
    /// _id comes from the base state object.
    /// </summary>
    public void PrintData_DEBUG()
    {
        D.Log( string.Format( "{0} : world_id = {1}, reached_quest_id = {2}, prev_reached_quest_id = {3}, b_reached_quest_clicked = {4}"
        , _id, world_id, reached_quest_id, prev_reached_quest_id, b_reached_quest_clicked ), debug : false );
    }
    #endregion
}
