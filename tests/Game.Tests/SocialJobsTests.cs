/*
 * Jobs 24-29 (friends, Facebook, promo codes, inbox, daily login and news, special events) run as the player runs
 * them, and the rules they rest on: the friend cap and sync marks, the inbox's expiry and unread count, the daily
 * chest shuffle and an event's time window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using Host;
using UnityEngine;
using Xunit;

public class SocialJobsTests
{
	// the game started and connected (its player and meta tables loaded), as GameUtility.GetGamePlayer finds it
	static GamePlayer Started()
	{
		GameRun.Play(StartFrames);
		return GameUtility.GetGamePlayer();
	}

	const int StartFrames = 300;

	// a player past the first battle (as GameRun.NewPlayer leaves one) and past the rest of the tutorial, as the
	// game's own skip leaves one
	static void Skipped(GamePlayer player)
	{
		player.tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
		Service.Get<TutorialService>().SkipTutorial();
	}

	static SocialPlayer Other(string key)
	{
		return new SocialPlayer(key, key.ToUpper(), 5, null, EvbeDorUtilities.CurrentTimeStamp(), null);
	}

	// ---- jobs ----

	// A player past the tutorial at the hub: the content download the title asks for, Play, the day's login chest
	// (the chest 2) and its claim, the news closed; the hub is free from frame 680.
	static readonly string[] ToHub = { "100:General_Popup(Clone)/Button1", "300:playButton", "460:List/2",
		"600:Daily_Loging_Popup_v2(Clone)/Claim", "640:News_Popup(Clone)/Back" };

	static string Hub(int frames, params string[] inputs)
	{
		GameRun.NewPlayer(Skipped);
		return GameRun.PlayAgain(frames, ToHub.Concat(inputs).ToArray());
	}

	static void ClicksLanded(string run)
	{
		Assert.DoesNotContain("no such active object", run);
	}

	// job 24: the Social tab; the requests the server holds, one accepted and one refused; a search by ID and the
	// player added; the friend list with both
	[Fact]
	public void FriendsJob()
	{
		string run = Hub(1050, "680:HUD/BottomHUD/Social",
			"710:mainPage/FriendRequestsButton", "720:npc-bram/Accept", "730:GenericSocialPopup(Clone)/OK", "735:General_Popup(Clone)/Button1",
			"740:npc-cleo/Reject", "750:GenericSocialPopup(Clone)/OK", "755:General_Popup(Clone)/Button1", "760:requestsPage/Back",
			"770:mainPage/SearchButton", "780:searchField:OnInput:npc-aria", "781:searchField:OnSelect:False", "782:searchPage/searchButton",
			"830:GenericSocialPopup(Clone)/OK", "835:General_Popup(Clone)/Button1", "840:searchPage/Back", "850:mainPage/FriendListButton");
		ClicksLanded(run);
		// the results (accepted, refused, added) each closed by its OK
		Assert.DoesNotContain("General_Popup", GameRun.Scene);
		Assert.Contains("AmountLabel: \"FRIEND_LIST 2/10\"", GameRun.Scene);
		Assert.Contains("nameLabel: \"npc-aria\"", GameRun.Scene);
		Assert.Contains("nameLabel: \"npc-bram\"", GameRun.Scene);
		Assert.DoesNotContain("nameLabel: \"npc-cleo\"", GameRun.Scene);

		// a friend's details from the list, removed (the confirmation's OK): the list and the count follow, and the
		// removal waits, marked, for the next sync with the server
		EngineHost.Send("ListPanel/npc-aria", "OnClick");
		EngineHost.RunFrames(5);
		EngineHost.Send("FriendDetailsPopup(Clone)/RemoveFriend", "OnClick");
		EngineHost.RunFrames(5);
		Service.Get<PopupService>().GetTopestPopup().transform.Find("Button1").gameObject.SendMessage("OnClick");
		EngineHost.RunFrames(5);
		string scene = GameHost.Scene();
		Assert.Contains("FRIEND_REMOVED_TITLE", scene);
		Assert.Contains("AmountLabel: \"FRIEND_LIST 1/10\"", scene);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.False(player.IsFriend("npc-aria"));
		player.socialData.GetUpdatedFriendIDs(out List<string> added, out List<string> deleted);
		Assert.Equal(new[] { "npc-aria" }, deleted);
	}

	// job 25: not signed in to Facebook (the stand-in never signs in): the search page offers no Facebook friends,
	// and the inbox's link-account message asks Facebook to sign in, which fails, so nothing is linked
	[Fact]
	public void FacebookJobNotSignedIn()
	{
		string run = Hub(950, "680:HUD/BottomHUD/Social", "710:mainPage/SearchButton");
		ClicksLanded(run);
		Assert.Contains("playerKeyLabel", GameRun.Scene);
		Assert.DoesNotContain("facebookButton", GameRun.Scene);
		Assert.Empty(FacebookHelper.fbFriends);

		EngineHost.Send("searchPage/Back", "OnClick");
		EngineHost.Send("mainPage/InboxButton", "OnClick");
		EngineHost.RunFrames(10);
		Assert.Contains("/time/", ClaimInRow(13));
		Assert.DoesNotContain("Migration", GameHost.Scene());
		Assert.True(Service.Get<InboxService>().HasRewardBeenClaimedBefore(false, 13));
		Assert.NotEqual(TYPE_SOCIAL.FACEBOOK, GameUtility.GetGamePlayer().social_type);
		// a second OK on its open details asks Facebook again; the message stays claimed once
		string again = ClaimInRow(13);
		Assert.Contains("/time/", again);
		Assert.DoesNotContain("[Exception]", again);
	}

	// opens the inbox row of this message and claims it, as the player's taps do; returns what the server stand-in
	// logged meanwhile
	static string ClaimInRow(int messageId)
	{
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.IO.TextWriter console = Console.Out;
		Console.SetOut(log);
		// (a claimed message's row has left the list, its details left open)
		UnityEngine.Object.FindObjectsOfType(typeof(InboxObjectScript)).Cast<InboxObjectScript>().FirstOrDefault((r) => r.m_inboxObject.MessageID == messageId)?.m_detailButton.SendMessage("OnClick");
		EngineHost.RunFrames(10);
		EngineHost.Send("Details/ScrollPanel/Claim", "OnClick");
		EngineHost.RunFrames(60);
		// the reward shown, its OK
		EngineHost.Send("General_Popup_Reward(Clone)/Button", "OnClick");
		EngineHost.RunFrames(10);
		Console.SetOut(console);
		return log.ToString();
	}

	// job 26: a promo code typed on the Social tab's redemption page; the server's reward is credited
	[Fact]
	public void RedeemCodeJob()
	{
		string run = Hub(950, "680:HUD/BottomHUD/Social", "710:mainPage/CodeRedemptionButton",
			"720:redemptionPage/inputField:OnInput:welcome2026", "721:redemptionPage/inputField:OnSelect:False", "722:redemptionPage/redeemButton",
			"770:General_Popup_Reward(Clone)/Button");
		ClicksLanded(run);
		Assert.Contains("[Log] RedeemCodeResponse Success", run);
		Assert.DoesNotContain("General_Popup_Reward", GameRun.Scene);
		Assert.Equal(2000u, GameUtility.GetGamePlayer().GetCoins());
	}

	// job 27: the inbox from the Social tab: the welcome news's gift (gems, claimed on the server) and a player
	// message's gift (coins and a unit) claimed; the claimed player message leaves the list, the news stays
	[Fact]
	public void InboxJob()
	{
		string run = Hub(1050, "680:HUD/BottomHUD/Social", "750:mainPage/InboxButton");
		ClicksLanded(run);
		GamePlayer player = GameUtility.GetGamePlayer();
		int gems = player.premium_currency;
		ClaimInRow(1);
		// its 2 gems counted once
		Assert.Equal(gems + 2, player.premium_currency);
		InboxService inbox = Service.Get<InboxService>();
		Assert.True(inbox.HasRewardBeenClaimedBefore(true, 1));
		EngineHost.Send("Details/Close", "OnClick");
		uint coins = player.GetCoins();
		List<string> units = player.units.Keys.ToList();
		ClaimInRow(11);
		Assert.Equal(coins + 1000, player.GetCoins());
		// the gift's one unit, of level 1
		Assert.Equal(1, player.units.Values.Single((u) => !units.Contains(u.ID.ToString())).GetCurrentLevel());
		Assert.True(inbox.HasRewardBeenClaimedBefore(false, 11));
		Assert.DoesNotContain(11, UnityEngine.Object.FindObjectsOfType(typeof(InboxObjectScript)).Cast<InboxObjectScript>().Select((r) => r.m_inboxObject.MessageID));
		Assert.Contains(1, UnityEngine.Object.FindObjectsOfType(typeof(InboxObjectScript)).Cast<InboxObjectScript>().Select((r) => r.m_inboxObject.MessageID));
	}

	// job 27: a player message's gift claimed returns to the list; the back key then closes the inbox for the
	// Social tab
	[Fact]
	public void InboxBackKeyAfterAClaimClosesTheInbox()
	{
		ClicksLanded(Hub(1050, "680:HUD/BottomHUD/Social", "750:mainPage/InboxButton"));
		ClaimInRow(11);
		Assert.NotNull(GameHost.Find("Inbox_Popup(Clone)"));
		GameHost.Find("ADUtilServiceManager").SendMessage("OnAndroidBackClicked");
		EngineHost.RunFrames(5);
		Assert.Null(GameHost.Find("Inbox_Popup(Clone)"));
		Assert.NotNull(GameHost.Find("mainPage/InboxButton"));
	}

	// job 28: the daily login at the hub: four chests, the one clicked opened with the rest after it, the claim,
	// then the news (the unread broadcast), the hub's events badge; the same day's next start offers no chest, and the
	// prize waits in the inbox, its gift claimed there
	[Fact]
	public void DailyLoginJob()
	{
		string run = Hub(700);
		ClicksLanded(run);
		Assert.Contains("[Host] frame 640: OnClick to News_Popup(Clone)/Back\n", run);
		Assert.DoesNotContain("Daily_Loging_Popup_v2", GameRun.Scene);
		Assert.Contains("HUD", GameRun.Scene);
		// the events badge counts the events the player stands at the first stage of: both, one of one stage
		Assert.Equal("2", GameHost.Find("HUD/Events/m_number").GetComponent<UILabel>().text);
		Assert.Contains("[Host] scene QuestScene", GameRun.PlayAgain(450, "150:playButton", "360:HUD/BottomHUD/Social", "400:mainPage/InboxButton"));
		Assert.DoesNotContain("Daily_Loging_Popup_v2", GameRun.Scene);
		Assert.DoesNotContain("News_Popup", GameRun.Scene);
		GamePlayer player = GameUtility.GetGamePlayer();
		InboxObject prize = Service.Get<InboxService>().InboxPlayerObjectList.Last();
		long[] Held() => new long[] { player.GetCoins(), player.premium_currency, player.GetEnergy(), player.units.Count, player.evolve_item_inventory?.Values.Sum((e) => e.amount) ?? 0 };
		long[] held = Held();
		ClaimInRow(prize.MessageID);
		Assert.Equal(prize.Gift.Single().quantity, Held().Zip(held, (now, before) => now - before).Sum());
	}

	// the inbox's tutorial-skip message (job 27), as a player at the squad-setup stage reaches it: the Social tab's
	// content download first, then the message's OK: every tutorial ends, the message leaves the list, and the next
	// start is the day's first (the login chest)
	[Fact]
	public void InboxSkipTutorialMessageEndsTheTutorials()
	{
		GameRun.NewPlayer();
		ClicksLanded(GameRun.PlayAgain(800, "150:playButton", "360:HUD/BottomHUD/Social", "380:General_Popup2(Clone)/Button1", "500:General_Popup(Clone)/Button1"));
		Assert.False(Service.Get<TutorialService>().TutorialComplete);
		string run = GameRun.PlayAgain(480, "150:playButton", "360:HUD/BottomHUD/Social", "400:mainPage/InboxButton",
			"420:Grid/InboxObject(Clone)/Detail#3", "440:Details/ScrollPanel/Claim");
		ClicksLanded(run);
		Assert.True(Service.Get<TutorialService>().TutorialComplete);
		Assert.True(Service.Get<InboxService>().HasRewardBeenClaimedBefore(false, 12));
		Assert.DoesNotContain("INBOX_SKIP_TUTORIAL_TITLE", GameRun.Scene);
		GameRun.PlayAgain(500, "150:playButton");
		Assert.Contains("Daily_Loging_Popup_v2", GameRun.Scene);
	}

	// job 29: the events button at the hub, the open event, its first stage and an ally: the event battle started on
	// the server (StartEvent) and built from the server's waves, in PuzzleScene
	[Fact]
	public void EventsJob()
	{
		string run = Hub(1400, "680:HUD/Events/Button", "730:List/1", "745:25000201/Enter/Button", "750:25000101/Enter/Button", "1000:Allies/AllyNode(Clone)");
		ClicksLanded(run);
		// the stage after the player's is locked: its Enter takes no tap
		Assert.Contains("frame 745: OnClick to 25000201/Enter/Button: its collider is off", run);
		Assert.Contains("[Host] scene PuzzleScene", run);
		Assert.Contains("/event/start/", run);
		Assert.True(QuestStatus.isEvent);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.NotEqual(0, player.event_mission_id);
		Assert.Equal(QuestStatus.m_event_startdata.battle_data.Count, player.battleData.waveList.Count);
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

	// a friend deleted but not yet synced: a request from that player can still be accepted, counted once
	[Fact]
	public void DeletedFriendsRequestCanBeAccepted()
	{
		Started();
		SocialData social = new SocialData();
		social.AddFriend(Other("gone"), Friend.SYNC_STATUS.SYNCED);
		Assert.True(social.DeleteFriend("gone"));

		social.AddFriendRequest(new FriendRequest(Other("gone"), EvbeDorUtilities.CurrentTimeStamp() + 60));
		Assert.True(social.AcceptFriendRequest("gone"));
		Assert.True(social.IsFriend("gone"));
		Assert.Equal(1u, (uint)social.currentFriends);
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

		Assert.True(loaded);
		Assert.Equal(new[] { 1 }, inbox.InboxBroadcastObjectList.Select((m) => m.MessageID));
		Assert.Equal(new[] { 11, 12, 13 }, inbox.InboxPlayerObjectList.Select((m) => m.MessageID));
		Assert.Equal(4, inbox.GetInboxCount());
		Assert.Equal(4, inbox.GetUnreadInboxCount());

		inbox.InboxBroadcastObjectList[0].SetIsRead();
		Assert.Equal(3, inbox.GetUnreadInboxCount());
		InboxObject gift = inbox.GetInboxObject(false, 11);
		gift.SetRewardClaimed();
		Assert.Equal(3, inbox.GetInboxCount());
		Assert.Equal(3, inbox.GetUnreadInboxCount());
		Assert.DoesNotContain(gift, inbox.GetAllInboxObject());

		double expiry = gift.ExpiryTime;
		Assert.False(gift.IsExpire(expiry - 1));
		Assert.True(gift.IsExpire(expiry));
	}

	// a news or inbox link at the hub: a message link opens that message's details, an event link before level 5
	// is cleared shows the lock instead of the event list, and a main link closes every popup
	[Fact]
	public void InboxLinks()
	{
		Hub(700);
		InboxService inbox = Service.Get<InboxService>();
		bool loaded = false;
		inbox.GetInboxData((a) => loaded = true, false);
		for (int i = 0; i < 300 && !loaded; i++)
		{
			EngineHost.Frame();
		}
		PopupService popups = Service.Get<PopupService>();
		GameUtility.ProcessLink(InboxBroadcastLinkType.Message, inbox.GetInboxObject(false, 11));
		EngineHost.RunFrames(5);
		Assert.Contains("m_titleLabel: \"INBOX_GIFT_TITLE\"", GameHost.Scene());
		GameUtility.ProcessLink(InboxBroadcastLinkType.Event);
		EngineHost.RunFrames(5);
		Assert.Contains("EVENT_LOCK_MESSAGE", GameHost.Scene());
		Assert.DoesNotContain("SpecialEvents_Popup", GameHost.Scene());
		GameUtility.ProcessLink(InboxBroadcastLinkType.Main);
		EngineHost.RunFrames(5);
		Assert.DoesNotContain("Inbox_Popup", GameHost.Scene());
		Assert.DoesNotContain("Error_Popup", GameHost.Scene());
	}

	// the daily chests: whichever chest is clicked, after the shuffle it holds the prize the server chose and shows
	// its amount, and the chests still hold the day's items once each
	[Theory]
	[InlineData(0, 1, "500")]
	[InlineData(3, 1, "500")]
	[InlineData(2, 3, "5")]
	[InlineData(1, 4, "1")]
	public void DailyChestClickedHoldsTheServersPrize(int chest, int prize, string amount)
	{
		Started();
		Service.Get<PopupService>().ShowDailyLogin(1, prize);
		DailyLoginRewardList list = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<DailyLoginRewardList>();
		List<int> items = list.m_objectList.Select((o) => o.m_id).OrderBy((i) => i).ToList();
		Assert.Equal(4, items.Count);
		list.ItemList[chest].SendMessage("OnClick");
		Assert.Equal(prize, list.m_objectList[chest].m_id);
		Assert.Equal(amount, list.ItemList[chest].GetComponentInChildren<UILabel>().text);
		Assert.Equal(items, list.m_objectList.Select((o) => o.m_id).OrderBy((i) => i));
	}

	// an event is locked before its start and expired from its end on, against the server's time
	[Theory]
	[InlineData(-1, false, false)]
	[InlineData(0, false, false)]
	[InlineData(99, false, false)]
	[InlineData(100, false, true)]
	[InlineData(-2, true, false)]
	public void EventTimeWindow(long now, bool locked, bool expired)
	{
		GamePlayer player = Started();
		long start = 1000;
		MEventData data = new MEventData();
		data.FromDict(new DictionaryExtended(new Dictionary<string, object> { { "_id", 1 }, { "sd", start }, { "ed", start + 100 }, { "t", 1 } }));
		player.server_time = now == -2 ? start - 1 : start + Math.Max(now, 0);
		Assert.Equal(locked, data.IsEventLocked());
		Assert.Equal(expired, data.IsEventExpired());
	}

	// the redemption page refuses an empty code itself, and shows the server's refusal of an unknown code and of
	// a code already redeemed; a good code credits the player
	[Fact]
	public void RedeemCodeRefused()
	{
		GamePlayer player = Started();
		uint coins = player.GetCoins();
		CodeRedemptionPage page = null;
		void Open()
		{
			Service.Get<PopupService>().CloseAllPopups();
			Service.Get<PopupService>().ShowSocialPopup();
			Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<SocialScene>().CodeRedemptionButtonPressed();
			EngineHost.RunFrames(2);
			page = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<CodeRedemptionPage>();
		}
		Open();
		string Redeem(string code)
		{
			page.inputField.text = code;
			page.RedeemButtonPressed();
			EngineHost.RunFrames(60);
			return GameHost.Scene();
		}
		Assert.Contains("ERROR_REDEMPTION_CODE_INPUT_FIELD_BLANK_TITLE", Redeem(""));
		Assert.Contains("ERROR_REDEMPTION_CODE_INVALID_CODE_TITLE", Redeem("NOSUCHCODE"));
		Assert.Equal(coins, player.GetCoins());
		string reward = Redeem("WELCOME2026");
		Assert.Contains("POPUP_REWARD_TITLE", reward);
		Assert.Contains("Label: \"2\"", reward.Substring(reward.IndexOf("General_Popup_Reward")));
		Assert.Equal(coins + 1000, player.GetCoins());
		Open();
		Assert.Contains("ERROR_REDEMPTION_CODE_INVALID_CODE_TITLE", Redeem("WELCOME2026"));
		Assert.Equal(coins + 1000, player.GetCoins());
	}

	// the search page refuses the player's own ID and a blank field itself, reports an unknown ID from the
	// server, and a player found is not added when the friend list is full
	[Fact]
	public void FriendSearchRefused()
	{
		GamePlayer player = Started();
		Service.Get<PopupService>().ShowSocialPopup();
		Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<SocialScene>().SearchButtonPressed();
		EngineHost.RunFrames(2);
		SocialSearchPage page = Service.Get<PopupService>().GetTopestPopup().GetComponentInChildren<SocialSearchPage>();
		string Search(string id)
		{
			page.searchField.text = id;
			page.SearchButtonPressed();
			EngineHost.RunFrames(60);
			string scene = GameHost.Scene();
			return scene.Substring(scene.LastIndexOf("_Popup(Clone)"));
		}
		Assert.Contains("ERROR_SEARCH_OWN_NAME_HEADER", Search(player.game_user_id));
		Assert.Contains("ERROR_SEARCH_FIELD_BLANK_HEADER", Search(""));
		Assert.Contains("UNABLE_TO_FIND_PLAYER_TITLE", Search("NOSUCHPLAYER"));
		for (int i = player.getFriends().Count; i < player.GetTotalFriendCapacityCap(); i++)
		{
			player.AddFriend(Other("p" + i));
		}
		page.AddFriend(Other("one-more"));
		Assert.Contains("NOT_ENOUGH_FRIEND_CAPACITY_TITLE", GameHost.Scene());
		Assert.False(player.IsFriend("one-more"));
	}
}
