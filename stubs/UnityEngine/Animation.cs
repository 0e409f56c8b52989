/*
 * Stand-in for the Unity engine's legacy Animation: clips played in the player loop. No clip file exists; an object's
 * clips are described in data/assets.txt on its Animation (a list of plain objects each):
 *   Animation.m_Clips=name:N length:L [wrapMode:Loop];...          (the first one is the default clip)
 *   Animation.m_Events=clip:N time:T function:F [argument:A];...    (sent to the object's scripts at time T)
 *   Animation.m_Events=clip:N time:T path:P active:True|False;...   (a curve on the active flag of the child P)
 * A clip not described there has no length: it ends as it starts. A playing clip advances by Time.deltaTime each
 * frame (after Update and the coroutines) at its state's speed, backwards from its end with a negative speed; the
 * events it passes are sent with SendMessage to the object (with A as the argument); at its end it stops and rewinds,
 * a Loop clip goes on from its start. Play stops the object's other clips; an object going inactive stops its clips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode
	{
		Loop = 2
	}

	public class AnimationClip : Object
	{
		public float length { get; internal set; }
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		internal bool m_Playing;
		internal bool m_Started;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		[Serializable]
		internal class ClipData
		{
			public string name;
			public float length;
			public WrapMode wrapMode;
		}

		[Serializable]
		internal class EventData
		{
			public string clip;
			public float time;
			public string function;
			public string argument;
			public string path;
			public bool active;
		}

		static readonly List<Animation> s_Playing = new List<Animation>();

		// the scene's clips and their events (data/assets.txt)
		List<ClipData> m_Clips;
		List<EventData> m_Events;
		readonly List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip { get { return m_Clips != null && m_Clips.Count > 0 ? State(m_Clips[0].name).clip : null; } }

		public bool isPlaying { get { return m_States.Any((s) => s.m_Playing); } }

		public AnimationState this[string name] { get { return State(name); } }

		AnimationState State(string name)
		{
			foreach (AnimationState s in m_States)
			{
				if (s.name == name)
				{
					return s;
				}
			}
			ClipData d = m_Clips?.FirstOrDefault((c) => c.name == name);
			AnimationClip c = new AnimationClip { name = name, length = d != null ? d.length : 0f, wrapMode = d != null ? d.wrapMode : 0 };
			AnimationState n = new AnimationState { name = name, clip = c, wrapMode = c.wrapMode };
			m_States.Add(n);
			return n;
		}

		public bool Play() { return clip != null && Play(clip.name); }

		public bool Play(string animation)
		{
			AnimationState state = State(animation);
			bool playing = state.m_Playing;
			foreach (AnimationState s in m_States)
			{
				s.m_Playing = false;
			}
			// a clip with neither length nor events ends as it starts; a playing one goes on from its time
			if (state.length > 0f || Events(state).Any())
			{
				state.m_Playing = true;
				state.m_Started = !playing;
				if (!s_Playing.Contains(this))
				{
					s_Playing.Add(this);
				}
			}
			return true;
		}

		public bool IsPlaying(string name) { return m_States.Any((s) => s.name == name && s.m_Playing); }
		public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

		IEnumerable<EventData> Events(AnimationState s)
		{
			return m_Events == null ? Enumerable.Empty<EventData>() : m_Events.Where((e) => e.clip == s.name).OrderBy((e) => s.speed < 0f ? -e.time : e.time);
		}

		// the player loop's step (EngineHost.Frame): each playing clip moves on; the events it passed are sent
		internal static void Advance(float deltaTime)
		{
			foreach (Animation a in s_Playing.ToArray())
			{
				if (!a || !a.gameObject.activeInHierarchy)
				{
					if (a)
					{
						a.m_States.ForEach((s) => s.m_Playing = false);
					}
					s_Playing.Remove(a);
					continue;
				}
				List<EventData> due = new List<EventData>();
				foreach (AnimationState s in a.m_States.Where((x) => x.m_Playing))
				{
					float from = s.time, to = from + s.speed * deltaTime, len = s.length;
					bool first = s.m_Started;
					s.m_Started = false;
					bool ended = s.speed >= 0f ? to >= len : to <= 0f;
					if (ended && s.wrapMode == WrapMode.Loop && len > 0f)
					{
						s.time = s.speed >= 0f ? to - len : to + len;
						due.AddRange(a.Events(s).Where((e) => Passed(e.time, from, s.speed >= 0f ? len : 0f, first)));
						due.AddRange(a.Events(s).Where((e) => Passed(e.time, s.speed >= 0f ? 0f : len, s.time, true)));
						continue;
					}
					to = ended ? (s.speed >= 0f ? len : 0f) : to;
					due.AddRange(a.Events(s).Where((e) => Passed(e.time, from, to, first)));
					s.time = ended ? 0f : to;
					s.m_Playing = !ended;
				}
				if (!a.isPlaying)
				{
					s_Playing.Remove(a);
				}
				foreach (EventData e in due)
				{
					Transform t = !a ? null : string.IsNullOrEmpty(e.path) ? null : a.transform.Find(e.path);
					if (t != null)
					{
						t.gameObject.SetActive(e.active);
					}
					else if (a && a.gameObject.activeInHierarchy && !string.IsNullOrEmpty(e.function))
					{
						a.gameObject.SendMessage(e.function, string.IsNullOrEmpty(e.argument) ? null : e.argument, SendMessageOptions.RequireReceiver);
					}
				}
			}
		}

		// an event's time within the step from one time to the other (the start's own time on the first step)
		static bool Passed(float t, float from, float to, bool withStart)
		{
			return from <= to ? (t > from || (withStart && t == from)) && t <= to : (t < from || (withStart && t == from)) && t >= to;
		}
	}
}
