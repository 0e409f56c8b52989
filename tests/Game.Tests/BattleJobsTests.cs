/*
 * The battle jobs: the puzzle battle to victory and to defeat, and the rules they rest on (matches and combos, the
 * element multiplier and damage, status effects, skills, loot rolls, the BattleData save and resume, star grading).
 * The battle is entered as the pre-battle step leaves it: the meta tables the server sends, a player whose
 * battle for the quest is built (GamePlayer.GetBattleForQuest), then PuzzleScene; the swipes are the mouse presses
 * the host delivers.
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

	static GamePlayer NewPlayer(uint qid)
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
		Service.Get<GameStateManager>().GamePlayer = player;
		if (qid != 0)
		{
			player.GetBattleForQuest(qid);
		}
		return player;
	}

	static PuzzleMain EnterBattle(uint qid)
	{
		NewPlayer(qid);
		Application.LoadLevel("PuzzleScene");
		EngineHost.Frame();
		return (PuzzleMain)UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain));
	}

	static int TypeAt(GameObject[,] board, int x, int y)
	{
		return board[x, y] == null ? -100 - 10 * x - y : (int)board[x, y].GetComponent<Tile>().Type;
	}

	// a swap the player can make: a hyper gem with its neighbour, else two gems that line up three
	static int[] FindSwap(GameObject[,] board)
	{
		int w = board.GetLength(0), h = board.GetLength(1);
		for (int x = 0; x < w; x++)
		{
			for (int y = 0; y < h; y++)
			{
				if (TypeAt(board, x, y) == (int)Tile.TileType.kHyper)
				{
					return new[] { x, y, x + 1 < w ? 1 : -1, 0 };
				}
			}
		}
		for (int x = 0; x < w; x++)
		{
			for (int y = 0; y < h; y++)
			{
				foreach (int[] d in new[] { new[] { 1, 0 }, new[] { 0, 1 } })
				{
					if (x + d[0] >= w || y + d[1] >= h)
					{
						continue;
					}
					int[,] t = new int[w, h];
					for (int i = 0; i < w; i++)
					{
						for (int j = 0; j < h; j++)
						{
							t[i, j] = TypeAt(board, i, j);
						}
					}
					t[x, y] = TypeAt(board, x + d[0], y + d[1]);
					t[x + d[0], y + d[1]] = TypeAt(board, x, y);
					for (int i = 0; i < w; i++)
					{
						for (int j = 0; j < h; j++)
						{
							if ((i + 2 < w && t[i, j] == t[i + 1, j] && t[i, j] == t[i + 2, j]) || (j + 2 < h && t[i, j] == t[i, j + 1] && t[i, j] == t[i, j + 2]))
							{
								return new[] { x, y, d[0], d[1] };
							}
						}
					}
				}
			}
		}
		return null;
	}

	// plays: each time the board waits for a move, a press on a gem and a release on its neighbour; until done
	static int Play(PuzzleMain puzzle, Func<bool> done, int maxFrames)
	{
		int swipes = 0;
		int release = -1;
		Vector3 to = Vector3.zero;
		for (int f = 0; f < maxFrames && !done(); f++)
		{
			if (f == release)
			{
				Input.mousePosition = to;
				Input.SetButton("Fire1", false);
			}
			else if (f > release && puzzle && puzzle.updateFunctionList.Any((d) => d.Method.Name == "UpdatePuzzleWaitForMove"))
			{
				int[] s = FindSwap(puzzle.gemArray);
				if (s != null)
				{
					Input.mousePosition = puzzle.gemCamera.WorldToScreenPoint(puzzle.gemArray[s[0], s[1]].transform.position);
					to = puzzle.gemCamera.WorldToScreenPoint(puzzle.gemArray[s[0] + s[2], s[1] + s[3]].transform.position);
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
	public void Battle_SwipesWinTheWavesAndGradeTheVictory()
	{
		PuzzleMain puzzle = EnterBattle(Quest);
		GamePlayer player = GameUtility.GetGamePlayer();
		WaveManager waves = puzzle.waveManager;
		EngineHost.RunFrames(60);
		Assert.Equal(1, waves.CurrentWaveId);
		Assert.Equal(30, puzzle.gemArray.Cast<GameObject>().Count((g) => g != null));
		List<EnemyController> first = waves.CurrentWave.ToList();
		Assert.NotEmpty(first);

		int swipes = Play(puzzle, () => player.battleData.victory, 6000);

		Assert.True(swipes > 0);
		Assert.True(player.battleData.finished);
		Assert.True(player.battleData.victory);
		Assert.Equal(waves.TotalWaves, waves.CurrentWaveId);
		Assert.All(first, (e) => Assert.True(e == null || e.IsDead()));
		Assert.InRange(player.battleData.stars, 1, 3);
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
			e._AP = 1000000;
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

		// nothing earned yet: giving up asks no loss-aversion question and leaves the battle
		EngineHost.Send("RetryPopup/Anchor Bottom/Buttons/No", "OnClick");
		EngineHost.RunFrames(5);
		Assert.False(puzzle._lossAversionPopup.activeSelf);
		Assert.NotEqual("PuzzleScene", Application.loadedLevelName);
	}
}
