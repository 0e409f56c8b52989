/*
 * Moves an NGUI element between its resting local position and a point just off one side of it,
 * using iTween. Start records the resting position, and every slide is measured from that
 * position. A slide-in runs as two tweens: the first overshoots the rest position by a few units
 * and the second settles back onto it. A slide-out uses one tween. A completion callback clears
 * the sliding flag, and the GameObject extension methods send a slide call to every such component
 * under a parent, so a whole menu moves together.
 */
using UnityEngine;
using System.Collections;

public class GUIMenuSlide : MonoBehaviour
{
	private enum Direction
	{
		TOP,
		BOTTOM,
		LEFT,
		RIGHT,
	}
	
	public const float SLIDE_DURATION = .25f;
	private const iTween.EaseType EASE_TYPE = iTween.EaseType.linear;		//	the default = iTween.EaseType.linear
	//	Adds a offset to the target slide position of each menu item, so it's not dead on
	private const float BOUNCE_AMOUNT = 10;
	
	public enum SlideType
	{
		NONE,
		SLIDE_IN,
		SLIDE_OUT,
	}
	
	
	/*	The Hash table that will be passed to the iTween component
		The settings are	TIME - the duration of the slide
							EASETYPE - the easing of the slide effect
							ISLOCAL - a requirement for GUI items, as it works on the item's local position
	*/
	System.Collections.Hashtable m_hash = iTween.Hash("time"			, SLIDE_DURATION, 
													"easetype"			, EASE_TYPE, 
													"islocal"			, true);
	
	/* set these in the editor */
	[SerializeField][HideInInspector] SlideType			m_slideOnStart;
	/// <summary>
	/// When widget bounds are off, the x or y of this offset is used as an absolute local
	/// coordinate for the off-screen point and is not added to the rest position; TOP and RIGHT use
	/// it as given, while BOTTOM and LEFT negate it.
	/// </summary>
	[HideInInspector][SerializeField] Vector3			m_offset;		//	For use only when widgetbound is disabled
	[HideInInspector][SerializeField] Direction			m_directionFrom;
	/// <summary>
	/// With this on, the off-screen point is the rest position moved by the element's full measured
	/// size on the chosen axis, which is twice the bounds extents.
	/// </summary>
	[HideInInspector][SerializeField] bool 				m_useWidgetBound = true;					//	Default = true,
	[HideInInspector][SerializeField] float				m_delay;
    
    /// <summary>
    /// The rest position is recorded once in Start; slide-ins end here and IsHiding compares
    /// against it, so moving the object by other means afterwards does not change where slides
    /// return to.
    /// </summary>
    Vector3 			m_localPos;
	/// <summary>
	/// Guards DoSlide so that it cannot run before m_localPos holds the recorded rest position.
	/// </summary>
	bool 				m_initDone;
    /// <summary>
    /// Holds the last requested slide; it is set when the tween starts rather than when it
    /// finishes, and it stays NONE until the first SLIDE_IN or SLIDE_OUT.
    /// </summary>
    public SlideType         m_slideState = SlideType.NONE;
    bool				m_isSliding = false;
    
    private void Start()
	{
		m_localPos = transform.localPosition;
		m_initDone = true;

        // With NONE chosen in the editor this does nothing, and the element stays where it was
        // placed.
        DoSlide(m_slideOnStart, m_delay);
	}
	
