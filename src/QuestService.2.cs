/*
 * Tracks quest progress in zone 2400 of the game player: which levels count as completed, the
 * reached and last played levels, and the buildings along the quest chain. Levels form a chain
 * starting at FIRST_LEV_ID, each pointing to the next through UnlockLocationId, and most lookups
 * walk that chain from the start. Init clears QuestStatus and rebuilds the completed list, which
 * NewLevelUnlocked extends later. It also finds heroes, materials and stories in meta tables by ID
 * and keeps a bounded queue of recent quest results for detecting repeated losses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestService : EvbeDor.CSingleton
{
	private List<MLevelStats> m_completedLevels;
	private ParentZone m_zone;
	readonly private uint FIRST_LEV_ID = 24000101;
	
	public List<MLevelStats> CompletedLevels
	{
		get
		{
			return m_completedLevels;
		}
	}
	
	void Awake()
	{
		Init();
	}

	public void ReInit() {
		Init();
	}
	
	public void Init()
	{
		// Reset the Quest Info
		QuestStatus.ClearQuestInfo();
		
		// Initialise the completed quest list
		InitCompletedData();
	}

	public void RefreshZone() {
		m_zone = GameUtility.GetGamePlayer().GetParentZone(2400);
	}

	void InitCompletedData()
	{
		m_completedLevels = new List<MLevelStats>();
		RefreshZone();

		MLevelStats nextLev = GetFirstLevel();
		D.Log("Reached level: " + m_zone.reached_quest_id);
		// Every level before the reached quest in chain order counts as completed, but not the
		// reached level itself; e.g. chain A, B, C with C reached adds A and B. The walk also
		// stops at a level whose UnlockLocationId is 0.
		while( nextLev.ID != m_zone.reached_quest_id )
		{
			m_completedLevels.Add(nextLev);
			if ( nextLev.UnlockLocationId == 0 ) { break; }
			nextLev = m_zone.GetLevelStatsByID(nextLev.UnlockLocationId);
		}
	}
	
	public List<MLevelStats> GetAllLevels()
	{
		return m_zone.GetZoneQuests(true);
	}

	public MLevelStats GetLevelById(uint id)
	{
		return m_zone.GetLevelStatsByID(id);
	}
	
	public ParentZone GetZone()
	{
		return m_zone;
	}
	
	public MLevelStats GetFirstLevel()
	{
		if ( m_zone != null ) {
			return m_zone.GetLevelStatsByID(FIRST_LEV_ID);
		}
		return null;
	}
	
	public MLevelStats GetUnlockedQuest()
	{
		if ( m_zone != null ) {
			return m_zone.GetLevelStatsByID(m_zone.reached_quest_id);
		}
		return null;
	}

	public MLevelStats GetLastPlayedLevel()
	{
		MLevelStats nextLev = GetFirstLevel();
		// 0 means no level has been played yet, so the first level is returned.
		if ( m_zone.last_played_quest_id == 0 ) { return nextLev; }
		
		// If the last played id is not in the chain, the walk ends on the last level of the chain
		// and returns that.
		while( nextLev.ID != m_zone.last_played_quest_id ) {
			if ( nextLev.UnlockLocationId == 0 ) { break; }
			nextLev = m_zone.GetLevelStatsByID(nextLev.UnlockLocationId);
		}
		
		return nextLev;
	}
	
	public MLevelStats GetLatestCompleteLevel()
	{
		MLevelStats nextLev = GetFirstLevel();
		// Returns the level whose ID equals reached_quest_id, or the chain's final level if that
		// id is not found.
		while( nextLev.ID != m_zone.reached_quest_id ) {
			if ( nextLev.UnlockLocationId == 0 ) { break; }
			nextLev = m_zone.GetLevelStatsByID(nextLev.UnlockLocationId);
		}
		return nextLev;
	}
	
	public List<int> GetBuildingIDs()
	{
		List<int> b = new List<int>();
		
		MLevelStats q = GetFirstLevel();
		if ( q != null)
		{
			// Only a change from the previous level's NodeId adds an entry, so a run of levels on
			// one node yields a single entry; node ids 5, 5, 6, 5 give 5, 6, 5.
			int last = -1;
			while( true)
			{
				if ( last != q.NodeId )
				{
					b.Add(q.NodeId);
					last = q.NodeId;
				}
				q = m_zone.GetLevelStatsByID(q.UnlockLocationId);
				// The loop ends on a looked-up level whose ID is 0, and that level is not added.
				if( q.ID == 0 ) break;
			}
		}
		return b;
	}
	
	public void NewLevelUnlocked(uint _id)
	{
		D.Log("Reached level: " + m_zone.reached_quest_id);
		// The list is created here if Init has not built it yet.
		if ( m_completedLevels == null ) {
			m_completedLevels = new List<MLevelStats> ();
		}
		
		MLevelStats stat = m_zone.GetLevelStatsByID(_id);
		if ( stat != null ) {
			m_completedLevels.Add(stat);
		}
	}
	
	public void ShowStory(uint _id)
	{
		// The story popup is skipped once the reached quest has been clicked; otherwise the
		// level's hql is shown and recorded as the unlocked quest log.
		if ( m_zone.b_reached_quest_clicked ) { return; }

		MLevelStats stat = m_zone.GetLevelStatsByID(_id);
		EvbeDor.Service.Get<PopupService>().ShowStoryPopUp(stat.hql);
		m_zone.quest_log_unlocked = (uint)stat.hql;
	}
	
	public bool IsReachedQuest(uint _id)
	{
		if ( m_zone.reached_quest_id == _id ) { return true; }
		return false;
	}
	
	public bool CheckLevelCompleted(uint _id)
	{
		foreach( MLevelStats q in m_completedLevels )	
		{
			if ( q.ID == _id ) { return true; }
		}
		return false;
	}
	
	public bool CheckBuildingUnlocked(uint _id)
	{
		MLevelStats stat = m_zone.GetLevelStatsByID(m_zone.reached_quest_id);
		if ( stat == null ) { return false; }
		
		// A building counts as unlocked if the reached level or any completed level is on that
		// node.
		if (stat.NodeId == (long)_id) { return true; }
		
		foreach( MLevelStats q in m_completedLevels )	
		{
			if ( q.NodeId == (long)_id ) { return true; }
		}
		return false;
	}
	
	public int GetRewardLevel(uint qid)
	{
		Rewards r = GameUtility.GetGamePlayer().GetReward(qid);
		if( r != null ) { return r.stars;}
		return 0;
	}
	
	public MHero GetHero(uint heroid)
	{
		EvbeDor.MetaTable<MHero> heroTable = (EvbeDor.MetaTable<MHero> ) GameUtility.GetMetaManager().GetMetaTable("level_hero");
		MHero h = null;
		// All rows are scanned; if several share the ID the last one wins, and null is returned
		// when none matches.
		foreach ( KeyValuePair <string, MHero> kvp in heroTable.data )
		{
			if ( kvp.Value.ID == heroid ) { h = kvp.Value;}
		}
		return h;
	}
	
	public MEvolutionMaterial GetMaterial(uint matid)
	{
		EvbeDor.MetaTable<MEvolutionMaterial> materialTable = (EvbeDor.MetaTable<MEvolutionMaterial> ) GameUtility.GetMetaManager().GetMetaTable("evo_material_list");
		MEvolutionMaterial mat = null;
		foreach ( KeyValuePair <string, MEvolutionMaterial> kvp in materialTable.data )
		{
			if ( kvp.Value.ID == matid ) { mat = kvp.Value;}
		}		
		return mat;
	}
	
	public MStory GetStory(uint storyID)
	{
		EvbeDor.MetaTable<MStory> storyTable = (EvbeDor.MetaTable<MStory> ) GameUtility.GetMetaManager().GetMetaTable("story");
		foreach ( KeyValuePair <string, MStory> kvp in storyTable.data )
		{
			// Unlike the hero and material lookups, the first matching story is returned.
			if ( kvp.Value.ID == storyID ) { return kvp.Value; }
		}
		return null;
	}
	
	public void LogQuest(uint _location_id, bool _victory)
	{
		if ( QuestStatus.m_played_quests == null ) {
			QuestStatus.m_played_quests = new Queue<PlayedQuest>();	
		}
		
		// Oldest results are dropped so that after the enqueue at most QUEST_FAIL_LIMIT are kept;
		// with a limit of 3 and three entries, one is removed before the new one is added.
		while (QuestStatus.m_played_quests.Count >= BH6Constants.QUEST_FAIL_LIMIT)
		{
			QuestStatus.m_played_quests.Dequeue();	
		}
		QuestStatus.m_played_quests.Enqueue(new PlayedQuest(_location_id,_victory));
	}
	
	public bool HasLostConsistently()
	{
		bool consistent_loss = true;
		// True only when the queue is non-empty and every recorded result is a loss at the same
		// location as the oldest entry; the count is not compared with QUEST_FAIL_LIMIT, so a
		// single recorded loss already returns true.
		if (QuestStatus.m_played_quests != null && QuestStatus.m_played_quests.Count > 0)
		{
			PlayedQuest q = QuestStatus.m_played_quests.Peek();
			foreach( PlayedQuest p in QuestStatus.m_played_quests)
			{
				if ( p.victory || p.location_id != q.location_id ) {
					consistent_loss = false;
					break;	
				}
			}
		} else {
			consistent_loss = false;
		}
		return consistent_loss;
	}
	
	public bool CheckNewMissionLog() {
		bool new_log_added = false;
		// Every completed level's hql is offered to AddMissionLog; the result is true if any call
		// reports a new entry, and the HUD count is refreshed either way.
		foreach (MLevelStats l in CompletedLevels) {
			if (GameUtility.GetGamePlayer().AddMissionLog(l.hql)) {
				new_log_added = true;
			}
		}
		int new_log_count = GameUtility.GetGamePlayer().GetNewMissionLogCount();
		EvbeDor.Service.Get<HUDService>().UpdateMissionLogCount(new_log_count);
		return new_log_added;
	}
}
