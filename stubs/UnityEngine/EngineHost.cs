/*
 * Stand-in for the Unity engine: the player loop. The host and the tests drive it: EngineHost.Reset(), Frame(),
 * RunFrames(n), Send(objectName, method, value), SendToAll(method, value), Quit(). Per frame: level load, Start,
 * Update, coroutines, Invoke, the playing animation clips, LateUpdate, end-of-frame coroutines, Destroy, then Time
 * advances by a fixed step.
 * Scripts' messages (Awake, Start, Update, ...) are methods of any visibility found by reflection; an exception in
 * one script is logged through Debug.LogException and the loop goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float frameStep = 1f / 30f;
		public static bool debugBuild;
		public static bool quitRequested;
		// data/assets.txt; null: looked for upward from the current directory and from AppContext.BaseDirectory
		public static string assetsFile;
		// how long a WWW request may take before it reports "Timed out"
		public static TimeSpan webTimeout = TimeSpan.FromSeconds(30);

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static string s_PendingLevel;
		static AsyncOperation s_PendingOp;

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
		}

		// Destroys every object and clears the loop, the time, the loaded assets and the log callback.
		public static void Reset()
		{
			// again for objects that scripts make while being destroyed (a service asked for in OnDestroy or OnDisable)
			for (int pass = 0; pass < 5 && s_Objects.Any((g) => g.transform.m_Parent == null && g.alive); pass++)
			{
				foreach (GameObject go in s_Objects.ToArray())
				{
					if (go.transform.m_Parent == null && go.alive)
					{
						DestroyNow(go);
					}
				}
			}
			s_Objects.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
			s_PendingLevel = null;
			s_PendingOp = null;
			quitRequested = false;
			Time.Reset();
			Assets.Reset();
			PlayerPrefs.Reset();
			Application.loadedLevelName = "";
			Application.RegisterLogCallback(null);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Frame();
			}
		}

		public static void Frame()
		{
			if (s_PendingLevel != null)
			{
				LoadPendingLevel();
			}
			RunStarts();
			// FixedUpdate runs exactly once per frame in this stub, right after the Start pass,
			// with no time step of its own; Unity calls it zero or more times per frame, on its
			// fixed timestep.
			ForEachBehaviour("FixedUpdate");
			ForEachBehaviour("Update");
			RunCoroutines(false);
			RunInvokes();
			Animation.Advance(Time.deltaTime);
			ForEachBehaviour("LateUpdate");
			RunCoroutines(true);
			RunDestroys();
			Input.EndFrame();
			// Time moves by frameStep every frame whatever the real elapsed time, so deltaTime is
			// always the same value here; in Unity it follows the real frame time.
			Time.Advance(frameStep);
		}

		// Delivers a message (0 or 1 parameter) to the scripts of the active object with this name or "a/b" path,
		// as a tap or a plug-in would; false when no such object is active.
		public static bool Send(string objectName, string method, object value = null)
		{
			GameObject go = GameObject.Find(objectName);
			if (go == null)
			{
				return false;
			}
			go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
			return true;
		}

		// Delivers an engine message (0 or 1 parameter) to the scripts of every active object, as the engine sends
		// OnApplicationPause and OnApplicationQuit.
		public static void SendToAll(string method, object value = null)
		{
			foreach (GameObject go in Roots().SelectMany((r) => r.Subtree(false)).ToArray())
			{
				go.Deliver(method, value);
			}
		}

		// The player quitting, after OnApplicationQuit: the scene's objects are destroyed, then those kept across
		// levels (their OnDestroy runs).
		public static void Quit()
		{
			foreach (GameObject go in Roots().OrderBy((g) => g.m_Keep))
			{
				if (go.alive)
				{
					DestroyNow(go);
				}
			}
		}

		// The scene's root objects (not the prefab templates).
		public static GameObject[] Roots()
		{
			return LiveObjects().Where((g) => g.transform.parent == null && !g.m_Template).ToArray();
		}

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static GameObject[] LiveObjects()
		{
			return s_Objects.Where((g) => !g.m_Destroyed).ToArray();
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			foreach (GameObject go in LiveObjects())
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						yield return mb;
					}
				}
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<MonoBehaviour> todo = Behaviours().Where((b) => b.m_Awoken && !b.m_Started && !b.m_Destroyed).ToList();
				bool any = false;
				foreach (MonoBehaviour b in todo)
				{
					if (!b.m_Started && !b.m_Destroyed && b.enabled && b.gameObject.activeInHierarchy)
					{
						b.m_Started = true;
						any = true;
						object r = Message(b, "Start");
						if (r is IEnumerator e)
						{
							StartCoroutine(b, e, "Start");
						}
					}
				}
				if (!any)
				{
					break;
				}
			}
		}

		static void ForEachBehaviour(string message)
		{
			foreach (MonoBehaviour b in Behaviours().ToList())
			{
				if (b.m_Started && !b.m_Destroyed && b.enabled && b.gameObject.activeInHierarchy)
				{
					Message(b, message);
				}
			}
		}

		// calls a no-parameter message if the script has it
		internal static object Message(MonoBehaviour b, string name)
		{
			MethodInfo m = FindMessage(b.GetType(), name, null);
			return m != null && m.GetParameters().Length == 0 ? Call(b, m, null) : null;
		}

		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + (value != null);
			if (s_Messages.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where((m) => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
				found = ms.FirstOrDefault((m) => m.GetParameters().Length == (value != null ? 1 : 0)) ?? ms.FirstOrDefault();
			}
			s_Messages[key] = found;
			return found;
		}

		internal static object Call(Object target, MethodInfo m, object[] args)
		{
			try
			{
				if (args != null && args.Length == 1)
				{
					Type pt = m.GetParameters()[0].ParameterType;
					if (args[0] == null && pt.IsValueType)
					{
						args[0] = Activator.CreateInstance(pt);
					}
					else if (args[0] != null && !pt.IsInstanceOfType(args[0]))
					{
						args[0] = Convert.ChangeType(args[0], pt);
					}
				}
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// Awake and OnEnable for a component added to an active object
		internal static void Activate(Component c)
		{
			if (c is Behaviour b && !b.m_Destroyed)
			{
				if (!b.m_Awoken)
				{
					b.m_Awoken = true;
					if (b is MonoBehaviour mb)
					{
						Message(mb, "Awake");
					}
				}
				if (b.enabled && !b.m_OnEnabled && !b.m_Destroyed && b.gameObject.activeInHierarchy)
				{
					b.m_OnEnabled = true;
					if (b is MonoBehaviour mb2)
					{
						Message(mb2, "OnEnable");
					}
				}
			}
		}

		static void Deactivate(Behaviour b)
		{
			if (b.m_OnEnabled)
			{
				b.m_OnEnabled = false;
				if (b is MonoBehaviour mb)
				{
					Message(mb, "OnDisable");
				}
			}
		}

		// after an object's active state or parent changed: Awake/OnEnable/OnDisable through its subtree
		internal static void Reactivate(GameObject root)
		{
			List<GameObject> all = new List<GameObject> { root };
			for (int i = 0; i < all.Count; i++)
			{
				foreach (Transform c in all[i].transform.m_Children)
				{
					all.Add(c.gameObject);
				}
			}
			foreach (GameObject go in all)
			{
				bool active = go.activeInHierarchy;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!(c is Behaviour b) || b.m_Destroyed)
					{
						continue;
					}
					if (active && go.activeInHierarchy)
					{
						Activate(b);
					}
					else if (!active)
					{
						Deactivate(b);
						if (b is MonoBehaviour mb)
						{
							StopCoroutines(mb, (x) => true);
						}
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.m_GameObject == null || !b.gameObject.activeInHierarchy || b.m_Destroyed)
			{
				return;
			}
			if (b.enabled)
			{
				Activate(b);
			}
			else
			{
				Deactivate(b);
			}
		}

		internal static Type FindType(string name)
		{
			if (s_Types.TryGetValue(name, out Type t))
			{
				return t;
			}
			t = SearchType(name);
			if (t == null)
			{
				// the game's assembly may not be loaded yet: load those next to the program
				foreach (string dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				{
					try
					{
						AssemblyName an = AssemblyName.GetAssemblyName(dll);
						if (!AppDomain.CurrentDomain.GetAssemblies().Any((a) => a.GetName().Name == an.Name))
						{
							Assembly.Load(an);
						}
					}
					catch (Exception)
					{
					}
				}
				t = SearchType(name);
			}
			s_Types[name] = t;
			return t;
		}

		static Type SearchType(string name)
		{
			Type t = null;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where((x) => x != null).ToArray();
				}
				t = types.FirstOrDefault((x) => x.FullName == name) ?? types.FirstOrDefault((x) => x.Name == name && typeof(Object).IsAssignableFrom(x));
				if (t != null)
				{
					break;
				}
			}
			return t;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				return null;
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (c.m_Stack.Count > 0 && !c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.m_Done = true;
					break;
				}
				if (!more)
				{
					c.m_Stack.Pop();
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Wait = cur;
				c.m_YieldFrame = Time.frameCount;
				if (cur is WaitForSeconds w)
				{
					c.m_WaitUntil = Time.time + w.m_Seconds;
				}
				return;
			}
			c.m_Done = true;
			s_Coroutines.Remove(c);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done)
				{
					continue;
				}
				if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy)
				{
					c.m_Done = true;
					s_Coroutines.Remove(c);
					continue;
				}
				object w = c.m_Wait;
				bool ready;
				if (w is WaitForEndOfFrame)
				{
					ready = endOfFrame;
				}
				else if (endOfFrame)
				{
					ready = false;
				}
				else if (w is WaitForSeconds)
				{
					ready = Time.time >= c.m_WaitUntil && Time.frameCount > c.m_YieldFrame;
				}
				else if (w is Coroutine other)
				{
					ready = other.m_Done;
				}
				else if (w is AsyncOperation op)
				{
					ready = op.isDone;
				}
				else
				{
					// A yielded null, WaitForFixedUpdate or any other value resumes on the next
					// frame, after that frame's Update. Unity resumes a WaitForFixedUpdate right
					// after the next FixedUpdate instead.
					ready = Time.frameCount > c.m_YieldFrame;
				}
				if (ready)
				{
					Step(c);
				}
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Owner == (object)owner && which(c))
				{
					c.m_Done = true;
					s_Coroutines.Remove(c);
				}
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll((i) => i.owner == (object)owner && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_Invokes.ToArray())
			{
				if (!i.owner)
				{
					s_Invokes.Remove(i);
					continue;
				}
				if (Time.time + 1E-05f < i.due)
				{
					continue;
				}
				if (i.repeat > 0f)
				{
					i.due += i.repeat;
				}
				else
				{
					s_Invokes.Remove(i);
				}
				MethodInfo m = FindMessage(i.owner.GetType(), i.method, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				}
				else if (i.owner.gameObject.activeInHierarchy)
				{
					Call(i.owner, m, m.GetParameters().Length == 0 ? null : new object[] { null });
				}
			}
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (!obj.m_DestroyPending)
			{
				obj.m_DestroyPending = true;
				s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			}
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
			{
				if (d.Value <= Time.time + 1E-05f)
				{
					s_Destroys.Remove(d);
					if (d.Key)
					{
						DestroyNow(d.Key);
					}
				}
			}
			s_Objects.RemoveAll((g) => g.m_Destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				List<GameObject> all = go.Subtree(true);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						EndComponent(c);
					}
				}
				go.transform.m_Parent?.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
				foreach (GameObject g in all)
				{
					g.m_Destroyed = true;
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component comp)
			{
				EndComponent(comp);
				comp.m_GameObject?.m_Components.Remove(comp);
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void EndComponent(Component c)
		{
			if (c.m_Destroyed)
			{
				return;
			}
			if (c is Behaviour b)
			{
				Deactivate(b);
				if (b is MonoBehaviour mb)
				{
					StopCoroutines(mb, (x) => true);
					CancelInvoke(mb, null);
					if (b.m_Awoken)
					{
						Message(mb, "OnDestroy");
					}
				}
			}
			c.m_Destroyed = true;
		}

		// ---- levels ----

		internal static AsyncOperation RequestLevel(string name)
		{
			s_PendingLevel = name;
			s_PendingOp = new AsyncOperation();
			return s_PendingOp;
		}

		static void LoadPendingLevel()
		{
			string name = s_PendingLevel;
			AsyncOperation op = s_PendingOp;
			s_PendingLevel = null;
			s_PendingOp = null;
			foreach (GameObject go in Roots())
			{
				if (!go.m_Keep && go.alive)
				{
					DestroyNow(go);
				}
			}
			s_Objects.RemoveAll((g) => g.m_Destroyed);
			Application.loadedLevelName = name;
			Assets.BuildScene(name);
			int index = Assets.IndexOf(name);
			foreach (MonoBehaviour b in Behaviours().ToList())
			{
				if (b.gameObject.activeInHierarchy && b.enabled && b.alive)
				{
					MethodInfo m = FindMessage(b.GetType(), "OnLevelWasLoaded", index);
					if (m != null)
					{
						Call(b, m, m.GetParameters().Length == 0 ? null : new object[] { index });
					}
				}
			}
			// The operation is marked done in the same frame that builds the level, and its result
			// is all-or-nothing. Unity's asynchronous load spreads the work over several frames.
			op.m_Done = true;
		}
	}
}
