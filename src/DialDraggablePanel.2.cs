/*
 * A horizontally scrolling dial list built on an NGUI clipped panel. Press and Drag turn touch
 * movement into moves of the panel's transform, and the panel's clip range shifts by the opposite
 * amount, so content slides under a fixed visible window. After release, LateUpdate decays
 * momentum. With MomentumAndSpring, RestrictWithinBounds then springs the panel to a snapped
 * offset computed by CalculateConstrain, which is subscribed to DialItem.OnMenuItemisSelected
 * while enabled. Vertical scrollbar math uses the public m_ListSize and m_boundMaxY instead of the
 * bounds height. ScrollRightByOne and ScrollLeftByOne nudge the panel and reuse the same snap
 * path, and both are refused while a spring is running.
 */
using System;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

[ExecuteInEditMode]
[RequireComponent(typeof(UIPanel))]
public class DialDraggablePanel : IgnoreTimeScale
{
	/// <summary>
	/// When true, shouldMove compares bounds against the clip window and drag input is ignored if
	/// the content fits; when false, dragging is always allowed.
	/// </summary>
	public bool disableDragIfFits;

	/// <summary>
	/// Wheel input is multiplied by this; zero makes Scroll do nothing.
	/// </summary>
	public float scrollWheelFactor;

	/// <summary>
	/// One-shot flag: LateUpdate clears it and re-applies relativePositionOnReset through
	/// SetDragAmount.
	/// </summary>
	public bool repositionClipping;

	public UIScrollBar horizontalScrollBar;

	public UIScrollBar verticalScrollBar;

	public DialDraggablePanel.OnDragFinished onDragFinished;

	private Transform m_Trans;

	private UIPanel m_Panel;

	/// <summary>
	/// Drag plane built on press through the hit point; Drag raycasts onto it so screen motion
	/// becomes world motion.
	/// </summary>
	private Plane m_Plane;

	/// <summary>
	/// Last world point hit on m_Plane; each Drag moves by the difference from it.
	/// </summary>
	private Vector3 m_LastPos;

	private bool m_Pressed;

	/// <summary>
	/// Accumulated wheel input; LateUpdate turns it into momentum along scale and springs it back
	/// to zero.
	/// </summary>
	private float m_Scroll;

	/// <summary>
	/// Content bounds used for fit tests and scrollbar sizing; set only through the bounds
	/// property.
	/// </summary>
	private Bounds m_Bounds;

	private bool m_ShouldMove;

	/// <summary>
	/// Raised while UpdateScrollbars writes bar values, so the bars' onChange handlers do not feed
	/// back into SetDragAmount.
	/// </summary>
	private bool m_IgnoreCallBacks;

	private bool m_DragStarted;

	/// <summary>
	/// True when the last drag delta had positive x; CalculateConstrain uses it to choose how to
	/// round the snap.
	/// </summary>
	private bool m_bDragDirection;

	/// <summary>
	/// Full vertical extent of the list, used instead of the bounds height by the vertical
	/// scrollbar and SetDragAmount.
	/// </summary>
	public float m_ListSize;

	/// <summary>
	/// Top edge of the content for vertical math; Awake seeds it from bounds.max.y.
	/// </summary>
	public float m_boundMaxY;

	/// <summary>
	/// When true, Drag ignores input; Awake resets it to false.
	/// </summary>
	public bool m_DropDrag;

	/// <summary>
	/// Snap target in effect; copied from m_constraintAmount only when no spring is running.
	/// </summary>
	private Vector3 constraint;

	/// <summary>
	/// Set when a spring starts and cleared by its onFinished callback; blocks the one-step scroll
	/// methods.
	/// </summary>
	private bool m_isSpringing;

	public bool restrictWithinPanel = true;

	public DialDraggablePanel.DragEffect dragEffect = DialDraggablePanel.DragEffect.MomentumAndSpring;

	public bool smoothDragStart = true;

	public Vector3 scale = Vector3.one;

	public float momentumAmount = 35f;

	public Vector2 relativePositionOnReset = Vector2.zero;

