/*
 * Fills a migration confirmation popup with the account's level, premium currency and last login,
 * then wires two buttons to caller-supplied actions. Init must run before either button is
 * clicked; it prefers the Player data and falls back to the LoginResponse. For social migration
 * the premium-currency row is hidden and the last-login row moves up into its place. Each click
 * optionally closes the topmost popup and then invokes the action stored by Init.
 */
using UnityEngine;
using EvbeDor;

public class MigrationProfileConfirmation : MonoBehaviour
{
    [SerializeField]
    private GameObject m_buttonAction1 = null;
    [SerializeField]
    private GameObject m_buttonAction2 = null;

    [SerializeField]
    private UISlicedSprite button1_sprite = null;
    [SerializeField]
    private UISlicedSprite button2_sprite = null;

    [SerializeField]
    private UILabel m_labelTitle = null;
    [SerializeField]
    private GameObject m_container = null;

    [SerializeField]
    private UISlicedSprite m_frame = null;

    [SerializeField]
    private GameObject m_panel = null;

    [SerializeField]
    private UILabel m_RankLabel = null;
    [SerializeField]
    private UILabel m_RankNum = null;
    [SerializeField]
    private UILabel m_PrismLabel = null;
    [SerializeField]
    private UILabel m_PrismNum = null;
    [SerializeField]
    private UILabel m_LastLoginLabel = null;
    [SerializeField]
    private UILabel m_LastLoginNum = null;
    [SerializeField]
    private UISprite m_PrismSprite = null;

    public Player m_playerData;
    public LoginResponse m_LoginResponse = null;

    public MigrationService.MigrationType m_MigrationType;

    private GalnovoAction m_action1 = null;
    private GalnovoAction m_action2 = null;

    private bool m_autoClose = false;

    void Start()
    {
    }

    /// <summary>
    /// Headings are set first, then numbers, layout and buttons; the organizer call comes last so
    /// it sees the final texts and visibility.
    /// </summary>
    public void Init(Player playerData, LoginResponse loginResponse, MigrationService.MigrationType migType, GalnovoAction buttonAction1, GalnovoAction buttonAction2, bool autoClose)
    {
        m_playerData = playerData;
        m_LoginResponse = loginResponse;
        m_MigrationType = migType;

        m_autoClose = autoClose;

        //set localize text
		m_labelTitle.SetLocalizedText("MIGRATION_CONFIRMATION_HEADER");
        m_RankLabel.SetLocalizedText("USER_PROFILE_PLAYER_LEVEL");
        m_PrismLabel.SetLocalizedText("PRISM");
        m_LastLoginLabel.SetLocalizedText("MIGRATION_LAST_LOGIN");

        // If both data sources are null, the number labels keep whatever text they already had.
        if (m_playerData != null)
        {
            m_RankNum.text = m_playerData.level.ToString();
            m_PrismNum.text = m_playerData.premium_currency.ToString();
            m_LastLoginNum.text = GameUtility.ConvertLongToDateText(m_playerData.last_online_time, true);
        }
        else if (m_LoginResponse != null)
        {
            m_RankNum.text = m_LoginResponse.level.ToString();
            // Login-response data shows the premium amount as "0".
            m_PrismNum.text = "0";
            m_LastLoginNum.text = GameUtility.ConvertLongToDateText(m_LoginResponse.last_login, true);
        }

        //if this is not galnovoId migration we dont show Prism
        //this is to prevent player do device token migration b4 GALNOVO id
        //causing Prism was removed from player
        //since migrate device token wont recover prism
        if(m_MigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION) 
        {
            m_PrismLabel.gameObject.SetActive(false);
            m_PrismNum.gameObject.SetActive(false);
            m_PrismSprite.gameObject.SetActive(false);

            // The prism row's y is read after hiding it, so the last-login row takes the vacated
            // position.
            m_LastLoginLabel.transform.localPosition = new Vector3(m_LastLoginLabel.transform.localPosition.x, m_PrismLabel.transform.localPosition.y, m_LastLoginLabel.transform.localPosition.z);
            m_LastLoginNum.transform.localPosition = new Vector3(m_LastLoginNum.transform.localPosition.x, m_PrismNum.transform.localPosition.y, m_LastLoginNum.transform.localPosition.z);
        }

		// Set button behaviour
		m_buttonAction1.GetComponentInChildren<UILabel>().text = Text.Get("MIGRATION_CONFIRMATION_BTN");
        // The label text is set either way; the action and sizing apply only when an action was
        // passed.
        if (buttonAction1 != null)
        {
            m_action1 = buttonAction1;
            //set button size
            m_buttonAction1.ConstraintSize(0);
        }

        m_buttonAction2.GetComponentInChildren<UILabel>().text = Text.Get("MIGRATION_CANCEL_BTN");
		if( buttonAction2 != null ) 
        {
            m_action2 = buttonAction2;
            //set button size
            m_buttonAction2.ConstraintSize(0);
		}

        // Layout runs only when a GeneralPopupOrganizer sits on this object.
        if (this.gameObject.GetComponent<GeneralPopupOrganizer>())
        {
            this.gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
        }
    }

    void Update()
    {
    }

    void OnButtonAction1Clicked()
    {
        // With auto-close the popup is closed before the action runs.
        if (m_autoClose)
            Service.Get<PopupService>().CloseTopestPopup(false);

        m_action1.InvokeEvent();
    }

    void OnButtonAction2Clicked()
    {
        if (m_autoClose)
            Service.Get<PopupService>().CloseTopestPopup(false);

        m_action2.InvokeEvent();
    }
}
