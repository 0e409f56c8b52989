/*
 * Stand-in for the Unity engine: rendering, physics, audio, animation, particles, the camera, assets and the
 * device. They are plain: they hold the values set on them and draw or play nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		// a scene's blank material asset
		internal Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		// from shader source text: the shader is named by its first quoted string
		public Material(string contents)
		{
			string[] parts = contents.Split('"');
			shader = new Shader { name = parts.Length > 1 ? parts[1] : "" };
		}

		public Shader shader { get; set; }
		public int passCount { get { return 1; } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetTexture(string propertyName, Texture texture) { m_Values[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return m_Values.TryGetValue(propertyName, out object v) ? v as Texture : null; }
		public void SetColor(string propertyName, Color color) { m_Values[propertyName] = color; }
		public bool SetPass(int pass) { return true; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Values[propertyName + "_ST"] = offset; }
	}

	public class TextAsset : Object
	{
		internal string m_Text = "";

		public string text { get { return m_Text; } }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AssetBundle : Object
	{
		// a blank bundle stands for the missing content: it holds every name, each a Resources-like asset
		public Object mainAsset { get { return Assets.Load(System.IO.Path.GetFileNameWithoutExtension(name), null); } }

		public bool Contains(string name) { return true; }
		public Object Load(string name) { return Assets.Load(name, null); }
		public Object Load(string name, Type type) { return Assets.Load(name, type); }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Load(name, type), m_Done = true }; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		public Material[] materials { get { return m_Materials; } set { m_Materials = value ?? new Material[0]; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera")
					{
						return c;
					}
				}
				return null;
			}
		}

		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float orthographicSize { get; set; } = 1f;
		public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
		public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }

		// orthographic: the screen centre is the camera position, orthographicSize is half the screen height
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = 2f * orthographicSize / Math.Max(1, Screen.height);
			Vector3 local = new Vector3((p.x - Screen.width * 0.5f) * unit, (p.y - Screen.height * 0.5f) * unit, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float unit = 2f * orthographicSize / Math.Max(1, Screen.height);
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(local.x / unit + Screen.width * 0.5f, local.y / unit + Screen.height * 0.5f, local.z);
		}

		// as Unity, the ray starts on the near clip plane: a UI camera's (NGUI's, near -10), 10 behind it
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, -10f)), transform.forward); }
	}

	public class Collider : Component
	{
		// the scene's flag (data/assets.txt: BoxCollider.m_Enabled=False starts the collider off)
		bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public int priority { get; set; } = 128;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}

	public struct AnimatorStateInfo
	{
		public int nameHash { get; internal set; }
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
		public bool loop { get; internal set; }
		public bool IsName(string name) { return Animator.StringToHash(name) == nameHash; }
	}

	public class Animator : Behaviour
	{
		int m_State, m_Left, m_Played = -1, m_Entered;
		bool m_Started;
		readonly HashSet<int> m_Triggers = new HashSet<int>();
		// the controller, scene data (data/assets.txt): its default state first, then its transitions, "From>To" at
		// the end of From's clip, "From>To:Trigger" when the trigger is set; none: each played state goes back to the
		// state it left
		string[] m_Controller = new string[0];

		public static int StringToHash(string name)
		{
			// a stable hash of the state name
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name)
				{
					h = (h ^ c) * 16777619;
				}
				return h;
			}
		}

		public void Play(string stateName) { Play(stateName, -1); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName)); }
		public void Play(int stateNameHash) { Current(); m_Left = m_State; m_State = stateNameHash; m_Played = Time.frameCount; m_Entered = Time.frameCount; }
		public void SetTrigger(string name) { m_Triggers.Add(StringToHash(name)); }
		public void SetTrigger(int id) { m_Triggers.Add(id); }

		// playback is plain: a clip ends the frame after its state is entered
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Current();
			return new AnimatorStateInfo { nameHash = m_State, length = 0f, normalizedTime = 1f };
		}

		void Current()
		{
			if (m_Controller.Length == 0)
			{
				if (m_Played >= 0 && Time.frameCount > m_Played)
				{
					m_State = m_Left;
					m_Played = -1;
				}
				return;
			}
			if (!m_Started)
			{
				m_Started = true;
				m_State = StringToHash(m_Controller[0]);
				m_Entered = Time.frameCount;
			}
			for (int i = 1; i < m_Controller.Length; i++)
			{
				string[] t = m_Controller[i].Split('>', ':');
				if (StringToHash(t[0]) == m_State && (t.Length > 2 ? m_Triggers.Remove(StringToHash(t[2])) : Time.frameCount > m_Entered))
				{
					m_State = StringToHash(t[1]);
					m_Entered = t.Length > 2 ? Time.frameCount : m_Entered + 1;
					i = 0;
				}
			}
		}
	}

	public class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1f;

		public void Play() { }
		public void Stop() { }
		public bool IsAlive() { return false; }
	}

	public class GUITexture : Behaviour
	{
	}

	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 960;
		public static float dpi { get; set; } = 320f;
	}

	public enum TouchPhase
	{
		Began = 0,
		Ended = 3,
		Canceled
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Vector3 gravity { get; set; } = new Vector3(0f, -1f, 0f);
	}

	public enum KeyCode
	{
		BackQuote = 96
	}

	public static class Input
	{
		static readonly HashSet<string> s_Buttons = new HashSet<string>();
		static readonly HashSet<string> s_Down = new HashSet<string>();
		static readonly HashSet<string> s_Up = new HashSet<string>();

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Gyroscope gyro { get; } = new Gyroscope();

		public static bool GetButton(string buttonName) { return s_Buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_Down.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return s_Up.Contains(buttonName); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key.ToString()); }

		// the host presses (down = true) or releases a button ("Fire1" or a KeyCode name) for the next frame
		public static void SetButton(string buttonName, bool down)
		{
			if (down && s_Buttons.Add(buttonName))
			{
				s_Down.Add(buttonName);
			}
			else if (!down && s_Buttons.Remove(buttonName))
			{
				s_Up.Add(buttonName);
			}
		}

		internal static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
		}
	}

	public enum DeviceType
	{
		Handheld = 1
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "StandIn Device";
		public static string deviceName { get; set; } = "standin";
		public static string operatingSystem { get; set; } = "Android OS 4.4.2 / API-19";
		public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
	}

	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }
		public static Color ambientLight { get; set; }
	}

	public struct LayerMask
	{
		static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		// each layer name asked for gets the next free layer number
		public static int NameToLayer(string layerName)
		{
			int i = s_Names.IndexOf(layerName);
			if (i < 0 && !string.IsNullOrEmpty(layerName) && s_Names.Count < 32)
			{
				s_Names.Add(layerName);
				i = s_Names.Count - 1;
			}
			return i;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}

	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;

		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	public class Collider2D : Behaviour
	{
		// a unit box around the object, scaled with it
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0f));
			}
		}
	}

	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, ~4); }

		// the nearest enabled 2D collider on an active object of the mask's layers that the ray meets
		// (a zero direction tests the origin point)
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			RaycastHit2D hit = new RaycastHit2D();
			float best = float.MaxValue;
			foreach (Collider2D c in Object.FindObjectsOfType(typeof(Collider2D)))
			{
				float t = c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 ? Enter(origin, direction, c.bounds) : -1f;
				if (t >= 0f && t <= distance && t < best)
				{
					best = t;
					hit.m_Collider = c;
				}
			}
			return hit;
		}

		static float Enter(Vector2 o, Vector2 d, Bounds b)
		{
			float tmin = 0f, tmax = float.PositiveInfinity;
			for (int axis = 0; axis < 2; axis++)
			{
				float p = axis == 0 ? o.x : o.y, v = axis == 0 ? d.x : d.y, lo = axis == 0 ? b.min.x : b.min.y, hi = axis == 0 ? b.max.x : b.max.y;
				if (Math.Abs(v) < 1E-09f)
				{
					if (p < lo || p > hi)
					{
						return -1f;
					}
					continue;
				}
				float t1 = (lo - p) / v, t2 = (hi - p) / v;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			return tmin <= tmax ? tmin : -1f;
		}
	}

	public static class GUI
	{
		// immediate-mode GUI: nothing is drawn or typed
		public static string TextField(Rect position, string text, int maxLength) { return text; }
		public static void SetNextControlName(string name) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
		}

		public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }
		// the device's answers to the game's binding calls: its id (made once per data folder; GAME_DEVICE_ID: the same data on another device) and the app's version
		// (GAME_APP_VERSION, default 1.0.0) and its language (Application.systemLanguage: "en"); the billing plug-in's object answers as IABWrapper does; any other call
		// answers the default
		public T Call<T>(string methodName, params object[] args)
		{
			object answer = m_ClassName == IABWrapper.ClassName ? IABWrapper.Call(methodName, args) : methodName == "getUUID" ? DeviceId() : methodName == "getAppVersionName" ? (Environment.GetEnvironmentVariable("GAME_APP_VERSION") ?? "1.0.0") : methodName == "getCurrentLanguage" ? Application.systemLanguage.ToString().Substring(0, 2).ToLowerInvariant() : null;
			return answer is T t ? t : default(T);
		}

		static string DeviceId()
		{
			if (Environment.GetEnvironmentVariable("GAME_DEVICE_ID") != null)
			{
				return Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
			}
			string file = System.IO.Path.Combine(Application.persistentDataPath, "device-id");
			if (!System.IO.File.Exists(file))
			{
				System.IO.File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			}
			return System.IO.File.ReadAllText(file);
		}
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
