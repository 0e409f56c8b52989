/*
 * Holds the local player's social lists: friends with a per-entry sync status, pending friend
 * requests, strangers and a fixed set of bots, all keyed by playerKey. currentFriends counts
 * friends not marked DELETED and is checked against the game player's capacity cap on each add. It
 * is adjusted step by step rather than recounted. Deletions are soft: entries stay in friends as
 * DELETED so GetUpdatedFriendIDs can report them and UpdateFriendsFromServer can merge them with
 * the server list. ToDict and the DictionaryExtended constructor persist everything except the
 * bots, which both constructors rebuild through createBots.
 */
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

public class SocialData
{
	public SocialData()
	{
		// Bots are built last in both constructors because they are not part of the saved data.
		currentFriends = (SecureUInt)0;
		
		friends = new Dictionary<string, Friend>();
		friendRequests = new Dictionary<string, FriendRequest>();
		strangers = new Dictionary<string, SocialPlayer>();
		createBots();
	}
	
	public SocialData(Dictionary<string, object> dictionary)
	: this(new DictionaryExtended(dictionary))
	{}
	public SocialData(DictionaryExtended info)
	{
		// The counter is read back from the stored value, not recounted from the friends loaded
		// below, so both must come from the same save.
		currentFriends = (SecureUInt)System.Convert.ToUInt32(info.Get<object>("currentFriends"));

		Dictionary<string, object> dict;
		// A missing key leaves that collection null; ToDict and GetEveryone check for null before
		// using them.
		dict = info.Get<Dictionary<string, object>>("friends");
		if (dict != null)
		{
			friends = new Dictionary<string, Friend>();
			foreach(KeyValuePair<string, object> pair in dict)
				friends.Add(pair.Key, new Friend(pair.Value as Dictionary<string, object>));
		}
		
		dict = info.Get<Dictionary<string, object>>("friendRequests");
		if (dict != null)
		{
			friendRequests = new Dictionary<string, FriendRequest>();
			foreach(KeyValuePair<string, object> pair in dict)
				friendRequests.Add(pair.Key, new FriendRequest(pair.Value as Dictionary<string, object>));
		}
		
		dict = info.Get<Dictionary<string, object>>("strangers");
		if (dict != null)
		{
			strangers = new Dictionary<string, SocialPlayer>();
			foreach(KeyValuePair<string, object> pair in dict)
				strangers.Add(pair.Key, new SocialPlayer(pair.Value as Dictionary<string, object>));
		}

		createBots();
	}
	
	/// <summary>
	/// Number of friends not marked DELETED; bots taken on as friends count too.
	/// </summary>
	public SecureUInt currentFriends { get; private set; }

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("currentFriends", (uint)currentFriends);
		
		Dictionary<string, object> subDict = new Dictionary<string, object>();
		if (friends != null)
		{
			foreach(KeyValuePair<string, Friend> pair in friends)
				subDict.Add(pair.Key, pair.Value.ToDict());
			dict.Add("friends", subDict);
		}
		if (friendRequests != null)
		{
			subDict = new Dictionary<string, object>();
			// Expired requests and requests from players who are now friends are left out of the
			// save, using the same test as getFriendRequests.
			foreach(KeyValuePair<string, FriendRequest> pair in friendRequests)
				if (pair.Value.expiry > EvbeDorUtilities.CurrentTimeStamp() && !IsFriend(pair.Value.player.playerKey))
					subDict.Add(pair.Key, pair.Value.ToDict());
			dict.Add("friendRequests", subDict);
		}
		if (strangers != null)
		{
			subDict = new Dictionary<string, object>();
			foreach(KeyValuePair<string, SocialPlayer> pair in strangers)
				subDict.Add(pair.Key, pair.Value.ToDict());
			dict.Add("strangers", subDict);
		}

