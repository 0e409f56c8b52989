/*
 * Replacement of the NGUI 2.x user-interface plug-in: the tweens (UITweener and TweenPosition, TweenScale,
 * TweenAlpha, TweenColor, TweenRotation) and UISpriteAnimation. An enabled tween runs from 'from' to 'to' over
 * 'duration' real seconds in the player loop's Update; at the end it stops, calls onFinished and sends
 * callWhenFinished to eventReceiver.
 */
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
	public enum Method { Linear, EaseIn, BounceIn }

	public delegate void OnFinished (UITweener tween);

	public Method method = Method.Linear;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	float mFactor = 0f;

	void Update ()
	{
		float delta = UpdateRealTimeDelta();
		mFactor = duration > 0f ? Mathf.Clamp01(mFactor + delta / duration) : 1f;
		OnUpdate(Ease(mFactor));
		if (mFactor < 1f) return;
		// Disabled first, so a callback that begins the tween again keeps it running.
		enabled = false;
		if (onFinished != null) onFinished(this);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	float Ease (float f)
	{
		switch (method)
		{
			case Method.EaseIn: return 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
			case Method.BounceIn: return 1f - Bounce(1f - f);
		}
		return f;
	}

	/// <summary>A fall to 1 that bounces back three times, each lower.</summary>
	static float Bounce (float f)
	{
		if (f < 1f / 2.75f) return 7.5625f * f * f;
		if (f < 2f / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
		if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
		f -= 2.625f / 2.75f;
		return 7.5625f * f * f + 0.984375f;
	}

	/// <summary>Applies the eased share (0 at from, 1 at to) to the target.</summary>
	protected abstract void OnUpdate (float factor);

	/// <summary>The tween of type T on go (added if missing), restarted with no callbacks.</summary>
	protected static T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mFactor = 0f;
		comp.duration = duration;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate (float factor) { transform.localPosition = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin (GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.transform.localPosition;
		comp.to = pos;
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate (float factor) { transform.localScale = from * (1f - factor) + to * factor; }
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate (float factor)
	{
		transform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
	}

	public static TweenRotation Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.transform.localRotation.eulerAngles;
		comp.to = rot.eulerAngles;
		return comp;
	}
}

/// <summary>Fades the widget on its object, or else its panel.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	float alpha
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.alpha;
			UIPanel p = GetComponent<UIPanel>();
			return p != null ? p.alpha : 1f;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) { w.alpha = value; return; }
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) p.alpha = value;
		}
	}

	protected override void OnUpdate (float factor) { alpha = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		return comp;
	}
}

/// <summary>Tints the widget on its object.</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate (float factor)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		UIWidget w = comp.GetComponent<UIWidget>();
		comp.from = w != null ? w.color : Color.white;
		comp.to = color;
		return comp;
	}
}

/// <summary>Shows the atlas's sprites named namePrefix... one after another on the sprite of its object,
/// framesPerSecond of them a second, once through after it is enabled or Reset.</summary>
public class UISpriteAnimation : MonoBehaviour
{
	public string namePrefix = "";
	public int framesPerSecond = 30;

	float mTime;
	int mIndex;
	bool mActive = true;

	/// <summary>How many sprites of the atlas the animation shows.</summary>
	public int frames { get { return FrameNames().Count; } }

	public bool isPlaying { get { return enabled && mActive && mIndex < frames; } }

	public void Reset ()
	{
		mTime = 0f;
		mIndex = 0;
		mActive = true;
	}

	void OnEnable () { Reset(); }

	void Update ()
	{
		System.Collections.Generic.List<string> names = FrameNames();
		if (!mActive || framesPerSecond <= 0 || mIndex >= names.Count) return;
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null) sprite.spriteName = names[mIndex];
		mTime += Time.deltaTime;
		mIndex = Mathf.Min(names.Count, (int)(mTime * framesPerSecond));
		if (mIndex >= names.Count) mActive = false;
	}

	System.Collections.Generic.List<string> FrameNames ()
	{
		System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
		UISprite sprite = GetComponent<UISprite>();
		if (sprite == null || sprite.atlas == null) return names;
		foreach (string n in sprite.atlas.spriteNames)
			if (n.StartsWith(namePrefix ?? "")) names.Add(n);
		names.Sort(string.CompareOrdinal);
		return names;
	}
}
