/*
 * Turns press-and-drag input on an NGUI clipped panel into horizontal snaps of whole pages. Press
 * records where the content started and raises the static onDragStarted and onDragFinished
 * delegates. Each enabled handler subscribes DragFinished to onDragFinished in OnEnable, so a
 * release on any handler runs DragFinished on all of them. DragFinished weighs how far the content
 * moved against how long the press lasted, then starts MoveTo toward the next page, the previous
 * page or the start. MoveRelative shifts the transform and the clip range together, and m_updating
 * blocks input while a snap runs.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

[ExecuteInEditMode]
[RequireComponent(typeof(UIPanel))]
public class DragSnapHandler : IgnoreTimeScale
{
	public delegate void OnDragStarted();
	public delegate void OnDragFinished();
	
	public static OnDragStarted onDragStarted;
	public static OnDragFinished onDragFinished;
	
	public enum DragEffect
    {
		None,
		/// <summary>
		/// Scroll view will glide after the finger leaves.
		/// </summary>
		Momentum,
        /// <summary>
        /// Same as Momentum, but with additional spring that will bring the scroll view back within its bounds.
        /// </summary>
        MomentumAndSpring,
    }
	
	/// <summary>
	/// Per-axis multiplier for drag offsets in the panel's local space; an axis set to zero is also
	/// skipped by the overflow check in shouldMove.
	/// </summary>
	public Vector3 m_scale = Vector3.one;
	public float m_momentumAmount = 35f;
	/// <summary>
	/// Page count; m_moveCount stays within 0 to m_listsize - 1, and zero removes both limits.
	/// </summary>
	public int m_listsize;
	public bool m_smoothDragStart = true;
	
	/// <summary>
	/// A release after at least this many seconds of holding is a slow drag, judged against
	/// m_moveDragDis; anything quicker is a fast swipe, judged against m_fastDragDis.
	/// </summary>
	public float m_fastDragTime = 0.1f;
	public int m_fastDragDis = 125;
	public int m_fastMoveNum = 1;
	public int m_moveDragDis = 50;
	public int m_moveCellDis = 570;
	/// <summary>
	/// MoveTo fixes its speed at the starting distance times this value, so one page takes 1 /
	/// m_dragMoveSpeed seconds: 570 units at 4275 units per second is about 0.13 s.
	/// </summary>
	public float m_dragMoveSpeed = 7.5f;
	[SerializeField] public bool restrictWithinPanel = false;

	/// <summary>
	/// Raised with the signed page step once a snap reaches another page; a snap back to the start
	/// does not raise it.
	/// </summary>
	public GalnovoAction MOVE_END;
	
	Transform m_trans;
	UIPanel m_panel;

	Plane m_plane;
	Vector3 m_lastPos;
	/// <summary>
	/// Content position at press; DragFinished measures the drag from here and aims its snaps
	/// relative to it.
	/// </summary>
	Vector3 m_startRealPos;
	Vector3 m_startPos;
	int featurelistItemH;

	bool m_pressed;
	bool m_calculatedBounds = true;
	bool m_shouldMove = true;
	Vector3 m_momentum = Vector3.zero;
	Bounds m_bounds;
	Vector2 m_dragStartOffset = Vector2.zero;

	bool m_dragStarted = false;
	
	/// <summary>
	/// True for the whole of a MoveTo run; while it is set, Press and Drag drop input and MoveTo
	/// declines to start a second snap.
	/// </summary>
	public bool m_updating = false;

	float m_dragTime = 0.0f;

	public int m_moveCount;
	 
	/// <summary>
	/// Bounds of the contents inside the scroll view.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			if (!m_calculatedBounds)
			{
				m_calculatedBounds = true;
				m_bounds = NGUIMath.CalculateRelativeWidgetBounds(m_trans, m_trans);
				m_bounds.min = new Vector3(m_bounds.min.x - 97, m_bounds.min.y, m_bounds.min.z);
				m_bounds.max = new Vector3(m_bounds.max.x + 97, m_bounds.max.y, m_bounds.max.z);
			}
			return m_bounds;
		}
	}

	/// <summary>
	/// Whether the container can be scrolled.
	/// </summary>

	bool shouldMove
	{
		get
		{
			if (m_panel == null)
			{
				m_panel = GetComponent<UIPanel>();
			}
			// The clip range holds the centre in x and y and the size in z and w, so hw and hh are
			// half sizes: a 640 wide clip at x 0 shows -320 to 320.
			var clip_range = m_panel.clipRange;
			var lbounds = bounds;
			var hw = clip_range.z * 0.5f;
			var hh = clip_range.w * 0.5f;

			if (!Mathf.Approximately(m_scale.x, 0.0f))
			{
				var lleft = lbounds.min;
				if (lleft.x < clip_range.x - hw)
				{
					return true;
				}
				var lright = lbounds.max;
				if (lright.x > clip_range.x + hw)
				{
					return true;
				}
			}
			if (!Mathf.Approximately(m_scale.y, 0.0f))
			{
				var ltop = lbounds.min;
				if (ltop.y < clip_range.y - hh)
				{
					return true;
				}
				var lbottom = lbounds.max;
				if (lbottom.y > clip_range.y + hh)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Momentum accessor.
	/// </summary>

	public Vector3 currentMomentum { get { return m_momentum; } set { m_momentum = value; } }

	/// <summary>
	/// Register listeners.
	/// </summary>
	protected override void OnEnable() 
	{
		onDragFinished += DragFinished;
	}

	void OnDisable() 
	{
		onDragFinished -= DragFinished;
	}

	void Awake()
	{
		m_trans = transform;
		m_panel = GetComponent<UIPanel>();
	}
	
	/// <summary>
	/// Snaps index pages in one run, left for positive and right for negative, and waits for it to
	/// end; MoveTo gets index as its step, so three pages cover 1710 units at 4275 units per
	/// second, about 0.4 s.
	/// </summary>
	public IEnumerator Move(int index)
	{
		m_ismoving = true;
		yield return CoroutineExtensions.StartTask(this, MoveTo(m_trans.localPosition - new Vector3(m_moveCellDis, 0, 0) * index, index)).UntilDone;
		m_ismoving = false;
	}
	
	public bool m_ismoving = false;
    
	public void DragFinished () 
	{
		Vector3 distance = m_trans.localPosition - m_startRealPos;
		int moveDir = 0;
		int backUp = m_moveCount;
		// Example with the defaults: a press held 0.3 s that moved the content -60 is a slow drag
		// past 50, so it advances a page; the same -60 after 0.05 s is a fast swipe short of 125,
		// so it snaps back.
		if (m_dragTime >= m_fastDragTime)
        {
			if (distance.x <= -m_moveDragDis)
	        {
				//Move Left
				moveDir = 1;
	            // Advances only if a next page exists, or without limit when m_listsize is zero;
	            // at the last page it returns to the start.
	            if ((m_listsize > 0 && m_moveCount + 1 < m_listsize) || m_listsize == 0)
	            {
	                m_moveCount++;
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos - new Vector3(m_moveCellDis, 0, 0),moveDir));
	            }
	            else
	            {
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos,0));
	            }
	        }
	        else if (distance.x >= m_moveDragDis)
	        {
				//Move Right
				moveDir = -1;
	            if ((m_listsize > 0 && m_moveCount - 1 >= 0) || m_listsize == 0 )
	            {
	                m_moveCount--;
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos + new Vector3(m_moveCellDis, 0, 0),moveDir));
	            }
	            else
	            {
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos,0));
	            }
	        }
	        else
	        {
				//Back original position
	            CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos,0));
	        }
	    }
	    else
	    {
	        if (distance.x <= -m_fastDragDis)
	        {
				//Fast Move Left
				moveDir = m_fastMoveNum;
	            if ((m_listsize > 0 && m_moveCount + m_fastMoveNum < m_listsize) || m_listsize == 0)
	            {
	                m_moveCount += m_fastMoveNum;
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos - new Vector3(m_moveCellDis*m_fastMoveNum, 0, 0),moveDir));
	            }
	            else
	            {
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos,0));
	            }
	        }
	        else if (distance.x >= m_fastDragDis)
	        {
				//Fast Move Right
				moveDir = -m_fastMoveNum;
	            if ((m_listsize > 0 && m_moveCount - m_fastMoveNum >= 0) || m_listsize == 0)
	            {
	                m_moveCount -= m_fastMoveNum;
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos + new Vector3(m_moveCellDis*m_fastMoveNum, 0, 0),moveDir));
	            }
	            else
	            {
	                CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos,0));
	            }
	        }
	        else
	        {
				//Back original position
	            CoroutineExtensions.StartTask(this, MoveTo(m_startRealPos,0));
	        }
	    }
		m_dragTime = 0.0f;
	}
	/// <summary>
	/// Drag operation should always be started from the OnPress event, not OnDrag.
	/// </summary>

	public void Press (bool pressed)
	{			
		
		if (!this.enabled || !gameObject.activeInHierarchy || m_updating) 
			return;
		
		if (m_smoothDragStart)
	    {
        	if (pressed)
	        {
	            m_dragStarted = false;
	            m_dragStartOffset = Vector2.zero;
	        }
	    }
		
		m_calculatedBounds = false;
		
		// Runs on both press and release, so while the content fits inside the clip range neither
		// delegate fires and m_pressed keeps its old value.
		m_shouldMove = shouldMove;
		if (!m_shouldMove) return;
		
		m_pressed = pressed;
		
		if (pressed)
		{
			// Remove all momentum on press
			m_momentum = Vector3.zero;
			
			// Store the hit position
			m_lastPos = UICamera.lastHit.point;

			// Calculate the starting position
		    m_plane = new Plane(m_trans.rotation * Vector3.back, m_lastPos);
			m_startRealPos = m_trans.localPosition;

			m_dragTime = 0.0f;

		    if (onDragStarted != null) 
			   onDragStarted();
		}
		else 
		{
			if (onDragFinished != null) 
			   onDragFinished();
		}
	}
	
	/// <summary>
	/// Drag the object along the plane.
	/// </summary>

	public void Drag (Vector2 delta)
	{
		if (!this.enabled || !gameObject.activeInHierarchy || !m_shouldMove || m_updating) 
			return;
		
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		
		if (m_smoothDragStart && !m_dragStarted)
        {
            m_dragStarted = true;
            // The first Drag call stores the touch's total delta so far; subtracting it from later
            // positions starts the motion from zero instead of jumping by the drag threshold.
            m_dragStartOffset = UICamera.currentTouch.totalDelta;
        }
		
		// Create a ray to use
        Ray ray = !m_smoothDragStart ? UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos) : 
                        UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - m_dragStartOffset);

		// Advance the current position
		float dist = 0f;

		if (m_plane.Raycast(ray, out dist))
		{
			// Calculate the distance along the plane from last to current position
			Vector3 pos = ray.GetPoint(dist);
			
			Vector3 offset = pos - m_lastPos;
			m_lastPos = pos;

			// Adjust the momentum
			if (offset.x != 0f || offset.y != 0f)
			{
				// Scaling happens in local space so m_scale applies along the panel's own axes;
				// with the default of one it changes nothing.
				offset = m_trans.InverseTransformDirection(offset);
				offset.Scale(m_scale);
				offset = m_trans.TransformDirection(offset);
			}
			
			m_momentum = Vector3.Lerp(m_momentum, m_momentum + offset * (0.01f * m_momentumAmount), 0.67f);

			// Move the scroll bounds
			{
				// Content follows the finger; when CalculateConstrainOffset returns a nonzero
				// offset for the bounds it moves by half the finger offset, so it trails the
				// finger at half speed.
				Vector3 constraint = m_panel.CalculateConstrainOffset(bounds.min, bounds.max);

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
	}

    void MoveRelative(Vector3 relative)
    {
        // The clip range moves opposite to the content, so the visible window stays put on screen
        // while the content slides under it.
        m_trans.localPosition += relative;
        var clip_range = m_panel.clipRange;
        clip_range.x -= relative.x;
        clip_range.y -= relative.y;
        m_panel.clipRange = clip_range;
    }

    /// <summary>
    /// Move the panel by the specified absolute amount.
    /// </summary>

    void MoveAbsolute(Vector3 absolute)
    {
        var a = m_trans.InverseTransformPoint(absolute);
        var b = m_trans.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    void OnPress(bool pressed)
    {
        SoundService ss = Service.Get<SoundService>();
        ss.Play(Sound.ButtonClick);
        Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        Drag(delta);
    }

    void Update()
    {
        if (m_pressed)
        {
            m_dragTime += Time.deltaTime;
        }
    }
	
	IEnumerator InitPosCoroutine(int moveNum)
    {
        float distanceToMove = -moveNum * m_moveCellDis;
        float speed = distanceToMove * 5;
        float distanceMoved = 0;

        while (Mathf.Abs(distanceMoved) < Mathf.Abs(distanceToMove))
        {
            float delta = speed * Time.deltaTime;
            if (Mathf.Abs(distanceMoved + delta) < Mathf.Abs(distanceToMove))
            {
                transform.localPosition += new Vector3(delta,0,0);
                distanceMoved += delta;
            }
            else
            {
                transform.localPosition += new Vector3(distanceToMove - distanceMoved,0,0);
                distanceMoved = distanceToMove;
            }
            yield return null;
        }

    }
	
	/// <summary>
	/// Animates the content along x to targetPosition at a constant speed, one step per frame; a
	/// moveNum of 0 means a return without a page change.
	/// </summary>
	private IEnumerator MoveTo(Vector3 targetPosition,int moveNum)
	{
		if (m_updating)
			yield break;
		
		Service.Get<SoundService>().Play("SFX_UI_TRANSITION_3");
		
		m_updating = true;
		float speed = 0;
		if (moveNum == 0)
		{
			// Speed is fixed from the starting gap, so the move takes a set time whatever the
			// distance: a 40 unit return at 7.5 runs at 300 units per second, again about 0.13 s.
			speed = (targetPosition.x - m_trans.localPosition.x) * m_dragMoveSpeed;
		}
		else
		{
			speed = (targetPosition.x - m_trans.localPosition.x) * m_dragMoveSpeed/Mathf.Abs(moveNum);
		}
        
        // The exact float comparison can end the loop because the last step moves by the exact
        // remainder and lands on targetPosition.x.
        while (m_trans.localPosition.x != targetPosition.x)
        { 
            float delta = speed * Time.deltaTime;
            if (Mathf.Abs(targetPosition.x - m_trans.localPosition.x) < Mathf.Abs(delta))
            {
				MoveRelative(new Vector3(targetPosition.x - m_trans.localPosition.x,0,0));
            }
            else
            {
				MoveRelative(new Vector3(delta,0,0));
            }
			
			m_startRealPos = m_trans.localPosition;

            yield return null;
        }
		
		if (moveNum != 0)
		MOVE_END.InvokeEvent(moveNum);
		else
		m_updating = false;
		m_updating = false;
	}

	private void OnAbleToScrollAgain(params object[] param)
	{
		m_updating = false;
	}
}
