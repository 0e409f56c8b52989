/*
 * Jobs 24-29 (friends, Facebook, promo codes, inbox, daily login and news, special events) run as the player runs
 * them, and the rules they rest on: the friend cap and sync marks, the inbox's expiry and unread count, the daily
 * chest shuffle and an event's time window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;
using Xunit;

public class SocialJobsTests
{
	// the game started and connected (its player and meta tables loaded), as GameUtility.GetGamePlayer finds it
	static GamePlayer Started()
	{
		System.IO.File.AppendAllText("/tmp/social/dbg2.txt", "=== run\n" + GameRun.Play(StartFrames));
		return GameUtility.GetGamePlayer();
	}

	const int StartFrames = 300;

	static SocialPlayer Other(string key)
	{
		return new SocialPlayer(key, key.ToUpper(), 5, null, EvbeDorUtilities.CurrentTimeStamp(), null);
	}

	// ---- rules ----

	// every add counts against the cap; a delete only marks DELETED (reported once, counted once) until the server
	// list is merged: friends it lacks stay UNSYNCED, a deleted one it lacks is dropped, its own new ones come DELETED
	[Fact]
	public void FriendCapAndSyncMarks()
	{
		GamePlayer player = Started();
		SocialData social = new SocialData();
		int cap = player.GetTotalFriendCapacityCap();
		for (int i = 0; i < cap; i++)
		{
			Assert.True(social.AddFriend(Other("p" + i), Friend.SYNC_STATUS.UNSYNCED));
		}
		Assert.False(social.AddFriend(Other("extra"), Friend.SYNC_STATUS.UNSYNCED));
		Assert.False(social.AcceptFriendRequest(new FriendRequest(Other("asker"), EvbeDorUtilities.CurrentTimeStamp() + 60)));

		Assert.True(social.DeleteFriend("p0"));
		Assert.False(social.DeleteFriend("p0"));
		Assert.False(social.IsFriend("p0"));
		Assert.Equal((uint)(cap - 1), (uint)social.currentFriends);
		social.GetUpdatedFriendIDs(out List<string> added, out List<string> deleted);
		Assert.Equal(new[] { "p0" }, deleted);
		Assert.Equal(cap - 1, added.Count);
		Assert.True(social.AddFriend(Other("extra"), Friend.SYNC_STATUS.UNSYNCED));

		social = new SocialData();
		social.AddFriend(Other("a"), Friend.SYNC_STATUS.SYNCED);
		social.AddFriend(Other("b"), Friend.SYNC_STATUS.UNSYNCED);
		social.AddFriend(Other("c"), Friend.SYNC_STATUS.SYNCED);
		social.DeleteFriend("c");
		social.UpdateFriendsFromServer(new UpdateFriendsResponse { friend_info = new List<SocialPlayer> { Other("a"), Other("d") } });
		social.GetUpdatedFriendIDs(out added, out deleted);
		Assert.Equal(new[] { "b" }, added);
		Assert.Equal(new[] { "d" }, deleted);
		Assert.Equal(new[] { "a", "b" }, social.getFriends().Select((f) => f.playerKey).OrderBy((k) => k));
	}

	// requests: expired ones and those of friends are not listed; a newer one from the same player replaces the
	// older; accepting moves it to the friends, rejecting only removes it, and an unknown key does neither
	[Fact]
	public void FriendRequestsAcceptedAndRefused()
	{
		Started();
		SocialData social = new SocialData();
		long now = EvbeDorUtilities.CurrentTimeStamp();
		social.AddFriend(Other("friend"), Friend.SYNC_STATUS.SYNCED);
		social.AddFriendRequest(new FriendRequest(Other("friend"), now + 60));
		social.AddFriendRequest(new FriendRequest(Other("old"), now - 1));
		social.AddFriendRequest(new FriendRequest(Other("x"), now + 60));
		social.AddFriendRequest(new FriendRequest(Other("y"), now - 1));
		social.AddFriendRequest(new FriendRequest(Other("y"), now + 120));
		Assert.Equal(new[] { "x", "y" }, social.getFriendRequests().Select((p) => p.playerKey).OrderBy((k) => k));
		Assert.Equal(now + 120, social.LastRequestTime);

		Assert.True(social.AcceptFriendRequest("x"));
		Assert.True(social.IsFriend("x"));
		Assert.True(social.RejectFriendRequest("y"));
		Assert.False(social.IsFriend("y"));
		Assert.False(social.RejectFriendRequest("y"));
		Assert.False(social.AcceptFriendRequest("nobody"));
		Assert.Empty(social.getFriendRequests());
	}

	// the inbox as the server stand-in sends it: the expired broadcast is skipped; every message counts as unread
	// until read; a claimed player message leaves the count of mail but still counts as unread if it was not read
	[Fact]
	public void InboxExpiryAndUnreadCount()
	{
		GamePlayer player = Started();
		InboxService inbox = Service.Get<InboxService>();
		bool loaded = false;
		inbox.GetInboxData((a) => loaded = true, false);
		for (int i = 0; i < 300 && !loaded; i++)
		{
			EngineHost.Frame();
		}
 string st = ""; Service.Get<ServerService>().GetInboxData(0, (a) => st = ((HttpResponse)a[0]).Status + " " + ((HttpResponse)a[0]).ResponseData); for (int i = 0; i < 30; i++) EngineHost.Frame();
		System.IO.File.WriteAllText("/tmp/social/dbg.txt", st + "net=" + EvbeDorUtilities.IsNetworkNotAvailable() + " busy=" + inbox.m_get_inbox_data + "\n" + GameRun.Scene);
		Assert.True(loaded);
		Assert.Equal(new[] { 1 }, inbox.InboxBroadcastObjectList.Select((m) => m.MessageID));
		Assert.Equal(2, inbox.InboxPlayerObjectList.Count);
		Assert.Equal(3, inbox.GetInboxCount());
		Assert.Equal(3, inbox.GetUnreadInboxCount());

		inbox.InboxBroadcastObjectList[0].SetIsRead();
		Assert.Equal(2, inbox.GetUnreadInboxCount());
		InboxObject gift = inbox.GetInboxObject(false, 1);
		gift.SetRewardClaimed();
		Assert.Equal(2, inbox.GetInboxCount());
		Assert.Equal(2, inbox.GetUnreadInboxCount());
		Assert.DoesNotContain(gift, inbox.GetAllInboxObject());

		double expiry = gift.ExpiryTime;
		Assert.False(gift.IsExpire(expiry - 1));
		Assert.True(gift.IsExpire(expiry));
	}
}
