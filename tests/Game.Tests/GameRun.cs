/*
 * Runs the game for the job tests as the host program does: the game server stand-in in this process on free
 * ports with a fresh state folder (once per test run), then the host from InitScene with a fresh data folder.
 *   GameRun.Play(frames, "120:PlayButton", "200:Shop:OnClick", "210:Input:OnSubmit:abc")
 * An input "F:PATH" is a click at frame F; "F:PATH:METHOD[:VALUE]" a message. Returns what the host prints
 * (the engine's log, then the scene's active objects with their label texts).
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
	static HttpListener[] s_Server;
	static int s_GamePort, s_S3Port;
	static string s_State;

	// the scene printed at the end of the last run
	public static string Scene { get; private set; }
	// the data folder (persistentDataPath) of the last run; a run with keepData reuses it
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

	public static void StartServer()
	{
		if (s_Server != null)
		{
			return;
		}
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

	// closes the server stand-in (a later Play starts it again with the same state)
	public static void StopServer()
	{
		if (s_Server != null)
		{
			foreach (HttpListener l in s_Server)
			{
				l.Close();
			}
			s_Server = null;
		}
	}

	public static string Play(int frames, params string[] inputs)
	{
		StartServer();
		return Run(frames, false, inputs);
	}

	// the run with the server stand-in not reachable
	public static string PlayOffline(int frames, params string[] inputs)
	{
		StartServer();
		StopServer();
		return Run(frames, false, inputs);
	}

	// the same player again (its data folder kept from the last run)
	public static string PlayAgain(int frames, params string[] inputs)
	{
		StartServer();
		return Run(frames, true, inputs);
	}

	static string Run(int frames, bool keepData, string[] inputs)
	{
		EngineHost.assetsFile = Path.Combine(Root, "data", "assets.txt");
		if (!keepData || DataDir == null)
		{
			DataDir = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"), "data");
		}
		List<string> args = new List<string> { "--frames", frames.ToString(), "--data", DataDir };
		foreach (string i in inputs)
		{
			args.Add(i.Count((c) => c == ':') == 1 ? "--click" : "--send");
			args.Add(i);
		}
		StringWriter output = new StringWriter();
		Scene = GameHost.Run(HostOptions.Parse(args.ToArray()), output);
		return output.ToString();
	}
}