	public DialDraggablePanel.ShowCondition showScrollBars = DialDraggablePanel.ShowCondition.OnlyIfNeeded;

	private Vector3 m_Momentum = Vector3.zero;

	/// <summary>
	/// -10 means no touch owns the drag; the first accepted Drag records the touch ID, and a
	/// release by that touch clears it.
	/// </summary>
	private int m_DragID = -10;

	/// <summary>
	/// Total touch movement at the moment dragging began; with smoothDragStart it is subtracted
	/// from the touch position so the panel does not jump by the distance already moved.
	/// </summary>
	private Vector2 m_DragStartOffset = Vector2.zero;

	[SerializeField]
	private Vector3 m_constraintAmount;

	[SerializeField]
	private int m_selectedIdx;

	/// <summary>
	/// Raised with a Vector3 argument on every MoveRelative and when a spring begins.
	/// </summary>
	public static GalnovoAction OnDragIsSarted;

	/// <summary>
	/// Raised with no arguments on each release that gets past the fit check in Press.
	/// </summary>
	public static GalnovoAction OnDragIsFinished;

	public UIPanel panel
	{
		get
		{
			return this.m_Panel;
		}
	}

	public Bounds bounds
	{
		get
		{
			return this.m_Bounds;
		}
		set
		{
			this.m_Bounds = value;
		}
	}

	/// <summary>
	/// Content width, widened by the softness on both sides, is compared with the clip width. For
	/// example, width 500 with softness 10 gives 520, which scrolls in a 512-wide window.
	/// </summary>
	public bool shouldMoveHorizontally
	{
		get
		{
			float size = this.bounds.size.x;
			if (this.m_Panel.clipping == UIDrawCall.Clipping.SoftClip)
			{
				size += this.m_Panel.clipSoftness.x * 2f;
			}
			return size > this.m_Panel.clipRange.z;
		}
	}

	public bool shouldMoveVertically
	{
		get
		{
			float size = this.bounds.size.y;
			if (this.m_Panel.clipping == UIDrawCall.Clipping.SoftClip)
			{
				size += this.m_Panel.clipSoftness.y * 2f;
			}
			return size > this.m_Panel.clipRange.w;
		}
	}

