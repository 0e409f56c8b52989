/*
 * Initialises this object's UISlider from the player's stored music volume on Awake.
 */
using UnityEngine;

public class SetMusicSliderValue : MonoBehaviour
{
    void Awake()
    {
        gameObject.GetComponent<UISlider>().sliderValue = EvbeDor.Service.Get<PlayerService>().MusicVolume;
    }
}
