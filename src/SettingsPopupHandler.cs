/*
 * Sets the HUD title to the options text key when the settings popup starts; Init does nothing.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class SettingsPopupHandler : MonoBehaviour
{
    [SerializeField]
    UILabel m_labelMusic;
    [SerializeField]
    UILabel m_labelEffects;

    public void Init()
    {
    }

    void Start()
    {
        Service.Get<HUDService>().SetHUDTitle("HUD_OPTIONS");
    }
}
