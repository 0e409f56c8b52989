/*
 * Drives the options popup: three panels (settings, graphics, language), of which only one is
 * active at a time, a language list and a grid of account rows built in Start, and a Facebook
 * sign-in chain. Clicks arrive both from NGUI listeners wired in Start and from static events
 * subscribed while the object is enabled. Graphics and language choices are written straight onto
 * the game player, which is then marked dirty. Facebook login runs init, then login, then two data
 * requests. GameLoader holds this object as its IGameLoader, whose members at the end can add a
 * sync-data row or open a migration popup.
 */
using Facebook;
using Facebook.MiniJSON;
using EvbeDor;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

public class OptionsPopupHandler : MonoBehaviour, IGameLoader
{
    [SerializeField]
    UILabel m_labelTitle;
    [SerializeField]
    UILabel m_labelMusic;
    [SerializeField]
    UILabel m_labelEffects;
    [SerializeField]
    UILabel m_labelGraphics;
    [SerializeField]
    UILabel m_labelLanguage;

    [SerializeField]
    GameObject m_graphicsLowButtonToggle;
    [SerializeField]
    GameObject m_graphicsHighButtonToggle;

    [SerializeField]
    UILabel m_graphicsTitleLabel;

    [SerializeField]
    UILabel m_graphicsLowButtonLabel;
    [SerializeField]
    UILabel m_graphicsHighButtonLabel;

    [SerializeField]
    UILabel m_graphicsLowButtonToggleLabel;
    [SerializeField]
    UILabel m_graphicsHighButtonToggleLabel;

    [SerializeField]
    GameObject m_graphicButton;
    [SerializeField]
    GameObject m_languageButton;
    [SerializeField]
    GameObject m_syncdataButton;
    [SerializeField]
    GameObject m_notificationButton;
    [SerializeField]
    GameObject m_OKButton;
    [SerializeField]
    GameObject m_settingsPanel;
    [SerializeField]
    GameObject m_graphicsPanel;
    [SerializeField]
    GameObject m_languagePanel;

    [SerializeField]
    GameObject m_graphicsLowButton;
    [SerializeField]
    GameObject m_graphicsHighButton;

    [SerializeField]
    UILabel m_languageTitleLabel;

    [SerializeField]
    GameObject m_languageScrollPanel;
    [SerializeField]
    GameObject m_languageGrid;

    //section for option popup
    [SerializeField]
    GameObject m_outerFrame;
    [SerializeField]
    Transform m_grid;
    [SerializeField]
    GameObject m_template;
    /// <summary>
    /// Slot 0 holds the Google sign-in or sign-out row, slot 1 the achievement row and slot 2 the
    /// leaderboard row; the null checks before creating slots 1 and 2 keep those rows from being
    /// added twice.
    /// </summary>
    GameObject[] m_socialButtons = new GameObject[3];
    /// <summary>
    /// Facebook bind row, kept so a successful login can remove it; it stays null when the row was
    /// never created, because the player is under 13 or already logged in.
    /// </summary>
    GameObject m_fbLoginButton;
    private bool isInit = false;
    private string lastResponse = string.Empty;

    /// <summary>
    /// The handlers are static events, so they are added here and removed in OnDisable in matching
    /// pairs. A missed removal would leave the event calling into a disabled popup, and a second
    /// addition would run each handler twice.
    /// </summary>
    private void OnEnable()
    {
        OptionToggleButton.m_OnButtonClickCallback += OnSetGameLanguageButtonClicked;
        OptionListButton.ON_FACEBOOK_CLICKED += OnFaceBookButtonClicked;
        OptionListButton.ON_GOOGLE_SIGN_OUT += OnGoogleSignOut;
        NativeGameServicesManager.ON_LOGIN_SUCCESS += OnSignIn;
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
        MigrationService.OnContinueSelected += OnContinueSelected;
    }

    private void OnDisable()
    {
        OptionToggleButton.m_OnButtonClickCallback -= OnSetGameLanguageButtonClicked;
        OptionListButton.ON_FACEBOOK_CLICKED -= OnFaceBookButtonClicked;
        OptionListButton.ON_GOOGLE_SIGN_OUT -= OnGoogleSignOut;
        NativeGameServicesManager.ON_LOGIN_SUCCESS -= OnSignIn;
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
        MigrationService.OnContinueSelected -= OnContinueSelected;
    }

