/*
 * Fills an IAP shop dialog's title and the player's current hero power and premium currency totals
 * on Start, and wires the close button. Closing pops the topmost popup first, then fires the
 * shared static closeCallback only when a child ScrollPanel exists and its IAPScrollPanel reports
 * a hero-power purchase.
 */
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class ShopBuyIAPPopupHandler : MonoBehaviour
{
	[SerializeField] UILabel m_titleLabel;
	[SerializeField] UILabel m_heroPowerValueLabel;
	[SerializeField] UILabel m_premiumCurrencyValueLabel;
	[SerializeField] GameObject m_closeButton;
	/// <summary>
	/// Static, so one callback is shared by every instance; a null value makes closing skip the
	/// notification.
	/// </summary>
	public static GalnovoAction closeCallback	= null;
	
	void Start()
	{
		UIEventListener.Get(m_closeButton).onClick = OnCloseButtonClicked;
		
		m_titleLabel.text = Text.Get("SHOP_MAIN_LIST_IAP", TextSubjectVerbAgreement.SINGULAR);
		m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
		m_premiumCurrencyValueLabel.text = GameUtility.GetGamePlayer().premium_currency_total.ToString();
	}
	
	private void OnCloseButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		
		Transform scrollPanelTransfom = transform.Find("Panel/ScrollPanel");
		if (scrollPanelTransfom != null &&
			scrollPanelTransfom.GetComponent<IAPScrollPanel>().IsPurchaseForHeroPower)
		{
			if(closeCallback != null)
				closeCallback.InvokeEvent();
		}
	}
}
