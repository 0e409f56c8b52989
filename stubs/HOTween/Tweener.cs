/*
 * Stands in for HOTween's tween objects: IHOTweenComponent, the shared timing base
 * ABSTweenComponent (delay, loops, Restart/Yoyo, play/pause/kill, completion callback),
 * Tweener (interpolates the named fields or properties of one target: float, int, Vector3,
 * Color, Quaternion, and Vector3 along a path) and Sequence (runs appended tweens, intervals
 * and callbacks in order on one timeline).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public interface IHOTweenComponent
	{
	}

	public class Tweener : ABSTweenComponent
	{
		// One tweened member: where it is, its start and end, and (for a path) the points.
		class PropTween
		{
			internal MemberInfo member;
			internal Type type;
			internal object value;
			internal bool isRelative;
			internal EaseType ease;
			internal object start, end;
			internal Vector3[] path;
		}

		public readonly object target;
		readonly List<PropTween> m_Props = new List<PropTween>();
		bool m_Started;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			delay = parms.delay;
			loopCount = parms.loops;
			onComplete = parms.onComplete;
			foreach (TweenParms.PropSetting setting in parms.props)
			{
				MemberInfo member = null;
				for (Type type = target.GetType(); type != null && member == null; type = type.BaseType)
				{
					const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
					member = (MemberInfo)type.GetProperty(setting.name, flags) ?? type.GetField(setting.name, flags);
				}
				if (member == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no member " + setting.name);
					continue;
				}
				PropTween prop = new PropTween { member = member, value = setting.value, isRelative = setting.isRelative, ease = parms.ease };
				prop.type = member is PropertyInfo info ? info.PropertyType : ((FieldInfo)member).FieldType;
				ABSTweenPlugin plug = setting.value as ABSTweenPlugin;
				if (plug != null)
				{
					prop.value = plug.endValue;
					prop.ease = plug.easeType ?? parms.ease;
					prop.path = plug.path;
				}
				m_Props.Add(prop);
			}
		}

		internal override void CollectTargets(List<object> targets)
		{
			targets.Add(target);
		}

		internal override void Render(int loop, float position)
		{
			if (target is UnityEngine.Object unityObject && unityObject == null)
			{
				// The target was destroyed: a tween of its own stops, one in a sequence is skipped.
				if (owner == null)
				{
					Kill();
				}
				return;
			}
			if (!m_Started)
			{
				m_Started = true;
				foreach (PropTween prop in m_Props)
				{
					prop.start = Get(prop);
					prop.end = EndValue(prop);
				}
			}
			float ratio = duration > 0f ? position / duration : 1f;
			foreach (PropTween prop in m_Props)
			{
				Set(prop, Interpolate(prop, EaseCurve.Evaluate(prop.ease, ratio)));
			}
		}

		object Get(PropTween prop)
		{
			return prop.member is PropertyInfo info ? info.GetValue(target, null) : ((FieldInfo)prop.member).GetValue(target);
		}

		void Set(PropTween prop, object value)
		{
			if (prop.member is PropertyInfo info)
			{
				info.SetValue(target, value, null);
			}
			else
			{
				((FieldInfo)prop.member).SetValue(target, value);
			}
		}

		// The end value in the member's type; the game gives relative ends only as Euler turns.
		static object EndValue(PropTween prop)
		{
			if (prop.type == typeof(float))
			{
				return Convert.ToSingle(prop.value);
			}
			if (prop.type == typeof(int))
			{
				return Convert.ToInt32(prop.value);
			}
			return prop.value;
		}

		static object Interpolate(PropTween prop, float e)
		{
			if (prop.path != null)
			{
				return PointOnPath(prop.path, e);
			}
			if (prop.type == typeof(float))
			{
				float a = (float)prop.start;
				return a + ((float)prop.end - a) * e;
			}
			if (prop.type == typeof(int))
			{
				int a = (int)prop.start;
				return (int)Math.Round(a + ((int)prop.end - a) * e);
			}
			if (prop.type == typeof(Vector3))
			{
				Vector3 a = (Vector3)prop.start, b = (Vector3)prop.end;
				return new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
			}
			if (prop.type == typeof(Color))
			{
				Color a = (Color)prop.start, b = (Color)prop.end;
				return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
			}
			if (prop.type == typeof(Quaternion))
			{
				Quaternion a = (Quaternion)prop.start;
				if (prop.end is Vector3 euler)
				{
					// Euler angles turn by the given degrees (relative) or towards them.
					return prop.isRelative ? a * Quaternion.Euler(euler * e) : Lerp(a, Quaternion.Euler(euler), e);
				}
				return Lerp(a, (Quaternion)prop.end, e);
			}
			return e < 1f ? prop.start : prop.end;
		}

		// Normalised linear blend of two rotations along the shorter way.
		static Quaternion Lerp(Quaternion a, Quaternion b, float e)
		{
			float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f ? -1f : 1f;
			float x = a.x + (sign * b.x - a.x) * e, y = a.y + (sign * b.y - a.y) * e;
			float z = a.z + (sign * b.z - a.z) * e, w = a.w + (sign * b.w - a.w) * e;
			float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
			return length > 0f ? new Quaternion(x / length, y / length, z / length, w / length) : b;
		}

		// The point at share e of the path's length, going straight from point to point.
		static Vector3 PointOnPath(Vector3[] path, float e)
		{
			float total = 0f;
			for (int i = 1; i < path.Length; i++)
			{
				total += (path[i] - path[i - 1]).magnitude;
			}
			float distance = e * total;
			for (int i = 1; i < path.Length; i++)
			{
				float length = (path[i] - path[i - 1]).magnitude;
				if (distance <= length || i == path.Length - 1)
				{
					float share = length > 0f ? distance / length : 1f;
					return path[i - 1] + (path[i] - path[i - 1]) * share;
				}
				distance -= length;
			}
			return path[path.Length - 1];
		}
	}

	public class Sequence : ABSTweenComponent
	{
		// One part of the timeline: a tween or a callback, starting at the given time.
		class Item
		{
			internal float start;
			internal ABSTweenComponent tween;
			internal TweenCallbackInfo callback;
		}

		readonly List<Item> m_Items = new List<Item>();
		int m_LastLoop = -1;
		float m_LastPosition = -1f;

		public Sequence()
		{
		}

		public Sequence(SequenceParms parms)
		{
			loopCount = parms.loops;
			loopType = parms.loopType;
			onComplete = parms.onComplete;
		}

		public bool isEmpty
		{
			get { return m_Items.Count == 0; }
		}

		public void Append(IHOTweenComponent twMember)
		{
			ABSTweenComponent tween = (ABSTweenComponent)twMember;
			HOTween.Remove(tween);
			tween.owner = this;
			m_Items.Add(new Item { start = duration, tween = tween });
			duration += tween.TotalDuration;
		}

		public void AppendInterval(float duration)
		{
			this.duration += duration;
		}

		public void AppendCallback(TweenDelegate.TweenCallback callback)
		{
			m_Items.Add(new Item { start = duration, callback = new TweenCallbackInfo { callback = callback } });
		}

		public void AppendCallback(TweenDelegate.TweenCallbackWParms callback, params object[] callbackParms)
		{
			m_Items.Add(new Item { start = duration, callback = new TweenCallbackInfo { callbackWParms = callback, parms = callbackParms } });
		}

		public List<object> GetTweenTargets()
		{
			List<object> targets = new List<object>();
			CollectTargets(targets);
			return targets;
		}

		internal override void CollectTargets(List<object> targets)
		{
			foreach (Item item in m_Items)
			{
				if (item.tween != null)
				{
					item.tween.CollectTargets(targets);
				}
			}
		}

		internal override void Render(int loop, float position)
		{
			if (m_LastLoop >= 0 && loop != m_LastLoop)
			{
				// Finish the loop that was running, then begin the new one from its own end.
				Sweep(m_LastPosition, IsForward(m_LastLoop) ? duration : 0f);
				m_LastPosition = IsForward(loop) ? -1f : duration + 1f;
			}
			Sweep(m_LastPosition, position);
			m_LastLoop = loop;
			m_LastPosition = position;
		}

		bool IsForward(int loop)
		{
			return loopType == LoopType.Restart || loop % 2 == 0;
		}

		// Moves the timeline from one time to another: every part whose span was passed or
		// reached is set to where the new time puts it; callbacks fire when passed going forward.
		void Sweep(float from, float to)
		{
			bool forward = to >= from;
			for (int n = 0; n < m_Items.Count; n++)
			{
				Item item = m_Items[forward ? n : m_Items.Count - 1 - n];
				float end = item.tween != null ? item.start + item.tween.TotalDuration : item.start;
				if (item.callback != null)
				{
					if (forward && from < item.start && item.start <= to)
					{
						item.callback.Invoke();
					}
				}
				else if (forward ? item.start <= to && end >= from : item.start <= from && end >= to)
				{
					item.tween.GoTo(Math.Max(0f, Math.Min(to - item.start, item.tween.TotalDuration)));
				}
			}
		}
	}
}

namespace Holoville.HOTween.Core
{
	// What tweens and sequences share: timing with delay and loops, play state and completion.
	public abstract class ABSTweenComponent : IHOTweenComponent
	{
		internal float duration;
		internal float delay;
		internal int loopCount = 1;
		internal LoopType loopType;
		internal TweenCallbackInfo onComplete;
		internal Sequence owner;
		float m_Elapsed;
		bool m_Playing, m_Killed;

		public bool isComplete { get; private set; }

		public int loops
		{
			get { return loopCount; }
			set { loopCount = value; }
		}

		internal float TotalDuration
		{
			get { return loopCount < 0 ? float.PositiveInfinity : delay + duration * loopCount; }
		}

		public void Play()
		{
			// A finished sequence that was appended to goes on with the new part.
			if (!m_Killed && owner == null)
			{
				m_Playing = true;
				HOTween.Add(this);
			}
		}

		public void Pause()
		{
			m_Playing = false;
		}

		public void Kill()
		{
			m_Killed = true;
			m_Playing = false;
			HOTween.Remove(this);
		}

		// One frame of a tween played on its own; true once it has finished.
		internal bool Advance(float deltaTime)
		{
			if (!m_Playing)
			{
				return m_Killed;
			}
			m_Elapsed += deltaTime;
			GoTo(Math.Min(m_Elapsed, TotalDuration));
			return isComplete || m_Killed;
		}

		// Sets everything to where time t (counted from the start, delay included) puts it.
		internal void GoTo(float t)
		{
			if (t < delay || m_Killed)
			{
				return;
			}
			float u = t - delay;
			int loop = 0;
			float position = duration;
			if (duration > 0f)
			{
				loop = (int)Math.Floor(u / duration);
				position = u - loop * duration;
				if (loopCount >= 0 && loop >= loopCount)
				{
					loop = loopCount - 1;
					position = duration;
				}
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
			{
				position = duration - position;
			}
			Render(loop, position);
			bool done = loopCount >= 0 && t >= TotalDuration;
			if (done && !isComplete)
			{
				isComplete = true;
				if (onComplete != null)
				{
					onComplete.Invoke();
				}
			}
			else if (!done)
			{
				isComplete = false;
			}
		}

		internal abstract void Render(int loop, float position);

		internal abstract void CollectTargets(List<object> targets);
	}
}
