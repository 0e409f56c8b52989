/*
 * Turns NGUI press, click and drag callbacks on a thumbnail into static unit events that carry the
 * GameObject's name. A press starts HoldTimer, and holding past the threshold without dragging
 * raises OnUnitHold and sets m_active, which suppresses the next OnUnitSelected. A large enough
 * vertical drag clears m_pressed, which ends the timer.
 */
using UnityEngine;
using System.Collections;

public class ThumbNode : MonoBehaviour 
{
	bool m_pressed;
	bool m_active;

	public static GalnovoAction OnUnitSelected;
	public static GalnovoAction OnUnitHold;
	public static GalnovoAction OnUnitUnSelected;

	[SerializeField]
	private float m_dragThresholdForHold = 50f;
	[SerializeField]
	private float m_holdTimerThreshold = .5f;
	Vector3 m_touchStartDragLocation = Vector3.zero;
	bool m_drag;

	private Vector3 calculateTouchPositionFromScreenPoint(Vector2 screenPoint)
	{
		// Uses the current touch rather than the argument, and returns zero if the ray misses the
		// z = 0 plane.
		Ray touchRay = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		float distanceFromCamera = 0f;
		Plane plane = new Plane(Vector3.back, Vector3.zero);
		Vector3 touchPosition = Vector3.zero;
		if (plane.Raycast(touchRay, out distanceFromCamera))
		{
			touchPosition = touchRay.GetPoint(distanceFromCamera);
		}
		return touchPosition;
	}


	private IEnumerator HoldTimer()
	{
		var m_startTime = Time.time;

		while (m_pressed && !m_drag)
		{
            var timeElapsed = Time.time - m_startTime;
            if (timeElapsed > m_holdTimerThreshold)
            { 
				m_active = true;
				if(OnUnitHold != null)
					OnUnitHold.InvokeEvent(name);
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}
		// After a short press, m_active is cleared so the click selects.
		m_active = false;
	}

	void OnPress(bool pressed)
	{
		if(!pressed)
		{
			m_drag = pressed;
		}

		m_pressed = pressed;

		// A timer starts on press only, and m_active is cleared then, so a hold still
		// suppresses the click that follows the release.
		if(pressed)
		{
			m_active = false;
			this.StartTask(HoldTimer());
		}
	}

	void OnClick()
	{
		if(!m_active)
			OnUnitSelected.InvokeEvent(name);
	}

	void OnDrag(Vector2 delta)
	{
		// Until the tutorial is complete, drags are ignored and cannot cancel a hold.
		if(!EvbeDor.Service.Get<TutorialService>().TutorialComplete)
		{
			return;
		}

		if(m_pressed)
		{
			m_drag = true;

			Vector3 touchPos = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);
			float touchDisplacementY = Mathf.Abs((transform.InverseTransformPoint(touchPos) - transform.InverseTransformPoint(m_touchStartDragLocation)).y);
			// The default threshold is 50 local units along y.
			if(touchDisplacementY > m_dragThresholdForHold)
			{
				m_pressed = false;
			}
		}
	}
}
