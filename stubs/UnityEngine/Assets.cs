/*
 * Stand-in for the Unity engine: scenes, prefabs and Resources. No scene or prefab file exists; data/assets.txt
 * names each scene and prefab with its root script(s):  <name><TAB><Script>[,<Script2>...]  (a child object as
 * <name>/<childPath><TAB><Script>; a non-component type such as TextAsset or Texture2D makes the name an asset of
 * that type; a token Script.field=path[;path...] sets a script's reference field to objects of the same scene or
 * prefab, paths from its root, "." the root, or to prefabs, or a field of values to the values, and the token
 * GameObject.m_ActiveSelf=False makes an object that the scene holds inactive). Built objects get what a scene
 * would give their other serialized fields: empty arrays, lists and strings, the scene's script of the field's type
 * when it holds one, else blank placeholder objects. Instantiate clones a GameObject tree with its serialized fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Assets
	{
		static Dictionary<string, List<KeyValuePair<string, string[]>>> s_Table;
		static List<string> s_Order;
		static string s_Loaded;
		static string s_Found;
		// the scripts of the scene or prefab being built: a reference to a game script that it holds once gets that one
		static List<Component> s_Built;
		// the fields that data/assets.txt sets (to null, too: a path that names nothing)
		static HashSet<KeyValuePair<object, FieldInfo>> s_Wired = new HashSet<KeyValuePair<object, FieldInfo>>();
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		internal static string FilePath
		{
			get
			{
				if (EngineHost.assetsFile != null || s_Found != null)
				{
					return EngineHost.assetsFile ?? s_Found;
				}
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				{
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					{
						string f = Path.Combine(d.FullName, "data", "assets.txt");
						if (File.Exists(f))
						{
							return s_Found = f;
						}
					}
				}
				return null;
			}
		}

		static Dictionary<string, List<KeyValuePair<string, string[]>>> Table
		{
			get
			{
				string file = FilePath;
				if (s_Table == null || s_Loaded != file)
				{
					s_Loaded = file;
					s_Table = new Dictionary<string, List<KeyValuePair<string, string[]>>>(StringComparer.OrdinalIgnoreCase);
					s_Order = new List<string>();
					if (file == null)
					{
						Debug.LogWarning("data/assets.txt not found: scenes and prefabs are empty");
						return s_Table;
					}
					foreach (string raw in File.ReadAllLines(file))
					{
						string line = raw.Trim();
						int tab = line.IndexOf('\t');
						if (line.Length == 0 || line.StartsWith("#") || tab < 0)
						{
							continue;
						}
						string name = line.Substring(0, tab).Trim();
						string[] scripts = line.Substring(tab + 1).Split(',').Select((s) => s.Trim()).Where((s) => s.Length > 0).ToArray();
						string child = "";
						string key = name;
						if (!s_Table.ContainsKey(name))
						{
							// "<name>/<childPath>" of a name already listed
							foreach (string known in s_Order)
							{
								if (name.StartsWith(known + "/", StringComparison.OrdinalIgnoreCase))
								{
									key = known;
									child = name.Substring(known.Length + 1);
									break;
								}
							}
						}
						if (!s_Table.TryGetValue(key, out List<KeyValuePair<string, string[]>> entries))
						{
							entries = new List<KeyValuePair<string, string[]>>();
							s_Table[key] = entries;
							s_Order.Add(key);
						}
						entries.Add(new KeyValuePair<string, string[]>(child, scripts));
					}
				}
				return s_Table;
			}
		}

		internal static void Reset()
		{
			s_Table = null;
			s_Cache.Clear();
		}

		internal static int IndexOf(string name)
		{
			Table.ToString();
			return s_Order.FindIndex((n) => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
		}

		internal static void BuildScene(string name)
		{
			if (!Table.ContainsKey(name))
			{
				Debug.LogWarning("Scene '" + name + "' is not named in data/assets.txt: it is built empty");
			}
			GameObject root = Build(name, name, false);
			// a new scene's default content: the main camera
			if (Camera.main == null)
			{
				GameObject cam = new GameObject("Main Camera");
				cam.tag = "MainCamera";
				cam.AddComponent<Camera>();
			}
			root.SetActive(true);
		}

		// the object named in the table, inactive while its scripts are added and their fields filled
		static GameObject Build(string key, string objectName, bool template)
		{
			GameObject root = new GameObject(objectName);
			root.m_ActiveSelf = false;
			root.m_Template = template;
			if (!Table.TryGetValue(key, out List<KeyValuePair<string, string[]>> entries))
			{
				return root;
			}
			List<Component> added = new List<Component>();
			List<Component> outerBuilt = s_Built;
			HashSet<KeyValuePair<object, FieldInfo>> outerWired = s_Wired;
			s_Wired = new HashSet<KeyValuePair<object, FieldInfo>>();
			List<KeyValuePair<GameObject, string>> wires = new List<KeyValuePair<GameObject, string>>();
			foreach (KeyValuePair<string, string[]> e in entries)
			{
				GameObject target = root;
				if (e.Key.Length > 0)
				{
					foreach (string part in e.Key.Split('/'))
					{
						Transform t = target.transform.Find(part);
						if (t == null)
						{
							t = new GameObject(part).transform;
							t.SetParent(target.transform, false);
						}
						target = t.gameObject;
					}
				}
				foreach (string script in e.Value)
				{
					if (script.Contains("="))
					{
						wires.Add(new KeyValuePair<GameObject, string>(target, script));
						continue;
					}
					Type type = EngineHost.FindType(script);
					if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
					{
						if (type == null || type.IsAbstract)
						{
							Debug.LogWarning("data/assets.txt: no script named " + script + " (" + key + ")");
						}
						continue;
					}
					added.Add(target.AddComponentRaw(type));
				}
			}
			foreach (KeyValuePair<GameObject, string> w in wires)
			{
				Wire(root, w.Key, w.Value);
			}
			s_Built = added;
			foreach (Component c in added)
			{
				Fill(c, true);
			}
			s_Built = outerBuilt;
			s_Wired = outerWired;
			return root;
		}

		// "Script.field=path[;path...]": the scene's reference from a script's field to objects of this scene or
		// prefab (paths from its root object, "." the root itself) or to a prefab named in the table, one per element
		// for an array or list; for a field of strings, numbers, an enum or a Vector3 ("x y z") the values themselves
		// ("GameObject.m_ActiveSelf=False": an object that the scene holds inactive; "GameObject.tag=T" its tag)
		static void Wire(GameObject root, GameObject target, string spec)
		{
			int eq = spec.IndexOf('=');
			int dot = spec.LastIndexOf('.', eq);
			object owner = dot < 0 ? null : spec.Substring(0, dot) == "GameObject" ? target : (object)target.m_Components.FirstOrDefault((c) => c.GetType().Name == spec.Substring(0, dot) || c.GetType().FullName == spec.Substring(0, dot));
			FieldInfo f = owner == null ? null : owner is GameObject ? typeof(GameObject).GetField(spec.Substring(dot + 1, eq - dot - 1), BindingFlags.Instance | BindingFlags.NonPublic) ?? typeof(GameObject).GetField("<" + spec.Substring(dot + 1, eq - dot - 1) + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) : SerializedFields(owner.GetType()).FirstOrDefault((x) => x.Name == spec.Substring(dot + 1, eq - dot - 1));
			if (f == null)
			{
				Debug.LogWarning("data/assets.txt: no field " + spec.Substring(0, eq) + " on " + target.name);
				return;
			}
			s_Wired.Add(new KeyValuePair<object, FieldInfo>(owner, f));
			Type ft = f.FieldType;
			Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : ft;
			List<object> values = new List<object>();
			foreach (string path in spec.Substring(eq + 1).Split(';'))
			{
				if (et == typeof(Vector3))
				{
					float[] v = path.Split(' ').Select((x) => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
					values.Add(new Vector3(v[0], v[1], v[2]));
					continue;
				}
				if (et == typeof(string) || et.IsPrimitive || et.IsEnum)
				{
					values.Add(et == typeof(string) ? path : et.IsEnum ? Enum.Parse(et, path) : Convert.ChangeType(path, et, System.Globalization.CultureInfo.InvariantCulture));
					continue;
				}
				if (!typeof(Object).IsAssignableFrom(et))
				{
					// an element of a serializable class: "field:value field:value ..." (an array field's values joined by
					// "|", a Vector2 as "x/y"); its other fields as a scene leaves them
					object e = Activator.CreateInstance(et);
					Fill(e, false);
					foreach (string[] kv in path.Split(' ').Where((x) => x.Length > 0).Select((x) => x.Split(':')))
					{
						FieldInfo ef = et.GetField(kv[0]);
						Type vt = ef.FieldType.IsArray ? ef.FieldType.GetElementType() : ef.FieldType;
						object[] vs = (ef.FieldType.IsArray ? kv[1].Split('|') : new[] { kv[1] }).Select((x) => vt == typeof(Vector2) ? new Vector2(float.Parse(x.Split('/')[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(x.Split('/')[1], System.Globalization.CultureInfo.InvariantCulture)) : vt == typeof(string) ? x : vt.IsEnum ? Enum.Parse(vt, x) : Convert.ChangeType(x, vt, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
						Array a = Array.CreateInstance(vt, vs.Length);
						Array.Copy(vs, a, vs.Length);
						ef.SetValue(e, ef.FieldType.IsArray ? a : vs[0]);
					}
					values.Add(e);
					continue;
				}
				Transform t = path == "." ? root.transform : root.transform.Find(path);
				if (t == null && path.Contains("/") && Table.ContainsKey(path))
				{
					t = ((GameObject)Load(path, typeof(GameObject))).transform;
				}
				values.Add(t == null ? null : et == typeof(GameObject) ? t.gameObject : et == typeof(Transform) ? t : (object)t.gameObject.GetComponent(et));
			}
			if (ft.IsArray)
			{
				Array a = Array.CreateInstance(et, values.Count);
				for (int i = 0; i < values.Count; i++)
				{
					a.SetValue(values[i], i);
				}
				f.SetValue(owner, a);
			}
			else if (ft != et)
			{
				IList l = (IList)Activator.CreateInstance(ft);
				values.ForEach((v) => l.Add(v));
				f.SetValue(owner, l);
			}
			else
			{
				f.SetValue(owner, values[0]);
			}
		}

		// ---- Resources ----

		internal static Object Load(string path, Type type)
		{
			string cacheKey = path + "|" + (type == null ? "" : type.FullName);
			if (s_Cache.TryGetValue(cacheKey, out Object cached) && cached)
			{
				return cached;
			}
			Object result;
			Type declared = AssetType(path);
			string shortName = path.Substring(path.LastIndexOf('/') + 1);
			if (Table.ContainsKey(path) && declared == null && (type == null || type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject go = Build(path, shortName, true);
				result = type != null && typeof(Component).IsAssignableFrom(type) ? (Object)go.GetComponent(type) : go;
			}
			else
			{
				if (type == null || type == typeof(Object))
				{
					// untyped and not named in the table: a text file under data/resources makes a TextAsset,
					// a path through a "Texture..." folder a Texture2D, anything else a GameObject
					type = declared ?? (ReadText(path) != null ? typeof(TextAsset) : path.Split('/').Any((s) => s.StartsWith("Texture", StringComparison.OrdinalIgnoreCase)) ? typeof(Texture2D) : typeof(GameObject));
				}
				result = Blank(type, shortName, path);
			}
			if (result != null)
			{
				s_Cache[cacheKey] = result;
			}
			return result;
		}

		// a table entry naming a non-component type makes the name an asset of that type
		static Type AssetType(string path)
		{
			if (Table.TryGetValue(path, out List<KeyValuePair<string, string[]>> entries))
			{
				foreach (string s in entries.SelectMany((e) => e.Value))
				{
					Type t = EngineHost.FindType(s);
					if (t != null && typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
					{
						return t;
					}
				}
			}
			return null;
		}

		// a blank object of the asked type: a template GameObject (with the component if one was asked) or an asset
		internal static Object Blank(Type type, string name, string path)
		{
			if (type == typeof(Texture))
			{
				type = typeof(Texture2D);
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name);
				go.m_ActiveSelf = false;
				go.m_Template = true;
				if (type == typeof(GameObject))
				{
					return go;
				}
				if (type == typeof(Transform))
				{
					return go.transform;
				}
				if (type.IsAbstract)
				{
					return null;
				}
				Component c = go.AddComponentRaw(type);
				Fill(c, false);
				return c;
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
			{
				return null;
			}
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			if (o is TextAsset ta && path != null)
			{
				ta.m_Text = ReadText(path) ?? "";
			}
			return o;
		}

		// a TextAsset's text: a file data/resources/<path>.* next to assets.txt, null if there is none
		static string ReadText(string path)
		{
			string file = FilePath;
			if (file == null)
			{
				return null;
			}
			string dir = Path.Combine(Path.GetDirectoryName(file), "resources", Path.GetDirectoryName(path) ?? "");
			string stem = Path.GetFileName(path);
			if (Directory.Exists(dir))
			{
				string f = Directory.GetFiles(dir).FirstOrDefault((x) => Path.GetFileName(x) == stem || Path.GetFileNameWithoutExtension(x) == stem);
				if (f != null)
				{
					return File.ReadAllText(f);
				}
			}
			return null;
		}

		// ---- serialized fields ----

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, 0)))
					{
						yield return f;
					}
				}
			}
		}

		static bool Serializable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (depth > 1 || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer)
			{
				return false;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(t.GetGenericArguments()[0], depth + 1);
			}
			if (t.Namespace == "UnityEngine" && t.IsValueType)
			{
				return true;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !t.IsAbstract && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// gives a built object's fields what a scene would: empty arrays, lists and strings; with placeholders
		// also a blank child object for each reference to a component or GameObject, and blank assets
		internal static void Fill(object target, bool placeholders)
		{
			Component owner = target as Component;
			IEnumerable<FieldInfo> fields = owner != null ? SerializedFields(target.GetType()) : PlainFields(target.GetType());
			foreach (FieldInfo f in fields)
			{
				if (f.GetValue(target) != null || s_Wired.Contains(new KeyValuePair<object, FieldInfo>(target, f)) || (owner != null && f.DeclaringType.Namespace == "UnityEngine" && f.DeclaringType.Assembly == typeof(Object).Assembly))
				{
					continue;
				}
				Type ft = f.FieldType;
				object value = null;
				if (ft == typeof(string))
				{
					value = "";
				}
				else if (ft.IsArray)
				{
					value = Array.CreateInstance(ft.GetElementType(), 0);
				}
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				{
					value = Activator.CreateInstance(ft);
				}
				else if (!placeholders || ft.IsAbstract)
				{
					continue;
				}
				else if (s_Built != null && ft.Assembly != typeof(Object).Assembly && s_Built.Count((c) => ft.IsInstanceOfType(c)) == 1)
				{
					value = s_Built.First((c) => ft.IsInstanceOfType(c));
				}
				else if ((ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) && owner != null)
				{
					GameObject child = new GameObject(f.Name);
					child.transform.SetParent(owner.transform, false);
					value = ft == typeof(GameObject) ? child : ft == typeof(Transform) ? child.transform : (object)child.AddComponentRaw(ft);
					if (value is Component pc && !(value is Transform))
					{
						Fill(pc, false);
					}
				}
				else if (typeof(Object).IsAssignableFrom(ft))
				{
					value = Blank(ft, f.Name, null);
				}
				else if (!ft.IsValueType && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					value = Activator.CreateInstance(ft);
					Fill(value, false);
				}
				if (value != null)
				{
					f.SetValue(target, value);
				}
			}
		}

		static IEnumerable<FieldInfo> PlainFields(Type t)
		{
			return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where((f) => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, 0));
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Action<Transform> place)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(source, null, map, pairs);
			root.name = source.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				foreach (FieldInfo f in SerializedFields(p.Key.GetType()))
				{
					f.SetValue(p.Value, CloneValue(f.GetValue(p.Key), map, 0));
				}
			}
			place?.Invoke(root.transform);
			if (source.m_Template || source.m_ActiveSelf)
			{
				root.SetActive(true);
			}
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name);
			go.m_ActiveSelf = parent != null && source.m_ActiveSelf;
			go.layer = source.layer;
			go.tag = source.tag;
			map[source] = go;
			map[source.transform] = go.transform;
			Transform t = go.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GameObject = go;
				go.m_Components.Add(n);
				if (c is Behaviour b)
				{
					((Behaviour)n).SetEnabledRaw(b.enabled);
				}
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in source.transform.m_Children)
			{
				CloneTree(child.gameObject, t, map, pairs);
			}
			return go;
		}

		static object CloneValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType)
			{
				return v;
			}
			if (v is Object o)
			{
				return map.TryGetValue(o, out object n) ? n : o;
			}
			if (v is Array a)
			{
				Array r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					r.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				}
				return r;
			}
			if (v is IList list && v.GetType().IsGenericType)
			{
				IList r = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in list)
				{
					r.Add(CloneValue(x, map, depth + 1));
				}
				return r;
			}
			if (depth < 8 && v.GetType().IsDefined(typeof(SerializableAttribute), false) && v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object r = Activator.CreateInstance(v.GetType(), true);
				foreach (FieldInfo f in PlainFields(v.GetType()))
				{
					f.SetValue(r, CloneValue(f.GetValue(v), map, depth + 1));
				}
				return r;
			}
			return v;
		}
	}

	public static class Resources
	{
		public static Object Load(string path) { return Assets.Load(path, null); }
		public static T Load<T>(string path) where T : Object { return (T)Assets.Load(path, typeof(T)); }
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
	}
}
