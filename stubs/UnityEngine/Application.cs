/*
 * Stand-in for the Unity engine: Application (levels, paths settable by the host, log callback), Time (fixed step
 * a frame), Debug (to the console), PlayerPrefs (kept in a file under persistentDataPath) and the attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Imitates a few Unity engine classes so the game runs outside the engine: platform, network
	/// and language are fixed values a host may set, time moves by a fixed step each frame, and
	/// logs go to the console.
	/// </summary>
	public enum RuntimePlatform
	{
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static readonly string s_Base = Path.Combine(Path.GetTempPath(), "unity-standin");
		static LogCallback s_LogCallback;
		static bool s_InCallback;

		static string s_Persistent = Path.Combine(s_Base, "persistent"), s_Cache = Path.Combine(s_Base, "cache"), s_Data = Path.Combine(s_Base, "data");

		// settable by the host; the folders exist as on a device
		public static string persistentDataPath { get { return Existing(s_Persistent); } set { s_Persistent = value; } }
		public static string temporaryCachePath { get { return Existing(s_Cache); } set { s_Cache = value; } }
		public static string dataPath { get { return Existing(s_Data); } set { s_Data = value; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName { get; internal set; } = "";

		static string Existing(string dir)
		{
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static void LoadLevel(string name) { EngineHost.RequestLevel(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return EngineHost.RequestLevel(name); }

		/// <summary>
		/// Only prints the address, where Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }

		public static void Quit()
		{
			Console.WriteLine("[Quit] Application.Quit");
			EngineHost.quitRequested = true;
		}

		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			// a message logged by the callback itself is not handed back to it
			if (s_LogCallback != null && !s_InCallback)
			{
				s_InCallback = true;
				try
				{
					s_LogCallback(condition, stackTrace, type);
				}
				catch (Exception e)
				{
					Console.WriteLine("[Exception] in log callback: " + e);
				}
				finally
				{
					s_InCallback = false;
				}
			}
		}
	}

	public static class Time
	{
		static float s_Unscaled;

		public static float time { get; private set; }
		/// <summary>
		/// Unlike Unity, where deltaTime is the measured length of the last frame, this is always
		/// the host's fixed step scaled by timeScale.
		/// </summary>
		public static float deltaTime { get { return EngineHost.frameStep * timeScale; } }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Counts only the steps passed to Advance, not wall-clock time as Unity does.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_Unscaled; } }
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			time += step * timeScale;
			s_Unscaled += step;
			frameCount++;
		}

		internal static void Reset()
		{
			time = 0f;
			s_Unscaled = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return EngineHost.debugBuild; } }

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }

		public static void LogException(Exception exception)
		{
			string text = exception.GetType().FullName + ": " + exception.Message;
			Console.WriteLine("[Exception] " + text + Environment.NewLine + exception.StackTrace);
			Application.Log(text, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine("[" + type + "] " + text);
			Application.Log(text, "", type);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static string s_File;

		static Dictionary<string, string> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (s_Values == null || s_File != file)
				{
					s_File = file;
					s_Values = new Dictionary<string, string>();
					if (File.Exists(file))
					{
						foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
							{
								s_Values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
							}
						}
					}
				}
				return s_Values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}

		// a new player process reads the file again
		internal static void Reset() { s_Values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }

		// written through to the file at once
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
		public static void SetInt(string key, int value) { SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { SetString(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out string v) && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int r) ? r : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float r) ? r : defaultValue; }

		public static void Save()
		{
			Dictionary<string, string> values = Values;
			Directory.CreateDirectory(Path.GetDirectoryName(s_File));
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in values)
			{
				sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			}
			File.WriteAllText(s_File, sb.ToString());
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		/// <summary>
		/// The text is dropped here; Unity keeps it in the attribute's tooltip field.
		/// </summary>
		public TooltipAttribute(string tooltip)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
