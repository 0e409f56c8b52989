/*
 * The scrolling panel under the game's unit, squad, codex and gacha lists. Press and Drag (passed
 * on by the list cells) move the contents with the pointer along the panel's plane; on release the
 * contents keep their momentum and, with MomentumAndSpring, spring back inside the bounds that the
 * list handler sets. onDragStarted and onDragFinished tell the cells when a drag begins and ends.
 * The subclasses override RestrictWithinBounds to snap to their own cells.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class DraggablePanel : IgnoreTimeScale
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring
	}

	public delegate void OnDragNotification();

	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	/// <summary>Drag scale per axis; (1, 0, 0) scrolls horizontally only.</summary>
	public Vector3 scale = new Vector3(0f, 1f, 0f);
	public float scrollWheelFactor = 0f;
	public float momentumAmount = 35f;
	public bool restrictWithinPanel = true;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	/// <summary>Length of the whole list along its scroll axis, set by the list that fills the panel.</summary>
	public float m_ListSize;
	/// <summary>Whether the contents may move; cells clear it to hold the list still while they are dragged.</summary>
	public bool m_ShouldMove = true;

	protected UIPanel m_Panel;
	protected Vector3 m_Momentum = Vector3.zero;
	protected float m_Scroll = 0f;

	Transform m_Trans;
	Bounds m_Bounds;
	Plane m_Plane;
	Vector3 m_LastPos;
	bool m_Pressed;
	bool m_DragStarted;

	/// <summary>The contents' bounds in the panel's space.</summary>
	public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

	void Awake()
	{
		m_Trans = transform;
		m_Panel = GetComponent<UIPanel>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected virtual void OnDisable()
	{
	}

	/// <summary>Keeps the contents inside the clip area; false when they already are.</summary>
	public virtual bool RestrictWithinBounds(bool instant)
	{
		Vector3 constraint = m_Panel.CalculateConstrainOffset(bounds.min, bounds.max);
		if (constraint.magnitude <= 0.001f)
		{
			return false;
		}
		if (!instant && dragEffect == DragEffect.MomentumAndSpring)
		{
			SpringPanel.Begin(m_Panel.gameObject, m_Trans.localPosition + constraint, 13f);
		}
		else
		{
			MoveRelative(constraint);
			m_Momentum = Vector3.zero;
			m_Scroll = 0f;
		}
		return true;
	}

	/// <summary>With recalculateBounds, decides again whether the contents can move.</summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (recalculateBounds)
		{
			m_ShouldMove = true;
		}
	}

	/// <summary>Moves the contents; the clip area moves the other way so the window stays put.</summary>
	public void MoveRelative(Vector3 relative)
	{
		m_Trans.localPosition += relative;
		Vector4 clip = m_Panel.clipRange;
		clip.x -= relative.x;
		clip.y -= relative.y;
		m_Panel.clipRange = clip;
	}

	void MoveAbsolute(Vector3 absolute)
	{
		MoveRelative(m_Trans.InverseTransformPoint(absolute) - m_Trans.InverseTransformPoint(Vector3.zero));
	}

	public void Press(bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || !m_ShouldMove)
		{
			return;
		}
		m_Pressed = pressed;
		if (pressed)
		{
			m_Momentum = Vector3.zero;
			m_Scroll = 0f;
			m_DragStarted = false;
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
			m_LastPos = UICamera.lastHit.point;
			m_Plane = new Plane(m_Trans.rotation * Vector3.back, m_LastPos);
		}
		else
		{
			if (restrictWithinPanel && m_Panel.clipping != UIDrawCall.Clipping.None && dragEffect == DragEffect.MomentumAndSpring)
			{
				RestrictWithinBounds(false);
			}
			if (onDragFinished != null) onDragFinished();
		}
	}

	public void Drag(Vector2 delta)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || !m_ShouldMove)
		{
			return;
		}
		if (!m_DragStarted)
		{
			m_DragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		float dist = 0f;
		if (!m_Plane.Raycast(ray, out dist))
		{
			return;
		}
		Vector3 currentPos = ray.GetPoint(dist);
		Vector3 offset = currentPos - m_LastPos;
		m_LastPos = currentPos;
		if (offset.x != 0f || offset.y != 0f)
		{
			offset = m_Trans.InverseTransformDirection(offset);
			offset = Vector3.Scale(offset, scale);
			offset = m_Trans.TransformDirection(offset);
		}
		m_Momentum = Vector3.Lerp(m_Momentum, m_Momentum + offset * (0.01f * momentumAmount), 0.67f);

		// Past the edge the contents follow the pointer at half speed.
		if (m_Panel.CalculateConstrainOffset(bounds.min, bounds.max).magnitude > 0.001f)
		{
			MoveAbsolute(offset * 0.5f);
			m_Momentum *= 0.5f;
		}
		else
		{
			MoveAbsolute(offset);
		}
		if (restrictWithinPanel && m_Panel.clipping != UIDrawCall.Clipping.None && dragEffect != DragEffect.MomentumAndSpring)
		{
			RestrictWithinBounds(true);
		}
	}

	public void Scroll(float delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && scrollWheelFactor != 0f)
		{
			if (Mathf.Sign(m_Scroll) != Mathf.Sign(delta)) m_Scroll = 0f;
			m_Scroll += delta * scrollWheelFactor;
		}
	}

	void LateUpdate()
	{
		float delta = UpdateRealTimeDelta();
		if (!m_ShouldMove || m_Pressed)
		{
			return;
		}
		m_Momentum -= scale * (m_Scroll * 0.05f);
		if (m_Momentum.magnitude > 0.0001f)
		{
			// The momentum dies away over about a second.
			Vector3 step = m_Momentum * Mathf.Min(1f, delta * 9f);
			m_Momentum -= step;
			m_Scroll *= Mathf.Max(0f, 1f - delta * 9f);
			MoveAbsolute(step);
			if (restrictWithinPanel && m_Panel.clipping != UIDrawCall.Clipping.None)
			{
				RestrictWithinBounds(dragEffect != DragEffect.MomentumAndSpring);
			}
		}
		else
		{
			m_Momentum = Vector3.zero;
			m_Scroll = 0f;
		}
	}
}
