/*
 * On wake, sets this object's UISlider to the saved effects volume from PlayerService.
 */
using UnityEngine;
using EvbeDor;

public class SetEffectsSliderValue : MonoBehaviour
{
    public SetEffectsSliderValue()
    {
    }

    //Set slider value on every time startup this GameObject

    #region Unity methods

    void Awake()
    {
        gameObject.GetComponent<UISlider>().sliderValue = Service.Get<PlayerService>().EffectsVolume;
    }

    #endregion

}
