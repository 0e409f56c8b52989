/*
 * Localizes the rate-app popup's texts on wake and records the player's answer. Rate opens
 * BH6Constants.AppUrl and sets rateApp to 1, and cancel sets it to -1; both flag the player dirty.
 * Remind leaves rateApp untouched, and every choice closes the topmost popup.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class RateAppHandler : MonoBehaviour 
{
		#region Inspector
		[SerializeField]
		UILabel m_labelTitle;
		[SerializeField]
		UILabel m_labelDesc;

		[SerializeField]
		UILabel m_labelRateButton;
		[SerializeField]
		UILabel m_labelNeverButton;
		[SerializeField]
		UILabel m_labelRemindButton;
		#endregion


		void Awake()
		{
				m_labelTitle.SetLocalizedText(Text.Get("RATEAPP_TITLE", TextSubjectVerbAgreement.SINGULAR));
				m_labelDesc.SetLocalizedText(Text.Get("RATEAPP_DESC", TextSubjectVerbAgreement.SINGULAR));

				m_labelRateButton.SetLocalizedText(Text.Get("RATEAPP_BUTTON_RATE", TextSubjectVerbAgreement.SINGULAR));
				m_labelNeverButton.SetLocalizedText(Text.Get("RATEAPP_BUTTON_NEVER", TextSubjectVerbAgreement.SINGULAR));
				m_labelRemindButton.SetLocalizedText(Text.Get("RATEAPP_BUTTON_REMIND", TextSubjectVerbAgreement.SINGULAR));
		}

		void OnRateButtonClicked()
		{
				Application.OpenURL(BH6Constants.AppUrl);

				GameUtility.GetGamePlayer().rateApp = 1;
				GameUtility.GetGamePlayer().IsDirty = true;
				Service.Get<PopupService>().CloseTopestPopup(false);
		}
		
		void OnCancelButtonClicked()
		{
				GameUtility.GetGamePlayer().rateApp = -1;
				GameUtility.GetGamePlayer().IsDirty = true;

				Service.Get<PopupService>().CloseTopestPopup(false);
		}
		
		/// <summary>
		/// Only closes the popup, so rateApp keeps whatever value it had.
		/// </summary>
		void OnRemindButtonClicked()
		{
				Service.Get<PopupService>().CloseTopestPopup(false);
		}
}