	private void DoSlide(SlideType slideType, float delay = 0)
	{
		// Calling DoSlide before Start() is not allowed
		if(!m_initDone)
			return;
		
		if(slideType == SlideType.NONE)
			return;

		// The anchor is turned off so it cannot keep repositioning the element while iTween moves
		// it; nothing here turns it back on.
		UIAnchor anchor = GetComponent<UIAnchor> ();
		if (anchor) {
			anchor.enabled = false;
		}

		// Bounds are measured on every call, so an element whose widgets have changed size slides
		// by its current size.
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
		
		//	Dead position after the slide, before sliding in from the start position
		float x = 0, y = 0;
		
		//	The position the slide ends at,
		float lastX = 0;
		float lastY = 0;
		
		// Worked example for TOP with bounds on: a rest y of 100 and a height of 40 (extents.y 20)
		// give an off-screen start of y 140 and an overshoot target of y 90, which is ten units
		// past rest.
		switch (m_directionFrom)
		{
			case Direction.TOP:
				{
					x = m_localPos.x;
					y = m_useWidgetBound ? m_localPos.y + (b.extents.y * 2) : m_offset.y;
					lastX = m_localPos.x;
					lastY = m_localPos.y - BOUNCE_AMOUNT;
					break;
				}
			case Direction.BOTTOM:
				{
					x = m_localPos.x;
					y = m_useWidgetBound ? m_localPos.y - (b.extents.y * 2) : -m_offset.y;
					lastX = m_localPos.x;
					lastY = m_localPos.y + BOUNCE_AMOUNT;
					break;
				}
			case Direction.LEFT:
				{
					x = m_useWidgetBound ? m_localPos.x - (b.extents.x * 2) : -m_offset.x;
					y = m_localPos.y;
					lastX = m_localPos.x + BOUNCE_AMOUNT;
					lastY = m_localPos.y;
					break;
				}
			case Direction.RIGHT:
				{
					x = m_useWidgetBound ? m_localPos.x + (b.extents.x * 2) : m_offset.x;
					y = m_localPos.y;
					lastX = m_localPos.x - BOUNCE_AMOUNT; 
					lastY = m_localPos.y; 
					break;
				}
			default:
				{
                    D.Log("GUISlideIn::DoSlideIn(), invalid slide in direction");
					break;
				}
		}
		
		if (slideType == SlideType.SLIDE_IN) 
		{
			// A slide-in always jumps to the off-screen point first, whatever position the element
			// had before.
			transform.localPosition = new Vector3(x, y, m_localPos.z);

			// Stage 1, sliding in from the end offset to the last bounce position
			Hashtable tempHash = (System.Collections.Hashtable)m_hash.Clone();
			tempHash.Add("x", lastX);
			tempHash.Add("y", lastY);
			tempHash.Add ("delay", delay);
			iTween.MoveTo(this.gameObject, tempHash);

			// Stage 2, sliding from the last bounce position to the finalized rest position
			Hashtable tempHash2 = iTween.Hash(	"time" , 0.15f, 
			                                 	"easetype", iTween.EaseType.linear, 
			                                 	"islocal"			, true);
			tempHash2.Add("x", m_localPos.x);
			tempHash2.Add("y", m_localPos.y);
			// Stage 2 starts 0.05 s after stage 1 ends (delay plus 0.25 plus 0.05) and lasts 0.15
			// s, so a slide-in takes the delay plus 0.45 s in total; because the delay is derived
			// from SLIDE_DURATION, changing that constant keeps the two stages in order.
			tempHash2.Add ("delay", delay + SLIDE_DURATION + 0.05f);
            // Only the second tween reports completion, so m_isSliding stays true through both
            // stages.
            tempHash2.Add("onComplete", "OnComplete");
            tempHash2.Add("onCompleteTarget", this.gameObject);
			iTween.MoveTo(this.gameObject, tempHash2);

            m_isSliding = true;
		}
		else if (slideType == SlideType.SLIDE_OUT) 
		{
			// Any slide still pending on this object is dropped before sliding out
			iTween.Stop(this.gameObject);
			// Sliding out from the rest position to the offset position
			Hashtable tempHash = (System.Collections.Hashtable)m_hash.Clone();
			// A slide-out starts from wherever the element is now and ends at the same off-screen
			// point that a slide-in would start from.
			tempHash.Add("x", x);
			tempHash.Add("y", y);
            tempHash.Add ("delay", delay);
            tempHash.Add("onComplete", "OnComplete");
            tempHash.Add("onCompleteTarget", this.gameObject);
			iTween.MoveTo(this.gameObject, tempHash);
            m_isSliding = true;
		}


		// The state records the request even when the element is already in that state, so a
		// repeated slide-in replays the whole jump-and-slide animation.
		m_slideState = slideType;
	}
	
