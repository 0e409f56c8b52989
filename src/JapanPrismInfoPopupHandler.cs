/*
 * Shows the player's paid and free premium currency balances, read once in Start. The popup closes
 * itself through the popup service on the Android back button or the close button.
 */
using UnityEngine;

using EvbeDor;
using UnityExtensions;

public class JapanPrismInfoPopupHandler : MonoBehaviour
{	
	[SerializeField]
    private UILabel m_paidPrismQuantityLabel;
    [SerializeField]
    private UILabel m_freePrismQuantityLabel;

	private void OnEnable()
	{		
		// Subscribed only while enabled, so a disabled popup ignores back presses.
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	private void OnDisable()
	{		
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	private void Start()
	{	
		m_paidPrismQuantityLabel.text = GameUtility.GetGamePlayer().premium_currency_paid.ToString();
        m_freePrismQuantityLabel.text = GameUtility.GetGamePlayer().premium_currency_free.ToString();
	}
	
	private void OnAndroidBackButton()
	{
		OnCloseButtonClicked();		
	}
	
	//- Called when the close button is clicked
	private void OnCloseButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
	}
}
