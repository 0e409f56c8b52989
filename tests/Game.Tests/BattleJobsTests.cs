/*
 * The battle jobs (8, 10, 11, 13 from the quest map, 12 from an event, through the game's start, as the player plays
 * them) and the rules they rest on: matches and combos, the element multiplier and damage, one status effect and one
 * skill of each family, the leaders' skills, the boss wave, loot rolls, the BattleData save and resume, star grading.
 * For the rule tests the battle is entered as the pre-battle step leaves it: the meta tables the server sends, a player
 * whose battle for the quest is built (GamePlayer.GetBattleForQuest), then PuzzleScene. Swipes and touches are the
 * mouse presses the player makes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvbeDor;
using UnityEngine;
using Xunit;

public class BattleJobsTests
{
	const uint Quest = 24000201;

	static GamePlayer NewPlayer(uint qid, uint ally = 22)
	{
		EngineHost.Reset();
		EngineHost.assetsFile = Path.Combine(GameRun.Root, "data", "assets.txt");
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));
		UnityEngine.Random.seed = 1;
		Application.LoadLevel("InitScene");
		EngineHost.Frame();
		BH6Service.Init();
		GameObject loader = new GameObject("Loader");
		UnityEngine.Object.DontDestroyOnLoad(loader);
		GameLoader.Instance.Configure(loader.AddComponent<BasicGameLoader>());
		Dictionary<string, object> tables = new Dictionary<string, object>();
		foreach (string file in Directory.GetFiles(Path.Combine(GameRun.Root, "data", "meta"), "*.json"))
		{
			Dictionary<string, object> rows = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
			foreach (KeyValuePair<string, object> row in rows)
			{
				((Dictionary<string, object>)row.Value)["_id"] = long.Parse(row.Key);
			}
			tables[Path.GetFileNameWithoutExtension(file)] = new Dictionary<string, object> { { "data", rows }, { "key", "1" } };
		}
		GameLoader.Instance.MetaDataManager.FromDict(new DictionaryExtended(tables));
		GamePlayer player = new GamePlayer();
		player.tutorialStep = 10;
		QuestStatus.isEvent = false;
		QuestStatus.m_currenthID = 1;
		// the helper picked before the battle: its leader fights in the sixth slot
		QuestStatus.m_currentaID = new SocialPlayer("npc-aria", "npc-aria", 1, new Unit(ally), 0, null);
		Service.Get<GameStateManager>().GamePlayer = player;
		if (qid != 0)
		{
			player.GetBattleForQuest(qid);
		}
		return player;
	}

	static PuzzleMain EnterBattle(uint qid, uint ally = 22)
	{
		NewPlayer(qid, ally);
		Application.LoadLevel("PuzzleScene");
		EngineHost.Frame();
		return (PuzzleMain)UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain));
	}

	// the move the game's own hint finds (the best one; it is what the hint shows the player)
	static PuzzleHint.AttackTypeAndPower FindMove(PuzzleMain puzzle)
	{
		PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
		hint.FindPotentialMatchGroups();
		System.Collections.IList moves = (System.Collections.IList)typeof(PuzzleHint).GetField("m_matches", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hint);
		return moves.Count > 0 ? (PuzzleHint.AttackTypeAndPower)moves[0] : null;
	}

	// plays: each time the board waits for a move, a press on a gem and a release on the neighbour to swap it with;
	// until done. A later wave's first move waits out the wave's start (its board takes moves 1.25 s before the
	// wave's first turn begins, and that turn's start takes them again, in the middle of a move)
	static int Play(PuzzleMain puzzle, Func<bool> done, int maxFrames)
	{
		int swipes = 0;
		int release = -1;
		int wave = 1;
		int waiting = 0;
		Vector3 to = Vector3.zero;
		for (int f = 0; f < maxFrames && !done(); f++)
		{
			waiting = puzzle && puzzle.updateFunctionList.Any((d) => d.Method.Name == "UpdatePuzzleWaitForMove") ? waiting + 1 : 0;
			if (f == release)
			{
				Input.mousePosition = to;
				Input.SetButton("Fire1", false);
			}
			else if (f > release && waiting > 0 && (puzzle.waveManager.CurrentWaveId == wave || waiting > 45))
			{
				wave = puzzle.waveManager.CurrentWaveId;
				PuzzleHint.AttackTypeAndPower move = FindMove(puzzle);
				if (move != null)
				{
					Input.mousePosition = puzzle.gemCamera.WorldToScreenPoint(move.first.transform.position);
					to = puzzle.gemCamera.WorldToScreenPoint(move.second.transform.position);
					Input.SetButton("Fire1", true);
					release = f + 2;
					swipes++;
				}
			}
			EngineHost.Frame();
		}
		return swipes;
	}

	[Fact]
	public void Defeat_RetryPopupThenGiveUpLeavesForTheQuestMap()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		GamePlayer player = GameUtility.GetGamePlayer();
		EngineHost.RunFrames(60);
		// monsters far stronger than the squad: their first hit ends it
		foreach (EnemyController e in puzzle.waveManager.CurrentWave)
		{
			e._baseAP = 1000000;
			e._HP = e._baseHP = 1000000;
			e.TurnsBeforeAttack = 1;
		}
		GameObject retry = GameObject.Find("RetryPopup");
		Assert.Null(retry);

		Play(puzzle, () => puzzle._retryPopup.activeSelf, 3000);
		EngineHost.RunFrames(60);

		Assert.True(puzzle._retryPopup.activeSelf);
		Assert.True(puzzle.player.GetCurrentHP() <= 0);
		Assert.Equal("RETRY_DIALOG_HEADER", puzzle._retryPopup.transform.Find("Anchor Top/Title/Label").GetComponent<UILabel>().text);
		Assert.True(player.battleData.finished);
		Assert.False(player.battleData.victory);

		// with coins earned, giving up first shows what would be lost; its Quit leaves the battle
		player.battleData.coins_gained = 50;
		string thrown = null;
		Application.RegisterLogCallback((text, trace, type) => thrown = type == LogType.Exception ? text : thrown);
		EngineHost.Send("RetryPopup/Anchor Bottom/Buttons/No", "OnClick");
		EngineHost.Frame();
		Assert.Null(thrown);
		Assert.True(puzzle._lossAversionPopup.activeSelf);
		Assert.Equal("50", Host.GameHost.Find("LossAversionPopup/Gold/Count").GetComponent<UILabel>().text);
		EngineHost.Send("LossAversionPopup/Quit", "OnClick");
		EngineHost.RunFrames(120);
		Assert.NotEqual("PuzzleScene", Application.loadedLevelName);
	}

	// the cells named by rows of letters, top row first (R red, G green, B blue), the rest filled so that
	// they line up nothing
	static GameObject[,] Board(params string[] rows)
	{
		Tile.TileType[] filler = { Tile.TileType.kYellow, Tile.TileType.kPurple, Tile.TileType.kHealing };
		GameObject[,] cells = new GameObject[6, 5];
		for (int x = 0; x < 6; x++)
		{
			for (int y = 0; y < 5; y++)
			{
				char c = rows[4 - y][x];
				Tile.TileType type = c == 'R' ? Tile.TileType.kRed : c == 'G' ? Tile.TileType.kGreen : c == 'B' ? Tile.TileType.kBlue : filler[(x + y) % 3];
				cells[x, y] = GemFactory.instance.InstantiateNewGem(Vector3.zero, x, y, type).gameObject;
			}
		}
		return cells;
	}

	static List<PuzzleMain.MatchClass> FindMatch(PuzzleMain puzzle, GameObject[,] cells)
	{
		return (List<PuzzleMain.MatchClass>)typeof(PuzzleMain).GetMethod("FindMatch", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(puzzle, new object[] { cells });
	}

	[Fact]
	public void Matches_RunsOfThreeGroupAndTouchingRunsMerge()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);

		List<PuzzleMain.MatchClass> none = FindMatch(puzzle, Board("......", "......", "......", "......", "RRGRR."));
		List<PuzzleMain.MatchClass> row = FindMatch(puzzle, Board("......", "......", "......", "......", "RRR..."));
		List<PuzzleMain.MatchClass> four = FindMatch(puzzle, Board("......", "R.....", "R.....", "R.....", "R....."));
		List<PuzzleMain.MatchClass> ell = FindMatch(puzzle, Board("......", "......", "R.....", "R.....", "RRR..."));
		List<PuzzleMain.MatchClass> two = FindMatch(puzzle, Board("...BBB", "......", "......", "......", "RRR..."));

		Assert.Empty(none);
		Assert.Equal(new[] { 3 }, row.Select((m) => m.tileList.Count));
		Assert.Equal(3, row[0].width);
		Assert.Equal(new[] { 4 }, four.Select((m) => m.tileList.Count));
		Assert.Equal(new[] { 5 }, ell.Select((m) => m.tileList.Count));
		Assert.Equal(3, ell[0].width);
		Assert.Equal(3, ell[0].height);
		Assert.Equal(new[] { 3, 3 }, two.Select((m) => m.tileList.Count));
	}

	[Fact]
	public void Combos_EachColourOfThreeOrMoreInOneMatchCountsOnce()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		BattleManager battle = puzzle.battleManager;
		battle.ResetForNextTurn();
		GameObject[,] cells = Board("......", "......", "......", "BBB...", "RRRRGG");
		List<GameObject> red = Enumerable.Range(0, 4).Select((x) => cells[x, 0]).ToList();
		List<GameObject> blue = Enumerable.Range(0, 3).Select((x) => cells[x, 1]).ToList();
		List<GameObject> green = new List<GameObject> { cells[4, 0], cells[5, 0] };

		battle.RegisterMatch(red.Concat(blue).Concat(green).ToList());
		Assert.Equal(2, battle._currentBonusCount);
		// the same colour split over two matches of two is no combo
		battle.RegisterMatch(red.Take(2).ToList());
		battle.RegisterMatch(red.Skip(2).ToList());
		Assert.Equal(2, battle._currentBonusCount);
		// two combos at the scene's 0.1 a combo
		Assert.Equal(1.1f, battle.GetComboMultiplier(), 3);

		battle.ResetForNextTurn();
		Assert.Equal(0, battle._currentBonusCount);
	}

	// a stripe swapped with a bomb bursts the three rows about the bomb, then its three columns; each band goes only
	// once its own bursts are over, though other gems were still bursting as it began
	[Fact]
	public void StripeAndBomb_ABandGoesOnceItsOwnBurstsAreOver()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		// eight gems of rows 3 and 4, in neither band, start bursting (0.6 s)
		foreach (GameObject gem in Enumerable.Range(2, 4).SelectMany((x) => new[] { puzzle.gemArray[x, 3], puzzle.gemArray[x, 4] }))
		{
			puzzle.StartCoroutine((System.Collections.IEnumerator)typeof(PuzzleMain).GetMethod("AddToAttackingBotSpecial", hidden).Invoke(puzzle, new object[] { gem, 0f, false, false, false, null }));
		}
		// the bomb at (0,0): rows 0 and 1 burst, the farthest gem (5,0) 0.375 s after the bomb's column, until 0.975 s
		GameObject farthest = puzzle.gemArray[5, 0];
		puzzle.StartCoroutine((System.Collections.IEnumerator)typeof(PuzzleMain).GetMethod("DoAnimForStripeAndBomb", hidden).Invoke(puzzle, new object[] { puzzle.gemArray[0, 0].GetComponent<Tile>(), puzzle.gemArray[1, 0].GetComponent<Tile>() }));
		EngineHost.RunFrames(30);
		Assert.True(farthest);
		EngineHost.RunFrames(30);
		Assert.False(farthest);
	}

	[Fact]
	public void Damage_ElementMultiplierAndMinimumOne()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		BattleManager battle = puzzle.battleManager;
		Assert.Equal(2f, battle.GetAttackElementMultiplier(Tile.TileType.kRed, Tile.TileType.kGreen));
		Assert.Equal(0.5f, battle.GetAttackElementMultiplier(Tile.TileType.kRed, Tile.TileType.kBlue));
		Assert.Equal(2f, battle.GetAttackElementMultiplier(Tile.TileType.kBlue, Tile.TileType.kRed));
		Assert.Equal(2f, battle.GetAttackElementMultiplier(Tile.TileType.kYellow, Tile.TileType.kPurple));
		Assert.Equal(1f, battle.GetAttackElementMultiplier(Tile.TileType.kRed, Tile.TileType.kRed));

		EnemyController enemy = puzzle.waveManager.CurrentWave[0];
		enemy.Type = Tile.TileType.kGreen;
		enemy._HP = 1000;
		enemy.ReceiveDamage(new Damage(100, false, Tile.TileType.kRed));
		Assert.Equal(800, enemy._HP);
		enemy.ReceiveDamage(new Damage(101, false, Tile.TileType.kBlue));
		Assert.Equal(750, enemy._HP);
		enemy.ReceiveDamage(new Damage(0, false, Tile.TileType.kGreen));
		Assert.Equal(749, enemy._HP);
	}

	// the quest's Cinder Slime has its mob row's special skill, a red shield of three charges: its turn come (a
	// heal-only match leaves it standing), it raises the shield in place of its attack, the enemy skill popup naming
	// it; then a red hit does 1 and uses a charge, the last charge the shield
	[Fact]
	public void SkillEnemyShield_RaisedOnItsTurnTakesRedHitsAsOne()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		EnemyController slime = puzzle.waveManager.CurrentWave.First((e) => e.GetComponent<SkillEnemyShield>());
		puzzle.waveManager.CurrentWave.ForEach((e) => { e._HP = e._baseHP = 100000; e._baseAP = 1; });
		UILabel text = puzzle._enemySkillPopup.transform.Find("Label").GetComponent<UILabel>();

		Play(puzzle, () => puzzle._enemySkillPopup.activeSelf, 1500);
		Assert.Equal("ESN_2", text.text);
		EngineHost.RunFrames(60);
		StatusEffectShield shield = slime.GetComponent<StatusEffectShield>();
		Assert.Equal(3, shield.CurrentShieldLeft);
		Assert.Equal("3", slime.GetComponentInChildren<StatusEffectsIconTray>().GetComponentInChildren<UILabel>().text);

		slime.Type = Tile.TileType.kBlue;
		slime._HP = 1000;
		slime.ReceiveDamage(new Damage(100, false, Tile.TileType.kBlue));
		Assert.Equal(900, slime._HP);
		for (int hit = 1; hit <= 3; hit++)
		{
			slime.ReceiveDamage(new Damage(100, false, Tile.TileType.kRed));
			Assert.Equal(900 - hit, slime._HP);
			EngineHost.Frame();
		}
		Assert.Null(slime.GetComponent<StatusEffectShield>());
		slime.ReceiveDamage(new Damage(100, false, Tile.TileType.kRed));
		Assert.Equal(897 - 50, slime._HP);
	}

	// a damage number rises and fades out in its last 0.2 s: nearly transparent when it goes
	[Fact]
	public void Damage_NumberFadesOutAsItsRiseEnds()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		puzzle.waveManager.CurrentWave[0].ReceiveDamage(new Damage(100, false, Tile.TileType.kRed));
		EngineHost.RunFrames(5);
		UILabel number = UnityEngine.Object.FindObjectOfType<BattleDamage>().GetComponent<UILabel>();
		float alpha = number.alpha;
		for (int f = 0; f < 90 && number != null; f++)
		{
			alpha = number.alpha;
			EngineHost.Frame();
		}
		Assert.True(number == null);
		Assert.InRange(alpha, 0f, 0.5f);
	}

	static MMasterLoot RollForLoot(WaveManager waves, List<MMasterLoot> table)
	{
		return (MMasterLoot)typeof(WaveManager).GetMethod("RollForLoot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(waves, new object[] { table, null, false });
	}

	[Fact]
	public void Loot_RollIsWeightedByMobChanceAndRepeatsWithTheSeed()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(5);
		MMasterLoot coins = new MMasterLoot { li = 1, rt = 1, mc = 3 };
		MMasterLoot part = new MMasterLoot { li = 2, rt = 2, mc = 1 };
		MMasterLoot never = new MMasterLoot { li = 3, rt = 3, mc = 0, bc = 50 };
		List<MMasterLoot> table = new List<MMasterLoot> { coins, part, never };

		UnityEngine.Random.seed = 7;
		List<MMasterLoot> first = Enumerable.Range(0, 400).Select((i) => RollForLoot(puzzle.waveManager, table)).ToList();
		UnityEngine.Random.seed = 7;
		List<MMasterLoot> again = Enumerable.Range(0, 400).Select((i) => RollForLoot(puzzle.waveManager, table)).ToList();

		Assert.Equal(first, again);
		Assert.DoesNotContain(never, first);
		Assert.InRange(first.Count((l) => l == coins), 260, 340);
		Assert.Null(RollForLoot(puzzle.waveManager, new List<MMasterLoot> { never }));
	}

	[Fact]
	public void Resume_BattleDataRoundTripRebuildsTheWaveStartBoard()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		GamePlayer player = GameUtility.GetGamePlayer();
		EngineHost.RunFrames(60);
		BattleData saved = player.battleData;
		Assert.Equal(30, saved.boardStateAtStartofWave.Count);

		// the save as GamePlayer writes it and reads it back
		string json = JsonFx.Json.JsonWriter.Serialize(saved.ToDict());
		BattleData back = new BattleData(JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(json));
		Assert.Equal(saved.qid, back.qid);
		Assert.Equal(saved.curr_wave, back.curr_wave);
		Assert.Equal(saved.waveList.Select((w) => string.Join(",", w.mobUnits.Select((m) => m.unit_id))), back.waveList.Select((w) => string.Join(",", w.mobUnits.Select((m) => m.unit_id))));
		Assert.Equal(saved.boardStateAtStartofWave.Select((c) => c.x + ":" + c.y + ":" + c.type), back.boardStateAtStartofWave.Select((c) => c.x + ":" + c.y + ":" + c.type));
		Assert.Equal(saved.cardEnergy, back.cardEnergy);
		Assert.False(back.finished);

		// the start's resume branch: the quest battle goes on from the start of its wave
		int wave = puzzle.waveManager.CurrentWaveId;
		player.battleData = back;
		back.resumingQuestBattle = true;
		Application.LoadLevel("PuzzleScene");
		EngineHost.RunFrames(60);
		PuzzleMain resumed = (PuzzleMain)UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain));
		Assert.NotSame(puzzle, resumed);
		Assert.Equal(wave, resumed.waveManager.CurrentWaveId);
		Assert.Equal(back.boardStateAtStartofWave.Select((c) => c.type), back.boardStateAtStartofWave.Select((c) => (int)resumed.gemArray[c.x, c.y].GetComponent<Tile>().Type));
	}

	[Fact]
	public void Stars_GoalsGradeOnTheBattleCountsAndEarnedStarsStay()
	{
		EnterBattle(Quest);
		EngineHost.RunFrames(5);
		GamePlayer player = GameUtility.GetGamePlayer();
		BattleAchievementTracker.Instance.GemBurstRed = 12;
		BattleAchievementTracker.Instance.ComboCount = 2;

		StarGrading grade = new StarGrading(player.battleData.GetLevelStats());
		grade.InitData(Quest, BattleData.STAR_OBJECTIVE.BURST_RED_GEMS, 10, BattleData.STAR_OBJECTIVE.BURST_COMBO, 3);
		Assert.True(grade.STAR_TWO);
		Assert.False(grade.STAR_THREE);
		Assert.Equal(new[] { 10, 2 }, grade.m_starProgress);

		grade = new StarGrading(player.battleData.GetLevelStats());
		grade.InitData(Quest, BattleData.STAR_OBJECTIVE.WIN_WITHIN_MOVES, 5, BattleData.STAR_OBJECTIVE.DO_NOT_USE_UNIT_SKILLS, 0);
		Assert.True(grade.STAR_TWO);

		// a star earned before stays earned
		player.node_rewards[Quest] = new Rewards(Quest, true, false, true);
		grade = new StarGrading(player.battleData.GetLevelStats());
		grade.InitData(Quest, BattleData.STAR_OBJECTIVE.BURST_RED_GEMS, 100, BattleData.STAR_OBJECTIVE.BURST_COMBO, 3);
		Assert.False(grade.STAR_TWO);
		Assert.True(grade.STAR_THREE);
	}

	static MSkillSubGroup SubSkill(int turns, int affect = (int)SkillManager.TargetEffectType.enumTargetEffectTypeAllElements, int others = 0, int hp = 0)
	{
		MSkillSubGroup sub = new MSkillSubGroup();
		sub.FromDict(new DictionaryExtended(new Dictionary<string, object> { { "_id", 1 }, { "tr", turns }, { "afi", affect }, { "ot", others }, { "hp", hp }, { "skc", 100 }, { "sci", "" } }));
		return sub;
	}

	// the card whose skill lays the effect
	static SkillBase Caster(PuzzleMain puzzle)
	{
		PlayerCard card = puzzle.battleManager.PlayerCardsList[0];
		return card.GetComponent<SkillBase>() ?? puzzle.GetComponent<SkillManager>().AttachSkillToCaster(1, card.gameObject, false);
	}

	// the helper's unit 25 has the meta's damage over time (160 percent of its attack over three turns) as its
	// card's skill: charged by three turns, tapped on its card and confirmed, it lays the effect on every enemy of
	// the wave, and each turn's count takes a third
	[Fact]
	public void SkillTappedOnItsCard_DamageOverTimeSplitsTheCardsAttackOverItsTurns()
	{
		PuzzleMain puzzle = EnterBattle(Quest, 25);
		EngineHost.RunFrames(60);
		List<EnemyController> enemies = puzzle.waveManager.CurrentWave;
		PlayerCard card = puzzle.battleManager.PlayerCardsList.First((c) => c.unit.unit_id == 25);
		enemies.ForEach((e) => { e._HP = e._baseHP = 100000; e.DisableTurns = true; e.Type = card.Type; });
		int tick = (int)(1.6f * card.GetActualAP()) / 3;
		Assert.True(tick > 1);
		for (int turn = 0; turn < 3; turn++)
		{
			puzzle.player.ChargeSkills();
		}
		while (!puzzle.CanPerformAction())
		{
			EngineHost.Frame();
		}

		Touch(Camera.main, card.gameObject, true);
		Touch(Camera.main, card.gameObject, false);
		Assert.Equal("SKILL_2", GameObject.Find("SkillConfirmPopup/ContentContainer/LabelSkillName").GetComponent<UILabel>().text);
		Assert.True(EngineHost.Send("SkillConfirmPopup/ContentContainer/ButtonUse", "OnClick"));
		EngineHost.RunFrames(100);
		Assert.All(enemies, (e) => Assert.NotNull(e.GetComponent<StatusEffectDOT>()));
		Assert.Equal(SkillBase.State.Charging, card.GetNonLeaderSkillBase().state);

		EnemyController enemy = enemies[0];
		for (int turn = 1; turn <= 3; turn++)
		{
			enemy.UpdateCounters();
			EngineHost.RunFrames(40);
			Assert.Equal(100000 - turn * tick, enemy._HP);
		}
		Assert.Null(enemy.GetComponent<StatusEffectDOT>());

		// the used skill gave the back key back to the battle: it opens the in-game menu, the skill still charging
		Assert.True(EngineHost.Send("ADUtilServiceManager", "OnAndroidBackClicked"));
		EngineHost.RunFrames(5);
		Assert.True(puzzle._inGameMenu.activeSelf);
		Assert.Equal(SkillBase.State.Charging, card.GetNonLeaderSkillBase().state);
	}

	// job 4: the skill tutorial (quest 24000404, TutorialNode4): its first step makes the first card's skill charge
	// with one energy and turns the skill popup's cancel off; one move charges the card; its tap and Use close the
	// last two steps (the cancel refused between them), and the cast ends the guide and puts both back
	[Fact]
	public void SkillTutorial_OneMoveChargesTheFirstCardAndItsCastPutsTheChargeBack()
	{
		PuzzleMain puzzle = EnterBattle(24000404);
		for (int f = 0; f < 600 && GameObject.Find("TutorialMessage") == null; f++)
		{
			EngineHost.Frame();
		}
		PlayerCard card = puzzle.battleManager.PlayerCardsList[0];
		SkillBase skill = card.GetNonLeaderSkillBase();
		SkillManager skills = puzzle.GetComponent<SkillManager>();
		List<EnemyController> enemies = puzzle.waveManager.CurrentWave;
		enemies.ForEach((e) => { e._HP = e._baseHP = 100000; e.DisableTurns = true; });
		Assert.Equal(TutorialNode.Node4, puzzle.Tutorial.currentNode);
		Assert.Equal("TUTORIAL_NODE4_STEP0", GameObject.Find("TutorialMessage").GetComponent<UILabel>().text);
		Assert.Equal(1, skill.energyToCharge);
		Assert.False(skills.isCancelEnabled);

		Assert.True(EngineHost.Send("TutorialTapToContinue", "OnClick"));
		EngineHost.RunFrames(30);
		Assert.Null(GameObject.Find("TutorialMessage"));
		PuzzleHint.AttackTypeAndPower move = FindMove(puzzle);
		Touch(puzzle.gemCamera, move.first.gameObject, true);
		Touch(puzzle.gemCamera, move.second.gameObject, false);
		EngineHost.RunFrames(300);
		Assert.Equal(SkillBase.State.FullyCharged, skill.state);
		Assert.Equal("TUTORIAL_NODE4_STEP2", GameObject.Find("TutorialMessage").GetComponent<UILabel>().text);

		Touch(Camera.main, card.gameObject, true);
		Touch(Camera.main, card.gameObject, false);
		Assert.Equal("TUTORIAL_NODE4_STEP3", GameObject.Find("TutorialMessage").GetComponent<UILabel>().text);
		Assert.True(EngineHost.Send("SkillConfirmPopup/ContentContainer/ButtonExit", "OnClick"));
		EngineHost.RunFrames(10);
		Assert.NotNull(GameObject.Find("SkillConfirmPopup"));
		Assert.True(EngineHost.Send("SkillConfirmPopup/ContentContainer/ButtonUse", "OnClick"));
		EngineHost.RunFrames(100);
		Assert.Equal(SkillBase.State.Charging, skill.state);
		Assert.True(puzzle.Tutorial.tutorialIsDone);
		Assert.Equal(card.unit.GetActiveSkillCooldownWithSkillLevel(), skill.energyToCharge);
		Assert.True(skill.energyToCharge > 1);
		Assert.True(skills.isCancelEnabled);
	}

	[Fact]
	public void StatusStun_HoldsTheEnemysCountdown()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		EnemyController stunned = puzzle.waveManager.CurrentWave[0];
		EnemyController free = puzzle.waveManager.CurrentWave[1];
		stunned.TurnsBeforeAttack = free.TurnsBeforeAttack = 5;

		Caster(puzzle).ApplyStatusEffectToEnemy(new SkillData(0, "StatusEffectStun", "", ""), SubSkill(2), stunned);
		EngineHost.Frame();
		stunned.UpdateCounters();
		free.UpdateCounters();

		Assert.True(stunned.DisableTurns);
		Assert.Equal(5, stunned.TurnsBeforeAttack);
		Assert.Equal(4, free.TurnsBeforeAttack);
	}

	[Fact]
	public void StatusConvertGems_TurnsEveryGemOfOneColourIntoAnother()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		int red = puzzle.gemArray.Cast<GameObject>().Count((g) => g.GetComponent<Tile>().Type == Tile.TileType.kRed);
		int blue = puzzle.gemArray.Cast<GameObject>().Count((g) => g.GetComponent<Tile>().Type == Tile.TileType.kBlue);
		Assert.True(red > 0);

		Caster(puzzle).ApplyStatusEffectToBoard(new SkillData(0, "StatusEffectConvertGems", "", ""), SubSkill(0, (int)SkillManager.TargetEffectType.enumTargetEffectTypeRed, (int)SkillManager.TargetEffectType.enumTargetEffectTypeBlue));
		EngineHost.RunFrames(60);

		Assert.Equal(0, puzzle.gemArray.Cast<GameObject>().Count((g) => g.GetComponent<Tile>().Type == Tile.TileType.kRed));
		Assert.Equal(red + blue, puzzle.gemArray.Cast<GameObject>().Count((g) => g.GetComponent<Tile>().Type == Tile.TileType.kBlue));
		Assert.Null(puzzle.GetComponent<StatusEffectConvertGems>());
	}

	[Fact]
	public void StatusPreventDeath_LeavesOneHPAboveTheThresholdOnly()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		PlayerController player = puzzle.player;
		EnemyController enemy = puzzle.waveManager.CurrentWave[0];

		Caster(puzzle).ApplyStatusEffectToPlayerController(new SkillData(0, "StatusEffectPreventDeath", "", ""), SubSkill(3, hp: 20));
		EngineHost.RunFrames(3);
		// its icon, with its turns, in the squad's tray on the board
		StatusEffectsIconTray tray = puzzle._boardSprite.GetComponentInChildren<StatusEffectsIconTray>();
		Assert.Equal("3", tray.GetComponentInChildren<UILabel>().text);
		player.DealDamage(1000000, enemy.gameObject);
		Assert.Equal(1, player.GetCurrentHP());
		// at 1 HP the player is below 20 percent: the next lethal hit goes through
		player.DealDamage(1000000, enemy.gameObject);
		Assert.True(player.GetCurrentHP() <= 0);
		// its turns run out: the icon goes
		for (int turn = 0; turn < 3; turn++)
		{
			player.GetComponent<StatusEffectPreventDeath>().UpdateCounters();
		}
		EngineHost.Frame();
		Assert.Null(tray.GetComponentInChildren<UILabel>());
	}

	// a squad HP boost that waits for the player's HP to fall below 30 percent, at full HP, never raises the HP:
	// when its turns run out it takes none away
	[Fact]
	public void StatusIncreaseStats_AnUnmetHPConditionLeavesThePlayersHPAsItWas()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		PlayerController player = puzzle.player;
		int max = player.GetMaxHP();
		int current = player.GetCurrentHP();
		MSkillSubGroup sub = new MSkillSubGroup();
		sub.FromDict(new DictionaryExtended(new Dictionary<string, object> { { "_id", 1 }, { "tr", 1 }, { "afi", (int)SkillManager.TargetEffectType.enumTargetEffectTypeAllElements }, { "hp", 10 }, { "awhl", 30 }, { "skc", 100 }, { "sci", "" } }));

		Caster(puzzle).ApplyStatusEffectToGroupMember(new SkillData(0, "StatusEffectIncreaseStats", "", ""), sub);
		EngineHost.Frame();
		List<StatusEffectIncreaseStats> boosts = puzzle.battleManager.PlayerCardsList.SelectMany((c) => c.GetComponents<StatusEffectIncreaseStats>()).Where((e) => e.skillSubGroup == sub).ToList();
		Assert.NotEmpty(boosts);
		for (int turn = 0; turn < 2; turn++)
		{
			boosts.ForEach((e) => e.UpdateCounters());
		}
		EngineHost.Frame();

		Assert.DoesNotContain(puzzle.battleManager.PlayerCardsList.SelectMany((c) => c.GetComponents<StatusEffectIncreaseStats>()), (e) => e.skillSubGroup == sub);
		Assert.Equal(max, player.GetMaxHP());
		Assert.Equal(current, player.GetCurrentHP());
	}

	// a card's skill of this kind, cast: it then waits for the player's touch
	static T CastSkill<T>(PuzzleMain puzzle) where T : SkillBase
	{
		T skill = puzzle.battleManager.PlayerCardsList[0].gameObject.AddComponent<T>();
		EngineHost.Frame();
		skill.StartSkill();
		EngineHost.Frame();
		return skill;
	}

	static void Touch(Camera camera, GameObject target, bool down)
	{
		Input.mousePosition = camera.WorldToScreenPoint(target.transform.position);
		Input.SetButton("Fire1", down);
		EngineHost.Frame();
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SkillRowOrColumn_BurstsTheLineOfTheTouchedGem(bool row)
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		GameObject touched = puzzle.gemArray[2, 3];
		List<GameObject> line = row ? Enumerable.Range(0, 6).Select((x) => puzzle.gemArray[x, 3]).ToList() : Enumerable.Range(0, 5).Select((y) => puzzle.gemArray[2, y]).ToList();
		List<GameObject> rest = puzzle.gemArray.Cast<GameObject>().Except(line).ToList();

		if (row)
		{
			CastSkill<SkillDestroyRow>(puzzle);
		}
		else
		{
			CastSkill<SkillDestroyColumn>(puzzle);
		}
		Touch(puzzle.gemCamera, touched, true);
		Touch(puzzle.gemCamera, touched, false);
		EngineHost.RunFrames(40);

		Assert.All(line, (g) => Assert.False(g));
		Assert.Contains(rest, (g) => g);
	}

	// the row-and-column skill: the touched gem's row and column both burst, and the skill charges again
	[Fact]
	public void SkillRowAndColumn_BurstsBothLinesOfTheTouchedGem()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		GameObject touched = puzzle.gemArray[2, 3];
		List<GameObject> lines = Enumerable.Range(0, 6).Select((x) => puzzle.gemArray[x, 3]).Concat(Enumerable.Range(0, 5).Select((y) => puzzle.gemArray[2, y])).ToList();
		List<GameObject> rest = puzzle.gemArray.Cast<GameObject>().Except(lines).ToList();

		SkillDestroyVerticalHorizontal skill = CastSkill<SkillDestroyVerticalHorizontal>(puzzle);
		Touch(puzzle.gemCamera, touched, true);
		Touch(puzzle.gemCamera, touched, false);
		EngineHost.RunFrames(40);

		Assert.All(lines, (g) => Assert.False(g));
		Assert.Contains(rest, (g) => g);
		Assert.Equal(SkillBase.State.Charging, skill.state);
	}

	[Fact]
	public void SkillConnected_BurstsTheTracedPathOfEightGems()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		List<GameObject> path = new List<GameObject>();
		for (int x = 0; x < 6; x++)
		{
			path.Add(puzzle.gemArray[x, 0]);
		}
		path.Add(puzzle.gemArray[5, 1]);
		path.Add(puzzle.gemArray[4, 1]);
		GameObject apart = puzzle.gemArray[0, 4];

		CastSkill<SkillDestroyConnected>(puzzle);
		Touch(puzzle.gemCamera, path[0], true);
		foreach (GameObject g in path.Skip(1).Take(6))
		{
			Touch(puzzle.gemCamera, g, true);
		}
		// seven traced: nothing bursts yet
		Assert.All(path, (g) => Assert.True(g));
		Touch(puzzle.gemCamera, path[7], true);
		Touch(puzzle.gemCamera, path[7], false);
		EngineHost.RunFrames(40);

		Assert.All(path, (g) => Assert.False(g));
	}

	[Fact]
	public void SkillDirectDamage_HitsTheTouchedEnemy()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		List<EnemyController> enemies = puzzle.waveManager.CurrentWave;
		enemies.ForEach((e) => { e._HP = e._baseHP = 100000; e.Type = Tile.TileType.kGreen; });

		SkillDirectDamage skill = CastSkill<SkillDirectDamage>(puzzle);
		Touch(puzzle.gemCamera, enemies[0].gameObject, true);
		Touch(puzzle.gemCamera, enemies[0].gameObject, false);
		// the card's shot flies for a quarter of a second
		EngineHost.RunFrames(10);

		// the one enemy under the touch takes the skill's 1000, a shot of the damage's default red: double on green
		Assert.Single(enemies, (e) => e._HP < 100000);
		Assert.Equal(100000 - 2000, enemies[0]._HP);
	}

	// the two leaders (the squad's in slot 0, the helper's in slot 5) cast their leader skills by themselves as the
	// battle starts, a second apart: each raises every card's attack by its 20 percent, and a turn's reset keeps it
	[Fact]
	public void SkillLeader_BothLeadersRaiseTheSquadsAttackFromTheStart()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(60);
		List<PlayerCard> cards = puzzle.battleManager.PlayerCardsList;
		Assert.All(cards, (c) => Assert.Equal(c._baseAP + Mathf.FloorToInt(c._baseAP * 0.4f), c.GetActualAP()));
		puzzle.player.UpdateCounters();
		Assert.All(cards, (c) => Assert.Equal(c._baseAP + Mathf.FloorToInt(c._baseAP * 0.4f), c.GetActualAP()));
	}

	// quest 1-2's last wave is its level's boss group (a Bramble Slime): the first wave beaten, the boss comes in
	// and the battle goes on
	[Fact]
	public void Waves_TheLastWaveHoldsTheLevelsBoss()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(902u, Assert.IsType<BossUnit>(Assert.Single(player.battleData.waveList.Last().mobUnits)).unit_id);
		EngineHost.RunFrames(60);
		puzzle.waveManager.CurrentWave.ForEach((e) => e._HP = 1);
		Play(puzzle, () => puzzle.waveManager.CurrentWaveId == puzzle.waveManager.TotalWaves && puzzle.CanPerformAction(), 3000);
		EnemyController boss = Assert.Single(puzzle.waveManager.CurrentWave);
		Assert.True(boss.isBoss);
		Assert.True(boss._HP > 0);
		Assert.False(player.battleData.victory);
	}

	// from the start: a player past the tutorial picks level 1-3 on the map, its helper, and the battle begins
	static PuzzleMain FromTheMap(Action<GamePlayer> shape = null, int gems = 0)
	{
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 63;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.GACHA;
			ParentZone zone = p.GetParentZone(2400);
			zone.reached_quest_id = zone.prev_reached_quest_id = zone.last_played_quest_id = 24000301;
			zone.reached_forked_nodes = "24000101,24000301;24000501,24000501;";
			shape?.Invoke(p);
		});
		if (gems > 0)
		{
			// what the server holds for the player (written while the server stand-in is stopped)
			GameRun.Offline = true;
			GameRun.PlayAgain(1);
			GameRun.Offline = false;
			string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "players", EvbeDorUtilities.getPlayerKey() + ".json");
			Newtonsoft.Json.Linq.JObject record = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
			record["gems_free"] = gems;
			File.WriteAllText(file, record.ToString());
		}
		GameRun.PlayAgain(700, GameRun.ToHub.Concat(new[] { "330:Buildings/3/qst/Background", "340:NodeDialog/InfoLabel", "400:LevelInfo2.0_Popup(Clone)/Enter" }).ToArray());
		Host.GameHost.Find("Allies/AllyNode(Clone)").SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		EngineHost.RunFrames(300);
		Assert.Equal("PuzzleScene", Application.loadedLevelName);
		return (PuzzleMain)UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain));
	}

	// jobs 8 and 13: the battle played through its waves, the win sent to the server, its rewards, the results
	[Fact]
	public void Job_FromTheQuestMapThroughTheBattleToItsResults()
	{
		PuzzleMain puzzle = FromTheMap((p) => p.exp = 60);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(24000301u, player.battleData.qid);
		// the chosen helper's leader fights in the sixth slot, as a leader
		Assert.Contains(puzzle.battleManager.PlayerCardsList, (c) => c.unit == player.battleData.ally.leader && c._isLeader);

		uint coins = player.GetCoins();
		// monsters of every wave too weak to end the squad first
		Play(puzzle, () => { puzzle.waveManager.CurrentWave.ForEach((e) => e._baseAP = 1); return player.battleData.victory; }, 9000);
		EngineHost.RunFrames(300);

		Assert.Equal(puzzle.waveManager.TotalWaves, puzzle.waveManager.CurrentWaveId);
		Assert.InRange(player.battleData.stars, 1, 3);
		// the server took the win: its rewards are counted in and the next level opens
		Assert.True(player.GetCoins() >= coins + 100);
		Assert.Equal(24000401u, player.GetParentZone(2400).reached_quest_id);
		Assert.True(player.battleData.victory);

		// the results open on the victory page, which turns by itself to the squad's experience once the hero
		// stands in its win loop; a tap turns to the gains and the ally's page, whose No leaves for the quest map
		Assert.NotNull(GameObject.Find("PostBattle/m_screenVictory"));
		Assert.NotNull(GameObject.Find("PostBattle/m_screen1"));
		// the player's bar has run from 60 of level 1's 200 by the 70 gained
		Assert.InRange(GameObject.Find("PostBattle/LevelSlider").GetComponent<UISlider>().sliderValue, 130 / 200f, 0.99f);
		// the gains page's first tap offers a three-star win's star rewards: the level's material, diamond, coins
		// and social points
		player.battleData.stars = 3;
		Assert.True(EngineHost.Send("PostBattle/Collider", "OnClick"));
		EngineHost.RunFrames(60);
		Assert.NotNull(GameObject.Find("PostBattle/m_screen2"));
		Assert.True(EngineHost.Send("PostBattle/Collider", "OnClick"));
		EngineHost.RunFrames(10);
		Assert.Equal(new[] { "1", "5", "1", "100" }, GameObject.Find("Rewards_Popup(Clone)").GetComponentsInChildren<UILabel>().Select((l) => l.text));
		Assert.True(EngineHost.Send("Rewards_Popup(Clone)/Close", "OnClick"));
		EngineHost.RunFrames(10);
		Assert.Null(GameObject.Find("Rewards_Popup(Clone)"));
		Assert.True(EngineHost.Send("PostBattle/Ally/No", "OnClick"));
		EngineHost.RunFrames(300);
		Assert.Equal("QuestScene", Application.loadedLevelName);
	}

	// the results' ally page comes in once, on the tap that leaves the gains page, not as the gains page opens
	[Fact]
	public void Results_TheAllyPageComesInOnTheTapThatLeavesTheGains()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		EngineHost.RunFrames(5);
		GameUtility.GetGamePlayer().battleData.prevUnitEXP = new List<int>(new int[6]);
		List<object> logged = new List<object>();
		D.Log = (message, debug) => { logged.Add(message); Debug.Log(message); };
		puzzle.ShowPostBattle();
		EngineHost.RunFrames(300);
		Assert.True(EngineHost.Send("PostBattle/Collider", "OnClick"));
		EngineHost.RunFrames(60);
		Assert.NotNull(GameObject.Find("PostBattle/m_screen2"));
		Assert.DoesNotContain("LaunchScreen3()", logged);
		Assert.True(EngineHost.Send("PostBattle/Collider", "OnClick"));
		Assert.True(EngineHost.Send("PostBattle/Collider", "OnClick"));
		EngineHost.RunFrames(10);
		Assert.Single(logged, "LaunchScreen3()");
	}

	// job 13: a three-star win's four star rewards (hero power, social points, gems, coins) sit in a row in the order
	// they are listed, 100 apart around the template's place
	[Fact]
	public void StarRewards_FourSitInTheirOrderEvenlySpaced()
	{
		EnterBattle(Quest);
		EngineHost.RunFrames(5);
		BattleData battle = GameUtility.GetGamePlayer().battleData;
		battle.sg_hero_power = 1;
		battle.sg_social_points = 5;
		battle.sg_diamonds_gained = 1;
		battle.sg_coins_gained = 100;
		Service.Get<PopupService>().ShowStarRewardsPopup();
		EngineHost.RunFrames(10);
		Transform row = GameObject.Find("Rewards_Popup(Clone)").transform.Find("Rewards");
		float centre = row.Find("Reward").localPosition.x;
		Assert.Equal(new[] { "1", "5", "1", "100" }, row.GetComponentsInChildren<UILabel>().Select((l) => l.text));
		Assert.Equal(new[] { 150f, 50f, -50f, -150f }, row.GetComponentsInChildren<UILabel>().Select((l) => l.transform.parent.localPosition.x - centre));
	}

	// job 12: an event battle left in mid-battle (the run ends after its wave-start save); the next start asks to
	// resume it, and its continue brings the event's battle back
	[Fact]
	public void Job12_InterruptedEventBattleResumesFromTheTitle()
	{
		GameRun.NewPlayer((p) => Service.Get<TutorialService>().SkipTutorial());
		GameRun.PlayAgain(1100, "100:General_Popup(Clone)/Button1", "300:playButton", "460:List/2", "600:Daily_Loging_Popup_v2(Clone)/Claim",
			"640:News_Popup(Clone)/Back", "680:HUD/Events/Button", "730:List/1", "750:25000101/Enter/Button", "1000:Allies/AllyNode(Clone)");
		Assert.Equal("PuzzleScene", Application.loadedLevelName);
		int mission = GameUtility.GetGamePlayer().event_mission_id;
		Assert.NotEqual(0, mission);

		GameRun.PlayAgain(165, GameRun.ToHub);
		Assert.Contains("Title: \"EVENT_RESUME\"", GameRun.Scene);
		string run = GameRun.PlayAgain(400, "150:playButton", "170:General_Popup(Clone)/Button1");
		Assert.Contains("[Host] scene PuzzleScene", run);
		Assert.True(QuestStatus.isEvent);
		Assert.Equal(mission, GameUtility.GetGamePlayer().event_mission_id);
		Assert.Equal(QuestStatus.m_event_startdata.battle_data.Count, GameUtility.GetGamePlayer().battleData.waveList.Count);
	}

	// job 11: beaten, the player asks to continue; a new player has no gems, so the server refuses the retry and
	// the game offers the gem shop instead: its popup lists the store's packs and closes
	[Fact]
	public void Job_DefeatedWithoutGemsTheContinueOffersGems()
	{
		PuzzleMain puzzle = FromTheMap();
		// monsters far stronger than the squad
		Play(puzzle, () => { puzzle.waveManager.CurrentWave.ForEach((e) => { e._baseAP = 1000000; e._HP = e._baseHP = 1000000; }); return puzzle._retryPopup.activeSelf; }, 3000);
		EngineHost.RunFrames(60);
		Assert.True(puzzle._retryPopup.activeSelf);
		Assert.Equal(0, puzzle.player.GetCurrentHP());
		Assert.True(GameUtility.GetGamePlayer().battleData.finished);

		Assert.True(EngineHost.Send("RetryPopup/Anchor Bottom/Buttons/Yes", "OnClick"));
		// the server's answer takes real time
		for (int f = 0; f < 600 && GameObject.Find("General_Popup(Clone)") == null; f++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}

		Assert.Equal("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE", Host.GameHost.Find("General_Popup(Clone)/Title").GetComponent<UILabel>().text);
		Assert.Equal("RETRY_DIALOG_HEADER", puzzle._retryPopup.transform.Find("Anchor Top/Title/Label").GetComponent<UILabel>().text);
		Assert.Equal(0, puzzle.player.GetCurrentHP());

		// its OK: the gem shop lists the store's packs; a pack's Buy is answered unpaid, and Close leaves the retry popup
		Assert.True(EngineHost.Send("General_Popup(Clone)/Button1", "OnClick"));
		for (int f = 0; f < 600 && GameObject.Find("IAPItem(Clone)") == null; f++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}
		EngineHost.RunFrames(5);
		Assert.Equal(3, Host.GameHost.Find("ShopBuyIAPPopup(Clone)/Panel/ScrollPanel").transform.childCount);
		Assert.True(EngineHost.Send("IAPItem(Clone)/Buy", "OnClick"));
		for (int f = 0; f < 600 && GameObject.Find("General_Popup(Clone)") == null; f++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.Equal("POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE", Host.GameHost.Find("General_Popup(Clone)/Title").GetComponent<UILabel>().text);
		Assert.True(EngineHost.Send("General_Popup(Clone)/Button1", "OnClick"));
		Assert.True(EngineHost.Send("ShopBuyIAPPopup(Clone)/Close", "OnClick"));
		EngineHost.RunFrames(30);
		Assert.Null(GameObject.Find("ShopBuyIAPPopup(Clone)"));
		Assert.True(puzzle._retryPopup.activeSelf);
	}

	// job 11: beaten with a gem, the continue is bought from the server: the hero's revive ends in its idle state,
	// the popup goes and the squad fights on with its HP back
	[Fact]
	public void Job11_ContinueWithAGemRevivesTheSquad()
	{
		PuzzleMain puzzle = FromTheMap(null, 1);
		Play(puzzle, () => { puzzle.waveManager.CurrentWave.ForEach((e) => { e._baseAP = 1000000; e._HP = e._baseHP = 1000000; }); return puzzle._retryPopup.activeSelf; }, 3000);
		EngineHost.RunFrames(60);
		Assert.Equal(0, puzzle.player.GetCurrentHP());

		Assert.True(EngineHost.Send("RetryPopup/Anchor Bottom/Buttons/Yes", "OnClick"));
		// the server's answer takes real time
		for (int f = 0; f < 600 && puzzle._retryPopup.activeSelf; f++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}

		Assert.False(puzzle._retryPopup.activeSelf);
		Assert.Equal(puzzle.player.GetMaxHP(), puzzle.player.GetCurrentHP());
		Assert.Equal(0, GameUtility.GetGamePlayer().premium_currency);
	}

	// README step 1 to the closing prologue: the first battle's tutorial step tapped away, then its guide's nine moves
	static readonly string[] FirstBattle = { "160:playButton", "500:Prologue1_popup(Clone):OnAnimationEnd", "745:TutorialTapToContinue",
		"--press 762:80,288", "--release 764:176,288", "--press 891:80,192", "--release 893:176,192", "--press 1029:464,384", "--release 1031:560,384",
		"--press 1148:80,288", "--release 1150:176,288", "--press 1283:80,192", "--release 1285:176,192", "--press 1441:176,96", "--release 1443:176,192",
		"--press 1610:176,384", "--release 1612:176,480", "--press 1688:176,384", "--release 1690:272,384", "--press 1774:272,288", "--release 1776:272,384" };

	// job 3: a brand-new player's Play goes straight to the first battle: the prologue plays until its animation
	// ends; the tutorial's step is tapped away, the battle won by the moves its guide shows, the closing prologue
	// leads to the quest map, and the player comes back as a returning one
	[Fact]
	public void Job_NewPlayerPrologueOpensTheFirstBattle()
	{
		GameRun.NoOtherPlayers();
		string run = GameRun.Play(2410, GameRun.Age.Concat(FirstBattle).Concat(new[] { "2210:Prologue2_popup(Clone):OnAnimationEnd" }).ToArray());
		Assert.DoesNotContain("no such active object", run);
		Assert.Equal("QuestScene", Application.loadedLevelName);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal((int)TutorialService.TUTORIALSTEP.SQUADSETUP, player.tutorialStep);
		Assert.True(player.battleData.victory);

		// the starter popup: the dial's first unit accepted, confirmed and revealed leads a new squad of three, the HUD
		// is free and the squad setup stage is next
		Assert.True(Service.Get<HUDService>().IsLocked());
		Assert.True(EngineHost.Send("StarterDialMenu_Popup(Clone)/Accept", "OnClick"));
		EngineHost.RunFrames(10);
		Assert.True(EngineHost.Send("General_Popup(Clone)/Button1", "OnClick"));
		EngineHost.RunFrames(100);
		Assert.True(EngineHost.Send("NewUnitAnimationPopup(Clone)", "OnPress", true));
		EngineHost.RunFrames(10);
		Assert.Null(GameObject.Find("StarterDialMenu_Popup(Clone)"));
		Assert.False(Service.Get<HUDService>().IsLocked());
		Assert.Equal(new uint[] { 22, 25, 61 }, player.units.Values.Select((u) => u.unit_id).OrderBy((u) => u));
		Assert.Equal(new uint[] { 61, 22, 25, 0, 0 }, player.GetSelectedFormation().Select((u) => u == null ? 0 : u.unit_id));
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP, Service.Get<TutorialService>().CurrentTutorialStep);

		// saved: the next start is a returning player's, whose Play leads to the quest map
		Assert.Contains("[Host] scene QuestScene", GameRun.PlayAgain(400, GameRun.ToHub));
		Assert.Equal((int)TutorialService.TUTORIALSTEP.SQUADSETUP, GameUtility.GetGamePlayer().tutorialStep);
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP, Service.Get<TutorialService>().CurrentTutorialStep);
	}

	// job 3's first battle: the single prologue enemy over a full board; its guide (TutorialNode0) shows each step's
	// message at the player's turn and leaves only the step's two gems movable: a move off it is refused, its own
	// goes through and the next turn shows the next step
	[Fact]
	public void FirstBattleGuide_RefusesAMoveOffItsStep()
	{
		GameRun.NoOtherPlayers();
		GameRun.Play(762, GameRun.Age.Concat(FirstBattle.Take(3)).ToArray());
		PuzzleMain puzzle = (PuzzleMain)UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain));
		Assert.Equal(0, GameUtility.GetGamePlayer().tutorialStep);
		Assert.Equal(TutorialNode.Node0, puzzle.Tutorial.currentNode);
		Assert.Null(GameObject.Find("Prologue1_popup(Clone)"));
		EnemyController enemy = Assert.Single(puzzle.waveManager.CurrentWave);
		Assert.Equal(1, puzzle.waveManager.TotalWaves);
		Assert.Equal(4800, enemy._HP);
		Assert.Equal(30, puzzle.gemArray.Cast<GameObject>().Count((g) => g != null));
		Assert.Equal("TUTORIAL_NODE0_STEP1", GameObject.Find("TutorialMessage").GetComponent<UILabel>().text);
		Assert.Null(GameObject.Find("TutorialTapToContinue"));

		// (2,2) with (3,2) would line up three blue gems, but the step's move is (0,2) with (1,2)
		GameObject blue = puzzle.gemArray[2, 2];
		Touch(puzzle.gemCamera, blue, true);
		Touch(puzzle.gemCamera, puzzle.gemArray[3, 2], false);
		EngineHost.RunFrames(60);
		Assert.Same(blue, puzzle.gemArray[2, 2]);
		Assert.Equal(4800, enemy._HP);
		Assert.Equal(1, puzzle.Tutorial.currentTutorialStepId);

		Touch(puzzle.gemCamera, puzzle.gemArray[0, 2], true);
		Touch(puzzle.gemCamera, puzzle.gemArray[1, 2], false);
		EngineHost.RunFrames(200);
		Assert.True(enemy._HP < 4800);
		Assert.Equal(2, puzzle.Tutorial.currentTutorialStepId);
		Assert.Equal("TUTORIAL_NODE0_STEP2", GameObject.Find("TutorialMessage").GetComponent<UILabel>().text);
	}

	// job 4: beaten (no HP left) while the squad setup stage waits, the player is sent back to it: on the map the
	// forced-tutorial popup points at the Team tab over a locked HUD; the stage played there lifts every lock
	[Fact]
	public void ForcedTutorial_ADefeatAtTheSquadSetupStagePointsTheMapAtTheTeamTab()
	{
		PuzzleMain puzzle = FromTheMap((p) => { p.tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP; p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.START_COMPLETE; });
		Play(puzzle, () => { puzzle.waveManager.CurrentWave.ForEach((e) => { e._baseAP = 1000000; e._HP = e._baseHP = 1000000; }); return puzzle._retryPopup.activeSelf; }, 3000);
		EngineHost.RunFrames(60);
		Assert.True(EngineHost.Send("RetryPopup/Anchor Bottom/Buttons/No", "OnClick"));
		EngineHost.RunFrames(300);
		Assert.Equal("QuestScene", Application.loadedLevelName);
		TutorialService tutorial = Service.Get<TutorialService>();
		Assert.True(tutorial.m_forceSquadTutorial);
		Assert.Equal("FORCE_SQUAD_TUTORIAL_TITLE", Host.GameHost.Find("Baymax_Popup(Clone)/Panel/Container/Title").GetComponent<UILabel>().text);
		Assert.True(Host.GameHost.Find("Baymax_Popup(Clone)/Panel/Arrow") != null);
		Assert.True(Service.Get<HUDService>().IsLocked());

		string[] stage = { "HUD/BottomHUD/Team", "UnitScene_Popup(Clone)/Menu/Squad", "General_Popup_Reward(Clone)/Button", "Squads/0/3" };
		foreach (string tap in stage)
		{
			Assert.True(EngineHost.Send(tap, "OnClick"), tap);
			EngineHost.RunFrames(40);
		}
		Assert.Null(GameObject.Find("Baymax_Popup(Clone)"));
		Host.GameHost.Find("EditSquadSelectionPopup(Clone)/List").GetComponentsInChildren<SquadScrollListItem>().First((i) => i.UnitData != null && i.UnitData.unit_id == 7).gameObject.SendMessage("OnClick");
		EngineHost.RunFrames(40);
		Assert.True(EngineHost.Send("HUD/BottomHUD/Fight", "OnClick"));
		EngineHost.RunFrames(40);
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP_COMPLETE, tutorial.CurrentTutorialStep);
		Assert.False(tutorial.IsForceTutorialEnabled());
		Assert.False(Service.Get<HUDService>().IsLocked());
	}

	// job 4: beaten with no forced stage left (level-up stage done, the gacha one too), the map offers advice; its
	// level-up banner opens the Team screen and, a second later, the level-up view
	[Fact]
	public void AfterDefeat_WithNoStageToForceTheAdviceLevelUpBannerOpensTheLevelUpView()
	{
		// (the gacha flag set in the battle: at the title it would bring the content download first)
		PuzzleMain puzzle = FromTheMap((p) => { p.tutorialStep = 6; p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.LEVELUP_COMPLETE; });
		GameUtility.GetGamePlayer().hasCompletedGachaTutorial = true;
		Play(puzzle, () => { puzzle.waveManager.CurrentWave.ForEach((e) => { e._baseAP = 1000000; e._HP = e._baseHP = 1000000; }); return puzzle._retryPopup.activeSelf; }, 3000);
		EngineHost.RunFrames(60);
		Assert.True(EngineHost.Send("RetryPopup/Anchor Bottom/Buttons/No", "OnClick"));
		EngineHost.RunFrames(300);
		Assert.True(Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup);
		Assert.True(EngineHost.Send("AfterDefeatPopup(Clone)/LevelUp", "OnClick"));
		EngineHost.RunFrames(5);
		Assert.True(Service.Get<TutorialService>().m_jumpToLevelup);
		Assert.Null(GameObject.Find("AfterDefeatPopup(Clone)"));
		EngineHost.RunFrames(60);
		Assert.False(Service.Get<TutorialService>().m_jumpToLevelup);
		Assert.Equal("BM_UEL_TITLE", Host.GameHost.Find("UnitScene_Popup(Clone)/AllBots/Title").GetComponent<UILabel>().text);
	}

	// job 10: a hero skill that ends the wave leads to the next wave (the win check runs once), whose board takes moves
	[Fact]
	public void Job10_HeroSkillThatEndsTheWaveLeadsToTheNextWave()
	{
		PuzzleMain puzzle = FromTheMap((p) => p.hero_power = 1);
		puzzle.waveManager.CurrentWave.ForEach((e) => e._HP = 1);
		Assert.True(EngineHost.Send("HUD/HeroSkill", "OnClick"));
		EngineHost.RunFrames(5);
		Assert.True(EngineHost.Send("HeroSkillConfirmPopup/ContentContainer/ButtonUse", "OnClick"));
		EngineHost.RunFrames(300);
		Assert.Equal(2, puzzle.waveManager.CurrentWaveId);
		Assert.True(puzzle.CanPerformAction());
	}

	// job 10: the hero panel shows the hero's power; the hero skill, confirmed, spends one and every card hits every
	// enemy; with none left the panel opens the buy popup: a pack bought with the player's one gem through the
	// server and cast; then, with no gems left, the server's refusal brings the game's too-few-gems popup, and its
	// cancel gives the board back
	[Fact]
	public void Job10_HeroSkillSpendsHeroPowerAndThePopupBuysMoreWithGems()
	{
		PuzzleMain puzzle = FromTheMap((p) => p.hero_power = 1, 1);
		GamePlayer player = GameUtility.GetGamePlayer();
		List<EnemyController> enemies = puzzle.waveManager.CurrentWave;
		enemies.ForEach((e) => e._HP = e._baseHP = 1000000);
		UILabel power = Host.GameHost.Find("HUD/HeroSkill/Amount").GetComponent<UILabel>();
		Assert.Equal("1", power.text);
		Action cast = () =>
		{
			Assert.True(EngineHost.Send("HUD/HeroSkill", "OnClick"));
			EngineHost.RunFrames(5);
			Assert.True(EngineHost.Send("HeroSkillConfirmPopup/ContentContainer/ButtonUse", "OnClick"));
			EngineHost.RunFrames(300);
		};
		Func<string, GameObject> buy = (answer) =>
		{
			Assert.True(EngineHost.Send("HUD/HeroSkill", "OnClick"));
			EngineHost.RunFrames(30);
			Assert.True(EngineHost.Send("ShopBuyHeroPowerPopup(Clone)/List/HeroPowerButton(Clone)/Button", "OnClick"));
			EngineHost.RunFrames(10);
			Assert.True(EngineHost.Send("ShopConfirmationPopup(Clone)/Buy", "OnClick"));
			// the server's answer takes real time
			for (int f = 0; f < 600 && GameObject.Find(answer) == null; f++)
			{
				EngineHost.Frame();
				System.Threading.Thread.Sleep(5);
			}
			return GameObject.Find(answer);
		};

		cast();
		Assert.Equal(0, player.hero_power);
		Assert.Equal("0", power.text);
		Assert.All(enemies, (e) => Assert.True(e._HP < 1000000));
		// the attack over, the board waits for a move again
		Assert.True(puzzle.CanPerformAction());

		Assert.NotNull(buy("ShopSuccessPopup(Clone)"));
		Assert.Equal(1, player.hero_power);
		Assert.Equal(0, player.premium_currency);
		Assert.Equal("1", power.text);
		Assert.Null(GameObject.Find("ShopBuyHeroPowerPopup(Clone)"));
		Assert.True(EngineHost.Send("ShopSuccessPopup(Clone)/Single/OK", "OnClick"));
		EngineHost.RunFrames(10);
		cast();
		Assert.Equal(0, player.hero_power);

		GameObject refused = buy("General_Popup(Clone)");
		Assert.Equal("POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE", refused.transform.Find("Title").GetComponent<UILabel>().text);
		Assert.Equal("0", Host.GameHost.Find("ShopBuyHeroPowerPopup(Clone)/Gems").GetComponent<UILabel>().text);
		Assert.Equal(0, player.hero_power);
		Assert.False(puzzle.areALLGemsEnabled);
		Assert.True(EngineHost.Send("General_Popup(Clone)/Button2", "OnClick"));
		EngineHost.RunFrames(10);
		Assert.Null(GameObject.Find("ShopBuyHeroPowerPopup(Clone)"));
		Assert.True(puzzle.areALLGemsEnabled);
	}
}
