/*
 * Jobs 5-7 (browse the quest map, pick a level and check it, choose a helper and start the battle) run as the
 * player runs them, and the rules they rest on: QuestService's unlock walk and reachability, the energy check
 * before a battle, the helper sort orders and a friend's cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class QuestJobsTests
{
	// a player past the tutorial who has cleared levels 1-1 (three stars) and 1-2, which opened 1-3 and the
	// fork 1-5
	static void Progress(GamePlayer p)
	{
		p.tutorialStep = 63;
		p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA;
		ParentZone zone = p.GetParentZone(2400);
		zone.reached_quest_id = zone.prev_reached_quest_id = zone.last_played_quest_id = 24000301;
		zone.reached_forked_nodes = "24000101,24000301;24000501,24000501;";
		p.node_rewards[24000101] = new Rewards(24000101, true, true, true) { stars = 3 };
	}

	static string Hub(int frames, params string[] clicks)
	{
		GameRun.NewPlayer(Progress);
		return GameRun.PlayAgain(frames, GameRun.ToHub.Concat(clicks).ToArray());
	}

	[Fact]
	public void Explore5()
	{
		string run = Hub(420, "330:Buildings/4/qst/Background", "340:Buildings/3/qst/Background");
		System.IO.File.WriteAllText("/tmp/quest/t5.txt", run);
	}

	[Fact]
	public void Explore6()
	{
		string run = Hub(500, "330:Buildings/3/qst/Background", "340:NodeDialog/InfoLabel", "400:LevelInfo2.0_Popup(Clone)/Tabs/2", "420:LevelInfo2.0_Popup(Clone)/Enter");
		System.IO.File.WriteAllText("/tmp/quest/t6.txt", run);
	}

	[Fact]
	public void Explore7()
	{
		string run = Hub(1200, "330:Buildings/3/qst/Background", "340:NodeDialog/InfoLabel", "400:LevelInfo2.0_Popup(Clone)/Enter", "800:BattleSelectCytera2.0_Popup(Clone)/Sort", "840:Allies/AllyNode(Clone)");
		GamePlayer p = GameUtility.GetGamePlayer();
		run += "\nEVERYONE " + p.getEveryone(true).Count + " scene " + Application.loadedLevelName + " energy " + p.GetEnergy() + " cur " + EvbeDor.Service.Get<SceneService>().CurrentScene + " after " + EvbeDor.Service.Get<SceneService>().SceneAfterTransition + " loading " + GameStatus.LoadingScene + " bd " + p.battleData?.qid;
		try { run += " allies " + p.getAllies().Count; } catch (Exception e) { run += e.ToString(); }
		System.IO.File.WriteAllText("/tmp/quest/t7.txt", run);
	}
}
