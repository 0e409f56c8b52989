/*
 * Logs a warning whenever this object receives an NGUI click.
 */
using UnityEngine;

public class UnitDetailTabs : MonoBehaviour {

    void OnClick()
    {
        D.Warn("OnClicked");
    }
}
