/*
 * Stands in for HOTween's settings and callback types: TweenParms (properties to tween, ease,
 * delay, loops, completion callback), SequenceParms, TweenEvent (what a callback receives),
 * TweenDelegate, and the EaseType, LoopType and PathType enums with the ease curves computed
 * plainly.
 */
using System;
using System.Collections.Generic;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInSine,
		EaseOutSine,
		EaseInCubic,
		EaseOutQuart,
		EaseInExpo,
		EaseOutExpo,
		EaseInOutExpo,
		EaseInElastic,
		EaseOutElastic,
		EaseInBack,
		EaseOutBack
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum PathType
	{
		Curved
	}

	public static class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent data);
	}

	public class TweenEvent
	{
		public readonly object[] parms;

		internal TweenEvent(object[] parms)
		{
			this.parms = parms;
		}
	}

	// A completion callback with or without the parameters handed to it.
	internal class TweenCallbackInfo
	{
		internal TweenDelegate.TweenCallback callback;
		internal TweenDelegate.TweenCallbackWParms callbackWParms;
		internal object[] parms;

		// An exception in the game's callback is logged and the tween goes on.
		internal void Invoke()
		{
			try
			{
				if (callback != null)
				{
					callback();
				}
				if (callbackWParms != null)
				{
					callbackWParms(new TweenEvent(parms));
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}

	public class TweenParms
	{
		// One property to tween: its name, the value (or plug-in) and whether it is relative.
		internal class PropSetting
		{
			internal string name;
			internal object value;
			internal bool isRelative;
		}

		internal readonly List<PropSetting> props = new List<PropSetting>();
		internal EaseType ease = EaseType.Linear;
		internal float delay;
		internal int loops = 1;
		internal TweenCallbackInfo onComplete;

		public TweenParms Prop(string propName, object endValue)
		{
			return Prop(propName, endValue, false);
		}

		public TweenParms Prop(string propName, object endValue, bool isRelative)
		{
			props.Add(new PropSetting { name = propName, value = endValue, isRelative = isRelative });
			return this;
		}

		public TweenParms Ease(EaseType easeType)
		{
			ease = easeType;
			return this;
		}

		public TweenParms Delay(float delay)
		{
			this.delay = delay;
			return this;
		}

		public TweenParms Loops(int loops)
		{
			this.loops = loops;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback function)
		{
			onComplete = new TweenCallbackInfo { callback = function };
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] funcParms)
		{
			onComplete = new TweenCallbackInfo { callbackWParms = function, parms = funcParms };
			return this;
		}
	}

	public class SequenceParms
	{
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal TweenCallbackInfo onComplete;

		public SequenceParms Loops(int loops)
		{
			this.loops = loops;
			return this;
		}

		public SequenceParms Loops(int loops, LoopType loopType)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public SequenceParms OnComplete(TweenDelegate.TweenCallback function)
		{
			onComplete = new TweenCallbackInfo { callback = function };
			return this;
		}

		public SequenceParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] funcParms)
		{
			onComplete = new TweenCallbackInfo { callbackWParms = function, parms = funcParms };
			return this;
		}
	}

	// The usual ease curves: t runs 0..1 and the result is the eased share of the way.
	internal static class EaseCurve
	{
		const float Back = 1.70158f;

		internal static float Evaluate(EaseType ease, float t)
		{
			if (t <= 0f || t >= 1f)
			{
				return t <= 0f ? 0f : 1f;
			}
			switch (ease)
			{
				case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
				case EaseType.EaseInCubic: return t * t * t;
				case EaseType.EaseOutQuart: return 1f - (float)Math.Pow(1 - t, 4);
				case EaseType.EaseInExpo: return (float)Math.Pow(2, 10 * (t - 1));
				case EaseType.EaseOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
				case EaseType.EaseInOutExpo:
					return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2f - (float)Math.Pow(2, 10 - 20 * t)) / 2;
				case EaseType.EaseInElastic:
					return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * (2 * Math.PI / 3)));
				case EaseType.EaseOutElastic:
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3))) + 1f;
				case EaseType.EaseInBack: return t * t * ((Back + 1) * t - Back);
				case EaseType.EaseOutBack:
					float u = t - 1;
					return u * u * ((Back + 1) * u + Back) + 1;
				default: return t;
			}
		}
	}
}