	/// <summary>
	/// True when any content edge lies outside the clip window along an axis whose scale is
	/// nonzero. A zero clip size falls back to the full screen dimension, not half of it. When
	/// disableDragIfFits is false it returns true at once, without touching the panel.
	/// </summary>
	private bool shouldMove
	{
		get
		{
			if (!this.disableDragIfFits)
			{
				return true;
			}
			if (this.m_Panel == null)
			{
				this.m_Panel = base.GetComponent<UIPanel>();
			}
			Vector4 clipRange = this.m_Panel.clipRange;
			Bounds bounds = this.bounds;
			float hx = (clipRange.z != 0f) ? (clipRange.z * 0.5f) : ((float)Screen.width);
			float hy = (clipRange.w != 0f) ? (clipRange.w * 0.5f) : ((float)Screen.height);
			if (!Mathf.Approximately(this.scale.x, 0f))
			{
				if (bounds.min.x < clipRange.x - hx)
				{
					return true;
				}
				if (bounds.max.x > clipRange.x + hx)
				{
					return true;
				}
			}
			if (!Mathf.Approximately(this.scale.y, 0f))
			{
				if (bounds.min.y < clipRange.y - hy)
				{
					return true;
				}
				if (bounds.max.y > clipRange.y + hy)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Setting momentum also sets m_ShouldMove, so LateUpdate applies it even if no press
	/// re-evaluated the fit.
	/// </summary>
	public Vector3 currentMomentum
	{
		get
		{
			return this.m_Momentum;
		}
		set
		{
			this.m_Momentum = value;
			this.m_ShouldMove = true;
		}
	}

	/// <summary>
	/// m_boundMaxY is taken from the bounds as they stand when Awake runs.
	/// </summary>
	private void Awake()
	{
		this.m_Trans = base.transform;
		this.m_Panel = base.GetComponent<UIPanel>();
		Bounds bounds = this.bounds;
		this.m_boundMaxY = bounds.max.y;
		this.m_DropDrag = false;
	}

	protected override void OnEnable()
	{
		DialItem.OnMenuItemisSelected += new GalnovoAction(this.CalculateConstrain);
	}

	private void OnDisable()
	{
		DialItem.OnMenuItemisSelected -= new GalnovoAction(this.CalculateConstrain);
	}

	/// <summary>
	/// Bars are sized first and then hooked up. Initial alpha is 1 when bars are always shown or
	/// the content overflows on that axis, otherwise 0, and LateUpdate fades them from there.
	/// </summary>
	private void Start()
	{
		this.UpdateScrollbars(true);
		if (this.horizontalScrollBar != null)
		{
			this.horizontalScrollBar.onChange += new UIScrollBar.OnScrollBarChange(this.OnHorizontalBar);
			this.horizontalScrollBar.alpha = ((this.showScrollBars == DialDraggablePanel.ShowCondition.Always || this.shouldMoveHorizontally) ? 1f : 0f);
		}
		if (this.verticalScrollBar != null)
		{
			this.verticalScrollBar.onChange += new UIScrollBar.OnScrollBarChange(this.OnVerticalBar);
			this.verticalScrollBar.alpha = ((this.showScrollBars == DialDraggablePanel.ShowCondition.Always || this.shouldMoveVertically) ? 1f : 0f);
		}
	}

	/// <summary>
	/// User scrollbar movement: both bars' values (0 for a missing bar) go to SetDragAmount without
	/// refreshing the bars, which already show them.
	/// </summary>
	private void OnHorizontalBar(UIScrollBar sb)
	{
		if (!this.m_IgnoreCallBacks)
		{
			float x = (!(this.horizontalScrollBar != null)) ? 0f : this.horizontalScrollBar.scrollValue;
			float y = (!(this.verticalScrollBar != null)) ? 0f : this.verticalScrollBar.scrollValue;
			this.SetDragAmount(x, y, false);
		}
	}

	private void OnVerticalBar(UIScrollBar sb)
	{
		if (!this.m_IgnoreCallBacks)
		{
			float x = (!(this.horizontalScrollBar != null)) ? 0f : this.horizontalScrollBar.scrollValue;
			float y = (!(this.verticalScrollBar != null)) ? 0f : this.verticalScrollBar.scrollValue;
			this.SetDragAmount(x, y, false);
		}
	}

	/// <summary>
	/// Moves the panel to the snap position. A non-instant call with MomentumAndSpring starts an
	/// NGUI SpringPanel at strength 13 and raises OnDragIsSarted with the remaining distance. Any
	/// other call jumps by the difference and clears momentum and scroll. Returns false only when
	/// the offset's length is above 0 and at most 0.001.
	/// </summary>
	public bool RestrictWithinBounds(bool instant)
	{
		// While a spring runs, the offset captured when it began is kept; the spring itself is
		// restarted toward the latest selection's target.
		if (!this.m_isSpringing)
		{
			this.constraint = this.m_constraintAmount;
		}
		if (this.constraint.magnitude > 0.001f || this.constraint.magnitude == 0f)
		{
			if (!instant && this.dragEffect == DialDraggablePanel.DragEffect.MomentumAndSpring)
			{
				SpringPanel springPanel = SpringPanel.Begin(this.m_Panel.gameObject, this.m_constraintAmount, 13f);
				springPanel.onFinished = new SpringPanel.OnFinished(this.OnSpringFinished);
				this.m_isSpringing = true;
				DialDraggablePanel.OnDragIsSarted.InvokeEvent(new object[]
				{
					this.m_Trans.localPosition - this.constraint
				});
			}
			else
			{
				this.MoveRelative(this.constraint - this.m_Trans.localPosition);
				this.m_Momentum = Vector3.zero;
				this.m_Scroll = 0f;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stops any running SpringPanel so it does not fight direct moves; m_isSpringing is left as it
	/// is.
	/// </summary>
	public void DisableSpring()
	{
		SpringPanel sp = base.GetComponent<SpringPanel>();
		if (sp != null)
		{
			sp.enabled = false;
		}
	}

	/// <summary>
	/// Sizes each bar from how much content lies beyond either edge of the clip window, as
	/// fractions of the total extent. With bounds -500..500, no softness, clip x 0 and width 400:
	/// lhs = 0-200+500 = 300 and rhs = 500-200-0 = 300, each 0.3 of 1000. So barSize is 0.4 and
	/// scrollValue is 0.5.
	/// </summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (this.m_Panel == null)
		{
			return;
		}
		if (this.horizontalScrollBar != null || this.verticalScrollBar != null)
		{
			// Fit is re-evaluated only when asked; calls from moves pass false and keep
			// m_ShouldMove as it is.
			if (recalculateBounds)
			{
				this.m_ShouldMove = this.shouldMove;
			}
			Bounds bounds = this.bounds;
			Vector2 bmin = bounds.min;
			Vector2 bmax = bounds.max;
			if (this.m_Panel.clipping == UIDrawCall.Clipping.SoftClip)
			{
				Vector2 clipSoftness = this.m_Panel.clipSoftness;
				bmin -= clipSoftness;
				bmax += clipSoftness;
			}
			if (this.horizontalScrollBar != null && bmax.x > bmin.x)
			{
				Vector4 clipRange = this.m_Panel.clipRange;
				float hx = clipRange.z * 0.5f;
				float lhs = clipRange.x - hx - bounds.min.x;
				float rhs = bounds.max.x - hx - clipRange.x;
				float range = bmax.x - bmin.x;
				lhs = Mathf.Clamp01(lhs / range);
				rhs = Mathf.Clamp01(rhs / range);
				float half = lhs + rhs;
				this.m_IgnoreCallBacks = true;
				this.horizontalScrollBar.barSize = 1f - half;
				// When everything fits (half near 0), the value is pinned to 0 instead of dividing
				// by a near-zero sum.
				this.horizontalScrollBar.scrollValue = ((half <= 0.001f) ? 0f : (lhs / half));
				this.m_IgnoreCallBacks = false;
			}
			// Takes m_boundMaxY as the top and m_boundMaxY minus m_ListSize as the bottom. The
			// value is inverted, so 0 means scrolled to the top.
			if (this.verticalScrollBar != null && bmax.y > bmin.y)
			{
				float listSize = this.m_ListSize;
				Vector4 clipRange = this.m_Panel.clipRange;
				float hy = clipRange.w * 0.5f;
				float lhs = clipRange.y - hy - this.m_boundMaxY + listSize;
				float rhs = this.m_boundMaxY - hy - clipRange.y;
				lhs = Mathf.Clamp01(lhs / listSize);
				rhs = Mathf.Clamp01(rhs / listSize);
				float bottom = lhs + rhs;
				this.m_IgnoreCallBacks = true;
				this.verticalScrollBar.barSize = 1f - bottom;
				this.verticalScrollBar.scrollValue = ((bottom <= 0.001f) ? 0f : (1f - lhs / bottom));
				this.m_IgnoreCallBacks = false;
			}
		}
	}

	/// <summary>
	/// Maps fractions x and y (0..1) to a clip-window centre: x lerps from the leftmost valid
	/// centre to the rightmost, y from top to bottom. With bounds x -500..500 and clip width 400,
	/// left is -300 and right is 300, so x 0.5 centres at 0. With updateScrollbars false the
	/// transform also moves by the opposite amount; with true only the clip moves and the bars are
	/// refreshed.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		this.DisableSpring();
		Bounds bounds = this.bounds;
		// Content with zero width or height is left untouched.
		if (bounds.min.x == bounds.max.x || bounds.min.y == bounds.max.y)
		{
			return;
		}
		Vector4 clipRange = this.m_Panel.clipRange;
		float hx = clipRange.z * 0.5f;
		float hy = clipRange.w * 0.5f;
		float left = bounds.min.x + hx;
		float right = bounds.max.x - hx;
		float listSize = this.m_ListSize;
		float bottom = this.m_boundMaxY - listSize + hy;
		float top = this.m_boundMaxY - hy;
		// Softness extends the travel outward on every side.
		if (this.m_Panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= this.m_Panel.clipSoftness.x;
			right += this.m_Panel.clipSoftness.x;
			bottom -= this.m_Panel.clipSoftness.y;
			top += this.m_Panel.clipSoftness.y;
		}
		float vx = Mathf.Lerp(left, right, x);
		float vy = Mathf.Lerp(top, bottom, y);
		if (!updateScrollbars)
		{
			Vector3 localPosition = this.m_Trans.localPosition;
			// An axis with zero scale keeps its transform coordinate, though the clip centre is
			// still set.
			if (this.scale.x != 0f)
			{
				localPosition.x += clipRange.x - vx;
			}
			if (this.scale.y != 0f)
			{
				localPosition.y += clipRange.y - vy;
			}
			this.m_Trans.localPosition = localPosition;
		}
		clipRange.x = vx;
		clipRange.y = vy;
		this.m_Panel.clipRange = clipRange;
		if (updateScrollbars)
		{
			this.UpdateScrollbars(false);
		}
	}

	/// <summary>
	/// Applies the reset fractions twice: first moving the transform with the clip, then moving
	/// only the clip and refreshing the bars.
	/// </summary>
	public void ResetPosition()
	{
		this.SetDragAmount(this.relativePositionOnReset.x, this.relativePositionOnReset.y, false);
		this.SetDragAmount(this.relativePositionOnReset.x, this.relativePositionOnReset.y, true);
	}

	/// <summary>
	/// Content moves by relative while the clip centre moves the opposite way, so the window stays
	/// put on screen. The bars are refreshed and OnDragIsSarted fires with the delta.
	/// </summary>
	public void MoveRelative(Vector3 relative)
	{
		this.m_Trans.localPosition += relative;
		Vector4 clipRange = this.m_Panel.clipRange;
		clipRange.x -= relative.x;
		clipRange.y -= relative.y;
		this.m_Panel.clipRange = clipRange;
		this.UpdateScrollbars(false);
		DialDraggablePanel.OnDragIsSarted.InvokeEvent(new object[]
		{
			relative
		});
	}

	/// <summary>
	/// Transforming both the point and the origin and subtracting turns a world offset into a local
	/// one without translation.
	/// </summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = this.m_Trans.InverseTransformPoint(absolute);
		Vector3 b = this.m_Trans.InverseTransformPoint(Vector3.zero);
		this.MoveRelative(a - b);
	}

	/// <summary>
	/// The smooth-start reset runs before the enabled check. On press, momentum and scroll are
	/// cleared, any spring stops, and the drag plane is built through the hit point. On release,
	/// the panel may spring to the snap target, and both finish notifications fire. When the
	/// content fits, nothing after the fit check runs, so m_Pressed keeps its previous value.
	/// </summary>
	public void Press(bool pressed)
	{
		if (this.smoothDragStart && pressed)
		{
			this.m_DragStarted = false;
			this.m_DragStartOffset = Vector2.zero;
		}
		if (!base.enabled || !NGUITools.GetActive(base.gameObject))
		{
			return;
		}
		// Only the touch that owns the drag releases ownership.
		if (!pressed && this.m_DragID == UICamera.currentTouchID)
		{
			this.m_DragID = -10;
		}
		this.m_ShouldMove = this.shouldMove;
		if (!this.m_ShouldMove)
		{
			return;
		}
		this.m_Pressed = pressed;
		if (pressed)
		{
			this.m_Momentum = Vector3.zero;
			this.m_Scroll = 0f;
			this.DisableSpring();
			this.m_LastPos = UICamera.lastHit.point;
			this.m_Plane = new Plane(this.m_Trans.rotation * Vector3.back, this.m_LastPos);
		}
		else
		{
			if (this.restrictWithinPanel && this.m_Panel.clipping != UIDrawCall.Clipping.None && this.dragEffect == DialDraggablePanel.DragEffect.MomentumAndSpring)
			{
				this.RestrictWithinBounds(false);
			}
			if (this.onDragFinished != null)
			{
				this.onDragFinished();
			}
			DialDraggablePanel.OnDragIsFinished.InvokeEvent(new object[0]);
		}
	}

	public void Drag(Vector2 delta)
	{
		// The direction is recorded before any early exit, so even ignored drags change how
		// CalculateConstrain rounds.
		if (delta.x > 0f)
		{
			this.m_bDragDirection = true;
		}
		else
		{
			this.m_bDragDirection = false;
		}
		if (!base.enabled || !NGUITools.GetActive(base.gameObject) || !this.m_ShouldMove || this.m_DropDrag)
		{
			return;
		}
		if (this.m_DragID == -10)
		{
			this.m_DragID = UICamera.currentTouchID;
		}
		// BasedOnDelta lets NGUI withhold the click once the touch has moved far enough.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		if (this.smoothDragStart && !this.m_DragStarted)
		{
			this.m_DragStarted = true;
			this.m_DragStartOffset = UICamera.currentTouch.totalDelta;
		}
		Ray ray = (!this.smoothDragStart) ? UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos) : UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - this.m_DragStartOffset);
		float dist = 0f;
		// If the ray misses the plane, this frame's input is dropped.
		if (this.m_Plane.Raycast(ray, out dist))
		{
			Vector3 currentPos = ray.GetPoint(dist);
			Vector3 offset = currentPos - this.m_LastPos;
			this.m_LastPos = currentPos;
			if (offset.x != 0f || offset.y != 0f)
			{
				// Scaling happens along the panel's own axes; for example, scale (1,0,0) keeps
				// only horizontal motion.
				offset = this.m_Trans.InverseTransformDirection(offset);
				offset.Scale(this.scale);
				offset = this.m_Trans.TransformDirection(offset);
			}
			// The 0.67 lerp adds 0.67 × 0.01 × momentumAmount of the offset; with 35 that is about
			// 0.23 of each frame's motion.
			this.m_Momentum = Vector3.Lerp(this.m_Momentum, this.m_Momentum + offset * (0.01f * this.momentumAmount), 0.67f);
			Vector3 constraint = this.m_Panel.CalculateConstrainOffset(this.bounds.min, this.bounds.max);
			// When the content already lies outside the clip area, the drag moves at half speed
			// and momentum halves, giving resistance.
			if (constraint.magnitude > 0.001f)
			{
				this.MoveAbsolute(offset * 0.5f);
				this.m_Momentum *= 0.5f;
			}
			else
			{
				this.MoveAbsolute(offset);
			}
			// Without the spring effect, an over-drag is corrected instantly on every drag step
			// instead of after release.
			if (this.restrictWithinPanel && this.m_Panel.clipping != UIDrawCall.Clipping.None && this.dragEffect != DialDraggablePanel.DragEffect.MomentumAndSpring)
			{
				this.RestrictWithinBounds(true);
			}
		}
	}

	/// <summary>
	/// Wheel input accumulates while its sign stays the same; a reversal discards the earlier
	/// build-up. LateUpdate turns m_Scroll into motion.
	/// </summary>
	public void Scroll(float delta)
	{
		if (base.enabled && NGUITools.GetActive(base.gameObject) && this.scrollWheelFactor != 0f)
		{
			this.DisableSpring();
			this.m_ShouldMove = this.shouldMove;
			if (Mathf.Sign(this.m_Scroll) != Mathf.Sign(delta))
			{
				this.m_Scroll = 0f;
			}
			this.m_Scroll += delta * this.scrollWheelFactor;
		}
	}

	/// <summary>
	/// Needs a DialMenuListControl on the same object. The next index wraps, so with 5 items index
	/// 4 goes to 0. The panel is nudged right by 0.6 of a cell, the direction is forced rightward,
	/// and then CalculateConstrain and the spring run on that item.
	/// </summary>
	public void ScrollRightByOne()
	{
		if (this.m_isSpringing)
		{
			return;
		}
		DialMenuListControl DMLC = base.GetComponent<DialMenuListControl>();
		int itemCount = DMLC.ItemCount;
		int newRightIndex = (this.m_selectedIdx + 1) % itemCount;
		object[] param = new object[1];
		param[0] = DMLC.CreatedItems[newRightIndex];
		base.transform.localPosition = new Vector3(base.transform.localPosition.x + DMLC.TotalCellWidthAndGap * 0.6f, base.transform.localPosition.y, base.transform.localPosition.z);
		D.Warn("Right Transform Position: " + base.transform.localPosition, false);
		this.m_bDragDirection = true;
		this.CalculateConstrain(param);
		this.RestrictWithinBounds(false);
	}

	/// <summary>
	/// The previous index wraps from 0 to itemCount - 1; otherwise this mirrors ScrollRightByOne
	/// with a leftward nudge and direction.
	/// </summary>
	public void ScrollLeftByOne()
	{
		if (this.m_isSpringing)
		{
			return;
		}
		DialMenuListControl DMLC = base.GetComponent<DialMenuListControl>();
		int itemCount = DMLC.ItemCount;
		int newLeftIndex = (this.m_selectedIdx - 1 >= 0) ? (this.m_selectedIdx - 1) : (itemCount - 1);
		D.Warn(" Left New Index: " + newLeftIndex, false);
		object[] param = new object[1];
		param[0] = DMLC.CreatedItems[newLeftIndex];
		base.transform.localPosition = new Vector3(base.transform.localPosition.x - DMLC.TotalCellWidthAndGap * 0.6f, base.transform.localPosition.y, base.transform.localPosition.z);
		this.m_bDragDirection = false;
		D.Warn("Left Transform Position: " + base.transform.localPosition, false);
		this.CalculateConstrain(param);
		this.RestrictWithinBounds(false);
	}

	/// <summary>
	/// Spring completion: allows one-step scrolling again and lets RestrictWithinBounds refresh
	/// constraint.
	/// </summary>
	private void OnSpringFinished()
	{
		this.m_isSpringing = false;
	}

	/// <summary>
	/// Computes m_constraintAmount as a whole number of cell widths. The item's x in the panel's
	/// parent space and the panel's own x are both measured in cells. When the sign of x matches
	/// the drag direction, the two are summed before rounding; otherwise only the panel's cells are
	/// rounded. The sign of x is then reapplied, and an x of exactly 0 counts as positive. For
	/// example, with cell 100, x -230 dragged left and the item at -40, 2.3 + 0.4 rounds to 3,
	/// giving -300.
	/// </summary>
	private void CalculateConstrain(object[] param)
	{
		GameObject SelectedObject = param[0] as GameObject;
		// Item names must be their integer index, as InitItem sets them; any other name makes
		// int.Parse throw.
		this.m_selectedIdx = int.Parse(SelectedObject.name);
		DialMenuListControl DMLC = base.GetComponent<DialMenuListControl>();
		int itemCount = DMLC.ItemCount;
		Vector3 relativeSelectedObjectPos = base.transform.parent.InverseTransformPoint(SelectedObject.transform.position);
		float selectedItemModAmount = Mathf.Abs(relativeSelectedObjectPos.x / DMLC.TotalCellWidthAndGap);
		float scrollingObjectModAmount = Mathf.Abs(base.transform.localPosition.x / DMLC.TotalCellWidthAndGap);
		if ((Mathf.Sign(base.transform.localPosition.x) < 0f && !this.m_bDragDirection) || (Mathf.Sign(base.transform.localPosition.x) > 0f && this.m_bDragDirection))
		{
			this.m_constraintAmount = new Vector3(Mathf.Sign(base.transform.localPosition.x) * (float)Mathf.RoundToInt(scrollingObjectModAmount + selectedItemModAmount) * DMLC.TotalCellWidthAndGap, 0f, 0f);
			D.Warn("1. Constraining: " + this.m_constraintAmount, false);
		}
		else
		{
			this.m_constraintAmount = new Vector3(Mathf.Sign(base.transform.localPosition.x) * (float)Mathf.RoundToInt(scrollingObjectModAmount) * DMLC.TotalCellWidthAndGap, 0f, 0f);
			D.Warn("2. Constraining: " + this.m_constraintAmount, false);
		}
	}

	/// <summary>
	/// Runs in edit mode too: the scrollbar refresh and repositionClipping apply there, while
	/// fading and momentum run only in play mode.
	/// </summary>
	private void LateUpdate()
	{
		if (this.m_Panel == null)
		{
			this.m_Panel = base.GetComponent<UIPanel>();
		}
		if (this.m_Trans != null)
		{
			if (this.m_Panel.changedLastFrame)
			{
				this.UpdateScrollbars(true);
			}
		}
		if (this.repositionClipping)
		{
			this.repositionClipping = false;
			this.SetDragAmount(this.relativePositionOnReset.x, this.relativePositionOnReset.y, true);
		}
		if (!Application.isPlaying)
		{
			return;
		}
		float delta = this.UpdateRealTimeDelta();
		if (this.showScrollBars != DialDraggablePanel.ShowCondition.Always)
		{
			bool vertical = false;
			bool horizontal = false;
			// With WhenDragging, bars show only while a touch owns the drag or momentum exceeds
			// 0.01; with OnlyIfNeeded they show whenever the content overflows.
			if (this.showScrollBars != DialDraggablePanel.ShowCondition.WhenDragging || (this.m_DragID != -10 || this.m_Momentum.magnitude > 0.01f))
			{
				vertical = this.shouldMoveVertically;
				horizontal = this.shouldMoveHorizontally;
			}
			if (this.verticalScrollBar)
			{
				float alpha = this.verticalScrollBar.alpha;
				// Bars fade in at 6 per second and out at 3, so hidden to shown takes about 1/6 s.
				alpha += ((!vertical) ? (-delta * 3f) : (delta * 6f));
				alpha = Mathf.Clamp01(alpha);
				if (this.verticalScrollBar.alpha != alpha)
				{
					this.verticalScrollBar.alpha = alpha;
				}
			}
			if (this.horizontalScrollBar)
			{
				float alpha = this.horizontalScrollBar.alpha;
				alpha += ((!horizontal) ? (-delta * 3f) : (delta * 6f));
				alpha = Mathf.Clamp01(alpha);
				if (this.horizontalScrollBar.alpha != alpha)
				{
					this.horizontalScrollBar.alpha = alpha;
				}
			}
		}
		// Wheel scroll feeds momentum along scale. Momentum is then damped, applied as a move and
		// followed by a snap check. The return skips the final damping so momentum is not damped
		// twice in one frame.
		if (this.m_ShouldMove && !this.m_Pressed)
		{
			this.m_Momentum -= this.scale * (this.m_Scroll * 0.05f);
			if (this.m_Momentum.magnitude > 0.0001f)
			{
				this.m_Scroll = NGUIMath.SpringLerp(this.m_Scroll, 0f, 20f, delta);
				Vector3 offset = NGUIMath.SpringDampen(ref this.m_Momentum, 9f, delta);
				this.MoveAbsolute(offset);
				if (this.restrictWithinPanel && this.m_Panel.clipping != UIDrawCall.Clipping.None)
				{
					this.RestrictWithinBounds(false);
				}
				return;
			}
			this.m_Scroll = 0f;
			this.m_Momentum = Vector3.zero;
		}
		else
		{
			this.m_Scroll = 0f;
		}
		// Also decays momentum gathered during a drag while the touch is still held.
		NGUIMath.SpringDampen(ref this.m_Momentum, 9f, delta);
	}

	/// <summary>
	/// Only MomentumAndSpring springs after release; the other values instead correct over-drag
	/// instantly while dragging.
	/// </summary>
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring
	}

	public delegate void OnDragFinished();

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging
	}
}
