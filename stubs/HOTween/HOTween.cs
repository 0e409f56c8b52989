/*
 * Stands in for the HOTween tween library's entry point (Holoville.HOTween.HOTween): To starts a
 * tween on the named fields or properties of a target, Kill stops every running tween and
 * GetAllTweens lists them. A hidden runner object's Update advances every playing tween or
 * sequence by Time.deltaTime each frame of the engine's player loop.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Singletons;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		static readonly List<ABSTweenComponent> s_Tweens = new List<ABSTweenComponent>();
		static HOTweenRunner s_Runner;

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			Tweener tweener = new Tweener(target, duration, parms);
			tweener.Play();
			return tweener;
		}

		public static void Kill()
		{
			foreach (ABSTweenComponent tween in s_Tweens.ToArray())
			{
				tween.Kill();
			}
		}

		public static List<IHOTweenComponent> GetAllTweens()
		{
			return new List<IHOTweenComponent>(s_Tweens);
		}

		internal static void Add(ABSTweenComponent tween)
		{
			if (!s_Tweens.Contains(tween))
			{
				s_Tweens.Add(tween);
			}
			if (s_Runner == null)
			{
				GameObject go = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_Runner = go.AddComponent<HOTweenRunner>();
			}
		}

		internal static void Remove(ABSTweenComponent tween)
		{
			s_Tweens.Remove(tween);
		}

		// One frame: every playing tween moves on by deltaTime; a finished one leaves the list.
		// A tween that throws is logged and killed, and the others go on.
		internal static void Update(float deltaTime)
		{
			foreach (ABSTweenComponent tween in s_Tweens.ToArray())
			{
				try
				{
					if (tween.Advance(deltaTime))
					{
						s_Tweens.Remove(tween);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					tween.Kill();
				}
			}
		}
	}
}

namespace Holoville.HOTween.Core.Singletons
{
	// The hidden object's script that drives all tweens from the player loop.
	internal class HOTweenRunner : MonoBehaviour
	{
		void Update()
		{
			HOTween.Update(Time.deltaTime);
		}
	}
}