	#region PublicAccessors
	
	/// <summary>
	///	Slide the gameobject into its initial position
	/// </summary>
	/// <param name="delay"> Delay before the GameObject starts sliding</param>
	public void DoSlideIn(float delay = 0)
	{
        // Calls made before this component's Start has run are dropped; the slide chosen in the
        // editor for Start still happens.
        DoSlide(SlideType.SLIDE_IN, delay);

	}

	/// <summary>
	/// Slide the gameobject to its offset position
	/// </summary>
	/// <param name="delay"> Delay before the GameObject starts sliding</param>
	public void DoSlideOut(float delay = 0)
	{
        DoSlide(SlideType.SLIDE_OUT, delay);
	}

    private bool CheckCenterInScreen(Vector3 point)
    {
        return false;
    }

    /// <summary>
    /// Returns true whenever the element is not exactly at rest, which includes mid-slide and the
    /// overshoot, not only the slid-out state.
    /// </summary>
    public bool IsHiding()
    {
        return transform.localPosition != m_localPos;
    }

    public bool IsSliding()
    {
        return m_isSliding;
    }
	
	#endregion PublicAccessors
	
	#region DelegateCallbacks

    /// <summary>
    /// Called when iTween on the menu has completed the transition.
    /// </summary>
    void OnComplete()
    {
        // iTween finds this callback by the name passed as onComplete, so that string and the
        // method name must match.
        m_isSliding = false;
    }
	
	#endregion DelegateCallbacks
}


////////////////////////////////////////////////
/// Extension methods for GUISlideIn


public static class GUIMenuSlideExtension
{
    public static void DoSlideIn(this GameObject go, float delay = 0)
    {
        // GetComponentsInChildren returns an empty array rather than null when nothing is found,
        // so the length check is the one that matters.
        GUIMenuSlide[] gms = go.GetComponentsInChildren<GUIMenuSlide>();
        if (null == gms || gms.Length <= 0)
        {
            // With nothing to animate, the object is simply shown.
            if (go.activeSelf == false)
                go.SetActive(true);
            return;
        }

        for (int i = 0; i < gms.Length; ++i)
        {
            gms[i].DoSlideIn(delay);
        }

        // The object is activated after the slide calls, so components whose Start has not yet run
        // ignore the call and follow their own Start setting instead.
        if (go.activeSelf == false)
            go.SetActive(true);
    }

    public static void DoSlideOut(this GameObject go, float delay = 0)
    {
        // A slide-out never deactivates the object; it stays active at its off-screen position.
        GUIMenuSlide[] gms = go.GetComponentsInChildren<GUIMenuSlide>();
        if (null == gms || gms.Length <= 0)
        {
            // There is no GUIMenuSlide component to do the animation.
            return;
        }

        for (int i = 0; i < gms.Length; ++i)
        {
            gms[i].DoSlideOut(delay);
        }
    }

    public static bool IsSlideIn(this GameObject go)
    {
        // These queries look only at the first component found, so a parent with several sliding
        // children reports the state of that one child.
        GUIMenuSlide gms = go.GetComponentInChildren<GUIMenuSlide>();
        if(gms == null)
            return false;

        return gms.m_slideState == GUIMenuSlide.SlideType.SLIDE_IN;
    }

    public static bool IsSlideOut(this GameObject go)
    {
        GUIMenuSlide gms = go.GetComponentInChildren<GUIMenuSlide>();
        if(gms == null)
            return false;

        return gms.m_slideState == GUIMenuSlide.SlideType.SLIDE_OUT;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is animation playing on sliding.
    /// </summary>
    public static bool IsSliding(this GameObject go)
    {
        GUIMenuSlide gms = go.GetComponentInChildren<GUIMenuSlide>();
        if (gms == null)
            return false;

        return gms.IsSliding();
    }
}
