/*
 * Drives the info menu popup: on start it titles the HUD, binds each button's click to a handler,
 * localizes the visible labels, shows or hides the new mission log badge and re-lays out the
 * button grid. Most handlers close this popup before asking PopupService for the next screen, so
 * only one menu sits on the popup stack. The request, prism and legal text handlers open over it
 * instead. While enabled, it also listens for the Android back button, which returns to the quest
 * view.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class InfoPopupHandler : MonoBehaviour
{
    [SerializeField]
    private UILabel m_labelMissionLog;

    [SerializeField]
    private UILabel m_labelOptions;

    [SerializeField]
    private UILabel m_labelCodex;

    [SerializeField]
    private UILabel m_labelHelpTips;

    [SerializeField]
    private UILabel m_labelGlossary;

    [SerializeField]
    private UILabel m_labelUserInfo;

    [SerializeField]
    private UILabel m_labelAbout;

    [SerializeField]
    private UILabel m_labelRequest;

    [SerializeField]
    private UILabel m_labelTermsOfUse;

    [SerializeField]
    private UILabel m_labelPrivacyPolicy;

    [SerializeField]
    private UILabel m_labelPaymentServiceAct;

    [SerializeField]
    private UILabel m_labelSpecifiedCommercialTransactionsAct;

    [SerializeField]
    private UILabel m_labelPrismInfo;

    [SerializeField]
    private GameObject m_buttonMissionLog;

    [SerializeField]
    private GameObject m_buttonOptions;

    [SerializeField]
    private GameObject m_buttonCodex;

    [SerializeField]
    private GameObject m_buttonHelpTips;

    [SerializeField]
    private GameObject m_buttonGlossary;

    [SerializeField]
    private GameObject m_buttonUserInfo;

    [SerializeField]
    private GameObject m_buttonAbout;

    [SerializeField]
    private GameObject m_buttonRequest;

    [SerializeField]
    private GameObject m_buttonTermsOfUse;

    [SerializeField]
    private GameObject m_buttonPrivacyPolicy;

    [SerializeField]
    private GameObject m_buttonPaymentServiceAct;

    [SerializeField]
    private GameObject m_buttonSpecifiedCommercialTransactionsAct;

    [SerializeField]
    private GameObject m_buttonPrismInfo;

    [SerializeField]
    private GameObject m_missionLogNotificationObject;

    /// <summary>
    /// Grid holding the menu buttons; Start moves it and changes its cell height after hiding the
    /// unused buttons.
    /// </summary>
    [SerializeField]
    private UIGrid m_grid;

    /// <summary>
    /// Only records an analytics view for the info screen; the popup's setup runs in Start.
    /// </summary>
    public void Init()
    {
        AnalyticsManager.trackViewCount("INFO_SCENE");
    }

    /// <summary>
    /// The back-button event is static, so the handler is added while enabled and removed in
    /// OnDisable. Without the removal, a hidden or destroyed popup would still react to back
    /// presses and stay referenced by the event.
    /// </summary>
    private void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    private void Start()
    {
        Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_INFO"));
        // Handlers are attached in Start, which Unity runs once per component, so re-enabling the
        // popup adds no duplicate click handlers.
        UIEventListener.Get(m_buttonMissionLog).onClick += OnMissionLogButtonClicked;
        UIEventListener.Get(m_buttonOptions).onClick += OnOptionsButtonClicked;
        UIEventListener.Get(m_buttonCodex).onClick += OnCodexButtonClicked;
        UIEventListener.Get(m_buttonHelpTips).onClick += OnHelpTipsButtonClicked;
        UIEventListener.Get(m_buttonGlossary).onClick += OnGlossaryButtonClicked;
        UIEventListener.Get(m_buttonUserInfo).onClick += OnUserInfoButtonClicked;
        UIEventListener.Get(m_buttonAbout).onClick += OnAboutButtonClicked;
        UIEventListener.Get(m_buttonRequest).onClick += OnRequestButtonClicked;
        UIEventListener.Get(m_buttonTermsOfUse).onClick += OnTermsOfUseButtonClicked;
        UIEventListener.Get(m_buttonPrivacyPolicy).onClick += OnPrivacyPolicyButtonClicked;
        UIEventListener.Get(m_buttonPaymentServiceAct).onClick += OnPaymentServiceButtonClicked;
        UIEventListener.Get(m_buttonSpecifiedCommercialTransactionsAct).onClick += OnSpecifiedCommercialTransactionsActButtonClicked;
        UIEventListener.Get(m_buttonPrismInfo).onClick += OnPrismInfoButtonClicked;
        // Only the seven visible buttons get localized labels; the request, legal and prism
        // buttons are hidden below, so their labels are left as they are.
        m_labelMissionLog.SetLocalizedText("BUTTON_MISSION_LOG");
        m_labelOptions.SetLocalizedText("BUTTON_OPTIONS");
        m_labelHelpTips.SetLocalizedText("BUTTON_HELP_AND_TIPS");
        m_labelGlossary.SetLocalizedText("BUTTON_GLOSSARY");
        m_labelUserInfo.SetLocalizedText("BUTTON_USERINFO");
        m_labelAbout.SetLocalizedText("BUTTON_ABOUT");
        m_labelCodex.SetLocalizedText("BUTTON_CODEX");
        // Any positive count shows the badge with that number, e.g. 3 shows "3"; zero or a
        // negative count hides it.
        int newMissionLogCount = GameUtility.GetGamePlayer().GetNewMissionLogCount();
        if (newMissionLogCount > 0)
        {
            m_missionLogNotificationObject.SetActive(true);
            m_missionLogNotificationObject.GetComponentInChildren<UILabel>().text = newMissionLogCount.ToString();
        }
        else
        {
            m_missionLogNotificationObject.SetActive(false);
        }
        // These six buttons are deactivated every time the menu starts, leaving seven visible
        // entries.
        m_buttonRequest.SetActive(false);
        m_buttonTermsOfUse.SetActive(false);
        m_buttonPrivacyPolicy.SetActive(false);
        m_buttonPaymentServiceAct.SetActive(false);
        m_buttonSpecifiedCommercialTransactionsAct.SetActive(false);
        m_buttonPrismInfo.SetActive(false);
        // These are fixed offsets for the reduced button set: the mission log button sits at y 70
        // and the grid gets 100-unit rows. Reposition must run after the cell height change so the
        // children are placed with it.
        m_buttonMissionLog.transform.localPosition = new Vector3(0f, 70f, 0f);
        m_grid.transform.localPosition = new Vector3(-150f, -40f, 0f);
        m_grid.cellHeight = 100f;
        m_grid.Reposition();
    }

    /// <summary>
    /// Back leaves the info menu entirely: the HUD returns to the quest view, then this popup, the
    /// topmost one, is closed.
    /// </summary>
    private void OnAndroidBackButton()
    {
        Service.Get<HUDService>().BackToQuest();
        Service.Get<PopupService>().CloseTopestPopup();
    }

    /// <summary>
    /// Closing first removes this menu from the stack, so the story info popup replaces it rather
    /// than stacking on it; the next five handlers use the same close-then-show order.
    /// </summary>
    private void OnMissionLogButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowStoryInfoPopup();
    }

    private void OnOptionsButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowOptions();
    }

    private void OnCodexButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowCodexPopup();
    }

    private void OnHelpTipsButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowHelpAndTipsPopup();
    }

    private void OnGlossaryButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowGlossary();
    }

    private void OnUserInfoButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowUserProfilePopup();
    }

    private void OnAboutButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        Service.Get<PopupService>().ShowAboutPopup();
    }

    /// <summary>
    /// Unlike the navigation handlers, this one and the prism handler do not close the info menu,
    /// so the new popup opens over it.
    /// </summary>
    private void OnRequestButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowJapanInquiriesAndRequestsPopup();
    }

    private void OnPrismInfoButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowJapanPrismInfoPopup();
    }

    /// <summary>
    /// The OK callback closes only the topmost popup, the text popup itself, which leaves the info
    /// menu open underneath. The three handlers below follow the same pattern with their own title
    /// and body keys.
    /// </summary>
    private void OnTermsOfUseButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowScrollableTextPopup(Text.Get("TERMS_OF_USE_GALNOVO_TITLE"), Text.Get("TERMS_OF_USE_GALNOVO_BODY"), Text.Get("BUTTON_OK"), (object[] action) =>
            {
                Service.Get<PopupService>().CloseTopestPopup();
            });
    }

    private void OnPrivacyPolicyButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowScrollableTextPopup(Text.Get("PRIVACY_POLICY_GALNOVO_TITLE"), Text.Get("PRIVACY_POLICY_GALNOVO_BODY"), Text.Get("BUTTON_OK"), (object[] action) =>
            {
                Service.Get<PopupService>().CloseTopestPopup();
            });
    }

    private void OnPaymentServiceButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowScrollableTextPopup(Text.Get("PAYMENT_SERVICE_GALNOVO_TITLE"), Text.Get("PAYMENT_SERVICE_GALNOVO_BODY"), Text.Get("BUTTON_OK"), (object[] action) =>
            {
                Service.Get<PopupService>().CloseTopestPopup();
            });
    }

    private void OnSpecifiedCommercialTransactionsActButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowScrollableTextPopup(Text.Get("SPECIFIED_COMMERCIAL_TRANSACTIONS_ACT_GALNOVO_TITLE"), Text.Get("SPECIFIED_COMMERCIAL_TRANSACTIONS_ACT_GALNOVO_BODY"), Text.Get("BUTTON_OK"), (object[] action) =>
            {
                Service.Get<PopupService>().CloseTopestPopup();
            });
    }
}
