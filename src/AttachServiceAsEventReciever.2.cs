/*
 * On Awake, routes the events of this object's UISlider, or failing that its UICheckbox, to the
 * PlayerService's game object.
 */
using UnityEngine;
using EvbeDor;

public class AttachServiceAsEventReciever : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	void Awake () {
		UISlider slider = gameObject.GetComponent<UISlider>();
		// A slider takes precedence; the checkbox is only checked when no slider is present.
		if(slider != null)
		{
			slider.eventReceiver = Service.Get<PlayerService>().gameObject;
			return;
		}
		
		UICheckbox checkBox = gameObject.GetComponent<UICheckbox>();
		if(checkBox != null)
		{
			checkBox.eventReceiver = Service.Get<PlayerService>().gameObject;
			return;
		}
	}
	void Update () {
	
	}
}
