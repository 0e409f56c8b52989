/*
 * Turns press-and-drag input on an NGUI clipped panel into horizontal page snapping. Press records
 * the start position and a drag plane, Drag moves the content and the clip range with the pointer,
 * and Update times how long the press lasts. A release raises the static onDragFinished, which
 * runs DragFinished on every enabled handler. DragFinished picks a target one or more cells left,
 * right or back at the start and runs MoveTo as a task. MoveTo slides frame by frame, holds
 * m_updating so presses, drags and new moves are ignored, and raises MOVE_END with the signed cell
 * count when it lands on another cell.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityExtensions;
using EvbeDor;
using GalnovoDevToolsFramework;
using Random = EvbeDor.Random;

[RequireComponent(typeof(UIPanel)), ExecuteInEditMode]
public class DragSnapHandler : IgnoreTimeScale
{
    public enum DragEffect
    {
        None,
        Momentum,
        MomentumAndSpring,
    }

    /// <summary>
    /// Raised by MoveTo after landing on a different cell, with the signed cell count; positive
    /// means the content moved left and the page index went up.
    /// </summary>
    public static event GalnovoAction MOVE_END;

    public delegate void OnDragStarted();
    /// <summary>
    /// Static, so it reaches every subscriber; Press invokes it on a press only after the
    /// shouldMove check passes.
    /// </summary>
    public static OnDragStarted onDragStarted;

    public delegate void OnDragFinished();
    /// <summary>
    /// Also static; each enabled handler subscribes its own DragFinished in OnEnable, so one
    /// release runs DragFinished on all enabled handlers.
    /// </summary>
    public static OnDragFinished onDragFinished;
    
    /// <summary>
    /// Per-axis drag multiplier in local space; a zero component freezes that axis in Drag and
    /// makes shouldMove ignore it.
    /// </summary>
    public Vector3 m_scale = Vector3.one;
    public float m_momentumAmount = 35.0f;
    public bool restrictWithinPanel = false;

    /// <summary>
    /// Presses shorter than this many seconds use m_fastDragDis and m_fastMoveNum instead of
    /// m_moveDragDis and a single cell.
    /// </summary>
    public float m_fastDragTime = 0.1f;
    public int m_fastDragDis = 125;
    public int m_fastMoveNum = 1;

	public int m_moveDragDis = 50;
	/// <summary>
	/// Width of one page in local units; every snap target is a whole multiple of it from
	/// m_startRealPos.
	/// </summary>
	public int m_moveCellDis = 570;
	public float m_dragMoveSpeed = 7.5f;
    
	/// <summary>
	/// Page count; 0 turns off the range checks in DragFinished, so any number of cells can be
	/// moved.
	/// </summary>
	public int m_listsize;

    private Transform m_trans;
    private UIPanel m_panel;
    private Plane m_plane;
    private Vector3 m_lastPos;
    /// <summary>
    /// Local position at press time, rewritten every frame of MoveTo so it ends at the snapped
    /// position and serves as the origin for the next drag's delta.
    /// </summary>
    private Vector3 m_startRealPos;
    private Vector3 m_startPos;
    private Vector3 m_momentum = Vector3.zero;
    private int featurelistItemH;
    /// <summary>
    /// Starts true so bounds returns the default m_bounds until Press clears it and forces a
    /// recalculation.
    /// </summary>
    private bool m_calculatedBounds = true;
    private bool m_pressed = false;
    private Bounds m_bounds;
    /// <summary>
    /// Cached from shouldMove at each Press; Drag does nothing while it is false.
    /// </summary>
    private bool m_shouldMove = false;
	
	/// <summary>
	/// True while MoveTo is sliding; Press, Drag and further MoveTo calls return early.
	/// UnitDetailListControl also reads it.
	/// </summary>
	public bool m_updating = false;
    /// <summary>
    /// Touch offset already covered when the first Drag arrives; subtracting it makes the content
    /// follow from that point instead of jumping by the distance already dragged.
    /// </summary>
    private Vector2 m_dragStartOffset = Vector2.zero;
    private bool m_dragStarted = false;
    public bool m_smoothDragStart = true;
	
    private float m_dragTime;
	/// <summary>
	/// Current page index, kept within 0 to m_listsize − 1 by DragFinished when m_listsize &gt; 0;
	/// UnitDetailListControl also writes it.
	/// </summary>
	public int m_moveCount;
    
    protected override void OnEnable()
    {
        onDragFinished += DragFinished;
    }

    private void OnDisable()
    {
        onDragFinished -= DragFinished;
    }

    private void Awake()
    {
        m_trans = transform;
        m_panel = GetComponent<UIPanel>();
    }

    /// <summary>
    /// Recomputes the children's widget bounds relative to this transform only after Press clears
    /// m_calculatedBounds, then widens them on x.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            if (!m_calculatedBounds)
            {
                m_calculatedBounds = true;
                m_bounds = NGUIMath.CalculateRelativeWidgetBounds(m_trans, m_trans);
                
                // Widens the bounds by 97 units on each side.
                m_bounds.min = new Vector3(m_bounds.min.x - 97.0f, m_bounds.min.y, m_bounds.min.z);
                m_bounds.max = new Vector3(m_bounds.max.x + 97.0f, m_bounds.max.y, m_bounds.max.z);
            }
            return m_bounds;
        }
    }

    /// <summary>
    /// True when the content sticks out of the clip rectangle on an axis that m_scale allows;
    /// clipRange holds centre x, y and size z, w. Example: clip (0, 0, 570, 800) spans x −285 to
    /// 285, so a bounds min.x of −667 returns true.
    /// </summary>
    private bool shouldMove
    {
        get
        {
            if (m_panel == null)
                m_panel = GetComponent<UIPanel>();

            Vector4 clip = m_panel.clipRange;
            Bounds b = bounds;

            float hx = clip.z * 0.5f;
            float hy = clip.w * 0.5f;

            if (!Mathf.Approximately(m_scale.x, 0))
            {
                if (b.min.x < clip.x - hx) return true;
                if (b.max.x > clip.x + hx) return true;
            }

            if (!Mathf.Approximately(m_scale.y, 0))
            {
                if (b.min.y < clip.y - hy) return true;
                if (b.max.y > clip.y + hy) return true;
            }
            return false;
        }
    }

    public Vector3 currentMomentum { get { return m_momentum; } set { m_momentum = value; } }

    /// <summary>
    /// Slides index cells from the current position (positive moves the content left) and waits for
    /// the slide; callers adjust m_moveCount themselves.
    /// </summary>
    public IEnumerator Move(int index)
    {
		yield return this.StartTask(MoveTo(m_trans.localPosition - new Vector3(m_moveCellDis, 0, 0) * index, index)).UntilDone;
    }

    /// <summary>
    /// Picks the snap target from the horizontal distance since press and the press duration.
    /// Example with the defaults: a 0.05 s flick of −130 passes the fast test (−130 ≤ −125) and
    /// moves m_fastMoveNum cells left; a 0.5 s drag of −60 passes the slow test (≤ −50) and moves
    /// one cell; shorter drags return to m_startRealPos.
    /// </summary>
    public void DragFinished()
    {
        Vector3 delta = m_trans.localPosition - m_startRealPos;
		int m_movemode = 0;

        if (m_dragTime < m_fastDragTime)
        {
			if (delta.x <= -m_fastDragDis)
			{
				// Moves only while the new index stays below m_listsize, or when m_listsize is 0;
				// otherwise springs back to the start.
				if ((m_listsize > 0 && m_moveCount + m_fastMoveNum < m_listsize) || m_listsize == 0)
				{
					m_moveCount += m_fastMoveNum;
					this.StartTask(MoveTo(m_startRealPos - new Vector3(m_moveCellDis * m_fastMoveNum, 0, 0), m_fastMoveNum));
				}
				else {
					this.StartTask(MoveTo(m_startRealPos, 0));
				}
				
			}
			else if (delta.x >= m_fastDragDis)
			{
				// Moves only while the new index stays at or above 0, or when m_listsize is 0.
				if ((m_listsize > 0 && m_moveCount - m_fastMoveNum >= 0) || m_listsize == 0)
				{
					m_moveCount -= m_fastMoveNum;
					this.StartTask(MoveTo(m_startRealPos + new Vector3(m_moveCellDis * m_fastMoveNum, 0, 0), -m_fastMoveNum));
				}
				else {
					this.StartTask(MoveTo(m_startRealPos, 0));
				}
			}
			else
			{
				this.StartTask(MoveTo(m_startRealPos, 0));
			}
		}
		else
		{
			if (delta.x <= -m_moveDragDis)
			{
				m_movemode = 1;
				if ((m_listsize > 0 && m_moveCount + 1 < m_listsize) || m_listsize == 0)
				{
					m_moveCount++;
					this.StartTask(MoveTo(m_startRealPos - new Vector3(m_moveCellDis, 0, 0), m_movemode));
				}
				else {
					this.StartTask(MoveTo(m_startRealPos, 0));
				}
				
			}
			else if (delta.x >= m_moveDragDis)
			{
				m_movemode = -1;
				if ((m_listsize > 0 && m_moveCount - 1 >= 0) || m_listsize == 0)
				{
					m_moveCount--;
					this.StartTask(MoveTo(m_startRealPos + new Vector3(m_moveCellDis, 0, 0), m_movemode));
				}
				else {
					this.StartTask(MoveTo(m_startRealPos, 0));
				}
			}
			else
			{
				this.StartTask(MoveTo(m_startRealPos, 0));
			}
		}

        m_dragTime = 0;
    }
    
    /// <summary>
    /// Handles both press and release; on press it builds a drag plane through the hit point,
    /// facing along the panel's back axis, and records the start position.
    /// </summary>
    public void Press(bool pressed)
    {
        if (!this.enabled || !this.gameObject.activeInHierarchy || m_updating)
        {
            return;
        }

        if (m_smoothDragStart && pressed)
        {
            m_dragStarted = false;
            m_dragStartOffset = Vector2.zero;
        }

        // Forces bounds to be recomputed, so widgets changed since the last press are counted.
        m_calculatedBounds = false;
        m_shouldMove = shouldMove;
        // A release also stops here, so onDragFinished fires only when the content overflows the
        // clip area.
        if (!m_shouldMove) return;
        m_pressed = pressed;

        if (pressed)
        {
            m_momentum = Vector3.zero;
			m_lastPos = UICamera.lastHit.point;
            m_plane = new Plane(m_trans.rotation * Vector3.back, m_lastPos);
            m_startRealPos = m_trans.localPosition;
            m_dragTime = 0.0f;

            if (onDragStarted != null)
            {
                onDragStarted();
            }
        }
        else if (onDragFinished != null)
        {
            onDragFinished();
        }
    }

    /// <summary>
    /// Projects the touch onto the plane saved by Press and moves the content by the change since
    /// the last point, after masking axes with m_scale.
    /// </summary>
    public void Drag(Vector2 delta)
    {
        if (!enabled || !gameObject.activeInHierarchy || !m_shouldMove || m_updating)
        {
            return;
        }

        // Lets NGUI decide on the click from how far the touch moved, so a drag need not also
        // click.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
        if (m_smoothDragStart && !m_dragStarted)
        {
            m_dragStarted = true;
            m_dragStartOffset = UICamera.currentTouch.totalDelta;
        }

        Ray ray = m_smoothDragStart ? UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - m_dragStartOffset) : UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float dist = 0f;

        if (m_plane.Raycast(ray, out dist))
        {
            Vector3 currentPos = ray.GetPoint(dist);
            Vector3 offset = currentPos - m_lastPos;
            m_lastPos = currentPos;

            if (offset.x != 0f || offset.y != 0f)
            {
                // Converts to local space so m_scale acts on local axes, then back to world space
                // for MoveAbsolute.
                offset = m_trans.InverseTransformDirection(offset);
                offset.Scale(m_scale);
                offset = m_trans.TransformDirection(offset);
            }

            // Adjust the momentum
            m_momentum = Vector3.Lerp(m_momentum, m_momentum + offset * (0.01f * m_momentumAmount), 0.67f);

            // Apply the offset
            Vector3 constraint = m_panel.CalculateConstrainOffset(bounds.min, bounds.max);

            // A non-zero constraint means the bounds are past the clip edge, so the move is halved
            // and the momentum damped, which gives resistance at the ends.
            if (constraint.magnitude > 0.001f)
            {
                MoveAbsolute(offset * 0.5f);
                m_momentum *= 0.5f;
            }
            else
            {
                MoveAbsolute(offset);
            }
        }
    }

    /// <summary>
    /// Moves the clip centre opposite to the content by the same amount, so the visible window
    /// stays fixed on screen while the content scrolls.
    /// </summary>
    private void MoveRelative(Vector3 relative)
    {
        m_trans.localPosition += relative;

        Vector4 clip = m_panel.clipRange;
        clip.x -= relative.x;
        clip.y -= relative.y;
        m_panel.clipRange = clip;
    }

    /// <summary>
    /// Subtracting the inverse-transformed origin turns a world direction into a local offset
    /// without the transform's position.
    /// </summary>
    private void MoveAbsolute(Vector3 absolute)
    {
        Vector3 a = m_trans.InverseTransformPoint(absolute);
        Vector3 b = m_trans.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    /// <summary>
    /// NGUI press message; the click sound plays on both press and release before forwarding.
    /// </summary>
    void OnPress(bool pressed)
    {
        Service.Get<SoundService>().Play(Sound.ButtonClick, SoundOpt.None);
        Press(pressed);
    }
    
    private void OnDrag(Vector2 delta)
    {
        Drag(delta);
    }

    /// <summary>
    /// Adds up the press duration that DragFinished compares with m_fastDragTime.
    /// </summary>
    private void Update()
    {
        if (m_pressed)
        {
            m_dragTime = m_dragTime + Time.deltaTime;
        }

        
    }

    /// <summary>
    /// Slides the transform by −moveNum cells at five times the distance per second, so it takes
    /// about 0.2 s, clamping the last step to land exactly.
    /// </summary>
    private IEnumerator InitPosCoroutine(int moveNum)
    {
        float distanceToMove = -moveNum * m_moveCellDis;
        float speed = distanceToMove * 5;
        float distanceMoved = 0;

        while (Mathf.Abs(distanceMoved) < Mathf.Abs(distanceToMove))
        {
            float delta = speed * Time.deltaTime;
            if (Mathf.Abs(distanceMoved + delta) < Mathf.Abs(distanceToMove))
            {
                transform.localPosition += new Vector3(delta, 0, 0);
                distanceMoved += delta;
            }
            else
            {
                transform.localPosition += new Vector3(distanceToMove - distanceMoved, 0, 0);
                distanceMoved = distanceToMove;
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// Slides on x at a constant speed set from the starting distance, adjusting the clip range as
    /// it goes through MoveRelative.
    /// </summary>
    private IEnumerator MoveTo(Vector3 targetPosition, int moveNum)
    {
        if (m_updating)
        {
            yield break;
        }

        Service.Get<SoundService>().Play("SFX_UI_TRANSITION_3");

        m_updating = true;

        float speed = 0;
		if (moveNum == 0)
		{
			// Example: 570 units with m_dragMoveSpeed 7.5 gives 4275 units/s, about 0.13 s; with
			// moveNum 2 over 1140 units the speed is again 4275, so each cell takes the same time.
			speed = (targetPosition.x - m_trans.localPosition.x) * m_dragMoveSpeed;
		}
		else 
		{
			speed = (targetPosition.x - m_trans.localPosition.x) * m_dragMoveSpeed / Mathf.Abs(moveNum);
		}

        while (m_trans.localPosition.x != targetPosition.x)
        {
			float delta = speed * Time.deltaTime;
			// The final step lands exactly on the target, so the exact comparison in the loop
			// condition can end.
			if (Mathf.Abs(targetPosition.x - m_trans.localPosition.x) < Mathf.Abs(delta))
			{
				MoveRelative(new Vector3(targetPosition.x - m_trans.localPosition.x, 0, 0));
			}
			else 
			{
				MoveRelative(new Vector3(delta, 0, 0));
			}
			
			// Keeps the drag origin at the current position, so the next drag measures from where
			// the slide ended.
			m_startRealPos = m_trans.localPosition;
            
            yield return null;
        }
        
        // A zero-cell move is a spring-back and raises no event.
        if (moveNum != 0)
        {
            MOVE_END.InvokeEvent(moveNum);
        }
        else
        {
            m_updating = false;
        }
		
		m_updating = false;
    }

    
    /// <summary>
    /// Clears m_updating so Press, Drag and MoveTo accept input again.
    /// </summary>
    private void OnAbleToScrollAgain(object[] param)
    {
        m_updating = false;
    }
}
