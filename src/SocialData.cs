/*
 * Holds one player's social state in four tables keyed by player key: friends with a sync status,
 * friend requests, strangers and built-in bots. Alongside them it keeps a running friend count,
 * which every add checks against the game player's capacity cap. State is loaded from and saved to
 * plain string-keyed dictionaries, and both constructors end by building the bot table. Friend
 * changes are marked UNSYNCED or DELETED locally; GetUpdatedFriendIDs reads those marks to report
 * changes, and UpdateFriendsFromServer rebuilds the table from a server list. getAllies draws on
 * friends, strangers and bots to pick battle allies, and the comparer classes order players by
 * leader stats, returning -1 to place the preferred player first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

public class SocialData
{
    /// <summary>
    /// Starts with empty tables and a zero count; lastRequestTime keeps its field default of zero.
    /// </summary>
    public SocialData()
    {
        currentFriends = 0;
        friends = new Dictionary<string, Friend>();
        friendRequests = new Dictionary<string, FriendRequest>();
        strangers = new Dictionary<string, SocialPlayer>();
        createBots();
    }

    /// <summary>
    /// Wraps the raw dictionary so the typed Get lookups in the next constructor can read it.
    /// </summary>
    public SocialData(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
    public SocialData(DictionaryExtended info)
    {
        // Convert turns a null object into 0, so if Get yields null for either key the count or
        // time loads as zero.
        currentFriends = Convert.ToUInt32(info.Get<object>("currentFriends"));
        lastRequestTime = Convert.ToInt64(info.Get<object>("lastRequestTime"));

        // Each table is rebuilt only when its key holds a dictionary; otherwise the field stays
        // null, and ToDict and GetEveryone check for that.
        Dictionary<string, object> dictData = info.Get<Dictionary<string, object>>("friends");
        if (dictData != null)
        {
            friends = new Dictionary<string, Friend>();
            foreach (KeyValuePair<string, object> pair in dictData)
            {
                // Each value is cast with as, so a value that is not a dictionary reaches the
                // Friend constructor as null.
                friends.Add(pair.Key, new Friend(pair.Value as Dictionary<string, object>));
            }
        }

        dictData = info.Get<Dictionary<string, object>>("friendRequests");
        if (dictData != null)
        {
            friendRequests = new Dictionary<string, FriendRequest>();
            foreach (KeyValuePair<string, object> pair in dictData)
            {
                friendRequests.Add(pair.Key, new FriendRequest(pair.Value as Dictionary<string, object>));
            }
        }

        dictData = info.Get<Dictionary<string, object>>("strangers");
        if (dictData != null)
        {
            strangers = new Dictionary<string, SocialPlayer>();
            foreach (KeyValuePair<string, object> pair in dictData)
            {
                strangers.Add(pair.Key, new SocialPlayer(pair.Value as Dictionary<string, object>));
            }
        }

        // ToDict never writes bots, so they are built fresh on every load.
        createBots();
    }

    /// <summary>
    /// All four tables use the player key as their dictionary key, which is also the value's
    /// playerKey.
    /// </summary>
    private Dictionary<string, Friend> friends;
    private Dictionary<string, FriendRequest> friendRequests;
    private Dictionary<string, SocialPlayer> strangers;
    /// <summary>
    /// Built-in allies, filled once by createBots and never saved.
    /// </summary>
    private Dictionary<string, SocialPlayer> bots;

    /// <summary>
    /// Latest expiry seen across all requests passed to AddFriendRequest, not the time a request
    /// was sent.
    /// </summary>
    private long lastRequestTime = 0L;

    /// <summary>
    /// Friend count that the add methods raise and DeleteFriend lowers; every add compares it
    /// against GetTotalFriendCapacityCap before storing anything.
    /// </summary>
    public SecureUInt currentFriends
    {
        get;
        private set;
    }
    public long LastRequestTime
    {
        get { return lastRequestTime; }
    }


    /// <summary>
    /// Produces the save format read back by the DictionaryExtended constructor, using the same
    /// keys.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> retVal = new Dictionary<string, object>();
        // Stored as a plain UInt32 cast from the SecureUInt property.
        retVal.Add("currentFriends", (UInt32)currentFriends);
        retVal.Add("lastRequestTime", lastRequestTime);
        Dictionary<string, object> tmpDict = new Dictionary<string, object>();
        // Every friend entry is written, DELETED ones included, so pending deletions survive a
        // save and reload.
        if (friends != null)
        {
            foreach (KeyValuePair<string, Friend> pair in friends)
            {
                tmpDict.Add(pair.Key, pair.Value.ToDict());
            }

            retVal.Add("friends", tmpDict);
        }

        if (friendRequests != null)
        {
            tmpDict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, FriendRequest> pair in friendRequests)
            {
                // Only unexpired requests from players who are not active friends are kept, so
                // saving also prunes stale requests; a friend in DELETED state counts as not a
                // friend here.
                if (pair.Value.expiry > EvbeDorUtilities.CurrentTimeStamp())
                {
                    if (!IsFriend(pair.Value.player.playerKey))
                    {
                        tmpDict.Add(pair.Key, pair.Value.ToDict());
                    }
                }
            }
            retVal.Add("friendRequests", tmpDict);
        }

        if (strangers != null)
        {
            tmpDict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, SocialPlayer> pair in strangers)
            {
                // Strangers are written in full with no filtering.
                tmpDict.Add(pair.Key, pair.Value.ToDict());
            }

            retVal.Add("strangers", tmpDict);
        }

        return retVal;
    }

    /// <summary>
    /// Checks if player is friend
    /// </summary>
    /// <param name="playerKey"></param>
    /// <returns></returns>
    public bool IsFriend(string playerKey)
    {
        Friend friend;
        friends.TryGetValue(playerKey, out friend);
        // An entry in DELETED state is treated as absent, so a soft-deleted friend is reported as
        // not a friend.
        if (friend != null && friend.status != Friend.SYNC_STATUS.DELETED)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a list of friends
    /// </summary>
    public List<SocialPlayer> getFriends()
    {
        // Friend objects are returned as SocialPlayer, and soft-deleted entries are left out.
        List<SocialPlayer> players = new List<SocialPlayer>();
        foreach (var kvp in friends)
        {
            if (kvp.Value.status != Friend.SYNC_STATUS.DELETED)
            {
                players.Add(kvp.Value);
            }
        }
        return players;
    }

    /// <summary>
    /// Updates friends from the response and marks local friends missing from it as UNSYNCED
    /// </summary>
    /// <param name="response"></param>
    public void UpdateFriendsFromServer(UpdateFriendsResponse response)
    {
        // Returns without changes when any input is null, so a response with no friend list leaves
        // local state untouched.
        if (friends == null || response == null || response.friend_info == null)
        {
            return;
        }

        // First sync: with no local friends, every server entry is added as SYNCED and keeps the
        // server's lastUsedTime, subject to the capacity cap inside AddFriend.
        if (friends.Count == 0)
        {
            foreach (SocialPlayer player in response.friend_info)
            {
                if (player != null)
                {
                    Friend friend = new Friend(player);
                    friend.lastUsedTime = player.lastUsedTime;
                    AddFriend(friend, Friend.SYNC_STATUS.SYNCED);
                }
            }
            return;
        }

        // The current table is copied before clearing and the count is reset to zero, so the
        // rebuild below re-counts each entry it adds through AddFriend that is not DELETED.
        Dictionary<string, Friend> newFriends = new Dictionary<string, Friend>(friends);
        friends.Clear();
        currentFriends = 0;

        foreach (SocialPlayer serverFriend in response.friend_info)
        {
            if (serverFriend != null)
            {
                // Check for new friends on server
                Friend friend;
                newFriends.TryGetValue(serverFriend.playerKey, out friend);
                if (friend == null)
                {
                    Friend newFriend = new Friend(serverFriend);
                    AddFriend(newFriend, Friend.SYNC_STATUS.DELETED);
                }
                else
                {
                    // A local SYNCED or UNSYNCED entry that the server also lists becomes SYNCED
                    // with the server's data but keeps the local lastUsedTime; a local DELETED
                    // entry stays DELETED so the pending removal is still reported.
                    switch (friend.status)
                    {
                        case Friend.SYNC_STATUS.SYNCED:
                        case Friend.SYNC_STATUS.UNSYNCED:
                            Friend syncFriend = new Friend(serverFriend);
                            syncFriend.lastUsedTime = friend.lastUsedTime;
                            AddFriend(syncFriend, Friend.SYNC_STATUS.SYNCED);
                            break;
                        case Friend.SYNC_STATUS.DELETED:
                            Friend deleteFriend = new Friend(serverFriend);
                            AddFriend(deleteFriend, Friend.SYNC_STATUS.DELETED);
                            break;
                    }
                    // Removing matched keys leaves newFriends holding only the local entries the
                    // server did not list.
                    newFriends.Remove(serverFriend.playerKey);
                }
            }
        }

        // Re-add local friends missing from the server as unsynced
        foreach (KeyValuePair<string, Friend> pair in newFriends)
        {
            Friend friend = pair.Value;
            // Example: local {a: SYNCED, b: UNSYNCED, c: DELETED} with server list [a] ends as a
            // SYNCED and b UNSYNCED, while c is dropped; b is then sent as an addition by
            // GetUpdatedFriendIDs.
            switch (friend.status)
            {
                case Friend.SYNC_STATUS.SYNCED:
                case Friend.SYNC_STATUS.UNSYNCED:
                    AddFriend(friend, Friend.SYNC_STATUS.UNSYNCED);
                    break;
                case Friend.SYNC_STATUS.DELETED:
                    break;
            }
        }
    }

    /// <summary>
    /// Gets a list of updated friend ids
    /// </summary>
    /// <param name="added"></param>
    /// <param name="deleted"></param>
    public void GetUpdatedFriendIDs(out List<string> added, out List<string> deleted)
    {
        // Each out list stays null when no entry has that status; a list is created on the first
        // matching entry even when it is a bot, so a match on bots alone yields an empty list
        // rather than null.
        added = null;
        deleted = null;
        if (friends != null)
        {
            foreach (KeyValuePair<string, Friend> pair in friends)
            {
                switch (pair.Value.status)
                {
                    case Friend.SYNC_STATUS.UNSYNCED:
                        {
                            if (added == null)
                            {
                                added = new List<string>();
                            }

                            // Bots are never reported, only non-bot player keys.
                            if (!pair.Value.isBot)
                            {
                                added.Add(pair.Value.playerKey);
                            }
                            break;
                        }
                    case Friend.SYNC_STATUS.DELETED:
                        {
                            if (deleted == null)
                            {
                                deleted = new List<string>();
                            }
                            if (!pair.Value.isBot)
                            {
                                deleted.Add(pair.Value.playerKey);
                            }
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Adds a player to friends list
    /// </summary>
    /// <param name="player"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    public bool AddFriend(SocialPlayer player, Friend.SYNC_STATUS status)
    {
        // A player without a leader gets the default unit before any other step, so getAllies can
        // read its leaderCard unit id.
        if (player.leaderCard == null)
        {
            player.leaderCard = getDefaultUnit();
        }

        // If the player was a stranger, add it as a friend
        if (strangers.ContainsKey(player.playerKey))
        {
            return AddStrangerAsFriend(player);
        }
        if (bots.ContainsKey(player.playerKey))
        {
            return AddBotAsFriend(player);
        }

        if (player != null)
        {
            // Adding needs room under the cap; a key already present is accepted only when its
            // entry is DELETED, which is replaced. Only an entry not added as DELETED is counted.
            // Example: with a cap of 30 and 30 counted friends, even a DELETED entry is not
            // replaced and false is returned.
            if ((UInt32)currentFriends < GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
            {
                Friend friend = new Friend(player, status);
                if (!friends.ContainsKey(friend.playerKey))
                {
                    friends.Add(friend.playerKey, friend);
                    if (status != Friend.SYNC_STATUS.DELETED)
                    {
                        currentFriends++;
                    }
                    return true;
                }
                else if (friends[friend.playerKey].status == Friend.SYNC_STATUS.DELETED)
                {
                    friends[friend.playerKey] = friend;
                    if (status != Friend.SYNC_STATUS.DELETED)
                    {
                        currentFriends++;
                    }
                    return true;
                }
            }
        }

        return false;
    }

    public void UpdateFriend(Friend friend, bool dirty)
    {
        Friend currentFriend;
        // Unknown keys are ignored, and no capacity check is made when a DELETED entry comes back.
        friends.TryGetValue(friend.playerKey, out currentFriend);
        if (currentFriend != null)
        {
            if (currentFriend.status == Friend.SYNC_STATUS.DELETED)
            {
                // If the player was previously deleted, increase the friend count
                currentFriends++;
            }
            // dirty marks the entry UNSYNCED so GetUpdatedFriendIDs reports it later; otherwise it
            // is stored as SYNCED.
            friend.status = dirty ? Friend.SYNC_STATUS.UNSYNCED : Friend.SYNC_STATUS.SYNCED;
            // The stored entry is replaced by the passed object, not updated field by field.
            friends[friend.playerKey] = friend;
        }
    }

    /// <summary>
    /// Deletes a friend
    /// </summary>
    /// <param name="playerKey"></param>
    /// <returns></returns>
    public bool DeleteFriend(string playerKey)
    {
        if (playerKey == null)
        {
            return false;
        }

        Friend friend;
        friends.TryGetValue(playerKey, out friend);
        if (friend != null)
        {
            // A bot friend is removed outright, since GetUpdatedFriendIDs never reports bots;
            // other friends are only marked DELETED so the deletion can be reported.
            if (friend.isBot)
            {
                currentFriends--;
                friends.Remove(playerKey);
                return true;
            }
            // An entry already DELETED returns false and leaves the count alone, so repeated
            // deletes do not lower it twice.
            if (friend.status != Friend.SYNC_STATUS.DELETED)
            {
                friend.status = Friend.SYNC_STATUS.DELETED;
                currentFriends--;
                return true;
            }
        }
        return false;
    }

    public void flushFriends()
    {
        // Drops every entry, pending DELETED ones included, so nothing remains for
        // GetUpdatedFriendIDs to report.
        friends.Clear();
        currentFriends = 0;
    }


    ////////////////////////////////////////////////////////////
    // friend requests

    /// <summary>
    /// Returns a list of valid friend requests
    /// </summary>
    public List<SocialPlayer> getFriendRequests()
    {
        List<SocialPlayer> players = new List<SocialPlayer>();
        foreach (var kvp in friendRequests)
        {
            // Same filter as ToDict but nothing is removed here; expired requests stay in the
            // table until a save and reload or RejectAllFriendRequests.
            if (kvp.Value.expiry > EvbeDorUtilities.CurrentTimeStamp())
            {
                if (!IsFriend(kvp.Value.player.playerKey))
                {
                    players.Add(kvp.Value.player);
                }
            }
        }
        return players;
    }

    public bool AcceptFriendRequest(string playerKey)
    {
        FriendRequest request;
        // Looks the request up by player key; no entry gives false.
        friendRequests.TryGetValue(playerKey, out request);
        if (request != null)
        {
            return AcceptFriendRequest(request);
        }
        return false;
    }

    public bool AcceptFriendRequest(FriendRequest request)
    {
        // When the friend list is full the request is left in place, so it can still be accepted
        // once there is room.
        if (request == null || request.player == null || (UInt32)currentFriends >= GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
        {
            return false;
        }
        Friend friend = new Friend(request.player);
        // The request is removed before the duplicate check, so it is consumed even when the
        // player is already a friend (an entry not DELETED) and false is returned.
        friendRequests.Remove(request.player.playerKey);

        if (!friends.ContainsKey(friend.playerKey) || friends[friend.playerKey].status == Friend.SYNC_STATUS.DELETED)
        {
            // Acceptance is tracked only when a new entry is actually added or a DELETED one
            // replaced.
            AnalyticsManager.trackFriendRequestAccepted(friend.playerKey);
            friends[friend.playerKey] = friend;
            currentFriends++;
        }
        else
        {
            return false;
        }
        return true;
    }

    public void AddFriendRequest(FriendRequest request)
    {
        if (request != null)
        {
            // lastRequestTime is raised before any validation, so a request that is then ignored
            // can still advance it.
            if (request.expiry > this.lastRequestTime)
            {
                this.lastRequestTime = request.expiry;
            }

            if (request.player == null)
            {
                return;
            }

            // Requests from active friends are dropped; a friend in DELETED state can still send
            // one.
            if (IsFriend(request.player.playerKey))
            {
                return;
            }

            if (request.player.leaderCard == null)
            {
                // The default leader is set on the request's player object, so later readers of
                // the request see it too.
                request.player.leaderCard = getDefaultUnit();
            }
            // Indexer assignment means a newer request from the same player replaces the older
            // one.
            friendRequests[request.player.playerKey] = request;
        }
    }

    public bool RejectFriendRequest(string playerKey)
    {
        FriendRequest request;
        friendRequests.TryGetValue(playerKey, out request);
        if (request != null)
        {
            return RejectFriendRequest(request);
        }
        return false;
    }

    public bool RejectFriendRequest(FriendRequest request)
    {
        if (request == null || request.player == null)
        {
            return false;
        }

        // Returns whether an entry was actually removed from the table.
        return friendRequests.Remove(request.player.playerKey);
    }

    public void RejectAllFriendRequests()
    {
        // Clears every request regardless of expiry; lastRequestTime is left as it was.
        friendRequests.Clear();
    }


    ////////////////////////////////////////////////////////////
    // strangers
    public void clearStrangers()
    {
        // The null check covers a table never loaded by the dictionary constructor.
        if (strangers != null)
        {
            strangers.Clear();
        }
    }

    public bool AddStrangerAsFriend(SocialPlayer stranger)
    {

        if (stranger == null || (UInt32)currentFriends >= GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
        {
            return false;
        }
        Friend friend = new Friend(stranger);
        // The stranger leaves the strangers table once the capacity check passes, even if the add
        // below fails because a non-deleted entry already has that key.
        strangers.Remove(stranger.playerKey);

        if (!friends.ContainsKey(friend.playerKey))
        {
            friends.Add(friend.playerKey, friend);
            currentFriends++;
            return true;
        }
        else if (friends[friend.playerKey].status == Friend.SYNC_STATUS.DELETED)
        {
            friends[friend.playerKey] = friend;
            currentFriends++;
            return true;
        }

        return false;
    }

    public void AddStranger(SocialPlayer stranger)
    {
        if (stranger == null)
        {
            return;
        }

        if (stranger.leaderCard == null)
        {
            stranger.leaderCard = getDefaultUnit();
        }
        // Keyed by player key, so adding the same stranger again overwrites the earlier record.
        strangers[stranger.playerKey] = stranger;
    }

    public bool AddBotAsFriend(SocialPlayer bot)
    {
        if (bot == null || (UInt32)currentFriends >= GameUtility.GetGamePlayer().GetTotalFriendCapacityCap())
        {
            return false;
        }
        Friend friend = new Friend(bot);

        // The bot stays in the bots table as well; any existing entry with its key, even a DELETED
        // one, makes this return false.
        if (!friends.ContainsKey(friend.playerKey))
        {
            friends.Add(friend.playerKey, friend);
            currentFriends++;
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns a mix of friends, strangers, and fabricated bots
    /// </summary>
    /// <returns></returns>
    public List<SocialPlayer> getAllies()
    {
        // Every candidate must have its leader unit loaded by UnitAssetService, and the hash set
        // stops one player key from being picked twice across the three sources.
        UnitAssetService unitAsset = EvbeDor.Service.Get<UnitAssetService>();
        HashSet<string> hashset = new HashSet<string>();
        List<SocialPlayer> returnList = new List<SocialPlayer>();

        // Add friends
        uint friendsAdded = 0;
        // Friends are taken in dictionary enumeration order, up to 20 whose leader units are
        // loaded.
        foreach (var kvp in friends)
        {
            if (kvp.Value.status != Friend.SYNC_STATUS.DELETED && !hashset.Contains(kvp.Value.playerKey))
            {
                if (unitAsset.isUnitLoaded(kvp.Value.leaderCard.unit_id))
                {
                    returnList.Add(kvp.Value);
                    hashset.Add(kvp.Value.playerKey);
                    friendsAdded++;
                }
            }

            // Cap the number of friends to 20
            if (friendsAdded >= 20)
            {
                break;
            }
        }

        // Add strangers
        friendsAdded = 0;
        // The counter was just reset and is then shared by strangers and bots, so together they
        // add at most three, and bots only fill slots strangers left. Example: two usable
        // strangers leave room for one bot.
        int takeStrangers = strangers.Count * strangers.Count;
        foreach (var stranger in GameUtility.RandomValues(strangers).Take(takeStrangers))
        {
            if (!hashset.Contains(stranger.playerKey))
            {
                if (unitAsset.isUnitLoaded(stranger.leaderCard.unit_id))
                {
                    returnList.Add(stranger);
                    hashset.Add(stranger.playerKey);
                    friendsAdded++;
                }
            }
            // Cap the number of strangers to 3
            if (friendsAdded >= 3)
            {
                break;
            }
        }

        // Add bots
        int takeBots = bots.Count * bots.Count;
        foreach (var bot in GameUtility.RandomValues(bots).Take(takeBots))
        {
            // The cap is checked before each bot, so the loop stops as soon as three strangers and
            // bots are picked.
            if (friendsAdded >= 3)
            {
                break;
            }
            // Bots already in the friends table are skipped here, since they may have been picked
            // in the friend section.
            if (!hashset.Contains(bot.playerKey) && !friends.ContainsKey(bot.playerKey))
            {
                if (unitAsset.isUnitLoaded(bot.leaderCard.unit_id))
                {
                    returnList.Add(bot);
                    hashset.Add(bot.playerKey);
                    friendsAdded++;
                }
            }
        }

        // The result lists friends first, then strangers, then bots.
        return returnList;
    }

    /// <summary>
    /// returns a list of every social player object known
    /// </summary>
    public List<SocialPlayer> GetEveryone(bool withBots)
    {
        // Nothing is deduplicated: a player held in several tables appears once per table, and
        // friends include DELETED entries.
        List<SocialPlayer> players = new List<SocialPlayer>();

        if (friends != null)
        {
            foreach (var kvp in friends)
            {
                players.Add(kvp.Value);
            }
        }

        if (friendRequests != null)
        {
            foreach (var kvp in friendRequests)
            {
                players.Add(kvp.Value.player);
            }
        }

        if (strangers != null)
        {
            foreach (var kvp in strangers)
            {
                players.Add(kvp.Value);
            }
        }

        // Bots are included only when withBots is true.
        if (bots != null && withBots)
        {
            foreach (var kvp in bots)
            {
                players.Add(kvp.Value);
            }
        }

        return players;
    }

    private long getRandomLoginTime()
    {
        // Random.Range with int arguments excludes its maximum, so each bot's time is 3600 to
        // 86399 below the current timestamp, and bots get different times.
        return EvbeDorUtilities.CurrentTimeStamp() - UnityEngine.Random.Range(3600, 86400);
    }

    private void createBots()
    {
        // Builds the table only when it is missing or empty, so a second call keeps the existing
        // bots and their times.
        if (bots == null || bots.Count == 0)
        {
            bots = new Dictionary<string, SocialPlayer>()
            {
                { "aldric", new SocialPlayer("aldric", "ALDRIC", 1, createUnit(68), getRandomLoginTime(), null, 0L) },
                { "brenna", new SocialPlayer("brenna", "BRENNA", 1, createUnit(68), getRandomLoginTime(), null, 0L) },
                { "corvin", new SocialPlayer("corvin", "CORVIN", 1, createUnit(68), getRandomLoginTime(), null, 0L) },
                { "dalia", new SocialPlayer("dalia", "DALIA", 1, createUnit(63), getRandomLoginTime(), null, 0L) },
                { "elric", new SocialPlayer("elric", "ELRIC", 1, createUnit(63), getRandomLoginTime(), null, 0L) },
                { "fenna", new SocialPlayer("fenna", "FENNA", 1, createUnit(63), getRandomLoginTime(), null, 0L) },
                { "gorwin", new SocialPlayer("gorwin", "GORWIN", 1, createUnit(63), getRandomLoginTime(), null, 0L) },
                { "halden", new SocialPlayer("halden", "HALDEN", 1, createUnit(81), getRandomLoginTime(), null, 0L) },
                { "isolde", new SocialPlayer("isolde", "ISOLDE", 1, createUnit(81), getRandomLoginTime(), null, 0L) },
                { "jorin", new SocialPlayer("jorin", "JORIN", 1, createUnit(81), getRandomLoginTime(), null, 0L) },
                { "kestra", new SocialPlayer("kestra", "KESTRA", 1, createUnit(81), getRandomLoginTime(), null, 0L) },
                { "lorcan", new SocialPlayer("lorcan", "LORCAN", 1, createUnit(96), getRandomLoginTime(), null, 0L) },
                { "mirela", new SocialPlayer("mirela", "MIRELA", 1, createUnit(96), getRandomLoginTime(), null, 0L) },
                { "norvik", new SocialPlayer("norvik", "NORVIK", 1, createUnit(96), getRandomLoginTime(), null, 0L) },
                { "ostra", new SocialPlayer("ostra", "OSTRA", 1, createUnit(68), getRandomLoginTime(), null, 0L) },
                { "pellan", new SocialPlayer("pellan", "PELLAN", 1, createUnit(63), getRandomLoginTime(), null, 0L) },
                { "quilla", new SocialPlayer("quilla", "QUILLA", 1, createUnit(74), getRandomLoginTime(), null, 0L) },
                { "rovan", new SocialPlayer("rovan", "ROVAN", 1, createUnit(74), getRandomLoginTime(), null, 0L) },
                { "sefra", new SocialPlayer("sefra", "SEFRA", 71, createUnit(71), getRandomLoginTime(), null, 0L) },
                { "tavik", new SocialPlayer("tavik", "TAVIK", 1, createUnit(71), getRandomLoginTime(), null, 0L) },
                { "ulma", new SocialPlayer("ulma", "ULMA", 1, createUnit(71), getRandomLoginTime(), null, 0L) },
                { "varek", new SocialPlayer("varek", "VAREK", 1, createUnit(71), getRandomLoginTime(), null, 0L) },
                { "wendra", new SocialPlayer("wendra", "WENDRA", 1, createUnit(15), getRandomLoginTime(), null, 0L) },
                { "xilo", new SocialPlayer("xilo", "XILO", 1, createUnit(15), getRandomLoginTime(), null, 0L) },
                { "yorek", new SocialPlayer("yorek", "YOREK", 1, createUnit(15), getRandomLoginTime(), null, 0L) },
                { "zandra", new SocialPlayer("zandra", "ZANDRA", 1, createUnit(15), getRandomLoginTime(), null, 0L) },
                { "abrin", new SocialPlayer("abrin", "ABRIN", 1, createUnit(18), getRandomLoginTime(), null, 0L) },
                { "belok", new SocialPlayer("belok", "BELOK", 1, createUnit(18), getRandomLoginTime(), null, 0L) },
                { "cadra", new SocialPlayer("cadra", "CADRA", 1, createUnit(18), getRandomLoginTime(), null, 0L) },
            };

            foreach (var kvp in bots)
            {
                // isBot is the flag that GetUpdatedFriendIDs and DeleteFriend check when it is set
                // on a friend entry.
                kvp.Value.isBot = true;
            }
        }
    }

    private Unit createUnit(uint unitId)
    {
        // Only unit_id and is_locked are set; every other field keeps the Unit constructor's
        // default.
        Unit unit = new Unit();
        unit.unit_id = unitId;
        unit.is_locked = true;
        return unit;
    }

    private Unit getDefaultUnit()
    {
        // Placeholder leader for any player or request that arrives without one.
        return createUnit(68);
    }
}

class SortSocialPlayerByLastLogin : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        // Sorts by lastLoginTime, newest first: returning 1 when lhs is older puts it later.
        // Example: times 500 and 900 compare as 1, so 900 sorts ahead.
        if (lhs.lastLoginTime < rhs.lastLoginTime)
        {
            return 1;
        }
        else if (lhs.lastLoginTime > rhs.lastLoginTime)
        {
            return -1;
        }

        return 0;
    }
}

class SortSocialPlayerByElementAtk : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        // A missing leader on either side makes the pair equal, so such players get no fixed place
        // in the order.
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }
        var lhsLeader = lhs.leader;
        var rhsLeader = rhs.leader;

        // Either have Element advantage/disadvantage: element atk comparison
        int retVal = GameUtility.CompareUnitElement(lhsLeader.getMetaUnit().UnitElement, rhsLeader.getMetaUnit().UnitElement);
        if (retVal != 0)
        {
            return retVal;
        }
        // Higher attack: attack comparison
        if (lhsLeader.GetTotalAttack() > rhsLeader.GetTotalAttack())
        {
            return -1;
        }
        else if (lhsLeader.GetTotalAttack() < rhsLeader.GetTotalAttack())
        {
            return 1;
        }

        return 0;
    }
}

class SortSocialPlayerByLeaderLevel : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }
        var lhsLeader = lhs.leader;
        var rhsLeader = rhs.leader;

        // Higher level: level comparison
        if (lhsLeader.level > rhsLeader.level)
        {
            return -1;
        }
        else if (lhsLeader.level < rhsLeader.level)
        {
            return 1;
        }

        return 0;
    }
}

class SortSocialPlayerByElement : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }

        MUnit lhsMUnit = lhs.leader.getMetaUnit();
        MUnit rhsMUnit = rhs.leader.getMetaUnit();

        // Either have Element advantage/disadvantage: element comparison
        int retVal = GameUtility.CompareUnitElement(lhsMUnit.UnitElement, rhsMUnit.UnitElement);
        if (retVal != 0)
        {
            return retVal;
        }
        // Higher rarity: rarity comparison
        if (lhsMUnit.RarityTier > rhsMUnit.RarityTier)
        {
            return -1;
        }
        else if (lhsMUnit.RarityTier < rhsMUnit.RarityTier)
        {
            return 1;
        }
        // Lower Id: Id comparison
        if (lhsMUnit.ID > rhsMUnit.ID)
        {
            return 1;
        }
        else if (lhsMUnit.ID < rhsMUnit.ID)
        {
            return -1;
        }
        // Lower level
        if (lhs.leader.GetCurrentLevel() > rhs.leader.GetCurrentLevel())
        {
            return 1;
        }
        else if (lhs.leader.GetCurrentLevel() < rhs.leader.GetCurrentLevel())
        {
            return -1;
        }

        return 0;
    }
}

class SortSocialPlayerByRarity : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }
        MUnit lhsMUnit = lhs.leader.getMetaUnit();
        MUnit rhsMUnit = rhs.leader.getMetaUnit();

        // Higher rarity: rarity comparison
        if (lhsMUnit.RarityTier > rhsMUnit.RarityTier)
        {
            return -1;
        }
        else if (lhsMUnit.RarityTier < rhsMUnit.RarityTier)
        {
            return 1;
        }
        // Either have Element advantage/disadvantage: element comparison
        int retVal = GameUtility.CompareUnitElement(lhsMUnit.UnitElement, rhsMUnit.UnitElement);
        if (retVal != 0)
        {
            return retVal;
        }
        // Higher Id: Id comparison
        if (lhsMUnit.ID > rhsMUnit.ID)
        {
            return -1;
        }
        else if (lhsMUnit.ID < rhsMUnit.ID)
        {
            return 1;
        }
        // Higher level
        if (lhs.leader.GetCurrentLevel() > rhs.leader.GetCurrentLevel())
        {
            return -1;
        }
        else if (lhs.leader.GetCurrentLevel() < rhs.leader.GetCurrentLevel())
        {
            return 1;
        }

        return 0;
    }
}

class SortSocialPlayerByHP : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }

        // Higher HP: HP comparison
        if (lhs.leader.GetTotalHP() < rhs.leader.GetTotalHP())
        {
            return 1;
        }
        else if (lhs.leader.GetTotalHP() > rhs.leader.GetTotalHP())
        {
            return -1;
        }

        return 0;
    }
}

class SortSocialPlayerByAtk : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }

        // Higher attack: attack comparison
        if (lhs.leader.GetTotalAttack() < rhs.leader.GetTotalAttack())
        {
            return 1;
        }
        else if (lhs.leader.GetTotalAttack() > rhs.leader.GetTotalAttack())
        {
            return -1;
        }

        return 0;
    }
}

class SortSocialPlayerByRecovery : IComparer<SocialPlayer>
{
    public int Compare(SocialPlayer lhs, SocialPlayer rhs)
    {
        if (lhs.leader == null || rhs.leader == null)
        {
            return 0;
        }

        // Higher recovery: recovery comparison
        if (lhs.leader.GetTotalRecovery() < rhs.leader.GetTotalRecovery())
        {
            return 1;
        }
        else if (lhs.leader.GetTotalRecovery() > rhs.leader.GetTotalRecovery())
        {
            return -1;
        }

        return 0;
    }
}


public sealed class UpdateFriendsResponse
{
    /// <summary>
    /// Server friend list that UpdateFriendsFromServer merges; null entries in it are skipped
    /// there.
    /// </summary>
    public System.Collections.Generic.List<SocialPlayer> friend_info;
}


public sealed class GetStrangersResponse
{
    public System.Collections.Generic.List<SocialPlayer> stranger;
}
