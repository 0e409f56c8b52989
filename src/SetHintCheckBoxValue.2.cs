/*
 * Sets this object's UICheckbox from the player's hints setting on Awake.
 */
using UnityEngine;

public class SetHintCheckBoxValue : MonoBehaviour
{
    void Awake()
    {
        gameObject.GetComponent<UICheckbox>().isChecked = EvbeDor.Service.Get<PlayerService>().HaveHints;
    }
}
