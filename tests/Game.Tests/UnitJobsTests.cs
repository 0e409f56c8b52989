/*
 * The Team tab's jobs (14-19): browse units, level up by fusion, evolve, sell, edit squads and research; the rules
 * they rest on through the game's own classes, for a player logged in to the game server stand-in (in this
 * process) with the meta tables it sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvbeDor;
using UnityEngine;
using Xunit;

public class UnitJobsTests
{
	// a fresh device logged in through the player-key polling, with the server's meta tables in place
	static GamePlayer LogIn()
	{
		GameRun.StartServer();
		EngineHost.Reset();
		EngineHost.assetsFile = Path.Combine(GameRun.Root, "data", "assets.txt");
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "unitjobs-" + Guid.NewGuid().ToString("N"), "data");
		Directory.CreateDirectory(Application.persistentDataPath);
		foreach (FieldInfo f in typeof(LocalPath).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
		{
			f.SetValue(null, null);
		}
		typeof(EvbeDorUtilities).GetField("config_data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GameUtility).GetField("isErrorShowing", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// the log as at the program's start (a StartScene of an earlier run hands it to its LogService)
		D.Log = (message, debug) => Debug.Log(message);
		D.Warn = (message, debug) => Debug.LogWarning(message);
		D.Error = (message, debug) => Debug.LogError(message);
		D.Exception = Debug.LogException;
		UnitSelectedList.ClearList();
		BH6Service.Init();
		bool connected = false;
		Action done = () => connected = true;
		BasicGameLoader.OnConnectSuccess += done;
		try
		{
			BH6Service.requestPlayerKey();
			RunUntil(() => connected && GameUtility.GetMetaManager().GetMetaTable<MUnit>("unit_stats").data?.ContainsKey("13") == true);
		}
		finally
		{
			BasicGameLoader.OnConnectSuccess -= done;
		}
		return GameUtility.GetGamePlayer();
	}

	static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int f = 0; f < maxFrames && !done(); f++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(1);
		}
		Assert.True(done(), "not reached in " + maxFrames + " frames");
	}

	// a screen's script on an object not yet shown (as a prefab holds it before it opens), or shown
	static T Script<T>(bool shown = false) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(shown);
		return go.AddComponent<T>();
	}

	// the player's tap on an object of the scene, as NGUI delivers it
	static void Click(string path, int frames = 30)
	{
		GameObject go = Host.GameHost.Find(path);
		Assert.True(go != null, path + " is not shown");
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		EngineHost.RunFrames(frames);
	}

	static string Label(string path)
	{
		GameObject go = Host.GameHost.Find(path);
		Assert.True(go != null, path + " is not shown");
		return go.GetComponent<UILabel>().text;
	}

	// the unit screen's level-up mode past the tutorials, the target tapped in the unit list: the materials' list
	static UnitSellDynamicListHandler LevelUpMaterials(GamePlayer player, Unit target)
	{
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
		Service.Get<PopupService>().ShowUnitSelect();
		EngineHost.RunFrames(5);
		Click("UnitScene_Popup(Clone)/Menu/Bots");
		// what PanelControl.EnhanceDisplay tells the list (its first step needs the quest scene's squad frame)
		PanelControl.ACTIVATE_SCREEN.InvokeEvent(2);
		Click("AllBots/List/" + Host.GameHost.Find("AllBots/List").GetComponent<UnitDynamicListHandler>().ObjectList.IndexOf(target));
		return Host.GameHost.Find("Enhance/List").GetComponent<UnitSellDynamicListHandler>();
	}

	// job 17: from the unit screen's Sell button: the squad's unit can't be picked; two picked units (tiers 1 and 3,
	// level 1) show 200 gold; a rare unit asks for a confirmation; then they are sold and the done layer shows
	[Fact]
	public void SellUnits_PickConfirmAndSell()
	{
		GamePlayer player = LogIn();
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
		Unit starter = player.GetUnit((uint)player.formations[0][0]);
		Unit common = player.AddUnit(901), rare = player.AddUnit(68);
		Service.Get<PopupService>().ShowUnitSelect();
		EngineHost.RunFrames(5);
		Click("UnitScene_Popup(Clone)/Menu/Bots");
		Click("UnitScene_Popup(Clone)/Menu/Sell");
		UnitSellDynamicListHandler list = Host.GameHost.Find("Sell/List").GetComponent<UnitSellDynamicListHandler>();
		foreach (Unit u in new[] { starter, common, rare })
		{
			Click("Sell/List/" + list.ObjectList.IndexOf(u));
		}
		Assert.Equal(new[] { common, rare }, UnitSelectedList.selectedList);
		Assert.Equal("200", Label("Sell/Current/Total"));
		uint coins = player.GetCoins();
		Click("Sell/Current/SellButton");
		Assert.Equal(coins, player.GetCoins());
		Click("General_Popup(Clone)/Button1");
		Assert.Equal(coins + 200, player.GetCoins());
		Assert.Null(player.GetUnit(common.ID));
		Assert.Null(player.GetUnit(rare.ID));
		Assert.Same(starter, player.GetUnit(starter.ID));
		Assert.NotNull(Host.GameHost.Find("Sell/Done/OK"));
	}

	// job 14 as the player runs it: a returning player on the quest hub taps Team, the unit list (squad units first),
	// Sort (now by level), a unit (its detail) and its lock, which the save keeps
	[Fact]
	public void BrowseUnits_FromTheHub()
	{
		uint id = 0;
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 63;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
			Unit u = p.AddUnit(13);
			p.AddUnitExp(u, 180);
			id = u.ID;
			p.AddUnit(68);
		});
		string run = GameRun.PlayAgain(540, GameRun.ToHub.Concat(new[] { "330:HUD/BottomHUD/Team", "360:UnitScene_Popup(Clone)/Menu/Bots", "390:AllBots/Sort", "420:AllBots/List/1", "470:UnitDetailPopupSwipe(Clone)/Detail/Lock" }).ToArray());
		Assert.DoesNotContain("no such active object", run);
		Assert.Contains("[Host] scene QuestScene", run);
		Assert.Contains("Label: \"BM_USL_SORT BM_UDD_LEVEL\"", run);
		Assert.Contains("Level: \"3/20\"", run);
		Assert.True(GameUtility.GetGamePlayer().GetUnit(id).is_locked);
		// the lock is in the save the next start reads
		GameRun.PlayAgain(160);
		Assert.True(GameUtility.GetGamePlayer().GetUnit(id).is_locked);
	}

	// job 14: the detail's arrow steps to the next unit; while its model drops no arrow is offered, and then the units
	// beside it are shown again (a drag brings them in)
	[Fact]
	public void UnitDetail_ArrowStepLocksDuringTheDropThenShowsTheNeighbours()
	{
		GamePlayer player = LogIn();
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
		player.AddUnit(13);
		player.AddUnit(68);
		Service.Get<PopupService>().ShowUnitSelect();
		EngineHost.RunFrames(5);
		Click("UnitScene_Popup(Clone)/Menu/Bots");
		Click("AllBots/List/1", 60);
		Click("UnitDetailPopupSwipe(Clone)/Detail/1", 7);
		Assert.Null(Host.GameHost.Find("UnitDetailPopupSwipe(Clone)/Detail/-1"));
		EngineHost.RunFrames(60);
		Assert.NotNull(Host.GameHost.Find("UnitDetailPopupSwipe(Clone)/Detail/-1"));
		Assert.NotNull(Host.GameHost.Find("UnitDetailPopupSwipe(Clone)/Detail/Page(Clone)#3"));
	}

	// the unit list's corner label: sorted by a stat (rarity) it shows the unit's value first, by new (as by level or
	// element) the unit's level steadily
	[Fact]
	public void UnitList_SortLabelShowsTheSortedStatOrTheLevel()
	{
		GamePlayer player = LogIn();
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
		Unit rare = player.AddUnit(68);
		Service.Get<PopupService>().ShowUnitSelect();
		EngineHost.RunFrames(5);
		Click("UnitScene_Popup(Clone)/Menu/Bots");
		UnitDynamicListHandler list = Host.GameHost.Find("AllBots/List").GetComponent<UnitDynamicListHandler>();
		// from new: level, hp, rarity
		for (int i = 0; i < 3; i++)
		{
			Click("AllBots/Sort", 5);
		}
		Assert.Equal("BM_USL_SORT BM_UDD_RARITY", Label("AllBots/Sort/Label"));
		Assert.Equal("3", Label("AllBots/List/" + list.ObjectList.IndexOf(rare) + "/Sort"));
		// cost, atk, recovery, element, new
		for (int i = 0; i < 5; i++)
		{
			Click("AllBots/Sort", 5);
		}
		UILabel label = Host.GameHost.Find("AllBots/List/" + list.ObjectList.IndexOf(rare) + "/Sort").GetComponent<UILabel>();
		Assert.Equal("BM_USL_SORT BM_UDD_NEW", Label("AllBots/Sort/Label"));
		Assert.Equal(("QUEST_PB_SQUAD_LEVEL1", 1f), (label.text, label.alpha));
	}

	// job 15: from the unit screen's level-up mode: tap the unit, then a material (a tier 3 unit, level 1: 600
	// experience for 100 coins, shown before fusing); the rare unit asks for a confirmation; the fusion takes the
	// material and the coins and gives the experience, with the chance of a 1.5 or 2 times bonus
	[Fact]
	public void LevelUpByFusion_PickTargetAndMaterialThenFuse()
	{
		GamePlayer player = LogIn();
		Unit target = player.AddUnit(901), material = player.AddUnit(68);
		UnitSellDynamicListHandler list = LevelUpMaterials(player, target);
		Assert.Same(target, UnitSoloDisplay.unitdata);
		Assert.DoesNotContain(target, list.ObjectList);
		Click("Enhance/List/" + list.ObjectList.IndexOf(material));
		Assert.Equal("100", Label("Enhance/Main/Cost"));
		Assert.Equal("+600", Label("Enhance/Main/XP"));
		uint coins = player.GetCoins();
		Click("Enhance/Main/Fuse");
		Assert.Same(material, player.GetUnit(material.ID));
		Click("General_Popup(Clone)/Button1");
		Assert.Null(player.GetUnit(material.ID));
		Assert.Equal(coins - 100, player.GetCoins());
		Assert.Contains(target.exp, new[] { 600, 900, 1200 });
		Assert.Equal(target.GetLevel(target.exp), target.GetCurrentLevel());
		Assert.True(target.GetCurrentLevel() >= 5);
	}

	// job 15: a press held on a material's row (its list's draggable panel takes the press) opens that unit's detail: its
	// name, level and stats; its release and tap do not also pick the unit
	[Fact]
	public void UnitList_HoldOnARowOpensTheUnitsDetail()
	{
		GamePlayer player = LogIn();
		Unit target = player.AddUnit(901), material = player.AddUnit(68);
		UnitSellDynamicListHandler list = LevelUpMaterials(player, target);
		// NGUI's camera, which every press has
		UICamera.currentCamera = list.transform.root.GetComponentInChildren<Camera>();
		EngineHost.Send("Enhance/List/" + list.ObjectList.IndexOf(material), "OnPress", true);
		EngineHost.RunFrames(30);
		Assert.Equal("Shade Lord", Label("UnitDetailDisplay(Clone)/Info/Name"));
		Assert.Equal("1/40", Label("UnitDetailDisplay(Clone)/Info/Level"));
		Assert.Equal(material.GetTotalHP().ToString(), Label("UnitDetailDisplay(Clone)/Info/HP"));
		EngineHost.Send("Enhance/List/" + list.ObjectList.IndexOf(material), "OnPress", false);
		Click("Enhance/List/" + list.ObjectList.IndexOf(material));
		Assert.Empty(UnitSelectedList.selectedList);
	}

	// job 15: a hold on a row lower in the list (its third row) whose finger drifts a little (10 pixels) from where
	// it went down, as NGUI delivers it, still opens the unit's detail
	[Fact]
	public void UnitList_HoldWithASmallDriftOpensTheUnitsDetail()
	{
		GamePlayer player = LogIn();
		Unit target = player.AddUnit(901), material = player.AddUnit(68);
		for (int i = 0; i < 4; i++)
		{
			player.AddUnit(206);
		}
		GameObject row = Host.GameHost.Find("Enhance/List/" + LevelUpMaterials(player, target).ObjectList.IndexOf(material));
		UICamera.currentCamera = row.transform.root.GetComponentInChildren<Camera>();
		UICamera.currentTouch.pos = UICamera.currentCamera.WorldToScreenPoint(row.transform.position);
		row.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		UICamera.currentTouch.pos += new Vector2(0, 10);
		row.SendMessage("OnDrag", new Vector2(0, 10), SendMessageOptions.DontRequireReceiver);
		EngineHost.RunFrames(30);
		Assert.Equal("Shade Lord", Label("UnitDetailDisplay(Clone)/Info/Name"));
	}

	// job 15: each material costs the target's level × 100 coins; it gives level × 100 × tier × 2 experience, the
	// 205-219 training units a flat amount, ×1.5 for the target's element; too few coins fuses nothing
	[Fact]
	public void Fusion_CostAndExperienceFromTheMaterials_TooFewCoinsFusesNothing()
	{
		GamePlayer player = LogIn();
		Unit target = player.AddUnit(13);
		target.AddEXP((int)target.GetXPForLevel(2));
		Assert.Equal(3, target.GetCurrentLevel());
		Unit sameElement = player.AddUnit(901);
		Unit otherElement = player.AddUnit(902);
		Unit trainer = player.AddUnit(213);
		UnitSoloDisplay.unitdata = target;
		UnitMaterialList list = Script<UnitMaterialList>();
		foreach (Unit u in new[] { sameElement, otherElement, trainer })
		{
			UnitSelectedList.AddUnitToList(u);
		}
		list.ComputeCost();
		Assert.Equal(3u * 3 * 100, list.Cost);
		Assert.Equal((uint)(300 + 200 + 37500), list.Exp);

		player.DeductCoins(player.GetCoins());
		player.AddCoins(list.Cost - 1);
		Assert.False(list.FuseUnitInList());
		Assert.Equal(list.Cost - 1, player.GetCoins());
		Assert.Same(trainer, player.GetUnit(trainer.ID));
		Assert.Equal(3, target.GetCurrentLevel());
		Assert.StartsWith("Error_Popup", Service.Get<PopupService>().GetTopestPopup().name);
	}

	// job 15: experience raises the level by the unit_xp table with each crossed level's stat gains, stops at the
	// unit's max level (20 here) however much is given, and a negative amount is refused
	[Fact]
	public void UnitExperience_LevelsByTheTableUpToTheMaxLevel()
	{
		GamePlayer player = LogIn();
		Unit unit = player.AddUnit(13);
		Assert.False(player.AddUnitExp(unit, -5));
		Assert.False(player.AddUnitExp(unit, 69));
		Assert.Equal(1, unit.GetCurrentLevel());
		Assert.True(player.AddUnitExp(unit, 1));
		Assert.Equal(2, unit.GetCurrentLevel());
		Assert.Equal(12, unit.attack_gained);
		Assert.True(player.AddUnitExp(unit, 10000000));
		Assert.Equal(20, unit.GetCurrentLevel());
		Assert.Equal(19 * 12, unit.attack_gained);
		Assert.Equal(19 * 30, unit.hp_gained);
		Assert.Equal(0u, unit.GetNextLevelXP());
		Assert.False(player.AddUnitExp(unit, 5000));
		Assert.Equal(20, unit.GetCurrentLevel());
	}

	// job 16: a unit evolves only with every material its tier and element ask for (tier 1 fire: 2 of item 101 and 1
	// of item 102); one short leaves unit and stock alone; evolving spends them and starts the next form at level 1
	[Fact]
	public void Evolution_NeedsEveryMaterial_ThenSpendsThemAndBecomesTheNextForm()
	{
		GamePlayer player = LogIn();
		Unit unit = player.AddUnit(13);
		player.AddUnitExp(unit, 10000000);
		player.AddEvolutionItem(101, 2);
		Assert.False(unit.EvolveUnit());
		Assert.Equal(13u, unit.unit_id);
		Assert.Equal(2, player.GetEvolutionItemFromInventory(101).amount);

		player.AddEvolutionItem(102, 1);
		Assert.True(unit.EvolveUnit());
		Assert.Equal(14u, unit.unit_id);
		Assert.Equal("Ember Knight", unit.getMetaUnit().UnitName);
		Assert.Equal(1, unit.GetCurrentLevel());
		Assert.Equal(0, unit.exp);
		Assert.Null(player.GetEvolutionItemFromInventory(101));
		Assert.Null(player.GetEvolutionItemFromInventory(102));
	}

	// job 16: the evolve screen refuses a unit below its max level before any coin or material is looked at
	[Fact]
	public void EvolveScreen_RefusesAUnitBelowMaxLevel()
	{
		GamePlayer player = LogIn();
		UnitSoloDisplay.unitdata = player.AddUnit(13);
		player.AddEvolutionItem(101, 2);
		uint coins = player.GetCoins();
		Script<UnitEvolve>(true).gameObject.SendMessage("Evolve");
		Assert.Equal(13u, UnitSoloDisplay.unitdata.unit_id);
		Assert.Equal(coins, player.GetCoins());
		Assert.Equal(2, player.GetEvolutionItemFromInventory(101).amount);
		Assert.StartsWith("General_Popup_Misc", Service.Get<PopupService>().GetTopestPopup().name);
	}

	// job 16 as the player runs it: the refusal's level-up button closes it and opens the level-up screen's unit list
	[Fact]
	public void EvolveScreen_RefusalsLevelUpButtonClosesItForTheLevelUpList()
	{
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 63;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
			p.AddUnit(13);
		});
		string run = GameRun.PlayAgain(500, GameRun.ToHub.Concat(new[] { "330:HUD/BottomHUD/Team", "360:UnitScene_Popup(Clone)/Menu/Evolve", "400:AllBots/List/0", "440:Evolve/EvolveButton", "460:General_Popup_Misc(Clone)/Button2" }).ToArray());
		Assert.Contains("Title: \"BM_UEL_TITLE\"", run);
		Assert.DoesNotContain("General_Popup_Misc", run.Substring(run.IndexOf("[Host] scene")));
	}

	// job 16 from the unit screen's Evolve (the layer comes with its clip): the unit's materials (none of the Red
	// Crystal, 1 of the 2 Red Shards) and its gold; Evolve with a shard short is refused with nothing spent; a tap on
	// the shard opens where it drops; with every material the cutscene's clips (their events) play to the evolved
	// unit, and a tap goes back
	[Fact]
	public void EvolveScreen_MaterialsAndWhereToGetThem()
	{
		GamePlayer player = LogIn();
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
		Unit unit = player.AddUnit(13);
		player.AddUnitExp(unit, 10000000);
		player.AddEvolutionItem(101, 1);
		player.AddCoins(20000);
		Service.Get<PopupService>().ShowUnitSelect();
		EngineHost.RunFrames(5);
		Click("UnitScene_Popup(Clone)/Menu/Bots");
		// what PanelControl.EvolveDisplay tells the list (its first step needs the quest scene's squad frame)
		PanelControl.ACTIVATE_SCREEN.InvokeEvent(1);
		UnitDynamicListHandler all = Host.GameHost.Find("AllBots/List").GetComponent<UnitDynamicListHandler>();
		Click("AllBots/List/" + all.ObjectList.IndexOf(unit));
		Assert.Same(unit, UnitSoloDisplay.unitdata);
		Assert.Equal("0 / 1", Label("Evolve/Materials/0/Count"));
		Assert.Equal("1 / 2", Label("Evolve/Materials/1/Count"));
		Assert.Equal("10000", Label("Evolve/Cost"));
		uint coins = player.GetCoins();
		Click("Evolve/EvolveButton");
		Assert.Equal(13u, unit.unit_id);
		Assert.Equal(coins, player.GetCoins());
		Assert.Equal(1, player.GetEvolutionItemFromInventory(101).amount);
		Assert.StartsWith("Error_Popup", Service.Get<PopupService>().GetTopestPopup().name);
		Click("Error_Popup(Clone)/Button");
		Click("Evolve/Materials/1");
		Assert.StartsWith("EvoMatWhere_Popup", Service.Get<PopupService>().GetTopestPopup().name);
		Assert.Equal("1 / 2", Label("Evolve/Materials/1/Count"));
		Assert.Equal("1", Label("EvoMatWhere_Popup(Clone)/Material/Count"));
		Assert.Equal("Red Shard", Label("EvoMatWhere_Popup(Clone)/Material/Name"));
		Click("EvoMatWhere_Popup(Clone)/Cancel");
		player.AddEvolutionItem(101, 1);
		player.AddEvolutionItem(102, 1);
		Click("Evolve/EvolveButton", 20);
		Assert.Equal(coins - 10000, player.GetCoins());
		Assert.Equal(13u, unit.unit_id);
		RunUntil(() => unit.unit_id == 14, 300);
		Assert.Null(player.GetEvolutionItemFromInventory(101));
		EngineHost.RunFrames(30);
		Assert.Equal("1/30", Label("EvolveAnimation/Info/Level"));
		Click("EvolveAnimation");
		Assert.Null(Host.GameHost.Find("EvolveAnimation"));
		Assert.NotNull(Host.GameHost.Find("AllBots/List"));
	}

	// job 17: each sold unit pays level × 50 × its rarity tier; the units leave the box and the selection empties
	[Fact]
	public void Selling_PaysLevelTimes50TimesTier_AndRemovesTheUnits()
	{
		GamePlayer player = LogIn();
		Unit a = player.AddUnit(13);
		player.AddUnitExp(a, 180);
		Unit b = player.AddUnit(68);
		Unit c = player.AddUnit(14);
		foreach (Unit u in new[] { a, b, c })
		{
			UnitSelectedList.AddUnitToList(u);
		}
		UnitSellList sell = Script<UnitSellList>();
		sell.ComputeSale();
		Assert.Equal(3u * 50 * 1 + 1 * 50 * 3 + 1 * 50 * 2, sell.SalePrice);
		uint coins = player.GetCoins();
		sell.SellUnitsInList();
		Assert.Equal(coins + 400, player.GetCoins());
		Assert.Null(player.GetUnit(a.ID));
		Assert.Null(player.GetUnit(b.ID));
		Assert.Null(player.GetUnit(c.ID));
		Assert.Empty(UnitSelectedList.selectedList);
	}

	// job 18: a team may cost up to the player level's cap (35 at level 1, as a new player starts) and no more; a
	// team with units but no leader is refused, an all-empty team is allowed, and a saved team marks its units as in
	// a squad; the next level raises the cap
	[Fact]
	public void Squads_CostCapAndLeaderRules()
	{
		GamePlayer player = LogIn();
		Assert.Equal(35, player.getMetaPlayerLevel(player.level).team_capacity_cap);
		Assert.Equal(35, player.team_capacity_cap);
		Unit cheap = player.AddUnit(13), mid = player.AddUnit(14), dear = player.AddUnit(68), dear2 = player.AddUnit(81);
		MethodInfo validity = typeof(SquadEditControl).GetMethod("ValidityCheck", BindingFlags.NonPublic | BindingFlags.Instance);
		SquadEditControl edit = Script<SquadEditControl>();
		Assert.True((bool)validity.Invoke(edit, new object[] { new List<Unit> { dear, dear2, mid } }));
		Assert.False((bool)validity.Invoke(edit, new object[] { new List<Unit> { dear, dear2, mid, cheap } }));

		MethodInfo save = typeof(SquadEditHandler).GetMethod("CheckAndSaveData", BindingFlags.NonPublic | BindingFlags.Instance);
		SquadEditHandler squads = Script<SquadEditHandler>();
		player.formations[1] = new List<int> { 0, (int)cheap.ID, 0, 0, 0 };
		Assert.False((bool)save.Invoke(squads, null));
		Assert.False(cheap.isInSquad);
		Assert.StartsWith("Error_Popup", Service.Get<PopupService>().GetTopestPopup().name);

		player.ChangeFormation(1, new List<int> { (int)cheap.ID, (int)mid.ID, 0, 0, 0 });
		player.formations[2] = new List<int> { 0, 0, 0, 0, 0 };
		Assert.True((bool)save.Invoke(squads, null));
		Assert.True(cheap.isInSquad && mid.isInSquad);
		Assert.False(dear.isInSquad);
		Assert.Equal(5 + 8, player.GetFormationCost(1));

		player.AddEXP(player.max_exp);
		Assert.Equal(37, player.team_capacity_cap);
	}

	// job 18 as the player runs it: Team, Squad; slot 1 of team 1 taps open the picker and gets the Shade Lord (the
	// list: remove, then the squad, then by cost); Edit picks five units (38 > 35, refused), drops the newest and the
	// Shade Lord and confirms; Close saves the teams, which the next start reads
	[Fact]
	public void EditSquad_FromTheHub()
	{
		int starter = 0, cheap = 0, dear = 0, mid = 0;
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 63;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
			starter = p.formations[0][0];
			cheap = (int)p.AddUnit(13).ID;
			dear = (int)p.AddUnit(68).ID;
			mid = (int)p.AddUnit(14).ID;
			p.AddUnit(24);
		});
		string[] squad = GameRun.ToHub.Concat(new[] { "330:HUD/BottomHUD/Team", "360:UnitScene_Popup(Clone)/Menu/Squad" }).ToArray();
		string run = GameRun.PlayAgain(520, squad.Concat(new[] { "400:Squads/0/1", "430:EditSquadSelectionPopup(Clone)/List/2", "460:Top/Close" }).ToArray());
		Assert.DoesNotContain("no such active object", run);
		Assert.Equal(new List<int> { starter, dear, 0, 0, 0 }, GameUtility.GetGamePlayer().formations[0]);
		// the Edit page's list, newest first: 24 (cost 8), 14 (8), 68 (12), 13 (5), the starter (5)
		run = GameRun.PlayAgain(600, squad.Concat(new[] { "400:Screen1/Edit", "420:Screen2/List/0", "425:Screen2/List/1", "430:Screen2/List/2", "435:Screen2/List/3", "440:Screen2/List/4", "450:Screen2/Confirm", "470:Error_Popup(Clone)/Button", "490:Screen2/List/0", "495:Screen2/List/2", "510:Screen2/Confirm", "540:Top/Close" }).ToArray());
		Assert.DoesNotContain("no such active object", run);
		Assert.DoesNotContain("SquadEdit2.0_Popup(Clone)", run);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.False(player.GetUnit((uint)dear).isInSquad);
		Assert.True(player.GetUnit((uint)mid).isInSquad);
		GameRun.PlayAgain(160);
		Assert.Equal(new List<int> { mid, cheap, starter, 0, 0 }, GameUtility.GetGamePlayer().formations[0]);
	}

	// jobs 15, 17, 18 past 16 units: a unit list makes 16 rows and hands them on to later units as it scrolls; a drag
	// up the squad edit's list (newest first) brings its last unit, the starter, into a row, drawn as that unit (its
	// level shown, no add button), and its tap picks it: with the 17th, the team the Confirm saves
	[Fact]
	public void UnitListDraggedUpReachesItsLastUnitAndPicksIt()
	{
		int starter = 0, seventeenth = 0;
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 63;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
			starter = p.formations[0][0];
			seventeenth = (int)p.AddUnit(901).ID;
			for (int i = 0; i < 16; i++)
			{
				p.AddUnit(901);
			}
		});
		string run = GameRun.PlayAgain(500, GameRun.ToHub.Concat(new[] { "330:HUD/BottomHUD/Team", "360:UnitScene_Popup(Clone)/Menu/Squad", "400:Screen1/Edit", "--drag 420:Screen2/List/4:0,300", "460:Screen2/List/1", "465:Screen2/List/0", "480:Screen2/Confirm" }).ToArray());
		Assert.DoesNotContain("[Exception]", run);
		// the edit page, which Confirm has left for the squads' page
		Transform last = Host.GameHost.Find("SquadEdit2.0_Popup(Clone)").transform.Find("Screen2/List/1");
		Assert.Equal((uint)starter, last.GetComponent<UnitScrollListItem>().UnitData.ID);
		Assert.True(last.Find("m_sortlabel").GetComponent<UILabel>().enabled);
		Assert.Equal(new List<int> { starter, seventeenth, 0, 0, 0 }, GameUtility.GetGamePlayer().formations[0]);
	}

	// job 19: research levels come from the server stand-in; a level-up spends the talent's point and gold cost
	// (1, 1, 2, 2, 3 points; 100, 200, 400, 800, 1600 gold) and the server agrees; with too few points nothing is
	// spent and the refill offer opens
	[Fact]
	public void Research_UpgradeSpendsPointsAndGold_TooFewPointsChangesNothing()
	{
		GamePlayer player = LogIn();
		player.RetrieveTalentLevel();
		RunUntil(() => player.GetTalents().ContainsKey(1));
		Assert.Equal(10, player.GetResearchPoint());
		Assert.Equal(0, player.GetTalentLevel(1));
		player.AddCoins(10000);
		TalentManager talents = Script<TalentManager>();
		talents.InitTalentManager();
		List<int> points = talents.GetTalentData(1).PointCost, gold = talents.GetTalentData(1).GoldCost;
		// talent 1 to its top level 5 (9 points), then talent 2 to level 1 (the last point)
		foreach (int talent in new[] { 1, 1, 1, 1, 1, 2 })
		{
			int level = player.GetTalentLevel(talent);
			uint coins = player.GetCoins();
			player.LevelUpTalent(talent, gold[level], points[level]);
			Assert.Equal(coins - (uint)gold[level], player.GetCoins());
			Assert.Equal(level + 1, player.GetTalentLevel(talent));
		}
		Assert.Equal(0, player.GetResearchPoint());

		uint before = player.GetCoins();
		player.LevelUpTalent(2, gold[1], points[1]);
		Assert.Equal(1, player.GetTalentLevel(2));
		Assert.Equal(0, player.GetResearchPoint());
		Assert.Equal(before, player.GetCoins());
		Assert.StartsWith("ShopConfirmationPopup", Service.Get<PopupService>().GetTopestPopup().name);

		// the server's own count: the local pool refilled, then the server's answer puts it back
		player.AddResearchPoint(9);
		player.RetrieveTalentLevel();
		RunUntil(() => player.GetResearchPoint() == 0, 600);
		Assert.Equal(5, player.GetTalentLevel(1));
		Assert.Equal(1, player.GetTalentLevel(2));
	}

	// job 19: the unit screen's Research: a talent's detail with its gold and point price and its boost (5 % a level);
	// Level up spends them and the server stand-in keeps the new level
	[Fact]
	public void Research_TalentDetailAndLevelUp()
	{
		GamePlayer player = LogIn();
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA_COMPLETE;
		player.AddCoins(1000);
		Service.Get<PopupService>().ShowUnitSelect();
		EngineHost.RunFrames(5);
		Click("UnitScene_Popup(Clone)/Menu/Research");
		RunUntil(() => player.GetTalents().ContainsKey(1));
		EngineHost.RunFrames(5);
		Assert.Equal("10/10", Label("Research/Points"));
		Click("Research/Talent1");
		Assert.Equal("100", Label("Research/Detail/Price"));
		Assert.Equal("0/1", Label("Research/Detail/From"));
		Assert.Equal("5%", Label("Research/m_talentStatIncTo"));
		uint coins = player.GetCoins();
		Click("Research/Detail/LevelUp", 60);
		Assert.Equal(coins - 100, player.GetCoins());
		Assert.Equal(1, player.GetTalentLevel(1));
		Assert.Equal("9/10", Label("Research/Points"));
	}
}
