/*
 * The host's part of the Unity player: sets the engine stand-in's paths and the game-server setting, loads
 * InitScene, runs the player loop for a number of frames, delivers clicks and messages to named objects at given
 * frames (as an NGUI tap does, through SendMessage), ends the run as the player leaving the app (OnApplicationPause,
 * the second the game's save takes, OnApplicationQuit) and prints the scene's active objects (as the last frame left
 * them) with the text of their labels; then the program quits as the player does (the objects destroyed).
 * A touch on the screen (a gem swipe) is a press and a release at screen points (also NGUI's current touch); a drag
 * is NGUI's press on an object, its finger's moves and its release.
 *   dotnet run --project host -- [--frames N] [--data DIR] [--fresh] [--click F:PATH]... [--send F:PATH:METHOD[:VALUE]]...
 *     [--press F:X,Y]... [--release F:X,Y]... [--drag F:PATH:DX,DY]...
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
	public class HostInput
	{
		public int frame;
		public string path;
		public string method;
		public string value;
		// a touch: the screen point and whether the finger goes down or up
		public Vector3? touch;
		public bool down;
		// a --click: an NGUI tap
		public bool tap;
		// a step of a --drag: the finger's move (OnDrag), or none as it goes down or up on the object (OnPress)
		public Vector2? drag;
	}

	public class HostOptions
	{
		public int frames = 300;
		public string dataDir = Path.Combine("run", "data");
		public bool fresh;
		public List<HostInput> inputs = new List<HostInput>();

		public static HostOptions Parse(string[] args)
		{
			HostOptions o = new HostOptions();
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--frames": o.frames = int.Parse(args[++i]); break;
					case "--data": o.dataDir = args[++i]; break;
					case "--fresh": o.fresh = true; break;
					case "--click": o.inputs.Add(Input(args[++i] + ":OnClick", true)); break;
					case "--send": o.inputs.Add(Input(args[++i])); break;
					case "--press": o.inputs.Add(Touch(args[++i], true)); break;
					case "--release": o.inputs.Add(Touch(args[++i], false)); break;
					case "--drag": o.inputs.AddRange(Drag(args[++i])); break;
					default: throw new ArgumentException("unknown argument " + args[i] + "; usage: [--frames N] [--data DIR] [--fresh] [--click F:PATH]... [--send F:PATH:METHOD[:VALUE]]... [--press F:X,Y]... [--release F:X,Y]... [--drag F:PATH:DX,DY]...");
				}
			}
			return o;
		}

		// "F:PATH:METHOD[:VALUE]"
		static HostInput Input(string spec, bool tap = false)
		{
			string[] p = spec.Split(new[] { ':' }, 4);
			if (p.Length < 3)
			{
				throw new ArgumentException("expected F:PATH:METHOD[:VALUE], got " + spec);
			}
			return new HostInput { frame = int.Parse(p[0]), path = p[1], method = p[2], value = p.Length > 3 ? p[3] : null, tap = tap };
		}

		// "F:X,Y"
		static HostInput Touch(string spec, bool down)
		{
			string[] p = spec.Split(':', ',');
			return new HostInput { frame = int.Parse(p[0]), touch = new Vector3(float.Parse(p[1]), float.Parse(p[2]), 0f), down = down };
		}

		// "F:PATH:DX,DY": the finger down on PATH at frame F, moved DX,DY screen pixels in ten steps (a frame each), lifted
		static IEnumerable<HostInput> Drag(string spec)
		{
			int frame = int.Parse(spec.Substring(0, spec.IndexOf(':')));
			string path = spec.Substring(spec.IndexOf(':') + 1, spec.LastIndexOf(':') - spec.IndexOf(':') - 1);
			string[] d = spec.Substring(spec.LastIndexOf(':') + 1).Split(',');
			Vector2 step = new Vector2(float.Parse(d[0]), float.Parse(d[1])) * 0.1f;
			yield return new HostInput { frame = frame, path = path, method = "OnPress", drag = Vector2.zero, down = true };
			for (int k = 1; k <= 10; k++)
			{
				yield return new HostInput { frame = frame + k, path = path, method = "OnDrag", drag = step };
			}
			yield return new HostInput { frame = frame + 11, path = path, method = "OnPress", drag = Vector2.zero, down = false };
		}
	}

	public static class GameHost
	{
		public static int Main(string[] args)
		{
			HostOptions o;
			try
			{
				o = HostOptions.Parse(args);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
			{
				Console.Error.WriteLine(e.Message);
				return 2;
			}
			Run(o, Console.Out);
			EngineHost.Quit();
			return 0;
		}

		// Runs the game as the player does and writes the log and, at the end, the scene to the writer; returns the scene.
		public static string Run(HostOptions o, TextWriter output)
		{
			// the last run's objects go first (a new player process)
			EngineHost.Reset();
			// the player's random numbers start the same each run, so that a command line's swipes meet the same board
			UnityEngine.Random.seed = 1;
			string data = Path.GetFullPath(o.dataDir);
			string parent = Path.GetDirectoryName(data);
			if (o.fresh && Directory.Exists(data))
			{
				Directory.Delete(data, true);
			}
			Application.persistentDataPath = data;
			Application.temporaryCachePath = Path.Combine(parent, "cache");
			Application.dataPath = Path.Combine(parent, "app");
			if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:8642/");
			}
			if (Environment.GetEnvironmentVariable("GAME_S3_URL") == null)
			{
				Environment.SetEnvironmentVariable("GAME_S3_URL", "http://127.0.0.1:8643");
			}
			TextWriter console = Console.Out;
			Console.SetOut(output);
			string scene;
			try
			{
				Application.LoadLevel("InitScene");
				for (int f = 0; f < o.frames && !EngineHost.quitRequested; f++)
				{
					foreach (HostInput i in o.inputs.Where((x) => x.frame == f))
					{
						if (i.touch.HasValue)
						{
							output.WriteLine("[Host] frame " + f + ": " + (i.down ? "press" : "release") + " at " + i.touch.Value.x + "," + i.touch.Value.y);
							Input.mousePosition = i.touch.Value;
							Input.SetButton("Fire1", i.down);
							// NGUI's touch, for an OnPress or OnDrag sent to the touched object at the same frame
							UICamera.currentTouch.pos = i.touch.Value;
							continue;
						}
						GameObject go = Find(i.path);
						if (i.drag.HasValue)
						{
							if (go != null)
							{
								Drag(go, i);
							}
							if (i.method == "OnPress")
							{
								output.WriteLine("[Host] frame " + f + ": " + (i.down ? "drag" : "drag's release") + " on " + i.path + (go == null ? ": no such active object" : " at " + UICamera.currentTouch.pos.x + "," + UICamera.currentTouch.pos.y));
							}
							continue;
						}
						// a tap reaches no object whose collider is off (NGUI's touch never hits it)
						bool off = go != null && i.tap && go.collider != null && !go.collider.enabled;
						output.WriteLine("[Host] frame " + f + ": " + i.method + (i.value != null ? "(" + i.value + ")" : "") + " to " + i.path + (go == null ? ": no such active object" : off ? ": its collider is off, the tap reaches nothing" : ""));
						if (go != null && !off)
						{
							go.SendMessage(i.method, i.value, SendMessageOptions.DontRequireReceiver);
						}
					}
					EngineHost.Frame();
				}
				scene = Scene();
				int frames = Time.frameCount;
				// the player leaves the app: the scripts hear the pause, the game's once-a-second save writes what the
				// run did in the second after it, then they hear the quit
				output.WriteLine("[Host] frame " + frames + ": the player leaves the app");
				EngineHost.SendToAll("OnApplicationPause", true);
				EngineHost.RunFrames(31);
				EngineHost.SendToAll("OnApplicationQuit");
				output.WriteLine("[Host] scene " + Application.loadedLevelName + " after " + frames + " frames:");
				output.Write(scene);
			}
			finally
			{
				Console.SetOut(console);
			}
			return scene;
		}

		// NGUI's touch on an object: the press hits it at its point, seen by its popup's own camera (as PopupService finds
		// it; else the current one) from the screen point over it; a move drags it by the finger's delta; the release
		static void Drag(GameObject go, HostInput i)
		{
			if (i.method == "OnDrag")
			{
				UICamera.currentTouch.pos += i.drag.Value;
				UICamera.currentTouch.delta = i.drag.Value;
				UICamera.currentTouch.totalDelta += i.drag.Value;
				go.SendMessage("OnDrag", i.drag.Value, SendMessageOptions.DontRequireReceiver);
				return;
			}
			if (i.down)
			{
				UICamera.currentCamera = go.transform.root.GetComponentInChildren<Camera>() ?? UICamera.currentCamera;
				UICamera.lastHit = new RaycastHit { point = go.transform.position };
				UICamera.currentTouch.pos = UICamera.currentCamera.WorldToScreenPoint(go.transform.position);
				UICamera.currentTouch.delta = UICamera.currentTouch.totalDelta = Vector2.zero;
			}
			go.SendMessage("OnPress", i.down, SendMessageOptions.DontRequireReceiver);
		}

		// the first active object whose name is the path's last part and whose parents carry the parts before it;
		// "PATH#N" the N-th such object (the rows of a list share their names)
		public static GameObject Find(string path)
		{
			int hash = path.LastIndexOf('#');
			int n;
			if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out n))
			{
				n = 1;
			}
			else
			{
				path = path.Substring(0, hash);
			}
			string[] parts = path.Split('/');
			foreach (GameObject go in Active())
			{
				Transform t = go.transform;
				int k = parts.Length - 1;
				while (k >= 0 && t != null && t.name == parts[k])
				{
					t = t.parent;
					k--;
				}
				if (k < 0 && --n == 0)
				{
					return go;
				}
			}
			return null;
		}

		static IEnumerable<GameObject> Active()
		{
			Stack<Transform> todo = new Stack<Transform>(EngineHost.Roots().Where((g) => g.activeInHierarchy).Select((g) => g.transform).Reverse());
			while (todo.Count > 0)
			{
				Transform t = todo.Pop();
				yield return t.gameObject;
				for (int c = t.childCount - 1; c >= 0; c--)
				{
					if (t.GetChild(c).gameObject.activeInHierarchy)
					{
						todo.Push(t.GetChild(c));
					}
				}
			}
		}

		// one line per active object, indented by depth: its name, then the text of its label if it has one
		public static string Scene()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject go in Active())
			{
				int depth = 0;
				for (Transform p = go.transform.parent; p != null; p = p.parent)
				{
					depth++;
				}
				UILabel label = go.GetComponent<UILabel>();
				sb.Append(' ', 2 * depth).Append(go.name);
				if (label != null && !string.IsNullOrEmpty(label.text))
				{
					sb.Append(": \"").Append(label.text.Replace("\n", "\\n")).Append('"');
				}
				sb.Append('\n');
			}
			return sb.ToString();
		}
	}
}
