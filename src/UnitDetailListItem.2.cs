/*
 * Passes a unit to the page's UnitDetailDisplay and redraws it; a null unit leaves the display
 * unchanged.
 */
using UnityEngine;
using EvbeDor;

public class UnitDetailListItem : MonoBehaviour
{
    [SerializeField]
    private UnitDetailDisplay m_unitdetaildisplay;

    public void SetData(Unit unit)
    {
        D.Log("Setting Data", false);

        if (unit != null)
        {
            m_unitdetaildisplay.UnitData = unit;
            m_unitdetaildisplay.DisplayPrefab();
        }
    }
}
