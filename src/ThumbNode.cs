/*
 * Tells taps from holds on a thumbnail using NGUI's press, click and drag messages. Each press
 * starts HoldTimer, which fires OnUnitHold with the object's name once the press has lasted past
 * the threshold without dragging. OnClick raises OnUnitSelected only when no hold fired, and a
 * vertical drag beyond the distance threshold ends the press so that no hold can fire.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class ThumbNode : MonoBehaviour 
{
	[SerializeField]
	private float m_dragThresholdForHold = 50f;
	
	[SerializeField]
	private float m_holdTimerThreshold = 0.5f;	
	
	private Vector3 m_touchStartDragLocation = Vector3.zero;

	private bool m_pressed;

	private bool m_active;

	private bool m_drag;

	public static GalnovoAction OnUnitSelected;

	public static GalnovoAction OnUnitHold;

	public static GalnovoAction OnUnitUnSelected;

	private Vector3 calculateTouchPositionFromScreenPoint(Vector2 screenPoint)
	{
		// Uses the current NGUI touch position rather than the argument; the ray is cast onto the
		// z = 0 plane, and the zero vector is returned when it misses.
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos); 
		float rayDistance = 0f; // Length of the projected line
		Vector3 WorldPos = Vector3.zero;
		
		Plane worldFacingPlane = new Plane(Vector3.back, Vector3.zero);
		
		// Get the point where the ray intersects the plane
		// If it did, there will be an inPoint upon completion, 
		// otherwise there won't
		if (worldFacingPlane.Raycast(ray, out rayDistance)) 
			WorldPos = ray.GetPoint(rayDistance);
		
		return WorldPos;
	}
	
	//Check if current point is holding.
    private IEnumerator HoldTimer()
    {

        // Polled once per frame until the touch is released, a drag begins, or the threshold
        // passes; example: 0.5 s means a press released after 0.4 s never counts as a hold.
        float m_startTime = Time.time;
		//Unitl release the pressure
        while ( m_pressed && !m_drag)
        {
            //relative time.(where quest) being held
            float timeElapsed = Time.time - m_startTime;
			
			if( timeElapsed > m_holdTimerThreshold)
			{

                m_active = true;
                if (OnUnitHold != null) OnUnitHold.InvokeEvent(name);
                
				yield break;
			}
            yield return new WaitForEndOfFrame();
        }
        // The hold flag is cleared a frame later, so the click that NGUI sends on release still
        // sees it set and is suppressed.
        yield return null;
		
		m_active = false;
	}	
	
    //Show tooltip
	void OnPress(bool pressed)
	{
        if (!pressed)
        {
            m_drag = pressed;
        }
       
		m_pressed = pressed;
		
		// Runs on release too, when the timer exits at once and only clears the hold flag.
		this.StartTask(HoldTimer());
	}
	
	void OnClick()
	{
		if (!m_active)
        {
            OnUnitSelected.InvokeEvent(name);
		}
        
	}
	
	void OnDrag(Vector2 delta)
	{  
 		// Drags are ignored until the tutorial is complete, so during it a press can only end as a
 		// tap or a hold.
 		if(EvbeDor.Service.Get<TutorialService>().TutorialComplete == false)
		{
			return;
		}
		
        if (m_pressed)
        {
            m_drag = true;
            Vector3 touchPositionRotated = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);
			
			//Tooltip Base on Drag Length
			if( Mathf.Abs( (transform.InverseTransformPoint( touchPositionRotated ) - transform.InverseTransformPoint( m_touchStartDragLocation) ).y  ) > m_dragThresholdForHold )
			{
                m_pressed = false;	
			}
		}
	}
}
