/*
 * Handles an energy popup: the gem choice refills energy to the maximum, takes one premium
 * currency when the balance is positive, refreshes the HUD and closes; cancel only closes.
 */
using UnityEngine;
using UnityExtensions;

public class InsufficientHandler : MonoBehaviour
{
	public InsufficientHandler() {}

	private void OnUseGem()
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		gamePlayer.RefillEnergyToMax();

		if (gamePlayer.premium_currency > 0)
			gamePlayer.DeductPremiumCurrency(1);

		Service.Get<HUDService>().RefreshHUD();
		Service.Get<PopupService>().CloseTopestPopup(false);
	}

	private void OnCancelClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
	}
}
