/*
 * Static holder for the quest and event the player is currently in, reset by the static
 * constructor through ClearQuestInfo. ClearQuestInfo resets m_currentbID, m_currentlID,
 * m_currentaID, m_currenthID and all event fields. ClearEventInfo resets only the event fields.
 * Neither method touches m_currentzID, m_played_quests or m_warn_user. PlayedQuest records one
 * location id and whether that quest was won.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class QuestStatus
{
	static QuestStatus()
	{
		ClearQuestInfo();
	}

	public static SecureUInt m_currentzID {
		get;
		set;
	}
	public static SecureUInt m_currentbID {
		get;
		set;
	}
	public static SecureUInt m_currentlID {
		get;
		set;
	}
    public static Queue<PlayedQuest> m_played_quests;


    // イベント情報
    public static bool isEvent {
        get;
        set;
    }
 
    public static MEventStartData m_event_startdata {
        get;
        set;
    }

    public static MEventData m_selected_event{
        get;
        set;
    }

    public static MEventLocationData m_selected_location_data 
    {
        get;
        set;
    }

	public static SocialPlayer m_currentaID {
		get;
		set;
	}
	public static SecureUInt m_currenthID {
		get;
		set;
	}
	/// <summary>
	/// Set once the player has been told that a battle finished offline pays out without its reward.
	/// </summary>
	public static bool m_warn_user {
		get;
		set;
	}
    
    //          時空ステージ情報のクリア
	public static void ClearQuestInfo(){
		// The SecureUInt ids are set from 0, and the social player is set to null.
		m_currentbID = 0;
		m_currentlID = 0;
		m_currentaID = null;
		m_currenthID = 0;
        isEvent = false;
        m_event_startdata = null;
        m_selected_event = null;
        m_selected_location_data = null;
	}

    //          イベント情報のクリア
    public static void ClearEventInfo(){
        isEvent = false;
        m_event_startdata = null;
        m_selected_event = null; 
        m_selected_location_data = null;
    }
}

public sealed class PlayedQuest
{
    public uint location_id;
    public bool victory;
		
    public PlayedQuest(uint _location_id, bool _victory)
	{
        location_id = _location_id;
        victory = _victory;
	}
}
