/*
 * Fills the rate-app popup's texts and handles its three choices. Rate opens BH6Constants.AppUrl
 * and sets rateApp to 1, never sets rateApp to -1, and remind only closes the popup. Rate and
 * never mark the player dirty before closing.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class RateAppHandler : MonoBehaviour
{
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

    void Awake()
    {
        m_labelTitle.SetLocalizedText(Text.Get("RATEAPP_TITLE", TextSubjectVerbAgreement.SINGULAR));
        m_labelDesc.SetLocalizedText(Text.Get("RATEAPP_DESC", TextSubjectVerbAgreement.SINGULAR));
        m_labelRateButton.SetLocalizedText(Text.Get("RATEAPP_BUTTON_RATE", TextSubjectVerbAgreement.SINGULAR));
        m_labelNeverButton.SetLocalizedText(Text.Get("RATEAPP_BUTTON_NEVER", TextSubjectVerbAgreement.SINGULAR));
        m_labelRemindButton.SetLocalizedText(Text.Get("RATEAPP_BUTTON_REMIND", TextSubjectVerbAgreement.SINGULAR));
    }

    // Button Handle functions
    void OnRateButtonClicked()
    {
        Application.OpenURL(BH6Constants.AppUrl);
        GameUtility.GetGamePlayer().rateApp = 1;

        GameUtility.GetGamePlayer().IsDirty = true;
        Service.Get<PopupService>().CloseTopestPopup();
    }

    void OnCancelButtonClicked()
    {
        GameUtility.GetGamePlayer().rateApp = -1;
        GameUtility.GetGamePlayer().IsDirty = true;
        Service.Get<PopupService>().CloseTopestPopup();
    }

    /// <summary>
    /// No player field changes here, so rateApp keeps its earlier value.
    /// </summary>
    void OnRemindButtonClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();
    }
}
