/*
 * Stand-in for the Unity engine: Object (destroyed objects compare equal to null, Destroy at the end of the frame,
 * Instantiate cloning a GameObject tree with its serialized fields) and GameObject (components, activation,
 * Find, SendMessage by reflection).
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyPending;

		public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }

		internal bool alive { get { return !m_Destroyed; } }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.m_Destroyed, bn = ReferenceEquals(b, null) || b.m_Destroyed;
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && m_Destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj)
			{
				EngineHost.ScheduleDestroy(obj, t);
			}
		}
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go)
			{
				go.transform.root.gameObject.m_Keep = true;
			}
		}

		public static Object Instantiate(Object original) { return Assets.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Assets.Clone(original, (t) => { t.position = position; t.rotation = rotation; });
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go.m_Components)
					{
						if (type.IsInstanceOfType(c) && c)
						{
							found.Add(c);
						}
					}
				}
			}
			return found.ToArray();
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_Keep;
		internal bool m_Template;
		Transform m_Transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineHost.Register(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					GameObject go = t.m_GameObject;
					if (!go.m_ActiveSelf || go.m_Destroyed || go.m_Template)
					{
						return false;
					}
				}
				return true;
			}
		}

		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			m_ActiveSelf = value;
			EngineHost.Reactivate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = AddComponentRaw(type);
			if (c != null && activeInHierarchy)
			{
				EngineHost.Activate(c);
			}
			return c;
		}

		public Component AddComponent(string className)
		{
			Type t = EngineHost.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no script named " + className);
				return null;
			}
			return AddComponent(t);
		}

		internal Component AddComponentRaw(Type type)
		{
			if (type == typeof(Transform))
			{
				return m_Transform;
			}
			foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type req = ((RequireComponent)a).m_Type0;
				if (!req.IsAbstract && GetComponent(req) == null)
				{
					AddComponentRaw(req);
				}

			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, false, true, list);
			return list.ToArray();
		}

		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

		public Component GetComponentInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, true, false, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Collect(type, true, includeInactive, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (t.m_GameObject.activeInHierarchy)
				{
					Component c = t.m_GameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		internal void Collect(Type type, bool children, bool includeInactive, List<Component> list, bool top = true)
		{
			if (top && !includeInactive && !activeInHierarchy && !m_Template)
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					list.Add(c);
				}
			}
			if (children)
			{
				foreach (Transform child in m_Transform.m_Children.ToArray())
				{
					if (includeInactive || child.m_GameObject.m_ActiveSelf)
					{
						child.m_GameObject.Collect(type, true, includeInactive, list, false);
					}
				}
			}
		}

		static T[] Cast<T>(Component[] src)
		{
			T[] r = new T[src.Length];
			for (int i = 0; i < src.Length; i++)
			{
				r[i] = (T)(object)src[i];
			}
			return r;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in EngineHost.LiveObjects())
				{
					// "/a/b" starts at a root object; "a/b" at any object named a
					if ((go.m_Transform.m_Parent == null || !name.StartsWith("/")) && go.name == parts[0] && go.activeInHierarchy)
					{
						Transform t = parts.Length > 1 ? go.m_Transform.Find(parts[1]) : go.m_Transform;
						if (t != null && t.m_GameObject.activeInHierarchy)
						{
							return t.m_GameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal List<GameObject> Subtree(bool includeInactive)
		{
			List<GameObject> list = new List<GameObject> { this };
			for (int i = 0; i < list.Count; i++)
			{
				foreach (Transform c in list[i].m_Transform.m_Children)
				{
					if (includeInactive || c.m_GameObject.activeInHierarchy)
					{
						list.Add(c.m_GameObject);
					}
				}
			}
			return list;
		}

		// calls the method on every enabled script of this object that has one (0 or 1 parameter)
		internal bool Deliver(string methodName, object value)
		{
			bool found = false;
			if (!activeInHierarchy)
			{
				return false;
			}
			foreach (Component c in m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.m_Destroyed)
				{
					continue;
				}
				MethodInfo m = EngineHost.FindMessage(c.GetType(), methodName, value);
				if (m != null)
				{
					found = true;
					object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
					EngineHost.Call(mb, m, args);
				}
			}
			return found;
		}
	}
}
