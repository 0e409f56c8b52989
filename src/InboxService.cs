/*
 * Keeps two in-memory lists of inbox messages fetched from the server, one for broadcast messages
 * and one for player messages. Each successful GetInboxData response replaces both lists, skips
 * expired entries, refreshes the HUD unread count and then fires the caller's stored callback
 * once. Counts and the combined list leave out player messages whose reward is claimed, while
 * broadcast messages always count. Read and claimed state lives on the GamePlayer instead, and
 * UpdateServerInboxData sends its four pending key lists, then on success sets each listed key's
 * dictionary value to 2 and empties the lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

using EvbeDor;

public class InboxService : CSingleton {
	/// <summary>
	/// Callback from the latest GetInboxData call; a second call before the response arrives
	/// replaces it, so only the newest caller is notified, and on failure it is not invoked.
	/// </summary>
	private GalnovoAction m_tempAction;
	/// <summary>
	/// When true, a failed fetch returns silently instead of passing the status to
	/// GameUtility.HandleErrorMessage.
	/// </summary>
	private bool m_isBackground;
	
	/// <summary>
	/// Server time from status_data of the last successful fetch; a failed fetch leaves it at its
	/// previous value, 0 before any success.
	/// </summary>
	private double m_lastUpdatedTime;
	
	private List<InboxObject> m_inboxPlayerObjectList = new List<InboxObject>();
	private List<InboxObject> m_inboxBroadcastObjectList = new List<InboxObject>();
	
	public double LastUpdatedTime {
		get { return m_lastUpdatedTime; }
	}
	
	public List<InboxObject> InboxBroadcastObjectList {
        get { return m_inboxBroadcastObjectList; }
	}
	
	public List<InboxObject> InboxPlayerObjectList {
        get { return m_inboxPlayerObjectList; }
	}
	
	/// <summary>
	/// True while a fetch is outstanding: set just before the request and cleared in both the
	/// success and failure branches of the response.
	/// </summary>
	public bool m_get_inbox_data=false;
	
	#region MonoBehaviour
	
	void Awake() {
	}
	
	void OnEnable() {
	}
	
	void OnDisable() {
	}
	
	#endregion
	
	//Copying over the read and claim data to the server's backup copy
	public void UpdateServerInboxData(){
		GamePlayer playerData = GameUtility.GetGamePlayer();		
		Service.Get<ServerService>().UpdateServerInboxData(playerData.inboxBroadcastReadServerUpdateList,	playerData.inboxPlayerReadServerUpdateList,	playerData.inboxBroadcastClaimedServerUpdateList, playerData.inboxPlayerClaimedServerUpdateList, 0, new GalnovoAction(UpdateServerInboxDataResponse));
	}
	
	/// <summary>
	/// Nothing changes on failure, so the four pending lists keep their keys and are sent again by
	/// the next UpdateServerInboxData call.
	/// </summary>
	private void UpdateServerInboxDataResponse(object[] param){
		HttpResponse res = param[0] as HttpResponse;
		if(res.IsSuccess()){
			GamePlayer playerData = GameUtility.GetGamePlayer();
			
			foreach(int key in playerData.inboxPlayerReadServerUpdateList){
				// Remove followed by Add overwrites the value with 2; a listed key missing from
				// the dictionary is skipped, not added.
				if(playerData.inboxPlayerReadDictionary.ContainsKey(key)){
					playerData.inboxPlayerReadDictionary.Remove(key);
					playerData.inboxPlayerReadDictionary.Add(key,2);
				}
			}
			foreach(int key in playerData.inboxPlayerClaimedServerUpdateList){
				if(playerData.inboxPlayerClaimedDictionary.ContainsKey(key)){
					playerData.inboxPlayerClaimedDictionary.Remove(key);
					playerData.inboxPlayerClaimedDictionary.Add(key,2);
				}
			}
			foreach(int key in playerData.inboxBroadcastReadServerUpdateList){
				if(playerData.inboxBroadcastReadDictionary.ContainsKey(key)){
					playerData.inboxBroadcastReadDictionary.Remove(key);
					playerData.inboxBroadcastReadDictionary.Add(key,2);
				}
			}
			foreach(int key in playerData.inboxBroadcastClaimedServerUpdateList){
				if(playerData.inboxBroadcastClaimedDictionary.ContainsKey(key)){
					playerData.inboxBroadcastClaimedDictionary.Remove(key);
					playerData.inboxBroadcastClaimedDictionary.Add(key,2);
				}
			}
			
			// The lists are emptied only after all four loops and only on success, so each key is
			// sent until one update succeeds.
			playerData.inboxPlayerReadServerUpdateList.Clear();
			playerData.inboxPlayerClaimedServerUpdateList.Clear();
			playerData.inboxBroadcastReadServerUpdateList.Clear();
			playerData.inboxBroadcastClaimedServerUpdateList.Clear();
			
			playerData.IsDirty = true;
		}
	}
		
	#region Get Inbox Data
	
	public void GetInboxData(GalnovoAction callback = null, bool bIsBackground = true){
		// With no network it returns at once: the callback is never invoked and m_get_inbox_data
		// keeps its previous value.
		if(EvbeDorUtilities.IsNetworkNotAvailable()) return;
		
		m_isBackground = bIsBackground;
		m_tempAction = callback;
		m_get_inbox_data = true;
		Service.Get<ServerService>().GetInboxData(0, new GalnovoAction(GetInboxDataResponse));
	}
	
	private void GetInboxDataResponse(object[] param) {
		HttpResponse res = param[0] as HttpResponse;
		if (res.IsSuccess()) {
			m_lastUpdatedTime = res.status_data.time;
			
			// Both lists are rebuilt from scratch, so a message removed locally with
			// RemoveInboxObject comes back if the server still returns it.
			m_inboxBroadcastObjectList.Clear();
			m_inboxPlayerObjectList.Clear();
			
			string response = res.GetDecodedResponse();
			D.Log(response);

			// The same response string is deserialized twice, once per wrapper type, each picking
			// up only its own field.
			UpdateBroadcastInboxResponse broadcastInboxResponse = JsonReader.Deserialize<UpdateBroadcastInboxResponse>(response);
			if(broadcastInboxResponse.broadcast_inbox!=null)
			{
				foreach (InboxObject inbox in broadcastInboxResponse.broadcast_inbox)
				{
					if(inbox.IsExpire()) continue;
					inbox.CheckLink();
					
					m_inboxBroadcastObjectList.Add(inbox);
					// Only broadcast items get isBroadcast set here; RemoveInboxObject later
					// chooses the list from IsBroadcast.
					inbox.isBroadcast = true;
				}
			}
			
			UpdatePlayerInboxResponse playerInboxResponse = JsonReader.Deserialize<UpdatePlayerInboxResponse>(response);
			if(playerInboxResponse.player_inbox!=null)
			{
				foreach (InboxObject inbox in playerInboxResponse.player_inbox)
				{
					if(inbox.IsExpire()) continue;
					inbox.CheckLink();
					
					m_inboxPlayerObjectList.Add(inbox);
				}
			}
			
			// The HUD count is refreshed before the callback runs, so the callback sees the
			// updated lists.
			Service.Get<HUDService>().UpdateUnreadInboxCount();
			
			if(m_tempAction!=null)
			{
				m_tempAction.InvokeEvent();
			m_tempAction = null;
			}
			m_get_inbox_data = false;
		}
		else
		{
			m_get_inbox_data = false;
			//don't do anything if it's a background request
			if(m_isBackground) return;
			if(GameUtility.HandleErrorMessage(res.Status)) return;
		}
	}
	
	#endregion
	//This is to get the inbox objcets
	public List<InboxObject> GetAllInboxObject(){
		List<InboxObject> combineList = new List<InboxObject>();
		
		combineList.AddRange(m_inboxBroadcastObjectList);
		
		foreach(InboxObject message in m_inboxPlayerObjectList){
			if(message.IsRewardClaimed()) continue;
			combineList.Add(message);
		}
		return combineList;
	}
	
	/// <summary>
	/// Linear search of one list; returns the first message with that ID, or null when none
	/// matches.
	/// </summary>
	public InboxObject GetInboxObject(bool isBroadcast,int messageID){
		List<InboxObject> messages;
		if(isBroadcast) messages = m_inboxBroadcastObjectList;
		else messages = m_inboxPlayerObjectList;
		
		for(int i=0;i<messages.Count;i++){
			if(messages[i].MessageID == messageID) return messages[i];
		}
		return null;
	}

	public bool IsInboxEmpty(){
		if(GetInboxCount()>0) return false;
		return true;
	}
	
	public int GetInboxCount(){
		return m_inboxBroadcastObjectList.Count + GetPlayerUnclaimedInboxCount();
	}
	
	private int GetPlayerUnclaimedInboxCount(){
		int count = 0;
		foreach(InboxObject message in m_inboxPlayerObjectList){
			if(message.IsRewardClaimed()) continue;
			count++;
		}
		return count;
	}
	
	/// <summary>
	/// Unlike GetInboxCount, claimed player messages still count here if they are unread.
	/// </summary>
	public int GetUnreadInboxCount(){
		int count = 0;
		foreach(InboxObject message in m_inboxBroadcastObjectList){
			if(message.IsRead()) continue;
			count++;
		}
		foreach(InboxObject message in m_inboxPlayerObjectList){
			if(message.IsRead()) continue;
			count++;
		}
		
		return count;
	}
	
	/// <summary>
	/// Returns false both when no message has that ID and when the removal fails.
	/// </summary>
	public bool RemoveInboxObjectByMessageID(bool isBroadcast, int messageID){
		InboxObject message = GetInboxObject(isBroadcast, messageID);
		if(message==null) return false;
		else return RemoveInboxObject(message);
	}
	
	public bool RemoveInboxObject(InboxObject message){
		if(message.IsBroadcast) return m_inboxBroadcastObjectList.Remove(message);
		else return m_inboxPlayerObjectList.Remove(message);
	}
	
	/// <summary>
	/// Read and claimed state comes from the GamePlayer, not from the fetched lists, so it also
	/// answers for messages no longer held.
	/// </summary>
	public bool IsInboxRead(bool isBroadcast, int messageID){
		return GameUtility.GetGamePlayer().IsInboxRead(isBroadcast, messageID);
	}
	
	public bool HasRewardBeenClaimedBefore(bool isBroadcast, int messageID){
		return GameUtility.GetGamePlayer().IsInboxClaimed(isBroadcast, messageID);
	}
}

/// <summary>
/// Wrapper whose broadcast_inbox field is filled from the JSON response by GetInboxDataResponse.
/// </summary>
[Serializable]
public sealed class UpdateBroadcastInboxResponse {
	public List<InboxObject> broadcast_inbox;
}

[Serializable]
public sealed class UpdatePlayerInboxResponse {
	
	public List<InboxObject> player_inbox;
}
