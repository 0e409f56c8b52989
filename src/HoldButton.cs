/*
 * Turns a press held longer than time_treshold seconds, with less than dist_treshold of drag, into
 * one message sent the way UIButtonMessage sends it. OnPress starts the timer, OnDrag adds up the
 * movement, and Update sends once and disarms when the hold qualifies.
 */
using UnityEngine;

public class HoldButton : UIButtonMessage
{
	public float dist_treshold = 50f;
	public float time_treshold = 0.5f;

	private float drag_dist = 0f;
	private float time = 0f;
	private bool press_status = false;

	private void OnPress (bool isPressed)
	{
		if (enabled){
			if (isPressed){
				time = Time.time;
				press_status = isPressed;
				drag_dist = 0f;
			}
			if (!isPressed){
				press_status = isPressed;
			}
		}
	}

	private void Update()
	{
		if (!press_status) { 
			return; 
		}
		// Drag is the sum of movement magnitudes, not the net offset, so moving back and forth
		// also cancels the hold. Clearing press_status before sending makes one hold fire only
		// once.
		if (Time.time - time > time_treshold && drag_dist < dist_treshold) {
			press_status = false;
			Send();
		}
	}

	private void OnDrag (Vector2 drag)
	{
		drag_dist += drag.magnitude;
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		// An unset target falls back to this object and is stored there, so later sends reuse it.
		if (target == null) target = gameObject;

		if (includeChildren){
			Transform[] transforms = target.GetComponentsInChildren<Transform>();
			for (int i = 0, imax = transforms.Length; i < imax; ++i){
				Transform t = transforms[i];
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}else{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
    }
}
