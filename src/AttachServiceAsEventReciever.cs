/*
 * At Awake, points the event receiver of an NGUI UISlider on the same GameObject, or failing that
 * a UICheckbox, at the PlayerService's GameObject, so widget events reach that service. A slider
 * takes precedence; with neither present, nothing changes.
 */
using UnityEngine;
using EvbeDor;

public class AttachServiceAsEventReciever : MonoBehaviour
{
    //-----------------------------------
    // functin Start
    //-----------------------------------
    void Start()
    {
    }
    //------------------------------
    // on awake
    //------------------------------
    void Awake()
    {
        UISlider uiSlider = this.gameObject.GetComponent<UISlider>();
        if (uiSlider != null)
        {
            // PlayerService must already be registered with Service when this Awake runs.
            uiSlider.eventReceiver = Service.Get<PlayerService>().gameObject;
            return;
        }

        UICheckbox uiCheckbox = this.gameObject.GetComponent<UICheckbox>();
        if (uiCheckbox != null)
        {
            uiCheckbox.eventReceiver = Service.Get<PlayerService>().gameObject;
            return;
        }
    }
    void Update()
    {
    }
}
