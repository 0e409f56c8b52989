/*
 * Runs the game for the job tests as the host program does: the game server stand-in in this process on free
 * ports with a fresh state folder (once per test run), then the host from InitScene (a new player: the data folder
 * emptied; PlayAgain: the same player).
 *   GameRun.Play(400, "150:playButton", "300:Shop:OnClick", "310:Input:OnInput:abc")
 * An input "F:PATH" is a click at frame F; "F:PATH:METHOD[:VALUE]" a message; "--drag F:PATH:DX,DY" the host's drag.
 * Returns what the host prints (the engine's log, then the scene's active objects with their label texts); Scene
 * holds the scene alone.
 * NewPlayer makes a player who has been here before: to the quest hub, run PlayAgain(N, GameRun.ToHub).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Host;
using UnityEngine;

public static class GameRun
{
	public static readonly string Root = FindRoot();
	// a new player's first run: at the title (frame 150) the purchase disclaimer closed and the age given, then the
	// title buttons
	public static readonly string[] Age = { "150:IAP_Disclaimer_Popup(Clone)/OK", "151:ageInput:OnInput:15", "152:ageInput/okButton" };
	// a returning player's run: Play on the title, the quest hub is up some 150 frames later
	public static readonly string[] ToHub = { "150:playButton" };
	// set: the game server stand-in is not reachable during the runs
	public static bool Offline;
	static HttpListener[] s_Server;
	static int s_GamePort, s_S3Port;
	static string s_State;

	public static string Scene { get; private set; }
	// the data folder (persistentDataPath) of the runs
	public static string DataDir { get; private set; }

	static string FindRoot([CallerFilePath] string file = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// the server stand-in as README's sequence starts it, with no other players: their units, listed to a new player as
	// strangers, draw random numbers that its first battle's board is then dealt from
	public static void NoOtherPlayers()
	{
		Server(false);
		if (s_State != null && Directory.Exists(Path.Combine(s_State, "players")))
		{
			Directory.Delete(Path.Combine(s_State, "players"), true);
		}
	}

	// starts the server stand-in (once) and sets GAME_SERVER_URL/GAME_S3_URL, for a test that calls the game's code itself
	public static void StartServer()
	{
		Server(true);
	}

	static void Server(bool up)
	{
		if (up && s_Server == null)
		{
			if (s_State == null)
			{
				s_GamePort = FreePort();
				s_S3Port = FreePort();
				s_State = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"), "server");
				Environment.SetEnvironmentVariable("GAME_META_DIR", Path.Combine(Root, "data", "meta"));
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + s_GamePort + "/");
				Environment.SetEnvironmentVariable("GAME_S3_URL", "http://127.0.0.1:" + s_S3Port);
			}
			s_Server = GameServer.Program.Start(s_GamePort, s_S3Port, s_State);
		}
		else if (!up && s_Server != null)
		{
			foreach (HttpListener l in s_Server)
			{
				l.Close();
			}
			s_Server = null;
		}
	}

	// a new player (the data folder emptied)
	public static string Play(int frames, params string[] inputs)
	{
		return Run(frames, false, inputs);
	}

	// the same player again (the data folder kept)
	public static string PlayAgain(int frames, params string[] inputs)
	{
		return Run(frames, true, inputs);
	}

	// A player who has been here before: a first run to the title buttons, then the player past the first battle
	// (as the tutorial's end leaves it) and as shape leaves it, saved by the game; returns the first run.
	public static string NewPlayer(Action<GamePlayer> shape = null)
	{
		string output = Play(200, Age);
		GamePlayer player = GameUtility.GetGamePlayer();
		player.tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
		// and its starter unit picked (the starter popup's end): the squad setup stage is next
		player.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.START_COMPLETE;
		shape?.Invoke(player);
		player.IsDirty = true;
		EngineHost.RunFrames(60);
		return output;
	}

	static string Run(int frames, bool keepData, string[] inputs)
	{
		Server(!Offline);
		EngineHost.assetsFile = Path.Combine(Root, "data", "assets.txt");
		// the game keeps its folders (LocalPath) and its error popup's flag for the process; a run is a new process
		foreach (System.Reflection.FieldInfo f in typeof(LocalPath).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
		{
			f.SetValue(null, null);
		}
		typeof(GameUtility).GetField("isErrorShowing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		// one data folder, as on a device; emptied for a new player
		DataDir ??= Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"), "data");
		List<string> args = new List<string> { "--frames", frames.ToString(), "--data", DataDir };
		if (!keepData)
		{
			args.Add("--fresh");
		}
		foreach (string i in inputs)
		{
			// a tap (F:PATH), a message (F:PATH:METHOD[:VALUE]) or a host option with its value ("--press F:X,Y", "--drag F:PATH:DX,DY")
			args.AddRange(i.StartsWith("--") ? i.Split(' ', 2) : new[] { i.Count((c) => c == ':') == 1 ? "--click" : "--send", i });
		}
		StringWriter output = new StringWriter();
		Scene = GameHost.Run(HostOptions.Parse(args.ToArray()), output);
		// the run ended as the app quits (OnApplicationQuit); the test plays on, and the next run is a new process
		foreach (Type t in new[] { typeof(MonoSingleton<LogService>), typeof(MonoSingleton<GemFactory>), typeof(MonoSingleton<GemEffectManager>) })
		{
			t.GetField("_applicationIsQuitting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		}
		return output.ToString();
	}
}
