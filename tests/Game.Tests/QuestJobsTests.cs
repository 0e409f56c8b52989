/*
 * Jobs 5-7 (browse the quest map, pick a level and check it, choose a helper and start the battle) run as the
 * player runs them, and the rules they rest on: QuestService's unlock walk and reachability, the energy check
 * before a battle, the helper sort orders and a friend's cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvbeDor;
using Host;
using UnityEngine;
using Xunit;

public class QuestJobsTests
{
	// a player out of the first tutorials who has cleared 1-1 (three stars) and 1-2, which opened 1-3 and the
	// fork 1-5; 1-4 is still locked
	static void Progress(GamePlayer p)
	{
		p.tutorialStep = 63;
		p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA;
		ParentZone zone = p.GetParentZone(2400);
		zone.reached_quest_id = zone.prev_reached_quest_id = zone.last_played_quest_id = 24000301;
		zone.reached_forked_nodes = "24000101,24000301;24000501,24000501;";
		p.node_rewards[24000101] = new Rewards(24000101, true, true, true) { stars = 3 };
	}

	// that player on the quest map (up from frame 300), with these clicks
	static string Map(int frames, params string[] clicks)
	{
		GameRun.NewPlayer(Progress);
		string run = GameRun.PlayAgain(frames, GameRun.ToHub.Concat(clicks).ToArray());
		Assert.DoesNotContain("no such active object", run);
		return run;
	}

	static T Find<T>(string path) where T : Component
	{
		return GameHost.Find(path).GetComponent<T>();
	}

	static void Click(string path, int frames)
	{
		GameHost.Find(path).SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		EngineHost.RunFrames(frames);
	}

	static int Lines(string building)
	{
		return GameHost.Find("Buildings/" + building).transform.Cast<Transform>().Count((t) => t.name == "Node_Line(Clone)");
	}

	// job 5: the zone's levels as nodes, lit up to the reached ones with a line to each reachable next node;
	// a tap on a reached node opens its dialog with the energy cost, a tap on a locked one does nothing
	[Fact]
	public void BrowseTheQuestMap()
	{
		string run = Map(400, "330:Buildings/3/qst/Background", "340:Buildings/4/qst/Background");
		Assert.Contains("[Host] scene QuestScene", run);
		for (int i = 1; i <= 5; i++)
		{
			Assert.Contains("m_name: \"STAGE_1_" + i + "\"", GameRun.Scene);
		}
		Assert.Equal(new[] { 2, 2, 0, 0, 0 }, new[] { "1", "2", "3", "4", "5" }.Select(Lines));
		Assert.Equal(0.3f, Find<UILabel>("Buildings/4/qst/m_name").alpha);
		Assert.Equal(1f, Find<UILabel>("Buildings/5/qst/m_name").alpha);
		Assert.Equal(1f, Find<UISprite>("Buildings/1/qst/m_star3").alpha);
		Assert.Equal(0f, Find<UISprite>("Buildings/2/qst/m_star1").alpha);
		Assert.Equal(24000301u, (uint)QuestStatus.m_currentlID);
		Assert.Equal("4", Find<UILabel>("NodeDialog/LabelGroup/CostVar").text);
	}

	// job 6: the level's info (cost, star goals, rewards; loot on the second tab: materials, then a unit drop for each
	// of the level's mobs) and, with the energy there, Enter goes on to the helper choice without paying yet
	[Fact]
	public void PickALevelAndCheckIt()
	{
		Map(400, "330:Buildings/3/qst/Background", "340:NodeDialog/InfoLabel");
		Assert.Contains("m_cost: \"4\"", GameRun.Scene);
		Assert.Contains("m_star2label: \"STAR_GRADING_1\"", GameRun.Scene);
		Assert.Equal(new[] { "1", "5", "1", "100" }, GameHost.Find("Screen1/Rewards").transform.Cast<Transform>().Where((t) => t.gameObject.activeSelf).Select((t) => t.Find("RewardQuantity").GetComponent<UILabel>().text));
		Click("LevelInfo2.0_Popup(Clone)/Tabs/2", 10);
		Assert.Equal(new[] { "Red Shard", "Red Crystal", "Cinder Slime", "Bramble Slime", "Puddle Slime" }, GameHost.Find("LevelInfo2.0_Popup(Clone)/Screen2").transform.Cast<Transform>().Where((t) => t.gameObject.activeSelf).Select((t) => t.Find("m_name").GetComponent<UILabel>().text));
		Click("LevelInfo2.0_Popup(Clone)/Enter", 10);
		Assert.Contains("BattleSelectCytera2.0_Popup(Clone)", GameHost.Scene());
		Assert.Equal(15, GameUtility.GetGamePlayer().GetEnergy());
	}

	// job 7: the helpers listed, one picked, the battle built for the level, its energy paid, the puzzle begins
	[Fact]
	public void ChooseAHelperAndStartTheBattle()
	{
		Map(700, "330:Buildings/3/qst/Background", "340:NodeDialog/InfoLabel", "400:LevelInfo2.0_Popup(Clone)/Enter");
		AllyNode first = GameHost.Find("Allies/AllyNode(Clone)").GetComponent<AllyNode>();
		SocialPlayer ally = first.GetPlayer();
		Click("Allies/AllyNode(Clone)", 300);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal("PuzzleScene", Application.loadedLevelName);
		Assert.Equal(24000301u, player.battleData.qid);
		Assert.Same(ally, player.battleData.ally);
		Assert.Equal(11, player.GetEnergy());
	}

	// job 7 for an event stage: once the helper is picked the server starts the event (StartEvent) with its
	// waves, the stage's energy is paid and the puzzle begins
	[Fact]
	public void ChooseAHelperForAnEventStage()
	{
		Map(330);
		// what the map's events button (its vortex) does
		Service.Get<PopupService>().ShowSpecialEvents();
		EngineHost.RunFrames(120);
		Click("SpecialEvents_Popup(Clone)/List/1", 120);
		Click("List/25000101/Enter/Button", 400);
		Click("Allies/AllyNode(Clone)", 300);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal("PuzzleScene", Application.loadedLevelName);
		Assert.Equal(25000101u, player.battleData.qid);
		Assert.Same(QuestStatus.m_event_startdata, player.battleData.event_data);
		Assert.Equal(10, player.GetEnergy());
	}

	// QuestService walks from the first level along each path to its reached node: the levels before it are
	// completed; reachable are those, the reached nodes, and a fork (1-5, off 1-2; the tutorial battle 24000202, off
	// 1-1) once the level it leaves from is completed
	[Theory]
	[InlineData("24000101,24000101;", "", "24000101")]
	[InlineData("24000101,24000201;", "24000101", "24000101 24000201 24000202")]
	[InlineData("24000101,24000301;", "24000101 24000201", "24000101 24000201 24000202 24000301 24000501")]
	[InlineData("24000101,24000401;24000501,24000401;", "24000101 24000201 24000301 24000501", "24000101 24000201 24000202 24000301 24000401 24000501")]
	[InlineData("", "", "")]
	public void QuestUnlockWalkAndReachability(string reached, string completed, string reachable)
	{
		GameRun.NewPlayer();
		GameUtility.GetGamePlayer().GetParentZone(2400).reached_forked_nodes = reached;
		QuestService quests = Service.Get<QuestService>();
		quests.ReInit();
		Assert.Equal(completed, string.Join(" ", quests.CompletedLevels.Select((l) => l.ID).OrderBy((id) => id)));
		Assert.Equal(reachable, string.Join(" ", quests.GetAllLevels().Select((l) => l.ID).Where(quests.IsReachableQuest).OrderBy((id) => id)));
	}

	// the energy check before a battle: enough energy passes; too little stops it and offers energy in the shop
	// (the caller opens the shop list next); a cost above the cap stops it with a notice
	[Theory]
	[InlineData(4, 4, false, false, null)]
	[InlineData(3, 4, true, true, "ShopConfirmationPopup(Clone)")]
	[InlineData(3, 16, true, false, "General_Popup(Clone)")]
	public void BattleNeedsItsEnergy(int energy, int cost, bool stopped, bool shop, string popup)
	{
		GameRun.NewPlayer();
		GamePlayer player = GameUtility.GetGamePlayer();
		player.DeductEnergy(player.GetEnergy() - energy);
		Assert.Equal(stopped, GameUtility.BattleReqCheck(cost, out bool launchShop));
		Assert.Equal(shop, launchShop);
		EngineHost.RunFrames(5);
		Assert.Equal(energy, player.GetEnergy());
		Assert.Equal(popup, new[] { "ShopConfirmationPopup(Clone)", "General_Popup(Clone)" }.FirstOrDefault((n) => GameHost.Find(n) != null));
	}

	// the building's level list: with too little energy for the level the gem refill is offered instead of the
	// helper choice, and taking it fills the energy up
	[Fact]
	public void LevelListWithTooLittleEnergyOffersTheRefill()
	{
		GameRun.NewPlayer((p) => { Progress(p); p.DeductEnergy(p.GetEnergy() - 3); });
		string run = GameRun.PlayAgain(380, GameRun.ToHub.Concat(new[] { "330:Buildings/3/Art/Sprite", "340:24000301/Button/Background" }).ToArray());
		Assert.Contains("m_energy: \"4\"", run);
		Assert.Contains("InsufficientEnergy_Popup(Clone)", GameRun.Scene);
		Assert.DoesNotContain("BattleSelectCytera2.0_Popup(Clone)", GameRun.Scene);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(3, player.GetEnergy());
		Click("InsufficientEnergy_Popup(Clone)/UseGem", 5);
		Assert.Equal(15, player.GetEnergy());
		Assert.Null(GameHost.Find("InsufficientEnergy_Popup(Clone)"));
	}

	// the helper list re-sorted at each press of the sort button; by HP, rarity, recovery, level and attack the
	// highest comes first
	[Fact]
	public void HelperSortOrders()
	{
		Map(330);
		GamePlayer player = GameUtility.GetGamePlayer();
		foreach (uint[] f in new[] { new uint[] { 68, 15 }, new uint[] { 63, 10 }, new uint[] { 81, 20 } })
		{
			Unit leader = new Unit(f[0]);
			leader.level = (int)f[1];
			Assert.True(player.AddFriend(new SocialPlayer("friend-" + f[0], "F" + f[0], 5, leader, 0, null)));
		}
		Click("Buildings/3/qst/Background", 10);
		Click("NodeDialog/InfoLabel", 60);
		Click("LevelInfo2.0_Popup(Clone)/Enter", 300);
		string[] kinds = { "RARE", "ATK", "HP", "RARE", "REC", "LVL", "ATK" };
		for (int press = 0; press < kinds.Length; press++)
		{
			Click("BattleSelectCytera2.0_Popup(Clone)/Sort", 2);
			List<string> shown = GameHost.Find("BattleSelectCytera2.0_Popup(Clone)/Allies").transform.Cast<Transform>().Select((t) => t.Find("m_iconText").GetComponent<UILabel>().text).ToList();
			Assert.True(shown.Count >= 3);
			Assert.All(shown, (text) => Assert.StartsWith("QUEST_PB_SORT_SMALL_" + kinds[press], text));
			if (press >= 2)
			{
				List<int> values = shown.Select((text) => int.Parse(Regex.Match(text, "[0-9]+$").Value)).ToList();
				Assert.Equal(values.OrderByDescending((v) => v), values);
			}
		}
	}

	// a friend picked as helper rests for six hours: the row is greyed, can't be picked and counts down each
	// second; a friend picked longer ago, or a stranger, can be picked
	[Theory]
	[InlineData(true, 2, "03:59:59", "03:59:58")]
	[InlineData(true, 7, null, null)]
	[InlineData(false, 2, null, null)]
	public void FriendCooldown(bool friend, int hoursAgo, string countdown, string secondLater)
	{
		GameRun.NewPlayer();
		SocialPlayer helper = new SocialPlayer("npc-dana", "Dana", 9, new Unit(68), 0, null, DateTime.Now.AddHours(-hoursAgo).Ticks);
		if (friend)
		{
			Assert.True(GameUtility.GetGamePlayer().AddFriend(helper));
		}
		GameObject row = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Quest/AllyNode"));
		UIButtonMessage pick = row.AddComponent<UIButtonMessage>();
		EngineHost.RunFrames(1);
		row.GetComponent<AllyNode>().SetData(helper, PreBattleHandler.SortType.Attack);
		UILabel label = row.transform.Find("m_countdown").GetComponent<UILabel>();
		Assert.Equal(countdown == null, pick.enabled);
		Assert.Equal(countdown, label.gameObject.activeSelf ? label.text : null);
		EngineHost.RunFrames(31);
		Assert.Equal(secondLater, label.gameObject.activeSelf ? label.text : null);
	}
}
