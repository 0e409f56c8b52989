/*
 * Drives a horizontally scrolling dial panel. Pointer presses and drags arrive through Press and
 * Drag and slide the panel transform, while the UIPanel clip range shifts the opposite way. The
 * drag builds momentum that LateUpdate spends after release. When an item reports itself selected,
 * CalculateConstrain turns it into a snapped target in m_constraintAmount, and
 * RestrictWithinBounds springs the panel there through SpringPanel; m_isSpringing blocks step
 * scrolls until the spring finishes. Scroll bars, when assigned, mirror the position through
 * UpdateScrollbars and drive it back through SetDragAmount, with m_IgnoreCallBacks preventing
 * feedback between the two.
 */
using UnityExtensions;
using UnityEngine;

/// <summary>
/// UIPanel contents are draggable by the mouse or touch, and can optionally dragged using
/// arrow keys, Page Up, Page Down, Home, and End.
/// </summary>
[RequireComponent(typeof(UIPanel))]
[ExecuteInEditMode]
public class DialDraggablePanel : IgnoreTimeScale
{
	/// <summary>
	/// Possible drag effects available to the panel.
	/// </summary>
	
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}
	
	/// <summary>
	/// Instance callback run on every release, before the static OnDragIsFinished event is raised.
	/// </summary>
	public delegate void OnDragFinished ();
	
	/// <summary>
	/// Whether the scroll view will be disabled if its content fits the view.
	/// </summary>
	
	public bool disableDragIfFits = false;

	/// <summary>
	/// Multiplier applied to the scroll wheel input.
	/// </summary>

	public float scrollWheelFactor;
	
	/// <summary>
	/// Whether the contents will be kept within the panel's bounds.
	/// </summary>
	
	public bool restrictWithinPanel = true;
	
	/// <summary>
	/// The effect that will be applied once the panel is released.
	/// </summary>

	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	/// <summary>
	/// Whether the drag starts smoothly from the point where the drag was detected,
	/// instead of jumping by the distance moved before the drag began.
	/// </summary>
	
	public bool smoothDragStart = true;

	/// <summary>
	/// Multiplier to the panel's movement caused by dragging, as if it were applied as a scale transformation.
	/// For example using new Vector3(-1, 1, 1) will invert the dragging direction horizontally.
	/// </summary>
	
	public Vector3 scale = Vector3.one;

	/// <summary>
	/// How much momentum gets applied when the press is released after dragging.
	/// </summary>

	public float momentumAmount = 35f;

	/// <summary>
	/// The relative position that the panel will have when the dragging starts or when Reset() function is called.
	/// For example, if the scroll view shows the horizontal items starting from their center, use center widget alignment,
	/// use Vector2(0.5, 0) to reset the content's position to the center of items so panel doesn't have to be adjusted.
	/// </summary>

	public Vector2 relativePositionOnReset = Vector2.zero;

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging,
	}

	/// <summary>
	/// Whether the scroll bars will be shown always, or only if scrolling is possible.
	/// </summary>
	
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
	
	/// <summary>
	/// Horizontal scroll bar that reflects the panel's position.
	/// </summary>
	
	public UIScrollBar horizontalScrollBar;
	
	/// <summary>
	/// Vertical scroll bar that reflects the panel's position.
	/// </summary>
	
	public UIScrollBar verticalScrollBar;
	
	/// <summary>
	/// When set, the clipping is moved to relativePositionOnReset on the next LateUpdate().
	/// OnDragFinished event can be added without effect other setting.
	/// </summary>

	public bool repositionClipping = false;
	
	public OnDragFinished onDragFinished;

	/// <summary>
	/// Raised with the local offset of every MoveRelative call, and with localPosition minus the
	/// constraint when a spring starts, so listeners see each movement and not only drag starts.
	/// </summary>
	public static GalnovoAction OnDragIsSarted;

	/// <summary>
	/// Raised once per release in Press, after onDragFinished has run.
	/// </summary>
	public static GalnovoAction OnDragIsFinished;
	
	Transform m_Trans;
	UIPanel m_Panel;
	Plane m_Plane;
	Vector3 m_LastPos;
	bool m_Pressed = false;
	Vector3 m_Momentum = Vector3.zero;
	float m_Scroll = 0f;
	Bounds m_Bounds;
	bool m_ShouldMove = false;
	bool m_IgnoreCallBacks = false;
	/// <summary>
	/// -10 means no touch owns the drag; Drag claims the current touch ID and Press gives it up
	/// only when that same touch is released.
	/// </summary>
	int m_DragID = -10;
	/// <summary>
	/// Total pointer movement seen before the first Drag call; with smoothDragStart it is
	/// subtracted from later pointer positions so the panel doesn't jump by the distance moved
	/// before dragging began.
	/// </summary>
	Vector2 m_DragStartOffset = Vector2.zero;
	bool m_DragStarted = false;
    /// <summary>
    /// True when the latest drag delta had positive x (moving right), zero counting as left;
    /// selects the branch in CalculateConstrain.
    /// </summary>
    bool m_bDragDirection;
    /// <summary>
    /// Height of the whole list, used together with m_boundMaxY in place of the real bounds for the
    /// vertical scroll range.
    /// </summary>
    public float m_ListSize;
    /// <summary>
    /// Top edge of the list for the vertical scroll math; Awake overwrites it with the current
    /// bounds' max y.
    /// </summary>
    public float m_boundMaxY;
    /// <summary>
    /// While true, Drag ignores all input, but Press still runs and a release still springs.
    /// </summary>
    public bool m_DropDrag;


    /// <summary>
    /// Offset last used by RestrictWithinBounds; left unchanged while a spring runs, so a selection
    /// made mid-spring doesn't alter it.
    /// </summary>
    Vector3 constraint;
    /// <summary>
    /// Set when a spring starts and cleared only by OnSpringFinished; while set, ScrollRightByOne
    /// and ScrollLeftByOne do nothing.
    /// </summary>
    bool m_isSpringing;

    /// <summary>
    /// Snapped target local position computed by CalculateConstrain from the most recently selected
    /// item.
    /// </summary>
    [SerializeField]
    Vector3 m_constraintAmount;

    /// <summary>
    /// Index of the last selected item, parsed from its GameObject name; the starting point for the
    /// one-step scrolls.
    /// </summary>
    [SerializeField]
    int m_selectedIdx;


    public UIPanel panel { get { return m_Panel; } }

	/// <summary>
	/// Panel's current bounds in local coordinates.
	/// </summary>

	public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

	/// <summary>
	/// Whether the contents can be moved horizontally.
	/// </summary>

	public bool shouldMoveHorizontally
	{
		get
		{
			// Soft clipping fades content over clipSoftness on each side, so both margins count
			// toward the content size before it is compared with the clip width.
			float size = bounds.size.x;
			if (m_Panel.clipping == UIDrawCall.Clipping.SoftClip) 
                size += m_Panel.clipSoftness.x * 2f;
			return size > m_Panel.clipRange.z;
		}
	}

	/// <summary>
	/// Whether the contents can be moved vertically.
	/// </summary>

	public bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (m_Panel.clipping == UIDrawCall.Clipping.SoftClip) 
                size += m_Panel.clipSoftness.y * 2f;
			return size > m_Panel.clipRange.w;
		}
	}

	/// <summary>
	/// Whether the panel should show the scroll bars.
	/// </summary>

	bool shouldMove
	{
		get
		{
			// With disableDragIfFits off, dragging is allowed whatever the content size.
			if (!disableDragIfFits) return true;

			if (m_Panel == null) m_Panel = GetComponent<UIPanel>();
			Vector4 clip = m_Panel.clipRange;
			Bounds b = bounds;
			
			// A zero clip size falls back to the full screen width or height as the half-extent,
			// while a real clip size is halved.
			float hx = (clip.z == 0f) ? Screen.width  : clip.z * 0.5f;
			float hy = (clip.w == 0f) ? Screen.height : clip.w * 0.5f;
			
			// An axis whose drag scale is zero can't move, so overflow on it is ignored.
			if (!Mathf.Approximately(scale.x, 0f))
			{
				if (b.min.x < clip.x - hx) return true;
				if (b.max.x > clip.x + hx) return true;
			}
			
			if (!Mathf.Approximately(scale.y, 0f))
			{
				if (b.min.y < clip.y - hy) return true;
				if (b.max.y > clip.y + hy) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Current momentum, exposed just in case it's needed.
	/// </summary>
	
	public Vector3 currentMomentum { get { return m_Momentum; } set { m_Momentum = value; m_ShouldMove = true; } }

	void Awake ()
	{
		m_Trans = transform;
		m_Panel = GetComponent<UIPanel>();

        // Captures the top of the bounds once; the vertical scroll math later treats it as the
        // fixed top of the list.
        Bounds b = bounds;
        m_boundMaxY = b.max.y;
        m_DropDrag = false;
	}
    /// <summary>
    /// Every newly selected item recomputes the snap target through CalculateConstrain; OnDisable
    /// unsubscribes so a disabled panel isn't called.
    /// </summary>
    protected override void OnEnable()
    {
        DialItem.OnMenuItemisSelected += CalculateConstrain;
    }
    private void OnDisable()
    {
        DialItem.OnMenuItemisSelected -= CalculateConstrain;
    }
    void Start ()
	{
		// Runs before the bars' onChange handlers are attached, so this first update can't feed
		// back into SetDragAmount.
		UpdateScrollbars(true);

		if (horizontalScrollBar != null)
		{
			horizontalScrollBar.onChange += OnHorizontalBar;
			// Bars start hidden unless they are always shown or there is content to scroll;
			// LateUpdate fades them from then on.
			horizontalScrollBar.alpha = ((showScrollBars == ShowCondition.Always) || shouldMoveHorizontally)
				? 1f : 0f;
		}

		if (verticalScrollBar != null)
		{
			verticalScrollBar.onChange += OnVerticalBar;
			verticalScrollBar.alpha = ((showScrollBars == ShowCondition.Always) || shouldMoveVertically)
				? 1f : 0f;
		}
	}

	void OnHorizontalBar (UIScrollBar sb)
	{
		// Skipped while UpdateScrollbars writes bar values itself; otherwise writing a bar would
		// move the panel again.
		if (!m_IgnoreCallBacks)
		{
			// Both bar values are read so the other axis keeps its current position.
			float x = (horizontalScrollBar != null) ? horizontalScrollBar.scrollValue : 0f;
			float y = (verticalScrollBar != null) ? verticalScrollBar.scrollValue : 0f;
			SetDragAmount(x, y, false);
		}
	}

	void OnVerticalBar (UIScrollBar sb)
	{
		if (!m_IgnoreCallBacks)
		{
			float x = (horizontalScrollBar != null) ? horizontalScrollBar.scrollValue : 0f;
			float y = (verticalScrollBar != null) ? verticalScrollBar.scrollValue : 0f;
			SetDragAmount(x, y, false);
		}
	}


    /// <summary>
    /// Restrict the scroll view's contents to be within the scroll view's bounds.
    /// </summary>

    public bool RestrictWithinBounds(bool instant)
    {
		// While a spring runs, the offset captured at its start is kept even if m_constraintAmount
		// has since changed.
		if(!m_isSpringing)
        	constraint = m_constraintAmount;
		// Also true for a zero offset, so a spring toward zero still starts; only a nonzero offset
		// of at most 0.001 returns false without moving anything.
		if(constraint.magnitude > 0.001f || constraint.magnitude == 0f) {
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				// The spring is given m_constraintAmount as its target with strength 13, and its
				// onFinished handler clears m_isSpringing.
				SpringPanel sp = SpringPanel.Begin(( m_Panel ).gameObject, m_constraintAmount, 13f);
				sp.onFinished = OnSpringFinished;
				m_isSpringing = true;
				OnDragIsSarted.InvokeEvent(m_Trans.localPosition - constraint);
			}
			else
			{
				// Instant mode moves to the target in one step and drops momentum and wheel
				// scroll, so LateUpdate doesn't keep moving the panel.
				MoveRelative(constraint - m_Trans.localPosition);
				m_Momentum = Vector3.zero;
				m_Scroll = 0f;
			}
			return true;
        }
        return false;
    }

	
    public void DisableSpring()
    {
		// Stops any running spring so a manual move or a new press isn't pulled back toward the
		// old target.
		SpringPanel sp = GetComponent<SpringPanel>();

		if (sp != null) sp.enabled = false;
    }

	/// <summary>
	/// Update the values of the associated scroll bars.
	/// </summary>

	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (m_Panel == null)
			return;
		
		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			// The movable flag is recomputed only on request, since the bounds may not have
			// changed.
			if (recalculateBounds)
				m_ShouldMove = shouldMove;

			Bounds b = bounds;
			Vector2 bmin = b.min;
			Vector2 bmax = b.max;
			
			// Soft edges widen the range used to normalise the hidden amounts.
			if (m_Panel.clipping == UIDrawCall.Clipping.SoftClip)
			{
				Vector2 soft = m_Panel.clipSoftness;
				bmin -= soft;
				bmax += soft;
			}
			
			if (horizontalScrollBar != null && bmax.x > bmin.x)
			{
				Vector4 clip = m_Panel.clipRange;
				float hx = clip.z * 0.5f;
				
				// Calculate the offset based on the scroll value
				float half = 0f;
				// lhs and rhs are the content widths hidden left and right of the clip, as
				// fractions of the range. Example: clip x 0 and width 400, bounds -600..600: lhs =
				// 400/1200 = 0.33, rhs = 0.33, so the bar size is 0.33 and the scroll value is
				// 0.5.
				float lhs = clip.x - hx - b.min.x;
				float rhs = b.max.x - hx - clip.x;
				float range = bmax.x - bmin.x;
				
				lhs = Mathf.Clamp01(lhs / range);
				rhs = Mathf.Clamp01(rhs / range);
				half = lhs + rhs;
				// Suppresses OnHorizontalBar while bar values are written here.
				m_IgnoreCallBacks = true;
				{
					horizontalScrollBar.barSize = 1f - half;
					// Below 0.001 nothing is hidden, so the value is pinned to 0 instead of
					// dividing by almost zero.
					horizontalScrollBar.scrollValue = (half > 0.001f) ? lhs / half : 0f;
				}
				m_IgnoreCallBacks = false;
			}
			
			if (verticalScrollBar != null && bmax.y > bmin.y)
			{
				float ListSize = m_ListSize;
				Vector4 clip = m_Panel.clipRange;
				float hy = clip.w * 0.5f;
				
				// Calculate the offset based on the scroll value
				float bottom = 0f;

				// The vertical range spans from m_boundMaxY - m_ListSize up to m_boundMaxY rather
				// than the real bounds. lhs is the part of the list hidden below the clip and rhs
				// the part above it, both as fractions of m_ListSize.
				float lhs = clip.y - hy - m_boundMaxY + ListSize;
				float rhs = m_boundMaxY - hy - clip.y;

				// Adjust it for ListSize
				lhs = Mathf.Clamp01(lhs / ListSize);
				rhs = Mathf.Clamp01(rhs / ListSize);
				bottom = lhs + rhs;
				
				m_IgnoreCallBacks = true;
				{
					verticalScrollBar.barSize = 1f - bottom;
					// Inverted so that 0 means the list is scrolled to its top.
					verticalScrollBar.scrollValue = (bottom > 0.001f) ? 1f - lhs / bottom : 0f;
				}
				m_IgnoreCallBacks = false;
			}
		}
	}

	/// <summary>
	/// Set the relative content position around the center of the panel.
	/// </summary>
	
	public void SetDragAmount (float x, float y, bool updateScrollbars)
	{
        // Stops a running spring so it doesn't undo the position set here.
        DisableSpring();

		Bounds b = bounds;
		// Zero-width or zero-height bounds give an empty range, so nothing happens.
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = m_Panel.clipRange;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		
        float ListSize = m_ListSize;

		// These are the clip centres at each end of travel. x 0 puts the clip at the left end and
		// y 0 at the top of the list. Example: bounds -600..600 with clip width 400 give left -400
		// and right 400, so x 0.5 centres the clip at 0.
		float left   = b.min.x + hx;
		float right  = b.max.x - hx;
		float bottom = m_boundMaxY - ListSize + hy;
		float top    = m_boundMaxY - hy;

		
		if (m_Panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left	-= m_Panel.clipSoftness.x;
			right	+= m_Panel.clipSoftness.x;
			bottom	-= m_Panel.clipSoftness.y;
			top		+= m_Panel.clipSoftness.y;
		}
		
		// Calculate the dragged value
		float vx = Mathf.Lerp(left, right, x);
		float vy = Mathf.Lerp(top, bottom, y);
		
		if (!updateScrollbars)
		{
			// We want the drag amount to update the bounds, not vice-versa
			Vector3 pos = m_Trans.localPosition;
			// Moving the transform opposite to the clip change keeps the clip window fixed on
			// screen while the content slides underneath it.
			if (scale.x != 0f) pos.x += clip.x - vx;
			if (scale.y != 0f) pos.y += clip.y - vy;
			m_Trans.localPosition = pos;
		}
		
		// Update the clipping offset
		clip.x = vx;
		clip.y = vy;
		m_Panel.clipRange = clip;
		
		// Update the scrollbars, reflecting this change
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>
	/// Reset the panel's position to the top-left corner.
	/// Panel's position is relative to their parent panel so when dragging is started,
	/// panel's contents is assumed to start from panel's autual position.
	/// If you want to start the panel with the certain location when dragging is started,
	/// set the panel with the location, and then change the panel's value to the location of the panel's autual position.
	/// ex: for panel locates top-left, set 0.5 at x and -0.5 at y.
	/// </summary>

	public void ResetPosition ()
	{
		// The first call moves the content and the clip; the second sets the same clip again
		// without moving the transform and refreshes the bars.
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	/// <summary>
	/// Move the panel by the specified amount.
	/// </summary>

	public void MoveRelative (Vector3 relative)
	{
		// The clip range moves opposite to the transform, so the visible window stays in place
		// while the content shifts by relative.
		m_Trans.localPosition += relative;
		Vector4 cr = m_Panel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		m_Panel.clipRange = cr;
		UpdateScrollbars(false);
		// Every call is broadcast with its local offset, whether it comes from a drag, from
		// momentum or from an instant restrict.
		OnDragIsSarted.InvokeEvent(relative);
	}

	/// <summary>
	/// Move the panel to be centered by the specified absolute position.
	/// </summary>
	
	public void MoveAbsolute (Vector3 absolute)
	{
		// Converting both the point and the origin and subtracting them turns a world-space offset
		// into a local one, dropping the translation but keeping rotation and scale.
		Vector3 a = m_Trans.InverseTransformPoint(absolute);
		Vector3 b = m_Trans.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>
	/// Drag the object along the plane.
	/// コンテンツを引っ張ると呼び出される
	/// </summary>

	public void Press (bool pressed)
	{

		// A new press clears the smooth-start state so the next Drag records a fresh offset.
		if (smoothDragStart)
		{
			if (pressed) 
			{
				m_DragStarted = false;
				m_DragStartOffset = Vector2.zero;
			}
		}
        
		if (enabled && NGUITools.GetActive(gameObject))
		{
			// Only the touch that started the drag can release ownership of it.
			if (!pressed && m_DragID == UICamera.currentTouchID)
				m_DragID = -10;
			
			// Recomputed on every press and release; if the content fits, the call returns before
			// m_Pressed is updated.
			m_ShouldMove = shouldMove;
			if (!m_ShouldMove) return;
			m_Pressed = pressed;

			if (pressed)
			{
				// When the object is first pressed, compute the drag plane
				// Disable the spring movement
				m_Momentum = Vector3.zero;
				m_Scroll = 0f;
				DisableSpring();
				m_LastPos = UICamera.lastHit.point;
				// The drag plane faces out of the panel through the hit point; Drag projects later
				// pointer rays onto it.
				m_Plane = new Plane(m_Trans.rotation * Vector3.back, m_LastPos);
			}
			else
			{
				// Restricting should be done only when dragEffect is MomentumAndSpring.
				if (restrictWithinPanel && m_Panel.clipping != UIDrawCall.Clipping.None && dragEffect == DragEffect.MomentumAndSpring)
					RestrictWithinBounds(false);

				if (this.onDragFinished != null)
					this.onDragFinished();
				if (DialDraggablePanel.OnDragIsFinished != null)
					OnDragIsFinished.InvokeEvent();
			}
		}
	}
    /// <summary>
    /// Drag the object along the plane.
    /// </summary>

    public void Drag(Vector2 delta)
    {
        // Set before the guard, so even ignored drags update the direction that CalculateConstrain
        // reads.
        if(delta.x > 0f)   m_bDragDirection = true;
        else               m_bDragDirection = false;

        if (enabled && NGUITools.GetActive(gameObject) && m_ShouldMove && !m_DropDrag)
        {

            if (m_DragID == -10)  m_DragID = UICamera.currentTouchID;

            // The click decision now depends on how far the touch moved, so a real drag isn't also
            // treated as a click.
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

            if (smoothDragStart && !m_DragStarted)
            {
                m_DragStarted = true;
                m_DragStartOffset = UICamera.currentTouch.totalDelta;
            }

            // Create a ray and an offset version
            Ray ray = smoothDragStart ? UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - m_DragStartOffset) : UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);

            // If the camera is orthographic, the ray's direction is the camera's forward vector
            // Otherwise the ray is coming from the camera's position towards the objectPos
            float dist = 0f;

            // Drag the object along the plane
            if (m_Plane.Raycast(ray, out dist))
            {
                // Each offset is the movement since the previous hit on the plane, not since the
                // press.
                Vector3 currentPos = ray.GetPoint(dist);
                Vector3 offset = currentPos - m_LastPos;
                m_LastPos = currentPos;

                if (offset.x != 0f || offset.y != 0f)
                {
                    // Scaling in local space lets scale invert or lock an axis relative to the
                    // panel's own orientation; for example, scale (1,0,1) removes vertical motion.
                    offset = m_Trans.InverseTransformDirection(offset);
                    offset.Scale(scale);
                    offset = m_Trans.TransformDirection(offset);
                }

                // Adjust the momentum
                m_Momentum = Vector3.Lerp(m_Momentum, m_Momentum + offset * (0.01f * momentumAmount), 0.67f);

                // A nonzero offset means the content is already outside its bounds, so the move
                // and the momentum are both halved as resistance; a 20-unit drag past the edge
                // moves the panel 10.
                Vector3 constraint = m_Panel.CalculateConstrainOffset(bounds.min, bounds.max);

                if (constraint.magnitude > 0.001f)
                {
                    MoveAbsolute(offset * 0.5f);
                    m_Momentum *= 0.5f;
                }
                else
                {
                    MoveAbsolute(offset);
                }

                // Restricting should be done only when dragEffect is Momentum.
                // We want to constrain the UI to be within bounds
                if (restrictWithinPanel && m_Panel.clipping != UIDrawCall.Clipping.None && dragEffect != DragEffect.MomentumAndSpring)
                    RestrictWithinBounds(true);
            }
        }
    }

    /// <summary>
    /// ListItemSelectedHandler
    /// </summary>

    private void CalculateConstrain(object[] param)
    {
		// param[0] must be an item GameObject whose name is its index, as DialItem.InitItem sets
		// it; a name that isn't numeric makes int.Parse throw.
		GameObject SelectedObject = param[0] as GameObject;
		m_selectedIdx = int.Parse(SelectedObject.name);

        DialMenuListControl DMLC = GetComponent<DialMenuListControl>();
        int itemCount = DMLC.ItemCount;
        // The item's position in the panel's parent space, in cell widths, is added to the panel's
        // own offset in cells in the first branch.
        Vector3 relativeSelectedObjectPos = transform.parent.InverseTransformPoint(SelectedObject.transform.position);
        float selectedItemModAmount = Mathf.Abs(relativeSelectedObjectPos.x / DMLC.TotalCellWidthAndGap);
        float scrollingObjectModAmount = Mathf.Abs(transform.localPosition.x / DMLC.TotalCellWidthAndGap);
        // Branch one covers a negative panel x while dragging left, or a positive x while dragging
        // right, and rounds the sum of both cell counts; otherwise only the panel offset is
        // rounded. Mathf.Sign gives 1 for zero. Example with 500-wide cells and panel x -730:
        // dragging right rounds 1.46 to 1, so the target is -500; dragging left with the item at
        // -250 rounds 1.96 to 2, so the target is -1000.
        if ((Mathf.Sign(transform.localPosition.x) < 0) && !m_bDragDirection || (Mathf.Sign(transform.localPosition.x) > 0) && m_bDragDirection)
        {
            //negative, headingleft                                           -->  drag left
            m_constraintAmount = new Vector3(Mathf.Sign(transform.localPosition.x) * Mathf.RoundToInt(scrollingObjectModAmount + selectedItemModAmount) * DMLC.TotalCellWidthAndGap, 0f, 0f);
            D.Warn("1. Constraining: " + m_constraintAmount);
        }
        else
        {
            //negative, headingright                                          -->  drag right
           m_constraintAmount = new Vector3(Mathf.Sign(transform.localPosition.x) * Mathf.RoundToInt(scrollingObjectModAmount) * DMLC.TotalCellWidthAndGap, 0f, 0f);
           D.Warn("2. Constraining: " + m_constraintAmount);
        }
    }

	public void ScrollRightByOne () 
	{
		// Horizontal stepping only, and ignored while a spring runs so steps don't stack during
		// the animation.
		if (scale.x != 0f) 
        {
			if(!m_isSpringing)
			{
				DialMenuListControl DMLC = GetComponent<DialMenuListControl>();
				int itemCount = DMLC.ItemCount;
				// Wraps past the last item; with 5 items, index 4 steps to 0.
				int newRightIndex =  (m_selectedIdx + 1) % itemCount;
				object[] param = new object[] { DMLC.CreatedItems[newRightIndex] };
                // Nudges the panel 0.6 cell widths right, so the rounding in CalculateConstrain
                // works from the moved position.
                transform.localPosition = new Vector3(transform.localPosition.x + (DMLC.TotalCellWidthAndGap*0.6f), transform.localPosition.y, transform.localPosition.z);
                D.Warn("Right Transform Position: " + transform.localPosition);
                m_bDragDirection = true;
				// Calls the selection handler directly with the neighbouring item, then springs to
				// the new target.
				CalculateConstrain(param);
       		    RestrictWithinBounds(false);
			}
		}
	}

	public void ScrollLeftByOne () 
	{
		if (scale.x != 0f) 
        {
			if(!m_isSpringing)
			{
				DialMenuListControl DMLC = GetComponent<DialMenuListControl>();
				int itemCount = DMLC.ItemCount;
	
				// Wraps below zero; index 0 steps to itemCount - 1.
				int newLeftIndex = m_selectedIdx-1 < 0? itemCount-1:m_selectedIdx-1;
                D.Warn(" Left New Index: "+newLeftIndex);
				object[] param = new object[] {  DMLC.CreatedItems[newLeftIndex]  };
                // Mirror of the right step: the nudge is 0.6 cell widths left and the drag
                // direction is set to left.
                transform.localPosition = new Vector3(transform.localPosition.x - (DMLC.TotalCellWidthAndGap*0.6f), transform.localPosition.y, transform.localPosition.z);
                m_bDragDirection = false;
                D.Warn("Left Transform Position: " + transform.localPosition);
                CalculateConstrain(param);
        		RestrictWithinBounds(false);
			}
		}
	}

	public void Scroll (float delta)
    {
        // Needs a nonzero scrollWheelFactor; the wheel only accumulates into m_Scroll, which
        // LateUpdate turns into momentum.
        if (enabled && NGUITools.GetActive(gameObject) && scrollWheelFactor != 0f)
        {
            DisableSpring();
            m_ShouldMove = shouldMove;
            // A change of direction discards the accumulated scroll so the wheel reverses at once;
            // zero counts as positive.
            if (Mathf.Sign(m_Scroll) != Mathf.Sign(delta)) m_Scroll = 0f;
            m_Scroll += delta * scrollWheelFactor;
        }
    }

	private void OnSpringFinished()
	{
		// Re-enables step scrolling and lets RestrictWithinBounds take a fresh offset again.
		m_isSpringing = false;
	}

	void LateUpdate ()
	{
        if ( this.m_Panel == null ) this.m_Panel = this.GetComponent<UIPanel>();

		// Bounds-dependent values are refreshed only when m_Trans is set and the panel changed
		// last frame.
		if ( this.m_Trans != null && m_Panel.changedLastFrame )	this.UpdateScrollbars ( true );
		
		// One-shot request: the flag is cleared first, then the clip and bars move to
		// relativePositionOnReset.
		if(repositionClipping)
		{
			repositionClipping = false;
			SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
		}
		
		// Outside play mode only the steps above run.
		if ( !Application.isPlaying ) return;
        
		// Real-time delta from IgnoreTimeScale, so fades and momentum don't depend on
		// Time.timeScale.
		float delta = UpdateRealTimeDelta();

		// Fade the scroll bars if needed
		if (showScrollBars != ShowCondition.Always)
		{
			// Bars are wanted only on axes where content overflows, and in WhenDragging mode only
			// while a touch owns the drag or momentum remains.
			bool vertical = false;
			bool horizontal = false;
			
			// Fade in the scroll bars when dragging or when scroll momentum is present
			if (showScrollBars != ShowCondition.WhenDragging || m_DragID != -10 || m_Momentum.magnitude > 0.01f)
			{
				vertical = shouldMoveVertically;
				horizontal = shouldMoveHorizontally;
			}

			if (verticalScrollBar)
			{
				float alpha = verticalScrollBar.alpha;
				// Fades in at 6 per second and out at 3; at 0.1 s per frame, alpha rises 0.6 or
				// falls 0.3 each frame.
				alpha += vertical ? delta * 6f : -delta * 3f;
				alpha = Mathf.Clamp01(alpha);
				if (verticalScrollBar.alpha != alpha) verticalScrollBar.alpha = alpha;
			}
			
			if (horizontalScrollBar)
			{
				float alpha = horizontalScrollBar.alpha;
				alpha += horizontal ? delta * 6f : -delta * 3f;
				alpha = Mathf.Clamp01(alpha);
				if (horizontalScrollBar.alpha != alpha) horizontalScrollBar.alpha = alpha;
			}
		}
		
		// Install the scrolling physics
		if (m_ShouldMove && !m_Pressed)
		{
			// Apply momentum
			m_Momentum -= scale * (m_Scroll * 0.05f);
			
			// Wheel scroll has just been added to momentum, scaled by scale so locked axes stay
			// put. While momentum remains, the panel moves by the damped step and springs toward
			// the snap target every frame, then returns and skips the final dampening.
			if (m_Momentum.magnitude > 0.0001f)
			{
				m_Scroll = NGUIMath.SpringLerp(m_Scroll, 0f, 20f, delta);
				
				// Move the scroll view
				Vector3 offset = NGUIMath.SpringDampen(ref m_Momentum, 9f, delta);
                MoveAbsolute(offset);


				// Restrict the contents to be within the scroll view's bounds
				// This is only done when the momentum effect is on
				if(restrictWithinPanel == true)
				{
					if(m_Panel.clipping != UIDrawCall.Clipping.None)
						RestrictWithinBounds(false);
				}
				return;
			}
			else
			{
				// Tiny momentum is zeroed so the physics comes to rest.
				m_Scroll = 0f;
				m_Momentum = Vector3.zero;
			}
		}
		else
		{
			// While pressed, or when the content can't move, wheel scroll is discarded.
			m_Scroll = 0f;
		}
        
		// Dampen the momentum
		NGUIMath.SpringDampen(ref m_Momentum, 9f, delta);
	}
}
