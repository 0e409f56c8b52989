/*
 * Keeps the client's copy of the inbox, split into broadcast messages and player-specific
 * messages, and syncs read and claimed state with the server. GetInboxData fetches both lists in
 * one request. Its response replaces the local lists, refreshes the HUD unread count and fires a
 * one-shot callback. UpdateServerInboxData sends the GamePlayer's four pending read and claimed ID
 * lists. On success, each listed ID already in the matching GamePlayer dictionary gets the value
 * 2, and the pending lists are emptied. The query methods count and filter the two lists, dropping
 * claimed player messages while always counting broadcast ones.
 */
using UnityEngine;
using System.Collections.Generic;

using EvbeDor;

using EvbeDor.Requests;
using JsonFx.Json;


/// <summary>
/// The same response text is deserialized into both this type and UpdatePlayerInboxResponse, and
/// each reads only its own list key.
/// </summary>
public sealed class UpdateBroadcastInboxResponse // Response로 받을 것과 같은 형식으로 만들어져 있어햐 함
{
    public List<InboxObject> broadcast_inbox;
}

public sealed class UpdatePlayerInboxResponse // Response로 받을 것과 같은 형식으로 만들어져 있어햐 함
{
    public List<InboxObject> player_inbox;
}

public class InboxService : CSingleton
{
    private List<InboxObject> m_inboxPlayerObjectList = new List<InboxObject>();
    private List<InboxObject> m_inboxBroadcastObjectList = new List<InboxObject>();
    /// <summary>
    /// Single-slot callback for GetInboxData. A second call made before the first response arrives
    /// replaces the first caller's callback.
    /// </summary>
    private GalnovoAction m_tempAction;

    public List<InboxObject> InboxBroadcastObjectList
    {
        get
        {
            return m_inboxBroadcastObjectList;
        }
    }

    public List<InboxObject> InboxPlayerObjectList
    {
        get
        {
            return m_inboxPlayerObjectList;
        }
    }

    void Awake()
    {

    }

    void OnEnable()
    {

    }

    void OnDisable()
    {

    }

    public void UpdateServerInboxData()
    {
        GamePlayer player = GameUtility.GetGamePlayer();

        // The trailing GalnovoAction receives the HttpResponse as its first argument.
        Service.Get<ServerService>().UpdateServerInboxData(player.inboxBroadcastReadServerUpdateList, player.inboxPlayerReadServerUpdateList, player.inboxBroadcastClaimedServerUpdateList, player.inboxPlayerClaimedServerUpdateList, 0, new GalnovoAction(UpdateServerInboxDataResponse)); // 서버로 전송
    }

    private void UpdateServerInboxDataResponse(params object[] param)
    {
        HttpResponse response = param[0] as HttpResponse;
        // The pending lists are cleared only on success. On failure they stay in GamePlayer and
        // are sent again on the next UpdateServerInboxData call.
        if (response.IsSuccess())
        {
            GamePlayer player = GameUtility.GetGamePlayer();
           
            // 서버 전송 후 결과 처리
            foreach (int num in player.inboxPlayerReadServerUpdateList)
            {
                // Remove followed by Add overwrites the value with 2 for IDs already tracked, and
                // IDs missing from the dictionary are skipped rather than added. For example, a
                // pending read list of 5 and 9 with only 5 in the dictionary leaves 5 set to 2 and
                // 9 untouched.
                if (player.inboxPlayerReadDictionary.ContainsKey(num))
                {
                    player.inboxPlayerReadDictionary.Remove(num);
                    player.inboxPlayerReadDictionary.Add(num, 2);
                }
            }

            foreach (int num in player.inboxPlayerClaimedServerUpdateList)
            {
                if (player.inboxPlayerClaimedDictionary.ContainsKey(num))
                {
                    player.inboxPlayerClaimedDictionary.Remove(num);
                    player.inboxPlayerClaimedDictionary.Add(num, 2);
                }
            }

            foreach (int num in player.inboxBroadcastReadServerUpdateList)
            {
                if (player.inboxBroadcastReadDictionary.ContainsKey(num))
                {
                    player.inboxBroadcastReadDictionary.Remove(num);
                    player.inboxBroadcastReadDictionary.Add(num, 2);
                }
            }

            foreach (int num in player.inboxBroadcastClaimedServerUpdateList)
            {
                if (player.inboxBroadcastClaimedDictionary.ContainsKey(num))
                {
                    player.inboxBroadcastClaimedDictionary.Remove(num);
                    player.inboxBroadcastClaimedDictionary.Add(num, 2);
                }
            }

            // The lists are cleared after all four loops because each loop enumerates one of them;
            // clearing a list inside its own foreach would throw on the next iteration.
            player.inboxPlayerReadServerUpdateList.Clear();
            player.inboxPlayerClaimedServerUpdateList.Clear();
            player.inboxBroadcastReadServerUpdateList.Clear();
            player.inboxBroadcastClaimedServerUpdateList.Clear();

            player.IsDirty = true;
        }
        else
        {
            if (GameUtility.HandleErrorMessage(response.Status))
            {
                return;
            }
        }
    }

    #region GET INBOX DATA
    public void GetInboxData(GalnovoAction callback = null)
    {
        // With no network the request is skipped, and the callback is neither stored nor invoked.
        if (EvbeDorUtilities.IsNetworkNotAvailable())
            return;
        else
        {
            m_tempAction = callback;
            Service.Get<ServerService>().GetInboxData(0, new GalnovoAction(GetInboxDataResponse)); // 서버로 데이터 받아옴 
        }
    }

