/*
 * Sends the button's message only after a press is held past time_treshold seconds while total
 * drag stays under dist_treshold; releasing earlier sends nothing.
 */
using UnityEngine;

public class HoldButton : UIButtonMessage
{
	public float dist_treshold = 50f;
	public float time_treshold = 0.5f;
	private float drag_dist;
	private float time;	
	private bool press_status;

	void OnPress( bool isPressed )
	{
		if ( this.enabled )
		{
			if ( isPressed )
			{
				this.time = Time.time;
				this.press_status = isPressed;
				drag_dist = 0f;
			}
			if ( !isPressed )
			{
				this.press_status = isPressed;
			}				
		}
	}	
	void Update()
	{
		if ( !press_status ) return;
		// With the defaults a press fires after 0.5 s unless drags have added up to 50;
		// press_status is cleared so it fires once per press.
		if ( Time.time - time > time_treshold && drag_dist < dist_treshold )
		{
			press_status = false;
			Send();
		}
	}
	void OnDrag( Vector2 drag )
	{
		// Adds each drag delta's length, so back-and-forth movement accumulates too.
		this.drag_dist += drag.magnitude;
	}	
	
 	void Send ()
    {
        if (string.IsNullOrEmpty(functionName))
            return;
 
        if (target == null)
            target = gameObject;
       
        // GetComponentsInChildren includes the target itself, so the target receives the message
        // along with every descendant.
        if (includeChildren)
        {
            Transform[] transforms = target.GetComponentsInChildren<Transform>();
            for (int i = 0, imax = transforms.Length; i < imax; ++i)
            {
                Transform t = transforms[i];
                t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }	
}