    /// <summary>
    /// Hands this popup to GameLoader as its IGameLoader, so the interface members at the end of
    /// the class are what GameLoader is given to call.
    /// </summary>
    void Awake()
    {
        AnalyticsManager.trackViewCount("OPTIONS_PAGE");
        GameLoader.Instance.SwitchGameLoader(this);
    }

    void Start()
    {
        m_labelTitle.text = Text.Get("BUTTON_OPTIONS", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        // Settings is the panel shown first; OnOKButtonClicked relies on exactly one of the three
        // panels being active.
        m_settingsPanel.SetActive(true);
        m_graphicsPanel.SetActive(false);
        m_languagePanel.SetActive(false);

        m_labelMusic.text = Text.Get("OPTIONS_MUSIC", TextSubjectVerbAgreement.SINGULAR);
        m_labelEffects.text = Text.Get("OPTIONS_SOUND", TextSubjectVerbAgreement.SINGULAR);
        m_labelGraphics.text = Text.Get("OPTIONS_GRAPHICS", TextSubjectVerbAgreement.SINGULAR);
        m_labelLanguage.text = Text.Get("OPTIONS_LANGUAGE", TextSubjectVerbAgreement.SINGULAR);
        
        m_labelMusic.ConstraintSize(0, 0);
        m_labelEffects.ConstraintSize(0, 0);

        m_graphicsTitleLabel.text = Text.Get("OPTIONS_GRAPHICS_TITLE", TextSubjectVerbAgreement.SINGULAR);
        
        // The chained assignment gives the plain button and its toggled form the same caption, so
        // the text stays the same when SetGraphics swaps them.
        m_graphicsHighButtonToggleLabel.text = m_graphicsHighButtonLabel.text = Text.Get("BUTTON_GRAPHICS_HIGH", TextSubjectVerbAgreement.SINGULAR);
        m_graphicsLowButtonToggleLabel.text = m_graphicsLowButtonLabel.text = Text.Get("BUTTON_GRAPHICS_LOW", TextSubjectVerbAgreement.SINGULAR);
        
        // Start runs once per instance, so each listener is added exactly once.
        UIEventListener.Get(m_graphicButton).onClick += OnGraphicsButtonClicked;
        UIEventListener.Get(m_languageButton).onClick += OnLanaguageButtonClicked;
        UIEventListener.Get(m_OKButton).onClick += OnOKButtonClicked;
        UIEventListener.Get(m_graphicsLowButton).onClick += OnGraphicsLowButtonClicked;
        UIEventListener.Get(m_graphicsHighButton).onClick += OnGraphicsHighButtonClicked;

        // Any level other than Low is shown as High here.
        if (GameUtility.GetGamePlayer().playerGraphicsLevel == GraphicsLevel.Low)
        {
            SetGraphics(GraphicsLevel.Low);
        }
        else
        {
            SetGraphics(GraphicsLevel.High);
        }
        // Both coroutines do all their work before their single yield, so StartCoroutine runs them
        // up to that point inside this call and both lists exist when Start returns.
        StartCoroutine(PopulateLanguageList());
        StartCoroutine(PopulateScrollPanel());
    }

    private IEnumerator PopulateLanguageList()
    {
        List<GameLanguage> languageList = new List<GameLanguage>();
        
        //populate all possible languages
        languageList.Add(GameLanguage.ENGLISH);
        languageList.Add(GameLanguage.FRENCH);
        languageList.Add(GameLanguage.ITALIAN);
        languageList.Add(GameLanguage.GERMAN);
        languageList.Add(GameLanguage.SPANISH);
        languageList.Add(GameLanguage.PORTUGUESE);
        languageList.Add(GameLanguage.RUSSIAN);

        m_languageTitleLabel.text = Text.Get("OPTIONS_LANGUAGE_TITLE", TextSubjectVerbAgreement.SINGULAR);

        GameLanguage playerLanguage = GameUtility.GetGamePlayer().playerGameLanguage;

        foreach(GameLanguage language in languageList)
        {
            GameObject languageButton = (GameObject)NGUITools.AddChild(m_languageGrid, Resources.Load("Info/OptionToggleButton") as GameObject);
            // The second argument is true for every language except the player's current one, the
            // same rule OnSetGameLanguageButtonClicked applies through SetEnable after a change.
            languageButton.GetComponent<OptionToggleButton>().InitWithLanguage(language, playerLanguage != language);
            // Puts each new button and its children on this popup's layer.
            GameUtility.SetLayerRecursively(languageButton, (BH6Constants.GameLayer)gameObject.layer);
        }

        m_languageGrid.GetComponent<UIGrid>().Reposition();

        yield return null;
    }
    
    private IEnumerator PopulateScrollPanel()
    {
        // A missing PLAYER_AGE reads as -1, so an unknown age is handled like an age under 13: no
        // Google, achievement, leaderboard or Facebook rows. Only notifications appear, plus sync
        // data if Facebook is already logged in.
        int age = PlayerPrefs.GetInt("PLAYER_AGE", -1);
        if(age >= 13)
        {
            // Sign-in is offered only on Android when the user is not authenticated; every other
            // case, including other platforms, gets the sign-out row.
            if (!NativeGameServicesManager.Instance.IsUserAuthenticated() && Application.platform == RuntimePlatform.Android)
            {
                m_socialButtons[0] = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_IN, "OPTION_GOOGLE", "OPTION_SIGN_IN");
            }
            else
            {
                m_socialButtons[0] = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_OUT, "OPTION_GOOGLE", "OPTION_SIGN_OUT");
            }

            if(NativeGameServicesManager.Instance.IsUserAuthenticated())
            {
                if (m_socialButtons[1] == null)
                {
                    m_socialButtons[1] = CreateButton(OptionListButton.BUTTONTYPE.ACHIEVEMENT, "OPTION_ACHIEVEMENT", "OPTION_VIEW");
                }
                if (m_socialButtons[2] == null)
                {
                    m_socialButtons[2] = CreateButton(OptionListButton.BUTTONTYPE.LEADERBOARD, "OPTION_LEADER", "OPTION_VIEW");
                }
            }
        }

