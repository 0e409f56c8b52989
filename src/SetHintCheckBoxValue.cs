/*
 * On wake, ticks this object's UICheckbox when PlayerService reports hints are on.
 */
using UnityEngine;
using EvbeDor;

public class SetHintCheckBoxValue : MonoBehaviour
{
    public SetHintCheckBoxValue()
    {
    }
    #region Unity methods

    void Awake()
    {
        gameObject.GetComponent<UICheckbox>().isChecked = Service.Get<PlayerService>().HaveHints;
    }

    #endregion

}
