/*
 * Logs a debug warning each time OnClick runs on this object.
 */
using UnityEngine;

public class UnitDetailTabs : MonoBehaviour
{

    void OnClick()
    {
        D.Warn("OnClicked", false);
    }
}