        // The notifications row is added for every age, with an empty button caption.
        CreateButton(OptionListButton.BUTTONTYPE.NOTIFICATION, "OPTIONS_NOTIFICATION", string.Empty);

        // Exactly one of the Facebook bind row and the sync-data row is created, depending on the
        // current Facebook login.
        if(!FB.IsLoggedIn)
        {
            if (age >= 13)
            {
                m_fbLoginButton = CreateButton(OptionListButton.BUTTONTYPE.FACEBOOK, "OPTION_FACEBOOK", "OPTION_BIND");
            }
        }
        else
        {
            CreateButton(OptionListButton.BUTTONTYPE.SYNC_DATA, "OPTIONS_SYNC_DATA", "MIGRATION_SYNC_DATA");
        }

        // Reposition lays out the rows just added; the methods below that add or remove rows call
        // it again.
        m_grid.GetComponent<UIGrid>().Reposition();

        yield return null;
    }

    /// <summary>
    /// Clones the hidden template under the grid, activates the clone and initialises it with its
    /// type and two text keys; the caller decides whether to keep the returned object.
    /// </summary>
    GameObject CreateButton(OptionListButton.BUTTONTYPE type, string name, string buttonname)
    {
        GameObject button = (GameObject)NGUITools.AddChild(m_grid.gameObject, m_template);
        button.SetActive(true);
        button.GetComponent<OptionListButton>().Init(type, name, buttonname);
        
        return button;
    }

    /// <summary>
    /// Raised by NativeGameServicesManager on a successful login; swaps the sign-in row for a
    /// sign-out row and adds the achievement and leaderboard rows.
    /// </summary>
    private void OnSignIn(params object[] data)
    {
        this.StartTask(OnSignInRemove());
    }

    /// <summary>
    /// Raised from a row's sign-out action; clears all three Google rows and puts back a single
    /// sign-in row.
    /// </summary>
    private void OnGoogleSignOut(params object[] data)
    {
        this.StartTask(RemoveSocialButton());
    }

    /// <summary>
    /// When the migration service reports that continue was chosen, the Facebook bind row is added
    /// back and the grid is laid out again.
    /// </summary>
    private void OnContinueSelected(params object[] data)
    {
        m_fbLoginButton = CreateButton(OptionListButton.BUTTONTYPE.FACEBOOK, "OPTION_FACEBOOK", "OPTION_BIND");
        m_grid.GetComponent<UIGrid>().Reposition();
    }

    IEnumerator OnSignInRemove()
    {
        // The removal runs as its own task and is waited on through UntilDone before any new row
        // is made, so the old slot 0 row is gone first.
        yield return this.StartTask(RemoveSignIn()).UntilDone;

        m_socialButtons[0] = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_OUT, "OPTION_GOOGLE", "OPTION_SIGN_OUT");

        // Slots 1 and 2 are usually still filled when the user was already signed in, so these
        // checks only recreate rows that are missing, for example after a sign-out destroyed them.
        if (m_socialButtons[1] == null)
        {
            m_socialButtons[1] = CreateButton(OptionListButton.BUTTONTYPE.ACHIEVEMENT, "OPTION_ACHIEVEMENT", "OPTION_VIEW");
        }
        if (m_socialButtons[2] == null)
        {
            m_socialButtons[2] = CreateButton(OptionListButton.BUTTONTYPE.LEADERBOARD, "OPTION_LEADER", "OPTION_VIEW");
        }
        m_grid.GetComponent<UIGrid>().Reposition();
    }

    IEnumerator RemoveSignIn()
    {
        if (m_socialButtons[0] != null)
        {
            DestroyObject(m_socialButtons[0]);
        }

        // Waiting one frame lets the deferred destroy finish before the caller adds the
        // replacement row.
        yield return null;
    }

    IEnumerator RemoveSocialButton()
    {
        yield return this.StartTask(RemoveTask()).UntilDone;

        m_socialButtons[0] = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_IN, "OPTION_GOOGLE", "OPTION_SIGN_IN");
        
        m_grid.GetComponent<UIGrid>().Reposition();
    }

    IEnumerator RemoveTask()
    {
        // Destroys all three slots. The array still holds the references, but Unity's null
        // comparison treats destroyed objects as null, which is what lets OnSignInRemove recreate
        // slots 1 and 2 later.
        foreach(GameObject gObject in m_socialButtons)
        {
            Destroy(gObject);
        }
        yield return null;
    }

    void OnGraphicsButtonClicked(GameObject param)
    {
        m_settingsPanel.SetActive(false);
        m_languagePanel.SetActive(false);
        m_graphicsPanel.SetActive(true);
    }

    void OnLanaguageButtonClicked(GameObject param)
    {
        m_settingsPanel.SetActive(false);
        m_languagePanel.SetActive(true);
        m_graphicsPanel.SetActive(false);
    }

    void OnFaceBookButtonClicked(object[] data)
    {
        CallFBInit();
    }

    /// <summary>
    /// Android back behaves exactly like OK: it steps back one panel or closes the popup.
    /// </summary>
    private void OnAndroidBackButton()
    {
        OnOKButtonClicked(null);
    }

    void OnOKButtonClicked(GameObject param)
    {
        // From the settings panel the popup closes and the info popup is shown; from the graphics
        // or language panel it returns to settings. If no panel is active, nothing happens.
        if (m_settingsPanel.activeSelf)
        {
            Service.Get<PopupService>().CloseTopestPopup();
            Service.Get<PopupService>().ShowInfo();
        }
        else if (m_graphicsPanel.activeSelf)
        {
            m_graphicsPanel.SetActive(false);
            m_languagePanel.SetActive(false);
            m_settingsPanel.SetActive(true);
        }
        else if (m_languagePanel.activeSelf)
        {
            m_languagePanel.SetActive(false);
            m_graphicsPanel.SetActive(false);
            m_settingsPanel.SetActive(true);
        }
    }

    void OnGraphicsLowButtonClicked(GameObject param)
    {
        // Choosing the current level again returns early, so the player is not marked dirty when
        // nothing changed.
        if (GameUtility.GetGamePlayer().playerGraphicsLevel == GraphicsLevel.Low)
        {
            return;
        }
        GameUtility.GetGamePlayer().playerGraphicsLevel = GraphicsLevel.Low;
        GameUtility.GetGamePlayer().IsDirty = true;
        SetGraphics(GraphicsLevel.Low);
    }

    void OnGraphicsHighButtonClicked(GameObject param)
    {
        if (GameUtility.GetGamePlayer().playerGraphicsLevel == GraphicsLevel.High)
        {
            return;
        }
        GameUtility.GetGamePlayer().playerGraphicsLevel = GraphicsLevel.High;
        GameUtility.GetGamePlayer().IsDirty = true;
        SetGraphics(GraphicsLevel.High);
    }

    /// <summary>
    /// The toggle object marks the chosen level, and the plain button is shown only for the other
    /// level, so only a change can be clicked. Example: Low shows the Low toggle and the High
    /// button, and hides the Low button and the High toggle. Any other level leaves all four
    /// objects as they were.
    /// </summary>
    void SetGraphics(GraphicsLevel level)
    {
        if (level == GraphicsLevel.Low)
        {
            m_graphicsLowButtonToggle.SetActive(true);
            m_graphicsHighButtonToggle.SetActive(false);

            m_graphicsLowButton.SetActive(false);
            m_graphicsHighButton.SetActive(true);
        }
        else if (level == GraphicsLevel.High)
        {
            m_graphicsLowButtonToggle.SetActive(false);
            m_graphicsHighButtonToggle.SetActive(true);

            m_graphicsLowButton.SetActive(true);
            m_graphicsHighButton.SetActive(false);
        }
    }

    void OnSetGameLanguageButtonClicked(object[] param)
    {
        // param[0] must hold a GameLanguage; the player's language is set and marked dirty before
        // the buttons refresh.
        GameLanguage language = (GameLanguage)param[0];

        GameUtility.GetGamePlayer().playerGameLanguage = language;
        GameUtility.GetGamePlayer().IsDirty = true;

        foreach (Transform child in m_languageGrid.transform)
        {
            // Each button's m_value is compared with the language's integer value. The match is
            // disabled and all others are enabled, so only the chosen language cannot be picked
            // again.
            if (child.gameObject.GetComponent<OptionToggleButton>().m_value == (int)language)
            {
                child.gameObject.GetComponent<OptionToggleButton>().SetEnable(false);
            }
            else
            {
                child.gameObject.GetComponent<OptionToggleButton>().SetEnable(true);
            }
        }
    }

    void CallFBLogin()
    {
        // The polling popup stays up until LoginCallback hides it.
        Service.Get<PopupService>().ShowPolling(string.Empty);
        // Permissions are passed as one comma-separated string.
        FB.Login("user_friends,publish_actions", LoginCallback);
    }

    void LoginCallback(FBResult result)
    {
        Service.Get<PopupService>().HidePolling();

        // A null result, as passed by OnInitCompleteLogin, skips the error check. Otherwise an
        // error wins over the login state, and a missing login without an error is recorded as a
        // cancel.
        if (result != null && result.Error != null)
        {
            lastResponse = "Error Response:\n" + result.Error;
        }
        else if (!FB.IsLoggedIn)
        {
            lastResponse = "Login cancelled by Player";
        }
        else
        {
            lastResponse = "Login was successful!";
            // After login the bind row is no longer needed; it is null when the row was never
            // created.
            if (m_fbLoginButton != null)
            {
                DestroyObject(m_fbLoginButton);
            }
            m_grid.GetComponent<UIGrid>().Reposition();
            // The two requests complete on their own; their callbacks below fill the social
            // mapping and the friend cache.
            FacebookHelper.GetBasicFBData(BasicFacebookData);
            FacebookHelper.GetFBFriendsData(GetFacebookFriendsData);
        }
    }

    void BasicFacebookData(FBResult result)
    {
        if (result.Error != null)
        {
            lastResponse = "Error Response:\n" + result.Error;
            return;
        }

        // The reply is cast to a dictionary, and first_name and id are read without checks before
        // being passed to GameLoader.MapSocial as a Facebook identity.
        var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
        GameLoader.Instance.MapSocial((string)dict["first_name"], (string)dict["id"], TYPE_SOCIAL.FACEBOOK, true);
    }

    void GetFacebookFriendsData(FBResult result)
    {
        if (result.Error != null)
        {
            lastResponse = "Error Response:\n" + result.Error;
            return;
        }

        var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
        var data = dict["data"] as List<object>;

        // Each entry of data is one friend object. Entries without an id are skipped; for the
        // rest, first_name and picture.data.url are read without checks.
        foreach(Dictionary<string, object> friendData in data)
        {
            string fUserId = friendData.ContainsKey("id") ? friendData["id"].ToString() : null;
            if(fUserId != null)
            {
                string fUserFirstName = friendData["first_name"].ToString();
                
                var fFriend = new FacebookFriend(fUserId, fUserFirstName);
                var picture = friendData["picture"] as Dictionary<string, object>;
                var pictureData = picture["data"] as Dictionary<string, object>;
                fFriend.pictureURL = pictureData["url"].ToString();

                // scores is optional; without it the friend keeps the score the FacebookFriend
                // constructor set.
                var scores = friendData.ContainsKey("scores") ? friendData["scores"] as Dictionary<string, object> : null;
                

                if(scores != null)
                {
                    var scoreData = scores["data"] as List<object>;
                    
                    // Only the first score whose application.id equals FB.AppId is used. Example:
                    // entries of 500 for another app and 120 for this app give a score of 120.
                    // Convert.ToInt32 accepts whichever numeric type the JSON parser produced.
                    foreach (Dictionary<string, object> scoreEntry in scoreData)
                    {
                        var application = scoreEntry["application"] as Dictionary<string, object>;
                        string applicationId = application["id"].ToString();
                        
                        if (applicationId.Equals(FB.AppId))
                        {
                            fFriend.score = Convert.ToInt32(scoreEntry["score"]);
                            break;
                        }

                    }
                }
                // Keyed by friend id, so fetching again overwrites an existing entry instead of
                // adding a duplicate.
                FacebookHelper.fbFriends[fUserId] = fFriend;
            }
        }
    }

    void CallFBInit(bool login = true)
    {
        // With no network, a message popup is shown and FB.Init is not called, so nothing further
        // in the login chain runs.
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable();
            return;
        }
        // Init completion continues in OnInitCompleteLogin; OnHideUnity only logs.
        FB.Init(OnInitCompleteLogin, OnHideUnity);
    }

    void OnInitCompleteLogin()
    {
        isInit = true;

        // A user who is already logged in skips the login dialog and goes straight to the success
        // branch of LoginCallback.
        if (FB.IsLoggedIn)
        {
            LoginCallback(null);
        }
        else
        {
            CallFBLogin();
        }
    }

    void OnHideUnity(bool isGameShown)
    {
        D.Log.Invoke("Is game showing? " + isGameShown);
    }

    /// <summary>
    /// The loading callbacks here are empty: this popup takes no action on progress, failure or
    /// game start.
    /// </summary>
    public void CurrentProgress(GameLoadingStatus status)
    {
    }

    public void LoadingFailed(GameLoadingStatus lastStatus, StatusCode error_code)
    {
    }

    public IGameState GetGamePlayerHandler()
    {
        return null;
    }

    public string GetClientAppKey()
    {
        return BH6Constants.GALNOVO_LIVE_APP_KEY;
    }

    public string GetGameServerClientId()
    {
        return BH6Constants.GameServerClientId;
    }

    public string GetLogType()
    {
        return "test-log";
    }

    public string GetGameServerBaseUrl()
    {
        return BH6Constants.GAME_SERVER_URL;
    }

    public Type GetGameMetaManager()
    {
        return typeof(GameMetaManager);
    }

    public void StartGame()
    {
    }

    /// <summary>
    /// Tracks the login for analytics with FB.UserId, then adds the same sync-data row that
    /// PopulateScrollPanel builds when Facebook is already logged in.
    /// </summary>
    public void SaveSocialDetails()
    {
        D.Log.Invoke("Saving Social Details");
        AnalyticsManager.trackFacebookLogin(FB.UserId);
        if(FB.IsLoggedIn)
        {
            CreateButton(OptionListButton.BUTTONTYPE.SYNC_DATA, "OPTIONS_SYNC_DATA", "MIGRATION_SYNC_DATA");    
            m_grid.GetComponent<UIGrid>().Reposition();
        }
    }

    public void ShowPopup(StatusCode code)
    {
        D.Log.Invoke("Showing Popup");
        // Only two status codes open a popup, both through MigrationService with the matching
        // migration type; any other code is only logged.
        switch(code)
        {
            case StatusCode.PLAYING_FROM_OTHER_DEVICE:
                Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eDEVICE_MIGRATION);
                break;
            case StatusCode.SOCIAL_ALREADY_BOUND:
                Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eSOCIAL_MIGRATION);
                break;
        }
    }
}
