/*
 * On wake, ticks this object's UICheckbox when PlayerService's ShowLegend setting is on.
 */
using UnityEngine;
using EvbeDor;

public class SetLegendCheckBoxValue : MonoBehaviour
{
    public SetLegendCheckBoxValue()
    {
    }
    #region Unity methods

    void Awake()
    {
        gameObject.GetComponent<UICheckbox>().isChecked = Service.Get<PlayerService>().ShowLegend;
    }

    #endregion

}
