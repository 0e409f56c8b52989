/*
 * Holds references to a failure object, a control layer and the HUD; Exit only hides this object.
 */
using UnityEngine;

public class UnitInventoryPurchase : MonoBehaviour 
{
    [SerializeField] private GameObject m_failed;
    [SerializeField] private UnitAllControlLayer m_control;
    [SerializeField] private HUD m_hud;

    void Exit()
    {
        gameObject.SetActive(false);
    }
}
