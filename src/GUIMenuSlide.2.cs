/*
 * Slides a UI object in from, or out to, one side of its resting local position using iTween.
 * Start records the rest position and only then lets DoSlide act, optionally sliding on start. A
 * slide-in jumps off to the side, tweens past the rest point by BOUNCE_AMOUNT and then comes back;
 * a slide-out tweens off to the side. m_isSliding is set when the final tween is queued and
 * cleared by OnComplete, which iTween calls by name when that tween ends. m_slideState keeps the
 * last slide requested.
 */
using UnityEngine;
using System.Collections;

public class GUIMenuSlide : MonoBehaviour 
{
	public enum SlideType
	{
		NONE,
		SLIDE_IN,
		SLIDE_OUT
	}
	
	private enum Direction
	{
		TOP,
		BOTTOM,
		LEFT,
		RIGHT
	}
	
	public const float SLIDE_DURATION = 0.25f;						// Duration for Tween Animation
	private const iTween.EaseType EASE_TYPE = iTween.EaseType.linear;
	private const float BOUNCE_AMOUNT = 10.0f;

    [SerializeField] [HideInInspector] SlideType m_slideOnStart;
    [SerializeField] [HideInInspector] Vector3 m_offset;
    [HideInInspector] [SerializeField] Direction m_directionFrom;
    [HideInInspector] [SerializeField] float m_delay;
	private Vector3 m_localPos;
	private bool m_initDone = false;
    public SlideType m_slideState;

    private bool m_isSliding;

    [HideInInspector] [SerializeField] bool m_useWidgetBound = true;
    
    /// <summary>
    /// These are shared tween settings. Each tween clones them before calling Add, since
    /// Hashtable.Add throws on a key that already exists.
    /// </summary>
    private Hashtable m_hash = iTween.Hash("time", SLIDE_DURATION, "easetype", EASE_TYPE, "islocal", true);
    
    
    void Start()
	{
        m_localPos = transform.localPosition;
        m_initDone = true;
        DoSlide(m_slideOnStart, m_delay);
	}

    /// <summary>
    /// Calls made before Start are dropped, because m_localPos is not yet known. The slide is not
    /// queued for later.
    /// </summary>
    private void DoSlide(SlideType slideType, float delay = 0.0f)
    {
        //if not ready, just quit
        if (!m_initDone)
        {
            return;
        }
        if (slideType == SlideType.NONE)
        {
            return;
        }

        UIAnchor anchor = GetComponent<UIAnchor>();
        // Any UIAnchor is switched off before moving and is not switched back on here.
        if(anchor)
        {
            anchor.enabled = false;
        }
        Bounds widgetBound = NGUIMath.CalculateRelativeWidgetBounds(transform);

        float slidePosX = 0f;
        float slidePosY = 0f;
        float bouncePosX = 0f;
        float bouncePosY = 0f;
        // With m_useWidgetBound, the off-side point is the rest position moved by the widget's
        // full height or width. For TOP with rest y 100 and extents.y 40, that gives y 180.
        // Without it, the point is the absolute m_offset component, not added to the rest
        // position. The bounce point is always 10 units past rest on the far side, y 90 here.
        switch (m_directionFrom)
        {
            case Direction.TOP:
                slidePosX = m_localPos.x;
                slidePosY = (m_useWidgetBound ? (m_localPos.y + (widgetBound.extents.y * 2)) : m_offset.y);
                bouncePosX = m_localPos.x;
                bouncePosY = m_localPos.y - BOUNCE_AMOUNT;
                break;
            case Direction.BOTTOM:
                slidePosX = m_localPos.x;
                slidePosY = (m_useWidgetBound ? (m_localPos.y - (widgetBound.extents.y * 2)) : -m_offset.y);
                bouncePosX = m_localPos.x;
                bouncePosY = m_localPos.y + BOUNCE_AMOUNT;
                break;
            case Direction.LEFT:
                slidePosX = (m_useWidgetBound ? (m_localPos.x - (widgetBound.extents.x * 2)) : -m_offset.x);
                slidePosY = m_localPos.y;
                bouncePosX = m_localPos.x + BOUNCE_AMOUNT;
                bouncePosY = m_localPos.y;
                break;
            case Direction.RIGHT:
                slidePosX = (m_useWidgetBound ? (m_localPos.x + (widgetBound.extents.x * 2)) : m_offset.x);
                slidePosY = m_localPos.y;
                bouncePosX = m_localPos.x - BOUNCE_AMOUNT;
                bouncePosY = m_localPos.y;
                break;
            default:
                D.Log("GUISlideIn::DoSlideIn(), invalid slide in direction", false);
                break;
        }
        
        if (slideType == SlideType.SLIDE_IN)
        {
            transform.localPosition = new Vector3(slidePosX, slidePosY, m_localPos.z);
            
            Hashtable hash1 = (Hashtable)m_hash.Clone();
            hash1.Add("x", bouncePosX);
            hash1.Add("y", bouncePosY);
            hash1.Add("delay", delay);
            iTween.MoveTo(gameObject, hash1);

            // The second leg takes 0.15 s to return to rest, starting 0.05 s after the first leg's
            // 0.25 s ends.
            Hashtable hash2 = iTween.Hash("time", SLIDE_DURATION * 0.6f, "easetype", iTween.EaseType.linear, "islocal", true);
            hash2.Add("x", m_localPos.x);
            hash2.Add("y", m_localPos.y);
            hash2.Add("delay", delay + SLIDE_DURATION + 0.05f);
            hash2.Add("onComplete", "OnComplete");
            hash2.Add("onCompleteTarget", gameObject);
            m_isSliding = true;
            iTween.MoveTo(gameObject, hash2);
        }
        else if (slideType == SlideType.SLIDE_OUT)
        {
            // Stopping the object's tweens first lets a slide-out cut off a slide-in still in
            // progress, including its pending bounce-back leg.
            iTween.Stop(gameObject);
            Hashtable hash = (Hashtable)m_hash.Clone();
            hash.Add("x", slidePosX);
            hash.Add("y", slidePosY);
            hash.Add("delay", delay);
            hash.Add("onComplete", "OnComplete");
            hash.Add("onCompleteTarget", gameObject);
            m_isSliding = true;
            iTween.MoveTo(gameObject, hash);
        }

        m_slideState = slideType;
        return;        
    }
	
	public void DoSlideIn(float delay = 0.0f)
	{
        DoSlide(SlideType.SLIDE_IN, delay);
	}
	
	public void DoSlideOut(float delay = 0.0f)
	{
        DoSlide(SlideType.SLIDE_OUT, delay);
	}
	
	private bool CheckCenterInScreen(Vector3 point)
	{
		return false;
	}

    /// <summary>
    /// Returns true whenever the object is off its rest position, including mid-tween and during
    /// the bounce.
    /// </summary>
    public bool IsHiding()
    {
        return (transform.localPosition != m_localPos);
    }

    public bool IsSliding()
    {
        return m_isSliding;
    }

    private void OnComplete()
    {
        m_isSliding = false;
    }
}