    private void GetInboxDataResponse(params object[] param)
    {
        HttpResponse response = param[0] as HttpResponse;
        if (response.IsSuccess())
        {
            // Both lists are replaced wholesale, so objects that GetInboxObject returned earlier
            // are no longer held here after a successful fetch.
            m_inboxBroadcastObjectList.Clear();
            m_inboxPlayerObjectList.Clear();

            string responseString = response.GetDecodedResponse();
            D.Log(responseString);

            UpdateBroadcastInboxResponse broadcastInboxResponse = JsonReader.Deserialize<UpdateBroadcastInboxResponse>(responseString);
            if (broadcastInboxResponse.broadcast_inbox != null)
            {
                foreach (InboxObject obj in broadcastInboxResponse.broadcast_inbox) // 받아온 데이타 broadcast 쪽에 저장
                {
                    m_inboxBroadcastObjectList.Add(obj);
                    // Only broadcast objects get the flag set here; player objects keep whatever
                    // the JSON gave them. RemoveInboxObject picks the list from obj.IsBroadcast.
                    obj.isBroadcast = true;
                }
            }

            UpdatePlayerInboxResponse playerInboxResponse = JsonReader.Deserialize<UpdatePlayerInboxResponse>(responseString);
            if (playerInboxResponse.player_inbox != null)
            {
                foreach (InboxObject obj in playerInboxResponse.player_inbox) // 받아온 데이타 player 쪽에 저장
                {
                    m_inboxPlayerObjectList.Add(obj);
                }
            }

            // This runs after both lists are filled so the HUD counts the new data.
            Service.Get<HUDService>().UpdateUnreadInboxCount();

            // The callback fires once and only on success. After a failed fetch it stays stored
            // until the next GetInboxData call overwrites it.
            if (m_tempAction != null)
            {
                m_tempAction.InvokeEvent();
                m_tempAction = null;
            }
        }
        else
        {
            // 에러 
            if (GameUtility.HandleErrorMessage(response.Status))
            {
                return;
            }
        }
        // get inbox 정보를 member 변수에 할당해줌.
    }
    #endregion
    #region INBOX
    /// <summary>
    /// Returns a new list holding every broadcast message plus only the unclaimed player messages.
    /// With 2 broadcast and 3 player messages, 1 of them claimed, it returns 4 items, matching
    /// GetInboxCount.
    /// </summary>
    public List<InboxObject> GetAllInboxObject()
    {
        List<InboxObject> sumForPlayerAndServer = new List<InboxObject>();

        sumForPlayerAndServer.AddRange(m_inboxBroadcastObjectList); // broadcast 것도 추가

        foreach (InboxObject obj in m_inboxPlayerObjectList) // player
        {
            if (obj.IsRewardClaimed()) // 리워드 받은 경우는 넘어감.
                continue;
            else
                sumForPlayerAndServer.Add(obj);
        }

        return sumForPlayerAndServer;
    }

    public InboxObject GetInboxObject(bool isBroadcast, int messageID)
    {
        List<InboxObject> tempList;
        if(isBroadcast)
            tempList = m_inboxBroadcastObjectList;
        else
            tempList = m_inboxPlayerObjectList;    

        // Returns the first message with that ID in the chosen list, or null.
        for (int i = 0; i < tempList.Count; i++)
        {
            if (tempList[i].MessageID == messageID)
                return tempList[i];
        }

        return null;
    }

    public bool IsInboxEmpty()
    {
        if (GetInboxCount() > 0)
            return false;
        else
            return true;
    }

    public int GetInboxCount()
    {
        // Counts the same set that GetAllInboxObject returns, so the two totals agree.
        return m_inboxBroadcastObjectList.Count + GetPlayerUnclaimedInboxCount();
    }

	private int GetPlayerUnclaimedInboxCount()
	{
		int playerUnclaimedInboxCount = 0;

        foreach(InboxObject obj in m_inboxPlayerObjectList) // player
        {
            if (!obj.IsRewardClaimed()) // 리워드 받지 않음.
            {
				playerUnclaimedInboxCount++;
            }
        }
		return playerUnclaimedInboxCount;
	}


    /// <summary>
    /// Unlike GetInboxCount, this also counts claimed player messages when they are unread. With 1
    /// unread claimed player message and nothing else, it returns 1 while GetInboxCount returns 0.
    /// </summary>
    public int GetUnreadInboxCount()
    {
        int count = 0;
        foreach(InboxObject obj in m_inboxBroadcastObjectList)
        {
            if (!obj.IsRead())
                count++;
        }

        foreach(InboxObject obj in m_inboxPlayerObjectList)
        {
            if (!obj.IsRead())
                count++;
        }

        return count;
    }

    public bool RemoveInboxObjectByMessageID(bool isBroadcast, int messageID)
    {
        InboxObject message = GetInboxObject(isBroadcast, messageID);
        // Returns false when no message with that ID is in the chosen list.
        if (message == null)
            return false;

        return RemoveInboxObject(message);
    }

    public bool RemoveInboxObject(InboxObject obj)
    {
        // Returns false when the object is not in the list chosen by its IsBroadcast.
        if (obj.IsBroadcast)
            return m_inboxBroadcastObjectList.Remove(obj);
        else
            return m_inboxPlayerObjectList.Remove(obj);
    }

    public bool IsInboxRead(bool isBroadcast, int messageID) // 읽은 inbox 인가?
    {
        // Reads the state kept in GamePlayer rather than the InboxObject's own IsRead, which
        // GetUnreadInboxCount uses.
        return GameUtility.GetGamePlayer().IsInboxRead(isBroadcast, messageID);
    }

    public bool HasRewardBeenClaimedBefore(bool isBroadcast, int messageID) // 리워드를 받은 메세지인가?
    {
        return GameUtility.GetGamePlayer().IsInboxClaimed(isBroadcast, messageID);
    }
    #endregion

}
