/*
 * Handles the out-of-energy popup: using a gem refills energy to maximum, takes one premium
 * currency unit when the balance is above zero, refreshes the HUD and closes; cancel only closes.
 */
using EvbeDor;
using UnityEngine;

public class InsufficientHandler : MonoBehaviour
{
    private void OnUseGem()
    {
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();
        gamePlayer.RefillEnergyToMax();
        if (gamePlayer.premium_currency_total > 0)
        {
            gamePlayer.DeductPremiumCurrency(1);
        }
        Service.Get<HUDService>().RefreshHUD();
        Service.Get<PopupService>().CloseTopestPopup();
    }

    private void OnCancelClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();
    }
}
