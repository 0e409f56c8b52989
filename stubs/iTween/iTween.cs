/*
 * Stands in for the iTween animation plug-in: each MoveTo, MoveBy, ScaleTo, ScaleBy or
 * ShakePosition adds an iTween component to the object that moves, scales or shakes it over
 * "time" after "delay" with the given ease (looping back and forth for looptype pingPong), then
 * sends "oncomplete" to "oncompletetarget" (default: the object).
 * Hash builds the argument table, Stop ends the object's tweens and StopByName those by "name",
 * PathLength and PutOnPath measure and place along a path of points (straight between them), and
 * iTweenPath keeps the named paths of the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInSine,
		easeOutElastic
	}

	public enum LoopType
	{
		pingPong
	}

	enum Kind
	{
		Move,
		MoveBy,
		Scale,
		ScaleBy,
		Shake
	}

	Kind m_Kind;
	Hashtable m_Args;
	float m_Time, m_Delay, m_Elapsed;
	EaseType m_Ease;
	bool m_PingPong, m_IsLocal, m_Started, m_Stopped;
	Vector3 m_From, m_To;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args);
	}

	public static void MoveBy(GameObject target, Hashtable args)
	{
		Launch(target, Kind.MoveBy, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Scale, args);
	}

	public static void ScaleBy(GameObject target, Hashtable args)
	{
		Launch(target, Kind.ScaleBy, args);
	}

	public static void ShakePosition(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Kind.Shake, Hash("amount", amount, "time", time));
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Stop();
		}
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (name == tween.Arg("name") as string)
			{
				tween.Stop();
			}
		}
	}

	public static float PathLength(Vector3[] path)
	{
		float length = 0f;
		for (int i = 1; path != null && i < path.Length; i++)
		{
			length += (path[i] - path[i - 1]).magnitude;
		}
		return length;
	}

	public static void PutOnPath(GameObject target, Vector3[] path, float percent)
	{
		if (path == null || path.Length == 0)
		{
			return;
		}
		float distance = Mathf.Clamp01(percent) * PathLength(path);
		for (int i = 1; i < path.Length; i++)
		{
			float length = (path[i] - path[i - 1]).magnitude;
			if (distance <= length)
			{
				target.transform.position = path[i - 1] + (path[i] - path[i - 1]) * (length > 0f ? distance / length : 1f);
				return;
			}
			distance -= length;
		}
		target.transform.position = path[path.Length - 1];
	}

	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.m_Kind = kind;
		tween.m_Args = args;
		tween.m_Time = Convert.ToSingle(tween.Arg("time") ?? 1f);
		tween.m_Delay = Convert.ToSingle(tween.Arg("delay") ?? 0f);
		tween.m_Ease = tween.Arg("easetype") is EaseType ease ? ease : EaseType.linear;
		tween.m_PingPong = tween.Arg("looptype") is LoopType;
		tween.m_IsLocal = tween.Arg("islocal") is bool isLocal && isLocal;
	}

	// The argument under the given key, whatever the case of its letters.
	object Arg(string key)
	{
		foreach (DictionaryEntry entry in m_Args)
		{
			if (string.Equals(entry.Key as string, key, StringComparison.OrdinalIgnoreCase))
			{
				return entry.Value;
			}
		}
		return null;
	}

	Vector3 Position
	{
		get { return m_IsLocal ? transform.localPosition : transform.position; }
		set
		{
			if (m_IsLocal)
			{
				transform.localPosition = value;
			}
			else
			{
				transform.position = value;
			}
		}
	}

	void Begin()
	{
		m_Started = true;
		// A tween starting on the object ends any running one of the same kind.
		foreach (iTween other in GetComponents<iTween>())
		{
			if (other != this && other.m_Started && !other.m_Stopped && other.m_Kind == m_Kind)
			{
				other.Stop();
			}
		}
		Vector3 amount = Arg("amount") is Vector3 a ? a : Vector3.zero;
		switch (m_Kind)
		{
			case Kind.Move:
				m_From = Position;
				m_To = Arg("position") is Vector3 p ? p : m_From;
				m_To = new Vector3(Convert.ToSingle(Arg("x") ?? m_To.x), Convert.ToSingle(Arg("y") ?? m_To.y), m_To.z);
				break;
			case Kind.MoveBy:
				// The amount is along the object's own axes, in world units.
				m_From = transform.position;
				m_To = m_From + transform.rotation * amount;
				break;
			case Kind.Scale:
				m_From = transform.localScale;
				m_To = Arg("scale") is Vector3 s ? s : m_From;
				break;
			case Kind.ScaleBy:
				m_From = transform.localScale;
				m_To = new Vector3(m_From.x * amount.x, m_From.y * amount.y, m_From.z * amount.z);
				break;
			case Kind.Shake:
				m_From = Position;
				m_To = amount;
				break;
		}
	}

	void Stop()
	{
		m_Stopped = true;
		Destroy(this);
	}

	void Update()
	{
		if (m_Stopped)
		{
			return;
		}
		m_Elapsed += Time.deltaTime;
		if (m_Elapsed < m_Delay)
		{
			return;
		}
		if (!m_Started)
		{
			Begin();
		}
		float t = m_Time > 0f ? (m_Elapsed - m_Delay) / m_Time : 1f;
		bool done = !m_PingPong && t >= 1f;
		if (m_PingPong)
		{
			int lap = (int)Math.Floor(t);
			t -= lap;
			t = lap % 2 == 0 ? t : 1f - t;
		}
		Apply(done ? 1f : t);
		if (done)
		{
			Stop();
			string message = Arg("oncomplete") as string;
			if (message != null)
			{
				GameObject receiver = Arg("oncompletetarget") as GameObject ?? gameObject;
				receiver.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void Apply(float t)
	{
		if (m_Kind == Kind.Shake)
		{
			// Random offsets within the amount, dying away, then back to the start.
			float left = 1f - t;
			Position = m_From + new Vector3(UnityEngine.Random.Range(-1f, 1f) * m_To.x, UnityEngine.Random.Range(-1f, 1f) * m_To.y, UnityEngine.Random.Range(-1f, 1f) * m_To.z) * left;
			return;
		}
		float e = Ease(m_Ease, t);
		Vector3 value = m_From + (m_To - m_From) * e;
		switch (m_Kind)
		{
			case Kind.Move:
				Position = value;
				break;
			case Kind.MoveBy:
				transform.position = value;
				break;
			default:
				transform.localScale = value;
				break;
		}
	}

	static float Ease(EaseType ease, float t)
	{
		if (t <= 0f || t >= 1f)
		{
			return t <= 0f ? 0f : 1f;
		}
		switch (ease)
		{
			case EaseType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
			case EaseType.easeOutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3))) + 1f;
			default: return t;
		}
	}
}

// The scene's named paths; GetPath gives the points of one (null when there is none).
public class iTweenPath : MonoBehaviour
{
	static readonly Dictionary<string, iTweenPath> s_Paths = new Dictionary<string, iTweenPath>();

	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	void OnEnable()
	{
		s_Paths[pathName] = this;
	}

	void OnDisable()
	{
		s_Paths.Remove(pathName);
	}

	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath path;
		return s_Paths.TryGetValue(requestedName, out path) && path != null ? path.nodes.ToArray() : null;
	}
}