		return dict;
	}
	
	/// <summary>
	/// A DELETED entry counts as not a friend, and an unknown key leaves friend null, so it returns
	/// false.
	/// </summary>
	public bool IsFriend(string playerKey)
	{
		Friend friend;
		friends.TryGetValue(playerKey, out friend);
		if (friend != null && friend.status != Friend.SYNC_STATUS.DELETED)
		{
			return true;
		}
		return false;
	}
	
	
	/*
	 Friends List
	 */
	
	private Dictionary<string, Friend> friends;
	
	/// <summary>
	/// Skips soft-deleted entries; the order follows the dictionary's enumeration.
	/// </summary>
	public List<SocialPlayer> getFriends()
	{
		List<SocialPlayer> friendsList = new List<SocialPlayer>();
		foreach(KeyValuePair<string, Friend> pair in friends)
		{
			if (pair.Value.status != Friend.SYNC_STATUS.DELETED)
			{
				friendsList.Add(pair.Value);
			}
		}
		return friendsList;
	}
	
	/// <summary>
	/// Rebuilds the friend list from the server's, keeps each local lastUsedTime, and sets statuses
	/// so GetUpdatedFriendIDs yields what to send back. Example: client {A SYNCED, B DELETED, C
	/// UNSYNCED} and server {A, B, D} give A SYNCED, B DELETED, D DELETED (unknown locally, so
	/// reported for removal), C UNSYNCED (reported as added), and currentFriends 2.
	/// </summary>
	public void UpdateFriendsFromServer(UpdateFriendsResponse response)
	{
		// first client login, get friends from server
		if (friends.Count == 0)
		{
			// Goes through AddFriend, so entries past the capacity cap are refused and keys found
			// among strangers or bots take those paths instead.
			foreach(SocialPlayer friendInfo in response.friend_info)
			{
				Friend friend = new Friend(friendInfo);
				friend.lastUsedTime = friendInfo.lastUsedTime; // keep local data
				AddFriend(friend, Friend.SYNC_STATUS.SYNCED);
			}
			return;
		}
		
		// merge friends list
		Dictionary<string, Friend> associatedClientFriends = new Dictionary<string, Friend>(friends);
		friends.Clear();
		// Reset because every entry is re-added through AddFriend, which counts each non-DELETED
		// one again.
		currentFriends = (SecureUInt)0;
		
		// we already know that nothing was sent from client so we omit checking status != UNSYNCED,
		// if supporting multiple sync then check that first
		foreach(SocialPlayer friendInfo in response.friend_info)
		{
			Friend associatedClientFriend;
			associatedClientFriends.TryGetValue(friendInfo.playerKey, out associatedClientFriend);
			if (associatedClientFriend == null)
			{
				Friend serverFriend = new Friend(friendInfo);
				AddFriend(serverFriend, Friend.SYNC_STATUS.DELETED); // delete from server
				continue;
			}
			switch (associatedClientFriend.status)
			{
			case Friend.SYNC_STATUS.SYNCED:
			case Friend.SYNC_STATUS.UNSYNCED:
				Friend friend = new Friend(friendInfo);
				// Server data replaces the entry, but lastUsedTime stays local.
				friend.lastUsedTime = associatedClientFriend.lastUsedTime; // keep local data
				AddFriend(friend, Friend.SYNC_STATUS.SYNCED);
				break;
			case Friend.SYNC_STATUS.DELETED:
				Friend serverFriend = new Friend(friendInfo);
				AddFriend(serverFriend, Friend.SYNC_STATUS.DELETED); // delete from server
				break;
			}
			associatedClientFriends.Remove(friendInfo.playerKey);
		}
		
		// Add any new friends client side
		foreach(KeyValuePair<string, Friend> clientFriendEntry in associatedClientFriends)
		{
			Friend clientFriend = clientFriendEntry.Value;
			switch (clientFriend.status)
			{
			case Friend.SYNC_STATUS.SYNCED:
			case Friend.SYNC_STATUS.UNSYNCED:
				// Client-only friends are marked UNSYNCED again so GetUpdatedFriendIDs lists them
				// as added.
				AddFriend(clientFriend, Friend.SYNC_STATUS.UNSYNCED);
				break;
			case Friend.SYNC_STATUS.DELETED:
				// This wouldn't be synced at all to the server, if it was deleted already do nothing
				break;
			}
		}
	}
	
	/// <summary>
	/// Each out list stays null until an entry with that status is found, so callers must check for
	/// null. Bots are skipped but still cause the list to be created, so a change to bots alone
	/// gives an empty list. SYNCED entries are never reported.
	/// </summary>
	public void GetUpdatedFriendIDs(out List<string> added, out List<string> deleted)
	{
		added = null;
		deleted = null;
		
		if (friends != null)
		{
			foreach(KeyValuePair<string, Friend> pair in friends)
			{
				switch (pair.Value.status)
				{
				case Friend.SYNC_STATUS.UNSYNCED:
					if (added == null)
						added = new List<string>();
					if (!pair.Value.isBot) added.Add(pair.Value.playerKey);
					break;
				case Friend.SYNC_STATUS.DELETED:
					if (deleted == null)
						deleted = new List<string>();
					if (!pair.Value.isBot) 
					{
						deleted.Add(pair.Value.playerKey);
					}
					break;
				}
			}
		}
	}
	
	// returns false if current friends exceeds maximum of buddies
	public bool AddFriend(SocialPlayer player, Friend.SYNC_STATUS status)
	{
		// The missing leader is filled with the default unit before routing, so every stored
		// player has a leaderCard.
		if (player.leaderCard == null)
		{
			// missing leader
			player.leaderCard = this.getDefaultUnit();
		}
		
		// Stranger and bot keys go to their own paths, which ignore status and always add the
		// player as UNSYNCED.
		if (strangers.ContainsKey(player.playerKey))
		{
			return AddStrangerAsFriend(player);
		}
		
		if (bots.ContainsKey(player.playerKey))
		{
			return AddBotAsFriend(player);
		}

		// Capacity is checked before status, so at the cap even a DELETED entry is refused.
		if (
			player != null && 
			currentFriends < GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
		{
			Friend friend = new Friend(player, status);
			// An existing non-deleted entry is left as it is and returns false; a DELETED one is
			// replaced, which lets a removed friend be added again.
			if (!friends.ContainsKey(friend.playerKey))
			{
				friends.Add(friend.playerKey, friend);
				// DELETED entries are stored without counting toward currentFriends.
				if (status != Friend.SYNC_STATUS.DELETED)
					currentFriends += 1;
				return true;
			}
			else if (friends[friend.playerKey].status == Friend.SYNC_STATUS.DELETED)
			{
				// special case, to readd accept back
				friends[friend.playerKey] = friend;
				if (status != Friend.SYNC_STATUS.DELETED)
					currentFriends += 1;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only keys already present are updated, and new keys are ignored. Replacing a DELETED entry
	/// counts it again with no capacity check. dirty marks it UNSYNCED for the next sync, otherwise
	/// it is SYNCED.
	/// </summary>
	public void UpdateFriend(Friend friend, bool dirty)
	{
		Friend existingFriend;
		this.friends.TryGetValue(friend.playerKey, out existingFriend);
		if (existingFriend != null)
		{
			if (existingFriend.status == Friend.SYNC_STATUS.DELETED)
			{
				// reincrement back
				currentFriends += 1;
			}
			friend.status = dirty ? Friend.SYNC_STATUS.UNSYNCED : Friend.SYNC_STATUS.SYNCED;
			friends[friend.playerKey] = friend;
		}
	}
	
	public bool DeleteFriend(string playerKey)
	{
		if (playerKey == null)
			return false;
		
		Friend friend;
		friends.TryGetValue(playerKey, out friend);
		if (friend != null)
		{
			// Bots are removed outright instead of marked DELETED, since GetUpdatedFriendIDs never
			// reports them; the bot stays in bots and can be added again.
			if(friend.isBot)
			{
				currentFriends -= 1;
				friends.Remove(playerKey);
				return true;
			}
			// An entry already DELETED returns false, so the counter drops only once per friend.
			if (friend.status != Friend.SYNC_STATUS.DELETED) 
			{
				friend.status = Friend.SYNC_STATUS.DELETED;
				currentFriends -= 1;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Also drops the DELETED entries, so deletions not yet sent to the server are lost.
	/// </summary>
	public void flushFriends()
	{
		friends.Clear();
		currentFriends = (SecureUInt)0;
	}

	#region Friend Requests
	
	/*
	 Friend Requests
	 */
	
	private Dictionary<string, FriendRequest> friendRequests;
	
	/// <summary>
	/// The local list has the same name as the field, hence this.friendRequests. Expired requests
	/// and those from current friends are hidden here but stay in memory; ToDict leaves them out.
	/// </summary>
	public List<SocialPlayer> getFriendRequests()
	{
		List<SocialPlayer> friendRequests = new List<SocialPlayer>();
		foreach(KeyValuePair<string, FriendRequest> pair in this.friendRequests)
		{
			if (pair.Value.expiry > EvbeDorUtilities.CurrentTimeStamp() &&
			    !IsFriend(pair.Value.player.playerKey))
				friendRequests.Add(pair.Value.player);
		}
		return friendRequests;
	}
	
	public bool AcceptFriendRequest(string playerKey)
	{
		FriendRequest friendRequest;
		friendRequests.TryGetValue(playerKey, out friendRequest);
		if (friendRequest != null)
		{
			return AcceptFriendRequest(friendRequest);
		}
		return false;
	}
	
	/// <summary>
	/// A request blocked by the capacity cap is kept. Otherwise it is removed before the friend
	/// check, so it is used up even when the player is already a non-deleted friend and false is
	/// returned.
	/// </summary>
	public bool AcceptFriendRequest(FriendRequest request)
	{
		if (request == null ||
			request.player == null ||
			currentFriends >= GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
			return false;
		
		Friend friend = new Friend(request.player);
		friendRequests.Remove(request.player.playerKey);
		if (!friends.ContainsKey(friend.playerKey) || friends[friend.playerKey].status == Friend.SYNC_STATUS.DELETED)
		{
			AnalyticsManager.trackFriendRequestAccepted(friend.playerKey);
			// The indexer covers both a new key and a DELETED entry; the new friend starts
			// UNSYNCED.
			friends[friend.playerKey] = friend;
			currentFriends += 1;
		}
		else
		{
			// already in the list before, dont decrement request count
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Requests from current friends are ignored, and a newer request from the same player replaces
	/// the older one along with its expiry.
	/// </summary>
	public void AddFriendRequest(FriendRequest request)
	{
		if (request == null ||
			request.player == null) 
			return;

		if (IsFriend(request.player.playerKey))
			return;
		


		if (request.player.leaderCard == null)
		{
			// missing leader
			request.player.leaderCard = this.getDefaultUnit();
		}
		friendRequests[request.player.playerKey] = request;
	}
	
	public bool RejectFriendRequest(string playerKey)
	{
		FriendRequest friendRequest;
		friendRequests.TryGetValue(playerKey, out friendRequest);
		if (friendRequest != null)
		{
			return RejectFriendRequest(friendRequest);
		}
		return false;
	}
	
	public bool RejectFriendRequest(FriendRequest request)
	{
		if (request == null ||
		    request.player == null)
			return false;
		// Returns the result of Remove, so false if the request was already gone.
		return friendRequests.Remove(request.player.playerKey);
	}
	
	public void RejectAllFriendRequests()
	{
		friendRequests.Clear();
	}

	#endregion

	#region Strangers
	
	/*
	 Strangers
	 */
	
	private Dictionary<string, SocialPlayer> strangers;

	public void clearStrangers()
	{
		strangers.Clear();
	}
	
	// returns false if current friends exceeds maximum of buddies
	public bool AddStrangerAsFriend(SocialPlayer stranger)
	{
		if (stranger == null ||
			currentFriends >= GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
		{
			return false;
		}
		Friend friend = new Friend(stranger);
		// The stranger is removed before the friend check, so it is used up even when false is
		// returned because a non-deleted entry already exists.
		strangers.Remove(stranger.playerKey);
		if (!friends.ContainsKey(friend.playerKey))
		{
			friends.Add(friend.playerKey, friend);
			currentFriends += 1;
			return true;
		}
		else if (friends[friend.playerKey].status == Friend.SYNC_STATUS.DELETED)
		{
			// special case, to readd accept back
			friends[friend.playerKey] = friend;
			currentFriends += 1;
			return true;
		}
		return false;
	}
	
	public void AddStranger(SocialPlayer stranger)
	{
		if (stranger == null) 
			return;

		if (stranger.leaderCard == null)
		{
			// missing leader
			stranger.leaderCard = this.getDefaultUnit();
		}
		
		// A stranger with the same key replaces the earlier one.
		strangers[stranger.playerKey] = stranger;
	}
	
	/// <summary>
	/// Fixed bot players keyed by playerKey; filled by createBots and never saved.
	/// </summary>
	private Dictionary<string, SocialPlayer> bots;
	
	public bool AddBotAsFriend(SocialPlayer bot) 
	{
		if (bot == null ||
		    currentFriends >= GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
		{
			return false;
		}
		Friend friend = new Friend(bot);
		// Any existing entry for the key, even a DELETED one, returns false; the bot itself stays
		// in bots.
		if (!friends.ContainsKey(friend.playerKey))
		{
			friends.Add(friend.playerKey, friend);
			currentFriends += 1;
		}
		else
		{
			return false;
		}
		return true;
	}
	#endregion

	#region Friend List
	/*
	 Friend List
	 */
	
	public List<SocialPlayer> getAllies()
	{
		UnitAssetService UnitAssetService = Service.Get<UnitAssetService>();

		// Keys already picked, so a player appears at most once across the three passes.
		HashSet<string> temp = new HashSet<string>();
		List<SocialPlayer> everyone = new List<SocialPlayer>();
		uint AddCnt = 0;

		// 1. 僕の相棒から20人
		foreach (KeyValuePair<string, Friend> friend in friends) {
			if (temp.Contains(friend.Value.playerKey)) {
				continue;
			}
			if (friend.Value.status == Friend.SYNC_STATUS.DELETED)
				continue;
			// In every pass, players whose leader unit is not loaded are skipped.
			if (!UnitAssetService.isUnitLoaded(friend.Value.leaderCard.unit_id))
				continue;
			everyone.Add(friend.Value);
			temp.Add(friend.Value.playerKey);
			AddCnt++;
			if (AddCnt >= 20) {
				break;
			}
		}
		
		// 2. とすれ違った人達から3人
		AddCnt = 0;
		// Caps the values taken from GameUtility.RandomValues at the square of the collection
		// size, e.g. 5 strangers allow at most 25 before the pass ends.
		int count = strangers.Count * strangers.Count;
		foreach (SocialPlayer player in GameUtility.RandomValues(strangers).Take(count)) {
			if (temp.Contains(player.playerKey)) {
				continue;
			}
			if (!UnitAssetService.isUnitLoaded(player.leaderCard.unit_id))
				continue;
			everyone.Add(player);
			temp.Add(player.playerKey);
			AddCnt++;
			if (AddCnt >= 3) {
				break;
			}
		}
		
		// 3. Botから3人
		count = bots.Count * bots.Count;
		foreach (SocialPlayer player in GameUtility.RandomValues(bots).Take(count)) {
			// AddCnt is not reset after the stranger pass, so strangers and bots share one limit
			// of 3: with 2 strangers added, at most 1 bot follows.
			if (AddCnt >= 3) {
				break;
			}
			if (temp.Contains(player.playerKey)) {
				continue;
			}
			// Also excludes bot friends that the first pass passed over, such as those beyond the
			// first 20.
			if (friends.ContainsKey(player.playerKey)) {
				continue;
			}
			if (!UnitAssetService.isUnitLoaded(player.leaderCard.unit_id))
				continue;
			everyone.Add(player);
			temp.Add(player.playerKey);
			AddCnt++;
		}
		return everyone;
	}
	
	

	/// <summary>
	/// Joins all collections with no deduplication or filtering, so it includes DELETED friends and
	/// expired requests; bots are added only when withBots is true.
	/// </summary>
	public List<SocialPlayer> GetEveryone(bool withBots)
	{
		List<SocialPlayer> everyone = new List<SocialPlayer>();

		if (friends != null)
		{
			foreach(KeyValuePair<string, Friend> pair in friends)
				everyone.Add(pair.Value);
		}
		
		if (friendRequests != null)
		{
			foreach(KeyValuePair<string, FriendRequest> pair in friendRequests)
				everyone.Add(pair.Value.player);
		}
		
		if (strangers != null)
		{
			foreach(KeyValuePair<string, SocialPlayer> pair in strangers)
				everyone.Add(pair.Value);
		}
		
		if (bots != null && withBots)
		{
			foreach(KeyValuePair<string, SocialPlayer> pair in bots)
				everyone.Add(pair.Value);
		}

		return everyone;
	}
	
	#endregion

	#region Bot Stuff

	// 僕 対戦相手が少ないので暫定対処
	private long  getRandomLoginTime() {
		// Subtracts a random 3600 to 86399 from the current timestamp; the int overload of
		// Random.Range excludes its upper bound.
		return EvbeDorUtilities.CurrentTimeStamp() - UnityEngine.Random.Range(3600, 86400);
	}

	private void createBots()
	{
		// Builds the bots only when none exist, so a later call keeps the existing ones and their
		// login times.
		if (bots == null || bots.Count == 0)
		{
			bots = new Dictionary<string, SocialPlayer>() {
				// ☆5
				{ "aldric", new SocialPlayer("aldric", "ALDRIC", 1, createUnit((uint)UnitIdEnum.Fire_Orphen), getRandomLoginTime(), null) },
				{ "brenna", new SocialPlayer("brenna", "BRENNA", 1, createUnit((uint)UnitIdEnum.Fire_Orphen), getRandomLoginTime(), null) },
				{ "corvin", new SocialPlayer("corvin", "CORVIN", 1, createUnit((uint)UnitIdEnum.Fire_Orphen), getRandomLoginTime(), null) },
				{ "dalia", new SocialPlayer("dalia", "DALIA", 1, createUnit((uint)UnitIdEnum.Earth_Kyo), getRandomLoginTime(), null) },	//earth
				{ "emrys", new SocialPlayer("emrys", "EMRYS", 1, createUnit((uint)UnitIdEnum.Earth_Kyo), getRandomLoginTime(), null) },
				{ "fenwick", new SocialPlayer("fenwick", "FENWICK", 1, createUnit((uint)UnitIdEnum.Earth_Kyo), getRandomLoginTime(), null) },
				{ "galen", new SocialPlayer("galen", "GALEN", 1, createUnit((uint)UnitIdEnum.Earth_Kyo), getRandomLoginTime(), null) },
				{ "halvar", new SocialPlayer("halvar", "HALVAR", 1, createUnit((uint)UnitIdEnum.Dark_Orphen), getRandomLoginTime(), null) },
				{ "isolde", new SocialPlayer("isolde", "ISOLDE", 1, createUnit((uint)UnitIdEnum.Dark_Orphen), getRandomLoginTime(), null) },
				{ "joren", new SocialPlayer("joren", "JOREN", 1, createUnit((uint)UnitIdEnum.Dark_Orphen), getRandomLoginTime(), null) },
				{ "kestra", new SocialPlayer("kestra", "KESTRA", 1, createUnit((uint)UnitIdEnum.Dark_Orphen), getRandomLoginTime(), null) },
				{ "lorcan", new SocialPlayer("lorcan", "LORCAN", 1, createUnit((uint)UnitIdEnum.Dark_Rushe), getRandomLoginTime(), null) },  //dark
				{ "maren", new SocialPlayer("maren", "MAREN", 1, createUnit((uint)UnitIdEnum.Dark_Rushe), getRandomLoginTime(), null) },
				{ "nolwen", new SocialPlayer("nolwen", "NOLWEN", 1, createUnit((uint)UnitIdEnum.Dark_Rushe), getRandomLoginTime(), null) },
				{ "oswin", new SocialPlayer("oswin", "OSWIN", 1, createUnit((uint)UnitIdEnum.Fire_Orphen), getRandomLoginTime(), null) },	//fire
				{ "perrin", new SocialPlayer("perrin", "PERRIN", 1, createUnit((uint)UnitIdEnum.Earth_Kyo), getRandomLoginTime(), null) },
				{ "quenby", new SocialPlayer("quenby", "QUENBY", 1, createUnit((uint)UnitIdEnum.Water_Rushe), getRandomLoginTime(), null) },	//water
				{ "rowan", new SocialPlayer("rowan", "ROWAN", 1, createUnit((uint)UnitIdEnum.Water_Rushe), getRandomLoginTime(), null) },	
				{ "sorcha", new SocialPlayer("sorcha", "SORCHA", 71, createUnit((uint)UnitIdEnum.Water_Tias), getRandomLoginTime(), null) },
				{ "tobin", new SocialPlayer("tobin", "TOBIN", 1, createUnit((uint)UnitIdEnum.Water_Tias), getRandomLoginTime(), null) },
				{ "ulla", new SocialPlayer("ulla", "ULLA", 1, createUnit((uint)UnitIdEnum.Water_Tias), getRandomLoginTime(), null) },
				{ "varek", new SocialPlayer("varek", "VAREK", 1, createUnit((uint)UnitIdEnum.Water_Tias), getRandomLoginTime(), null) },
				{ "wystan", new SocialPlayer("wystan", "WYSTAN", 1, createUnit((uint)UnitIdEnum.Dark_Shane), getRandomLoginTime(), null) },
				{ "xaviera", new SocialPlayer("xaviera", "XAVIERA", 1, createUnit((uint)UnitIdEnum.Dark_Shane), getRandomLoginTime(), null) },
				{ "ysolt", new SocialPlayer("ysolt", "YSOLT", 1, createUnit((uint)UnitIdEnum.Dark_Shane), getRandomLoginTime(), null) },
				{ "zephyr", new SocialPlayer("zephyr", "ZEPHYR", 1, createUnit((uint)UnitIdEnum.Dark_Shane), getRandomLoginTime(), null) },
				{ "anwen", new SocialPlayer("anwen", "ANWEN", 1, createUnit((uint)UnitIdEnum.Earth_Luna), getRandomLoginTime(), null) },
				{ "bastian", new SocialPlayer("bastian", "BASTIAN", 1, createUnit((uint)UnitIdEnum.Earth_Luna), getRandomLoginTime(), null) },
				{ "cerys", new SocialPlayer("cerys", "CERYS", 1, createUnit((uint)UnitIdEnum.Earth_Luna), getRandomLoginTime(), null) },
			};
			// make sure each bot is marked as one
			foreach(KeyValuePair<string, SocialPlayer> pair in bots)
			{
				// isBot lets GetUpdatedFriendIDs skip these players and DeleteFriend remove them
				// outright.
				pair.Value.isBot = true;
			}
		}
	}

	private Unit createUnit(uint unitId)
	{
		// Bot and default leaders are created locked, with only unit_id and is_locked set here.
		return new Unit() { unit_id = unitId, is_locked = true };
	}

	private Unit getDefaultUnit()
	{
		// Fallback leader for players that arrive without a leaderCard.
		return createUnit((uint)UnitIdEnum.Fire_Orphen);
	}
	#endregion
}
