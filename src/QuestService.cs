/*
 * Rebuilds, from the player's zone, which levels of a branching quest map count as completed, and
 * answers questions about reachability, unlocked buildings and recent defeats. Init clears the
 * stored quest info and fetches the zone. It then walks from the first level along each level's
 * unlock link, queuing forked branches, to fill the completed list, and maps every fork target to
 * the level it forks from. Most other methods read the zone fetched by RefreshZone, so Init (run
 * from Awake or ReInit) must come first. Quest outcomes go into a bounded queue on QuestStatus,
 * which HasLostConsistently inspects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;

public class QuestService : CSingleton<QuestService> {

	List<MLevelStats> m_completedLevels;
	ParentZone m_zone;
	readonly uint FIRST_LEV_ID = 24000101;

	/// <summary>
	/// Maps each forked-branch level ID to the ID of the level that forks into it. When two levels
	/// list the same target, the one met last in GetAllLevels wins.
	/// </summary>
	Dictionary<uint, uint> m_pathNodes = new Dictionary<uint, uint>();

	public List<MLevelStats> CompletedLevels{
		get{
			return m_completedLevels;
		}
	}

	void Awake(){
		Init();
	}

	public void ReInit(){
		Init();
	}

	/// <summary>
	/// Order matters: InitCompletedData calls RefreshZone, and InitPathNodes reads m_zone through
	/// GetAllLevels, so the path-node pass relies on the zone the first pass fetched.
	/// </summary>
	public void Init(){
		QuestStatus.ClearQuestInfo();

		InitCompletedData();
		InitPathNodes();
	}

	public void RefreshZone(){
		m_zone = GameUtility.GetGamePlayer().GetParentZone(2400);
	}

	/// <summary>
	/// Works as a queue of branch starts: each start is followed along UnlockLocationId until it
	/// meets the zone's reached fork node for that start, adding every level passed and queuing
	/// fork targets seen on the way.
	/// </summary>
	void InitCompletedData(){
		m_completedLevels = new List<MLevelStats>();

		RefreshZone();

		var locationStack = new List<MLevelStats>();
		locationStack.Add(GetFirstLevel());

		while(locationStack.Count() != 0){
			MLevelStats location = locationStack[0];
			uint forkedLocation = m_zone.GetReachedForkedNode(location.ID);
			locationStack.RemoveAt(0);

			// A start whose reached node is 0 adds nothing, and the reached node itself is
			// excluded, so only levels before it count as completed; a level with UnlockLocationId
			// 0 is added and ends the branch.
			while(forkedLocation != 0 && location.ID != forkedLocation){
	
				m_completedLevels.Add(location);
				if(location.UnlockLocationId == 0)
					break;

				if(location.HasForkedPath()){
					var forkedLocations = location.GetForkedLocations();
					foreach(uint item in forkedLocations){
						locationStack.Add(m_zone.GetLevelStatsByID(item));
					}
				}

				location = m_zone.GetLevelStatsByID(location.UnlockLocationId);

			}

		}


	}

	/// <summary>
	/// The map is never cleared, so after ReInit it keeps entries from earlier passes and only
	/// overwrites matching keys.
	/// </summary>
	void InitPathNodes(){
		var locationList = GetAllLevels();

		foreach(var loc in locationList){
			if(loc.HasForkedPath()){
				var forkedLocations = loc.GetForkedLocations();
				foreach(uint item in forkedLocations){
					if(m_pathNodes.ContainsKey(item)){
						m_pathNodes[item] = loc.ID;
					}else{
						m_pathNodes.Add(item, loc.ID);
					}
				}
			}
		}
	}

	public List<MLevelStats> GetAllLevels(){
		return m_zone.GetZoneQuests(true);
	}

	public MLevelStats GetLevelById(uint id){
		return m_zone.GetLevelStatsByID(id);
	}

	public ParentZone GetZone(){
		return m_zone;
	}


	/// <summary>
	/// Gets the first level.
	/// </summary>
	/// <returns>The first level.</returns>
	public MLevelStats GetFirstLevel(){

		if(m_zone != null){
			return m_zone.GetLevelStatsByID(FIRST_LEV_ID);
		}else{
			return null;
		}
	}

	/// <summary>
	/// Gets the unlocked quest.
	/// </summary>
	/// <returns>The unlocked quest.</returns>
	public MLevelStats GetUnlockedQuest(){
		if(m_zone != null){
			return m_zone.GetLevelStatsByID(m_zone.reached_quest_id);
		}else{
			return null;
		}
	}

	/// <summary>
	/// Gets the last played level.
	/// </summary>
	/// <returns>The last played level.</returns>
	public MLevelStats GetLastPlayedLevel(){
		// Follows the unlock chain from the first level until it meets last_played_quest_id. If
		// the chain ends first (UnlockLocationId 0), the last level in the chain is returned; a
		// stored ID of 0 gives the first level.
		var loc = GetFirstLevel();

		if(m_zone.last_played_quest_id == 0){
			return loc;
		}

		while(loc.ID != m_zone.last_played_quest_id){
			if(loc.UnlockLocationId == 0)
				break;
			loc = m_zone.GetLevelStatsByID(loc.UnlockLocationId);
		}

		return loc;
	}

	/// <summary>
	/// Gets the latest complete level.
	/// </summary>
	/// <returns>The latest complete level.</returns>
	public MLevelStats GetLatestCompleteLevel(){
		// Same walk toward reached_quest_id; forks are not followed, so an ID that lies only on a
		// branch yields the end of the main chain.
		var loc = GetFirstLevel();

		while(loc.ID != m_zone.reached_quest_id){
			if(loc.UnlockLocationId == 0)
				break;
			loc = m_zone.GetLevelStatsByID(loc.UnlockLocationId);
		}

		return loc;
	}

	public List<int> GetBuildingIDs(){
		var buildingList = new List<int>();
		var loc = GetFirstLevel();
		if(loc != null){
			// Starting at -1 makes the first level's node always be added; only adjacent repeats
			// are skipped, so node IDs 5,5,6,5 give [5,6,5], and the loop ends when the looked-up
			// level has ID 0.
			int currentNodeID = -1;
			do{
				if(currentNodeID != loc.NodeId){
					buildingList.Add(loc.NodeId);
					currentNodeID = loc.NodeId;
				}
				loc = m_zone.GetLevelStatsByID(loc.UnlockLocationId);
			}while(loc.ID != 0);
		
		}
		return buildingList;
	}

	/// <summary>
	/// Appends without checking for duplicates; an unknown ID adds nothing.
	/// </summary>
	public void NewLevelUnlocked(uint _id){
		D.Log("Reached level: " + m_zone.reached_quest_id);
		if(m_completedLevels == null)
			m_completedLevels = new List<MLevelStats>();

		var newLevel = m_zone.GetLevelStatsByID(_id);
		if(newLevel != null)
			m_completedLevels.Add(newLevel);

	}

	/// <summary>
	/// Does nothing once the zone's reached-quest click flag is set; otherwise shows the level's
	/// story popup and records its hql as the unlocked quest log.
	/// </summary>
	public void ShowStory(uint _id){
		if (m_zone.b_reached_quest_clicked) {
			return;
		}

		var locationStats = m_zone.GetLevelStatsByID(_id);
		Service.Get<PopupService>().ShowStoryPopUp(locationStats.hql);
		m_zone.quest_log_unlocked = (uint)locationStats.hql;
	}

	public bool IsReachedQuest(uint _id){
		return m_zone.IsLocationReached(_id);
	}

	/// <summary>
	/// Reachable means completed or already reached, or a fork target whose parent level is
	/// completed.
	/// </summary>
	public bool IsReachableQuest(uint _id){
		if(CheckLevelCompleted(_id) || IsReachedQuest(_id)){
			return true;
		}else if(IsPathNode(_id)){
			var prevNode = m_pathNodes[_id];
			return CheckLevelCompleted(prevNode);
		}

		return false;
	}

	public bool IsPathNode(uint _id){
		return m_pathNodes.ContainsKey(_id);
	}

	public bool CheckLevelCompleted(uint _id){
		foreach(MLevelStats level in m_completedLevels){
			if(level.ID == _id)
				return true;
		}

		return false;
	}

	/// <summary>
	/// A building is unlocked when it is the node of the currently reached level or of any
	/// completed level; with no reached level it never is.
	/// </summary>
	public bool CheckBuildingUnlocked(uint _id){
		var locationStats = m_zone.GetLevelStatsByID(m_zone.reached_quest_id);

		if(locationStats == null)
			return false;

		if(locationStats.NodeId == _id)
			return true;

		foreach(MLevelStats level in m_completedLevels){
			if(level.NodeId == _id)
				return true;
		}

		return false;
	}

	public int GetRewardLevel(uint qid){
		Rewards rewardInfo = GameUtility.GetGamePlayer().GetReward(qid);
		if(rewardInfo != null){
			return rewardInfo.stars;
		}else{
			return 0;
		}
	}

	/// <summary>
	/// Scans the whole table, so if several entries share the ID the last one visited is returned;
	/// null if none match.
	/// </summary>
	public MHero GetHero(uint heroid){
		MetaTable<MHero> heroMetaTable = GameUtility.GetMetaManager().GetMetaTable<MHero>("level_hero");
		MHero hero = null;

		foreach(KeyValuePair<string, MHero> heroData in heroMetaTable.data){
			if(heroData.Value.ID == heroid){
				hero = heroData.Value;
			}
		}

		return hero;
	}

	public MEvolutionMaterial GetMaterial(uint matid){
		MetaTable<MEvolutionMaterial> materialTable = GameUtility.GetMetaManager().GetMetaTable<MEvolutionMaterial>("evo_material_list");
		MEvolutionMaterial material = null;
		
		foreach(KeyValuePair<string, MEvolutionMaterial> heroData in materialTable.data){
			if(heroData.Value.ID == matid){
				material = heroData.Value;
			}
		}
		
		return material;
	}



	/// <summary>
	/// Unlike GetHero and GetMaterial, returns the first match found.
	/// </summary>
	public MStory GetStory(uint storyID){
		MetaTable<MStory> story_data = GameUtility.GetMetaManager().GetMetaTable<MStory>("story");

		foreach(KeyValuePair<string, MStory> data in story_data.data){
			if(data.Value.ID == storyID){
				return data.Value;
			}
		}

		return null;
	}


	/// <summary>
	/// Drops the oldest entries until there is room, so for a positive limit the queue holds at
	/// most QUEST_FAIL_LIMIT entries after the new one is added.
	/// </summary>
	public void LogQuest(uint _location_id, bool _victory){
		if(QuestStatus.m_played_quests == null){
			QuestStatus.m_played_quests = new Queue<PlayedQuest>();
		}

		while(QuestStatus.m_played_quests.Count >= BH6Constants.QUEST_FAIL_LIMIT){
			QuestStatus.m_played_quests.Dequeue();
		}

		QuestStatus.m_played_quests.Enqueue(new PlayedQuest(_location_id, _victory));
	}

	/// <summary>
	/// True only when the queue is non-empty and every logged play is a defeat at the location of
	/// the oldest entry; e.g. (7,lose),(7,lose),(7,lose) gives true, while any win or other
	/// location gives false. It does not check that the queue is full.
	/// </summary>
	public bool HasLostConsistently(){
		bool mark = true;

		if(QuestStatus.m_played_quests != null && QuestStatus.m_played_quests.Count > 0){
			var firstLog = QuestStatus.m_played_quests.Peek();
			foreach(var log in QuestStatus.m_played_quests){
				if(log.victory || log.location_id != firstLog.location_id){
					mark = false;
					break;
				}
			}
		}else{
			mark = false;
		}

		return mark;
	}

	/// <summary>
	/// Offers every completed level's hql to the player's mission log, and exists becomes true if
	/// any call reports an addition; the HUD count is refreshed either way.
	/// </summary>
	public bool CheckNewMissionLog(){
		bool exists = false;
		foreach(MLevelStats level in CompletedLevels){
			if(GameUtility.GetGamePlayer().AddMissionLog(level.hql)){
				exists = true;
			}
		}

		var newLogCount = GameUtility.GetGamePlayer().GetNewMissionLogCount();
		Service.Get<HUDService>().UpdateMissionLogCount(newLogCount);

		return exists;
	}
}
