/*
 * On wake, sets this object's UISlider to the saved music volume from PlayerService.
 */
using UnityEngine;
using EvbeDor;

public class SetMusicSliderValue : MonoBehaviour
{
    public SetMusicSliderValue()
    {
    }
    //Set scaler value on every time startup this GameObject

    #region Unity methods

    void Awake()
    {
        gameObject.GetComponent<UISlider>().sliderValue = Service.Get<PlayerService>().MusicVolume;
    }

    #endregion

}
