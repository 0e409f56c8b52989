/*
 * Fills a two-column comparison of the player's current profile (index 0) and an alternate profile
 * (index 1), records which one the player picks, and hands that index to a callback once it is
 * confirmed. The caller must set mMigrationType and either mAlternatePlayer (device migration) or
 * mLoginResponse (social migration) before Start runs, because Start reads them to fill the
 * labels. OnChooseA and OnChooseB open a confirmation popup whose confirm action is onConfirm, and
 * onConfirm passes m_selected to onChooseSelected. A polling popup that is showing when the screen
 * starts is hidden, and it is shown again only if the current profile is kept.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class MigrationProfileSelection : MonoBehaviour
{
    /// <summary>
    /// Every label and sprite array here is indexed 0 for the current profile and 1 for the
    /// alternate one.
    /// </summary>
    [SerializeField]
    private UILabel[] m_lastLoginNum;

    [SerializeField]
    private UILabel[] m_lastLogin;

    [SerializeField]
    private UILabel[] m_playerLevel;

    [SerializeField]
    private UILabel m_header;

    [SerializeField]
    private UILabel m_header2;

    [SerializeField]
    private UILabel[] m_playerRank;

    [SerializeField]
    private UILabel[] m_prism;

    [SerializeField]
    private UILabel[] m_prismNum;

    [SerializeField]
    private UISprite[] m_prismSprite;

    [SerializeField]
    private UILabel[] m_buttonLabel;

    /// <summary>
    /// Index of the chosen profile: 0 is the current player and 1 is the alternate. This is the
    /// value passed to onChooseSelected.
    /// </summary>
    private int m_selected = 0;
    public Player mAlternatePlayer;

    public LoginResponse mLoginResponse;

    public MigrationService.MigrationType mMigrationType;

    /// <summary>
    /// onConfirm invokes this directly with the selected index, so it must be assigned before the
    /// player confirms.
    /// </summary>
    public GalnovoAction onChooseSelected = null;

    /// <summary>
    /// True when a polling popup was showing as Start ran. onConfirm uses it to decide whether to
    /// show the poll again.
    /// </summary>
    private bool mIsPolling;

    public MigrationProfileSelection()
    {

    }

	// Use this for initialization
	void Start () 
    {
        //Setting current profile UI
        m_playerLevel[0].text = GameUtility.GetGamePlayer().level.ToString();
        m_playerRank[0].text = Text.Get("USER_PROFILE_PLAYER_LEVEL", TextSubjectVerbAgreement.SINGULAR);
        m_playerRank[1].text = Text.Get("USER_PROFILE_PLAYER_LEVEL", TextSubjectVerbAgreement.SINGULAR);
        m_prism[0].text = Text.Get("PRISM", TextSubjectVerbAgreement.SINGULAR);
        m_prism[1].text = Text.Get("PRISM", TextSubjectVerbAgreement.SINGULAR);
        // Device migration compares against a full Player object and social migration against a
        // LoginResponse. Each branch reads only one of the two fields.
        if (mMigrationType == MigrationService.MigrationType.eDEVICE_MIGRATION)
        {
            m_header.text = Text.Get("DEVICE_MIGRATION_HEADER1", TextSubjectVerbAgreement.SINGULAR);
            m_header2.text = Text.Get("DEVICE_MIGRATION_HEADER2", TextSubjectVerbAgreement.SINGULAR);
            m_playerLevel[1].text = mAlternatePlayer.level.ToString();

            // Highlights the larger level in green, and on a tie neither label changes color. For
            // example, a current level of 12 and an alternate level of 15 turns column 1 green.
            if (mAlternatePlayer.level > GameUtility.GetGamePlayer().level)
            {
                m_playerLevel[1].color = Color.green;
            }
            else if (mAlternatePlayer.level < GameUtility.GetGamePlayer().level)
            {
                m_playerLevel[0].color = Color.green;
            }

            // This branch shows each player's last_online_time, whereas the social branch uses the
            // current player's previous_online_time.
            m_lastLoginNum[0].text = GameUtility.ConvertLongToDateText(GameUtility.GetGamePlayer().last_online_time, true);
            m_lastLoginNum[1].text = GameUtility.ConvertLongToDateText(mAlternatePlayer.last_online_time, true);        

            m_prismNum[1].text = mAlternatePlayer.premium_currency_total.ToString();
            m_prismNum[0].text = GameUtility.GetGamePlayer().premium_currency_total.ToString();
            m_prismNum[1].text = mAlternatePlayer.premium_currency_total.ToString();

            // Uses the same highlight rule as the level: the profile with more premium currency
            // turns green, and equal totals leave both colors alone.
            if (mAlternatePlayer.premium_currency_total > GameUtility.GetGamePlayer().premium_currency_total)
            {
                m_prismNum[1].color = Color.green;
            }
            else if (mAlternatePlayer.premium_currency_total < GameUtility.GetGamePlayer().premium_currency_total)
            {
                m_prismNum[0].color = Color.green;
            }

            m_buttonLabel[0].SetLocalizedText("MIGRATION_SYNC_DATA");
            m_buttonLabel[1].SetLocalizedText("MIGRATION_LOAD_DATA");
        }
        else if (mMigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
        {
            m_header.text = Text.Get("SOCIAL_MIGRATION_HEADER1", TextSubjectVerbAgreement.SINGULAR);
            m_header2.text = Text.Get("SOCIAL_MIGRATION_HEADER2", TextSubjectVerbAgreement.SINGULAR);
            m_playerLevel[1].text = mLoginResponse.level.ToString();

            if (mLoginResponse.level > GameUtility.GetGamePlayer().level)
            {
                m_playerLevel[1].color = Color.green;
            }
            else if (mLoginResponse.level < GameUtility.GetGamePlayer().level)
            {
                m_playerLevel[0].color = Color.green;
            }

            m_lastLoginNum[0].text = GameUtility.ConvertLongToDateText(GameUtility.GetGamePlayer().previous_online_time, true);
            m_lastLoginNum[1].text = GameUtility.ConvertLongToDateText(mLoginResponse.last_login, true);

            //Remove prism
            m_prism[0].gameObject.SetActive(false);
            // The social branch never fills the prism values, so the whole prism row (label, value
            // and icon) is hidden in both columns.
            m_prism[1].gameObject.SetActive(false);
            m_prismNum[0].gameObject.SetActive(false);
            m_prismNum[1].gameObject.SetActive(false);
            m_prismSprite[0].gameObject.SetActive(false);
            m_prismSprite[1].gameObject.SetActive(false);

            //Move the last login to respective prism magnitude
            m_lastLoginNum[0].transform.localPosition = new Vector3(m_lastLoginNum[0].transform.localPosition.x, m_prism[0].transform.localPosition.y, m_lastLoginNum[0].transform.localPosition.z);
            // Only y changes: each last-login label and value takes the hidden prism label's
            // height and keeps its own x and z.
            m_lastLoginNum[1].transform.localPosition = new Vector3(m_lastLoginNum[1].transform.localPosition.x, m_prism[1].transform.localPosition.y, m_lastLoginNum[1].transform.localPosition.z);
            m_lastLogin[0].transform.localPosition = new Vector3(m_lastLogin[0].transform.localPosition.x, m_prism[0].transform.localPosition.y, m_lastLogin[0].transform.localPosition.z);
            m_lastLogin[1].transform.localPosition = new Vector3(m_lastLogin[1].transform.localPosition.x, m_prism[1].transform.localPosition.y, m_lastLogin[1].transform.localPosition.z);

            m_buttonLabel[0].SetLocalizedText("MIGRATION_CONTINUE");
            m_buttonLabel[1].SetLocalizedText("MIGRATION_LOAD_DATA");
        }
        else
        {
            //Mark that there is no alternate profile
            int i = -1;
            // With neither migration type, only the alternate level label is touched; the headers,
            // button labels and other values keep their prefab contents.
            m_playerLevel[1].text = i.ToString();
        }

        //Check if there's a popup poll
        mIsPolling = Service.Get<PopupService>().IsPolling;
        // The flag is captured before hiding the poll, so that onConfirm knows whether to bring it
        // back.
        if (mIsPolling)
        {
            Service.Get<PopupService>().HidePolling();
        }

        // Organize runs only after every label's text, color and visibility have been set above.
        if (gameObject.GetComponent<GeneralPopupOrganizer>() != null)
        {
            gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    private void OnProfileSelected(GameObject objclicked)
    {
        // The clicked object's name picks the column. A click on Profile1 is ignored when no
        // alternate data was given, which leaves m_selected unchanged.
        if (objclicked.name == "Profile0")
        {
            m_selected = 0;
        }
        else if (objclicked.name == "Profile1")
        {
            if (mAlternatePlayer != null || mLoginResponse != null)
            {
                m_selected = 1;
            }
        }
    }

    private void OnChooseA()
    {
        m_selected = 0;
        // Passes the current player with no LoginResponse, so the confirmation describes the
        // profile already in use.
        Service.Get<PopupService>().ShowMigrationConfirmationPopup(GameUtility.GetGamePlayer(), null, mMigrationType, new GalnovoAction(onConfirm), new GalnovoAction(onCancel), true);
    }

    private void OnChooseB()
    {
        m_selected = 1;
        // With neither migration type, m_selected becomes 1 but no confirmation popup opens.
        if (mMigrationType == MigrationService.MigrationType.eDEVICE_MIGRATION)
        {
            Service.Get<PopupService>().ShowMigrationConfirmationPopup(mAlternatePlayer, null, mMigrationType, new GalnovoAction(onConfirm), new GalnovoAction(onCancel), true);
        }
        else if (mMigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
        {
            Service.Get<PopupService>().ShowMigrationConfirmationPopup(null, mLoginResponse, mMigrationType, new GalnovoAction(onConfirm), new GalnovoAction(onCancel), true);
        }
        
    }

    private void onConfirm(params object[] param)
    {
        // Closes the top popup before onChooseSelected runs, so popups opened by that callback are
        // not the ones closed here.
        Service.Get<PopupService>().CloseTopestPopup(false);

        onChooseSelected(m_selected);

        // The poll comes back only when the current profile (index 0) is kept. Choosing the
        // alternate leaves it hidden.
        if (mIsPolling && m_selected == 0)
        {
            Service.Get<PopupService>().ShowPolling(string.Empty);
        }
    }

    /// <summary>
    /// Cancelling does nothing, so m_selected keeps the index set by OnChooseA or OnChooseB until
    /// another choice is made.
    /// </summary>
    private void onCancel(params object[] param)
    {

    }
    
}
