/*
 * Shows the IAP shop popup with the player's current hero power and premium currency. On close it
 * shuts the popup and runs closeCallback only when the child scroll panel reports that the
 * purchase was for hero power.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class ShopBuyIAPPopupHandler : MonoBehaviour
{
		#region Serialized Properties
		[SerializeField]
		private UILabel m_titleLabel;
		[SerializeField]
		private UILabel m_heroPowerValueLabel;
		[SerializeField]
		private UILabel m_premiumCurrencyValueLabel;
		[SerializeField]
		private GameObject m_closeButton;
		#endregion

		public static GalnovoAction closeCallback;

		void Start()
		{
				UIEventListener.Get(m_closeButton).onClick = OnCloseButtonClicked;

				m_titleLabel.text = Text.Get("SHOP_MAIN_LIST_IAP", TextSubjectVerbAgreement.SINGULAR);
				m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
				m_premiumCurrencyValueLabel.text = GameUtility.GetGamePlayer().premium_currency.ToString();
		}

		void OnCloseButtonClicked(GameObject param)
		{
				Service.Get<PopupService>().CloseTopestPopup(false);

				Transform panel;

				// Panel/ScrollPanel is looked up relative to this transform, and if it is missing
				// no callback runs. The object found must carry an IAPScrollPanel component.
				if((panel = transform.Find("Panel/ScrollPanel")) != null)
				{
						IAPScrollPanel scrollPanel = panel.GetComponent<IAPScrollPanel> ();

						if(scrollPanel.IsPurchaseForHeroPower && closeCallback != null)
								closeCallback.InvokeEvent();
				}
		}
}
