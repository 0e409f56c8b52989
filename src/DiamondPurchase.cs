/*
 * Panel whose Exit hides its game object; ActivateShop does nothing.
 */
using UnityEngine;

public class DiamondPurchase : MonoBehaviour
{
    private void ActivateShop()
    {
    }

    private void Exit()
    {
        gameObject.SetActive(false);
    }

}
