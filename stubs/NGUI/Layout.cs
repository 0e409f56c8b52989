/*
 * Replacement of the NGUI 2.x user-interface plug-in: layout and motion. NGUITools and NGUIMath (widget bounds
 * from the widgets' rectangles and transforms, spring math), UIGrid placing its children in cells,
 * UIDraggablePanel and UIDragPanelContents moving clipped content, SpringPosition and SpringPanel easing
 * toward a target over the frames of the player loop, and IgnoreTimeScale's real-time step.
 */
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	float mTimeLast;
	bool mTimeStarted;

	protected virtual void OnEnable ()
	{
		mTimeStarted = false;
	}

	/// <summary>Real seconds since the previous call (0 on the first after enabling), whatever Time.timeScale is.</summary>
	protected float UpdateRealTimeDelta ()
	{
		float now = Time.realtimeSinceStartup;
		float delta = mTimeStarted ? Mathf.Max(0f, now - mTimeLast) : 0f;
		mTimeStarted = true;
		mTimeLast = now;
		return delta;
	}
}

public static class NGUITools
{
	/// <summary>A copy of prefab under parent, at its origin with unit scale, on the parent's layer.</summary>
	public static GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static bool GetActive (GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds (Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false);
	}

	public static Bounds CalculateRelativeWidgetBounds (Transform root, Transform child)
	{
		return CalculateRelativeWidgetBounds(root, child, false);
	}

	/// <summary>The box round the rectangles of the widgets under child (disabled ones too when
	/// considerInactive), in root's space.</summary>
	public static Bounds CalculateRelativeWidgetBounds (Transform root, Transform child, bool considerInactive)
	{
		return WidgetBounds(child, considerInactive, root);
	}

	/// <summary>The box round the widgets under trans, in world space.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds (Transform trans)
	{
		return WidgetBounds(trans, false, null);
	}

	static Bounds WidgetBounds (Transform content, bool considerInactive, Transform space)
	{
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		if (content == null) return b;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !w.enabled) continue;
			Vector2 size = w.relativeSize;
			Vector2 po = w.pivotOffset;
			float x0 = -po.x * size.x, y1 = po.y * size.y;
			Vector3[] corners = { new Vector3(x0, y1 - size.y, 0f), new Vector3(x0 + size.x, y1, 0f),
				new Vector3(x0, y1, 0f), new Vector3(x0 + size.x, y1 - size.y, 0f) };
			foreach (Vector3 c in corners)
			{
				Vector3 p = w.transform.TransformPoint(c);
				if (space != null) p = space.InverseTransformPoint(p);
				if (any) b.Encapsulate(p);
				else { b = new Bounds(p, Vector3.zero); any = true; }
			}
		}
		return b;
	}

	/// <summary>Share of the way a spring of this strength closes in deltaTime seconds.</summary>
	internal static float SpringLerp (float strength, float deltaTime)
	{
		return 1f - (float)System.Math.Exp(-strength * deltaTime);
	}

	public static float SpringLerp (float from, float to, float strength, float deltaTime)
	{
		return Mathf.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>Decays velocity (units per 1/60 s) over deltaTime and gives the distance it carries meanwhile.</summary>
	public static Vector3 SpringDampen (ref Vector3 velocity, float strength, float deltaTime)
	{
		float keep = (float)System.Math.Exp(-strength * deltaTime);
		Vector3 offset = velocity * ((1f - keep) * 60f / strength);
		velocity *= keep;
		return offset;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	void Start () { Reposition(); }

	/// <summary>Places the active children in cells on one line, a row (a column when vertical).</summary>
	public void Reposition ()
	{
		int x = 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, 0f, z) : new Vector3(0f, -cellHeight * x, z);
			++x;
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	/// <summary>How a drag moves the content on each axis (0 locks the axis).</summary>
	public Vector3 scale = Vector3.one;

	UIPanel mPanel;

	UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	/// <summary>The box round the content, in the panel's space.</summary>
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	/// <summary>Scrolls back so the content's top left edge meets the clipped area's.</summary>
	public void ResetPosition ()
	{
		if (panel == null) return;
		Bounds b = bounds;
		Vector4 clip = panel.clipRange;
		Vector2 half = new Vector2(clip.z, clip.w) * 0.5f;
		if (panel.clipping == UIDrawCall.Clipping.SoftClip) half -= panel.clipSoftness;
		Vector3 offset = new Vector3(scale.x != 0f ? (clip.x - half.x) - b.min.x : 0f,
			scale.y != 0f ? (clip.y + half.y) - b.max.y : 0f, 0f);
		MoveRelative(offset);
	}

	/// <summary>On release the content springs back inside the clipped area.</summary>
	public void Press (bool pressed)
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (pressed && sp != null) sp.enabled = false;
		if (pressed || panel == null || panel.clipping == UIDrawCall.Clipping.None) return;
		Bounds b = bounds;
		Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
		if (constraint.magnitude > 0.001f) SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
	}

	/// <summary>The content follows the drag (pixels) along the axes that scale lets it.</summary>
	public void Drag (Vector2 delta)
	{
		MoveRelative(new Vector3(delta.x * scale.x, delta.y * scale.y, 0f));
	}

	/// <summary>The panel moves and its clipped area the opposite way, so the content moves under a still view.</summary>
	void MoveRelative (Vector3 offset)
	{
		transform.localPosition += offset;
		if (panel == null) return;
		Vector4 clip = panel.clipRange;
		clip.x -= offset.x;
		clip.y -= offset.y;
		panel.clipRange = clip;
	}
}

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start ()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}

	void OnPress (bool pressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Press(pressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Drag(delta);
	}
}

public class SpringPosition : IgnoreTimeScale
{
	public delegate void OnFinished (SpringPosition spring);

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>Springs go's local position to pos; onFinished is called on arrival.</summary>
	public static SpringPosition Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update ()
	{
		float delta = UpdateRealTimeDelta();
		Vector3 pos = Vector3.Lerp(transform.localPosition, target, NGUIMath.SpringLerp(strength, delta));
		if ((pos - target).magnitude < 0.01f)
		{
			transform.localPosition = target;
			enabled = false;
			if (onFinished != null) onFinished(this);
		}
		else transform.localPosition = pos;
	}
}

public class SpringPanel : IgnoreTimeScale
{
	public delegate void OnFinished ();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>Springs a clipped panel to local position pos, its clipped area moving the opposite way
	/// so the content slides under a still view; onFinished is called on arrival.</summary>
	public static SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update ()
	{
		float delta = UpdateRealTimeDelta();
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, NGUIMath.SpringLerp(strength, delta));
		bool done = (after - target).magnitude < 0.01f;
		if (done) after = target;
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector4 clip = panel.clipRange;
			clip.x -= after.x - before.x;
			clip.y -= after.y - before.y;
			panel.clipRange = clip;
		}
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}
}
