/*
 * Drives the gacha step of the tutorial on one of two screens, chosen by m_location. On the gacha
 * scene, Start greys out and disables the social panel, the multi premium button and the
 * confirmation close button, so only the premium path can be tapped. It then waits for a premium
 * panel click and then a single premium button click, moving the pointer arrow on after each. On
 * the unit display, the object advances the tutorial when it starts and hides itself when tapped.
 */
using UnityEngine;


public class GachaTutorial : MonoBehaviour
{
    /// <summary>
    /// Set per instance in the inspector; selects which branch Start and OnClick take.
    /// </summary>
    enum GachaTutorialLocation
    {
        GachaScene,
        UnitDisplay,
    }

    [SerializeField]
    private GameObject m_tutorialPanel;
    [SerializeField]
    private GameObject m_premiumPanel;
    [SerializeField]
    private GameObject m_socialPanel;
    [SerializeField]
    private GameObject m_singlePremiumButton;
    [SerializeField]
    private GameObject m_multiPremiumButton;
    [SerializeField]
    private GameObject m_gachaConfirmationPanelCloseButton;
    [SerializeField]
    private GameObject m_premiumPanelArrow;
    [SerializeField]
    private GameObject m_singlePremiumButtonArrow;
    [SerializeField]
    private UILabel m_confirmationPriceLabel;
    [SerializeField]
    private GachaTutorialLocation m_location;

    // Use this for initialization
    void Awake()
    {
        TutorialService tutorial = EvbeDor.Service.Get<TutorialService>();

    }

    void Start()
    {
        if (m_location == GachaTutorialLocation.GachaScene)
        {
            m_premiumPanelArrow.SetActive(true);

            //Disable social and multi if premium button is pressed
            m_socialPanel.GetComponentInChildren<UITexture>().color = Color.gray;
            // Turning off the collider is what blocks taps; the grey tint only shows that the
            // control is off.
            m_socialPanel.collider.enabled = false;

            m_multiPremiumButton.transform.FindChild("Background").GetComponent<UISlicedSprite>().color = Color.gray;
            m_multiPremiumButton.collider.enabled = false;

            //Disable close button on gacha confirmation
            m_gachaConfirmationPanelCloseButton.transform.Find("Background").GetComponent<UISlicedSprite>().color = Color.gray;
            m_gachaConfirmationPanelCloseButton.collider.enabled = false;

            // The panel handler is added alongside any other listeners, while the single button
            // handler is assigned and replaces any listener already on that button.
            UIEventListener.Get(m_premiumPanel).onClick += OnPremiumPanelClicked;
            UIEventListener.Get(m_singlePremiumButton).onClick = OnSinglePremiumButtonClicked;

            EvbeDor.Service.Get<PopupService>().ShowHiroPrompt(true);
            // The HUD shows five more premium currency than the player holds until the single
            // premium button is pressed, which restores the real figure.
            int premCurrency = GameUtility.GetGamePlayer().premium_currency + 5;
            EvbeDor.Service.Get<HUDService>().SetPremiumCurrencyLabel(premCurrency);
        }
        else
        {
            // On the unit display, a finished gacha tutorial turns this object off at once;
            // otherwise the tutorial steps forward.
            if (!EvbeDor.Service.Get<TutorialService>().HasCompleteGachaTutorial())
            {
                EvbeDor.Service.Get<TutorialService>().ForwardProgress();
                EvbeDor.Service.Get<TutorialService>().HideDialogue(false, false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnPremiumPanelClicked(GameObject param)
    {
        m_premiumPanelArrow.SetActive(false);
        EvbeDor.Service.Get<TutorialService>().ForwardProgress();

        m_singlePremiumButtonArrow.SetActive(true);
    }

    private void OnSinglePremiumButtonClicked(GameObject param)
    {
        EvbeDor.Service.Get<TutorialService>().HideDialogue(true, false);
        m_singlePremiumButtonArrow.SetActive(false);
        int premCurrency = GameUtility.GetGamePlayer().premium_currency;
        EvbeDor.Service.Get<HUDService>().SetPremiumCurrencyLabel(premCurrency);

        //Also update the string on the gacha confirmation
        string messageFormat = Text.Get("PREMIUM_GACHA_AVAILABLE_STRING", premCurrency);
        string amountFormat = Text.Get("PREMIUM_GACHA_AMOUNT_STRING", TextSubjectVerbAgreement.SINGULAR);

        // The pull count uses integer division by five; e.g. 12 currency gives 2.
        m_confirmationPriceLabel.text = string.Format(messageFormat, premCurrency) + "\n" + string.Format(amountFormat, premCurrency / 5);
    }

    void OnClick()
    {
        // NGUI sends OnClick to this object when its collider is tapped; only the unit display
        // reacts, and only before the gacha tutorial is complete.
        if (m_location == GachaTutorialLocation.UnitDisplay && !EvbeDor.Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            EvbeDor.Service.Get<TutorialService>().HideDialogue(true, false);
            gameObject.SetActive(false);
        }
    }
}
