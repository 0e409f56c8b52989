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
        List<MLevelStats> result = GetMParentZone().GetQuests(levelId);
        return result;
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
