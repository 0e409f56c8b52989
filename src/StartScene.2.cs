/*
 * Runs the start screen: Awake sets up the splash, logo and labels, decides from stored age and
 * Facebook state what to show, configures GameLoader with this object, then starts a device or
 * social migration or a one-frame-deferred game load. Loading status arrives in CurrentProgress
 * and LoadingFailed; fetched user data leads to StartGame, which may download missing DLC
 * resources first. The downloader callbacks drive the splash progress bar, retry failed batches
 * and call StartGame again after a clean batch. StartGame then either plays at once after a
 * player-started Facebook login or shows the age prompt or the play and login buttons.
 * PlayButtonPressed routes to event resume, the puzzle scene or the quest scene. The static
 * showSplash and isDownloading flags outlive each instance of this component.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using GooglePlayGames;
using UnityExtensions;

public class StartScene : MonoBehaviour, IGameLoader, IMultiDownloader
{
    /// <summary>
    /// Prefix joined with a language code to form the splash logo resource name, for example
    /// Bot_Fight_Logo_ plus EN.
    /// </summary>
    const string SPLASH_LOGO = "Bot_Fight_Logo_";
	public GameObject playButton;
    public GameObject loginButton;
	public GameObject moreCyteraButton;
	public GameObject ageInput;
    public GameObject startPanel;
	
	/// <summary>
	/// Holds the text of the latest Facebook login or Graph result; it is only written to the log.
	/// </summary>
	string lastResponse = string.Empty;
	/// <summary>
	/// Set by checkPlayerLogin and read by showButtons to decide whether the login button appears.
	/// </summary>
	bool _showFBLogin = false;
    /// <summary>
    /// When true, ShowInput opens the age prompt instead of the play buttons.
    /// </summary>
    bool _showAgeSelector = false;
    /// <summary>
    /// Set by LoginButtonPressed so that StartGame calls PlayButtonPressed directly once loading
    /// finishes.
    /// </summary>
    bool _userInitiatedSignIn = false;
	bool _migratingDeviceData = false;
	bool _migratingSocialData = false;				

    /// <summary>
    /// Number of failed download batches resumed automatically before the player is asked to retry.
    /// </summary>
    readonly int MAX_AUTO_RETRIES = 3;
	
	public UILabel _PlayLabel;
    public UILabel _LoginLabel;
	public UILabel _EnterAgePromptLabel;
	public UILabel _EnterAgeLabel;
	public UILabel _OKLabel;

    public UITexture _SplashBG;
    public UITexture _SplashLogo;
	
	SplashPolling m_splash_polling = null;
	ResourceService m_resource_service = null;
	/// <summary>
	/// Static so the splash popup is instantiated once per run rather than on every load of this
	/// scene.
	/// </summary>
	static bool showSplash = true;
	/// <summary>
	/// Static and set in InitDownload, cleared only after a batch with no failures; while true,
	/// StartGame skips its button logic and CheckAndDownloadDLC starts nothing new.
	/// </summary>
	static bool isDownloading = false;
    /// <summary>
    /// Becomes true in either FB.Init completion callback, after which CallFBInit invokes the
    /// callbacks directly.
    /// </summary>
    private bool isInit = false;
	MultiDownloader m_downloader;
	Dictionary<Downloader, int> m_retry_list;
	
	private void OnEnable() {
	}
	private void OnDisable() {
	}

    private void Awake()
	{
        BH6Service.Init();

		// The migration flags are read once here and decide below whether Awake migrates or loads.
		_migratingSocialData = Service.Get<MigrationService>().SocialMigrationRestartedGame;
		_migratingDeviceData = Service.Get<MigrationService>().DeviceMigrationRestartedGame;
		
		CyteraBridge.comScoreStart();
		
		MoPubHelper.ReportApplicationOpen("YOUR_APP_ID");
		
		// Show Shared Splash Here
		PopupService popup = Service.Get<PopupService>();
		popup.ShowSplashPolling();
		// The cached SplashPolling component is the one DownloadProgress later updates.
		m_splash_polling = popup.SplashPolling.GetComponent<SplashPolling>();
		
		
		if(showSplash) {
			GameObject splashPopup = Instantiate(Service.Get<AssetService>().LoadFromResource("Popup", "galnovoSplashPopup")) as GameObject;
			splashPopup.SetActive(true);
			showSplash = false;
		}

        // Tries the logo for the current language first and falls back to the EN logo when that
        // resource does not exist.
        Texture logo = Resources.Load<Texture>("Textures/Splash/" + SPLASH_LOGO + Text.LanguageISOFormat);
        if (logo == null)
        {
            logo = Resources.Load<Texture>("Textures/Splash/" + SPLASH_LOGO + "EN");
        }
        // Needs both a texture and the UITexture; MakePixelPerfect then sizes the widget to the
        // texture.
        if (logo != null && _SplashLogo != null)
        {
            _SplashLogo.mainTexture = logo;
            _SplashLogo.MakePixelPerfect();
        }

        if (_SplashBG != null)
        {
            // Stretches the background to the root screen width and height.
            Vector3 ls = _SplashBG.transform.localScale;

            ls.x = EvbeDorUtilities.RootScreenWidth();
            ls.y = EvbeDorUtilities.RootScreenHeight();

            if (EvbeDorUtilities.IsWiderScreen())
            {
            }
            else if (EvbeDorUtilities.IsHigherScreen())
            {
            }
            _SplashBG.transform.localScale = ls;
        }

        _PlayLabel.SetLocalizedText("BUTTON_PLAY", true);
        _LoginLabel.SetLocalizedText("BUTTON_LOGIN", true);
        _EnterAgePromptLabel.text = Text.Get("LABEL_ENTER_AGE_PROMPT", TextSubjectVerbAgreement.SINGULAR);
        _EnterAgeLabel.SetLocalizedText("TEXT_BOX_AGE", true);
        _OKLabel.SetLocalizedText("BUTTON_OK", true);

        // Every interactive control starts hidden; ShowInput and showButtons reveal them once
        // loading resolves.
        startPanel.SetActive(true);
        playButton.SetActive(false);
        loginButton.SetActive(false);
        moreCyteraButton.SetActive(false);
        ageInput.SetActive(false);

        // May start FB.Init asynchronously, before the loader is configured below.
        checkPlayerLogin();
	
		// Registers this object with the loader before any migration or load call below, and
		// stamps publisher and server language into the default game state.
		GameLoader.Instance.Configure(this);
		Service.Get<EvbeDor.GameStateManager>().m_GB_DEFAULT.publisher_id = "CYTERA";
		Service.Get<EvbeDor.GameStateManager>().m_GB_DEFAULT.language = (byte)Text.GetCurrentLanguageForServer();
		
		// Device migration takes precedence over social migration; the buttons are hidden so the
		// player cannot start during either.
		if(_migratingDeviceData) {
			hideButtons();
			GameLoader.Instance.MigrateDevice();
		} else if(_migratingSocialData) {
			hideButtons();
			GameLoader.Instance.MigrateSocial();
		} else {
	    	LoadGame();
		}

        //Services
        Service.Get<PluginBindingService>();
    }
	
	private void Start() {
	
		AnalyticsManager.trackViewCount("START_PAGE");
	
		// Play the Title BGM here if not another BGM is playing
		if(!Service.Get<SoundService>().isMusicPlaying("BGM_TITLE")) {
            // Title music starts only when it is not already playing, so returning to this scene
            // does not restart it.
            Service.Get<SoundService>().Play("BGM_TITLE", SoundOpt.LOOPED | SoundOpt.OVERRIDE, string.Empty, true, 1.0f, 1.0f, 128);
		}
		GooglePlayGames.PlayGamesPlatform.Activate();

	}
	
	private void InitializeGame() {
		GameLoader.Instance.LoadGame();
	}
	
	private void LoadGame() {
        // The coroutine yields once (yield return null) before asking GameLoader to load.
        this.StartTask(CheckAndDownloadPrerequiredAssetsCoroutine());
	}
    private IEnumerator CheckAndDownloadPrerequiredAssetsCoroutine()
    {
        yield return null;
        InitializeGame();
    }
	
	void checkPlayerLogin() {
		// A stored age of -1 means none was entered. With no FB record: age under 13 hides login
		// and, if age is negative, opens the age prompt; age 13 or more shows the login button.
		// With an FB record the button stays hidden: age 10 initializes Facebook then logs out,
		// age 20 refreshes the login silently.
		int age = PlayerPrefs.GetInt("PLAYER_AGE", -1);
        _showAgeSelector = false;
        if (PlayerPrefs.GetString("FB", string.Empty).Length == 0) {
            // The player has never logged in to facebook before
            // If age is under 13, do not let user login
            if (age < 13) {
                _showFBLogin = false;
                // Check if they have input an age first
                if (age < 0) {
                    // show age selection if this is the players first time entering this page
                    _showAgeSelector = true;
                }
            } else {
                _showFBLogin = true;
            }
        } else {
            // The player has already logged in before
            _showFBLogin = false;
            if (age < 13) {
                CallFBInit(false);
            } else {
                // Cleared so a silent refresh ends in ShowInput rather than auto-play.
                _userInitiatedSignIn = false;
                // Refresh the session token
                CallFBInit();
            }
        }
    }
	
	public void showButtons() {
		// Hides the splash and shows the play and more buttons, then sends ad keywords and shows
		// banners.
		Service.Get<PopupService>().HideSplashPolling();
		playButton.SetActive(true);
		moreCyteraButton.SetActive(true);
		
		// Ad keywords are the last played and latest completed level node IDs, the stored age (0
		// if none) and the paid flag.
		CyteraBridge.setMoPubKeywords(Service.Get<QuestService>().GetLastPlayedLevel().NodeId, 
				Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, 
				PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);
			
		CyteraBridge.showMoPubBanner();
		CyteraBridge.showMoPubTileBanner();
		
        loginButton.SetActive(_showFBLogin);
		
		// Only initialize native game services if last scene is empty
        int age = PlayerPrefs.GetInt("PLAYER_AGE");
        // Native game services start only for ages 13 and up on the first arrival, when no
        // previous scene is recorded.
        if (age >= 13 && Service.Get<SceneService>().LastScene == string.Empty) {
			NativeGameServicesManager.Instance.Initialize();
		}
	}
	
	private void hideButtons() {
		playButton.SetActive(false);
        loginButton.SetActive(false);
	}
	
	public void CurrentProgress(GameLoadingStatus status)
	{
        if (status == GameLoadingStatus.Initializing)
        {
            // On a failed hash check, the popup's OK deletes the saved game state directory
            // recursively and replaces the manager's player with one from a new GamePlayerHandler.
            if (!GameUtility.GetGamePlayer().hashValid())
			{
				// Hash not valid. Reset data
                PopupService service = Service.Get<PopupService>();
                string btntext = Text.Get("BUTTON_OK");

                service.ShowGeneralPopup(Text.Get("POPUP_GENERAL_FAILURE_TITLE"), 
										 Text.Get("ERRORMSG_LOGINBODY_01"),
                                         Popup.ErrorType.OtherErrors, btntext, delegate(object[] action)
                                        {
                                            Directory.Delete(LocalPath.GameStatePath, true);
                                            Service.Get<EvbeDor.GameStateManager>().GamePlayer = GetGamePlayerHandler().GetPlayer();
                                        });
            }
        }
        else if (status == GameLoadingStatus.Login)
        {
            bool valid = GameUtility.GetGamePlayer().hashValid();
        }
        else if (status == GameLoadingStatus.Connect)
        {
        }
        else if (status == GameLoadingStatus.Fetched_User_Data)
        {
            // User data fetched: fetch S3 analytics credentials, record the login, then continue
            // in StartGame.
            EvbeDor.Analytics.AnalyticsFileManager.GetS3AuthenticationDetails(false);
            AnalyticsManager.trackLogin();
            StartGame();
        }
    }
	
	/// <summary>
	/// Returns true only when a downloader exists, no download is running and resources are
	/// missing; the caller then stops and the pre-download popup takes over. m_downloader is
	/// assigned even when it returns false.
	/// </summary>
	bool CheckAndDownloadDLC(){
		
		m_resource_service = Service.Get<ResourceService>();
		List<MBaseObject> fullPackage = m_resource_service.GetFullPackage();
		List<Dictionary<string, object>> missingResources = m_resource_service.GetMissingResources(fullPackage);
		m_downloader = m_resource_service.GetDownloaderForResources(missingResources, this);
		//Download Here
		if(m_downloader != null && !isDownloading){
			// The parallel task count is set before the missing count is checked, so it applies
			// even when nothing starts.
			m_downloader.SetParallelTask(15, this);
			if (missingResources.Count > 0) {
                PreDownload();
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Downloading waits for the player to tap the popup button, which calls InitDownload.
    /// </summary>
    void PreDownload() {
        PopupService popup = Service.Get<PopupService>();
        string btntext = Text.Get("DLC_BUTTON");

        popup.ShowGeneralPopup(Text.Get("DLC_PRE_TITLE"), Text.Get("DLC_PRE_MESSAGE"),
                                 Popup.ErrorType.OtherErrors, btntext, delegate(object[] action) {
            InitDownload();
        });
    }
	
	void InitDownload() {
		// Marked before starting so a StartGame in between cannot begin a second check.
		isDownloading = true;
		m_downloader.StartDownloading(true);
		PopupService popup = Service.Get<PopupService>();
		popup.ShowSplashPolling();
			
		// The splash was shown again, so its component is fetched anew and reset to 0 progress at
		// full opacity.
		m_splash_polling = popup.SplashPolling.GetComponent<SplashPolling>();
		if(m_splash_polling!=null) {
			m_splash_polling.SetText(Text.Get("SPLASH_DOWNLOAD"));
			m_splash_polling.SetProgressBarOpacity(1.0f);
			m_splash_polling.SetProgress(0.0f);
		}
	}
	
	private void ShowInput()
	{
		// Show age input if player is new
		if(_showAgeSelector)
        {
			// Open popups are closed unless the force-update popup is showing, which leaves that
			// popup in place.
			if(!BH6Service.IsForceUpdateShown())
			{
				Service.Get<PopupService>().CloseAllPopups();
            }
            Service.Get<PopupService>().ShowIAPDisclaimerPopup();
			Service.Get<PopupService>().HideSplashPolling();
            ageInput.SetActive(true);
        }
		else
        {
            showButtons();
        }
	}
	/// <summary>
	/// After the error handler runs, ShowInput still shows the age prompt or the buttons.
	/// </summary>
	public void LoadingFailed(GameLoadingStatus lastStatus, StatusCode error_code)
	{
        D.Log("Loading Failed Error code = " + error_code);
		GameUtility.HandleErrorMessage(error_code);
		ShowInput();
	}

	
	/// <summary>
	/// Each call returns a new handler; CurrentProgress uses one to rebuild the player after a
	/// reset.
	/// </summary>
	public IGameState GetGamePlayerHandler()
    {
        return new GamePlayerHandler();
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

    public System.Type GetGameMetaManager()
    {
        return typeof(GameMetaManager);
    }
	
	/// <summary>
	/// After a migration the quest and player services reinitialize, cached friends are flushed and
	/// publisher and language are stamped again as in Awake.
	/// </summary>
	public void StartGame() {
		
        if(Service.Get<MigrationService>().mMigrationType != MigrationService.MigrationType.eNONE) {
            Service.Get<QuestService>().ReInit();
            Service.Get<PlayerService>().ReInit();
            GameUtility.GetGamePlayer().socialData.flushFriends();
            Service.Get<EvbeDor.GameStateManager>().m_GB_DEFAULT.publisher_id = "CYTERA";
            Service.Get<EvbeDor.GameStateManager>().m_GB_DEFAULT.language = (byte)Text.GetCurrentLanguageForServer();
        }

		
		// Localization is checked only when the network is up and config data exists; it runs
		// alongside the rest of this method.
		if(!EvbeDorUtilities.IsNetworkNotAvailable() && EvbeDorUtilities.getConfigData() != null)
        {
			TextDownloader textDownloader = new TextDownloader();
			this.StartTask(textDownloader.CheckAndDownloadLocalization(EvbeDorUtilities.getConfigData().dlc_base_url,EvbeDorUtilities.getConfigData().localization_file_name));
		}
		// During a download nothing more happens here; AllDownloadComplete calls StartGame again
		// once the batch succeeds.
		if(false == isDownloading)
        {
            // DLC is checked when online and either the gacha tutorial is complete or a previous
            // scene is recorded; a started check returns early.
            if(Service.Get<TutorialService>().HasCompleteGachaTutorial() && !EvbeDorUtilities.IsNetworkNotAvailable())
            {
                if(CheckAndDownloadDLC())
                {
                    return;
                }
            }
            else if(!string.IsNullOrEmpty(Service.Get<SceneService>().LastScene) && !EvbeDorUtilities.IsNetworkNotAvailable())
            {
                if(CheckAndDownloadDLC())
                {
                    return;
                }
            }
			
			if(_userInitiatedSignIn)
            {
				PlayButtonPressed();
			}
            else
            {
				ShowInput();
			}
		}
	}
	
	/// <summary>
	/// checkPlayerLogin treats any non-empty value under FB as a prior Facebook login, so this
	/// stored value acts only as a marker.
	/// </summary>
	public void SaveSocialDetails()
	{
		AnalyticsManager.trackFacebookLogin(FB.UserId);
		PlayerPrefs.SetString("FB", "FB_ID");
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Deleting the key makes checkPlayerLogin treat the player as never having logged in.
	/// </summary>
	public void ClearSocialDetails()
	{
		PlayerPrefs.DeleteKey("FB");
		PlayerPrefs.Save();
	}

    public void ShowPopup(StatusCode code)
	{
    	// Only these two codes are handled; any other code shows nothing. The social case also
    	// hides the buttons.
    	switch(code)
        {
			case StatusCode.PLAYING_FROM_OTHER_DEVICE: 
				Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eDEVICE_MIGRATION);
				break;
			
			case StatusCode.SOCIAL_ALREADY_BOUND: 
				hideButtons();
                Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eSOCIAL_MIGRATION);
                break;
		}
    }	
	
	
	/// <summary>
	/// button is null when StartGame or the offline retry calls this method, so nothing is hidden
	/// then.
	/// </summary>
	public void PlayButtonPressed(GameObject button = null) {
		
		if (button != null) button.SetActive(false);
		
		AnalyticsManager.trackPlayPressed();

		if (GameUtility.GetGamePlayer() != null) AnalyticsManager.trackPlayerLevel(GameUtility.GetGamePlayer().level, GameUtility.GetGamePlayer().level, 0);
		if (!Service.Get<TutorialService>().TutorialComplete)
        {
			AnalyticsManager.trackFirstTimeUserQuestExperience(4, "press_play");
		}
		
		// Loads a pre-game interstitial and removes the banners shown by showButtons.
		CyteraBridge.loadPreGameInterstitial();
		CyteraBridge.dismissMoPubBanners();

		//check if the player has an event that he abandoned previously
		if (GameUtility.GetGamePlayer().event_mission_id > 0) {
            if (!EvbeDorUtilities.IsNetworkNotAvailable())
            {
                PopupService popup = Service.Get<PopupService>();
                string btntext = Text.Get("EVENT_CONTINUE_BTN");
                popup.ShowGeneralPopup(Text.Get("EVENT_RESUME"), Text.Get("EVENT_RESUME_QNS"),
                                         Popup.ErrorType.OtherErrors, btntext, delegate(object[] action) {
                    ContinueEvent();
                }, Text.Get("EVENT_END_BTN"), delegate(object[] action) {
                    ClearEventData();
                });
            }
            else
            {
                PopupService popup = Service.Get<PopupService>();
                string btntext = Text.Get("EVENT_RETRY_BTN");
                popup.ShowGeneralPopup(Text.Get("EVENT_RESUME"), Text.Get("EVENT_CONTINUE_INTERNET_PROMPT"),
                                         Popup.ErrorType.OtherErrors, btntext, delegate(object[] action)
                                        {
                                            Service.Get<PopupService>().CloseTopestPopup(false);
                                            PlayButtonPressed();
                                            
                                        }, Text.Get("EVENT_END_BTN"), delegate(object[] action) {
                    ClearEventData();
                });
            }
		}
		else {
			// Tutorial step 0 goes to the puzzle scene; any other step goes to the quest scene.
			if(GameUtility.GetGamePlayer().tutorialStep == 0) {
				Service.Get<SceneService>().EnterPuzzleScene();
			} else {
				Service.Get<SceneService>().EnterQuestScene();
			}
			
		}
		
		// These run for every branch above, including while an event popup is still open.
		if (string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
		{
			BH6Service.requestPlayerKey();
		}
		
		GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
		GameUtility.GetGamePlayer().updateSocialData();
		AppstoreManager.loadTransactionHistory();
	}
	
	/// <summary>
	/// Clears the player's data and then enters the quest scene.
	/// </summary>
	void ClearEventData() {
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();

		gamePlayer.ClearData(); 

		Service.Get<SceneService>().EnterQuestScene();
	}
	
	/// <summary>
	/// Sends the stored event type and mission id, closes the resume popup and shows polling until
	/// ContinueEventResponse hides it.
	/// </summary>
	void ContinueEvent() {
		//get the latest data
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		
		// construct the parametre
		Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("event_type", gamePlayer.event_type);
		param.Add("event_mission_id", gamePlayer.event_mission_id);
		
		Service.Get<ServerService>().ContinueEvent(param, 0,  new GalnovoAction(ContinueEventResponse));
		Service.Get<PopupService>().CloseTopestPopup(false);
        Service.Get<PopupService>().ShowPolling(string.Empty);
	}
	
	void ContinueEventResponse(params object[] param) {
		Service.Get<PopupService>().HidePolling();
		// The first argument is expected to be the HttpResponse.
		HttpResponse httpresponse = param[0] as HttpResponse;
		if(httpresponse.IsSuccess()) {
			Service.Get<PopupService>().HidePolling();
			D.Log("Get Continue Start success");
			string json = httpresponse.GetDecodedResponse();
			D.Log("GetEventList Json is " + json);
			
			// Marks the quest as an event and builds a new battle from the start data and
			// location, then copies wave, turns, rewards, units and HP from the previous battle so
			// the resumed fight keeps its progress.
			MEventStartData data = JsonReader.Deserialize<MEventStartData>(json);
			QuestStatus.isEvent = true;
			QuestStatus.m_event_startdata = data;
            BattleData battle = GameUtility.GetGamePlayer().battleData;
            BattleData new_battle = GameUtility.GetGamePlayer().ContinueBattleForEvent(data, (uint)data.location_id);
            new_battle.curr_wave = battle.curr_wave;
			new_battle.turns_taken = battle.turns_taken;
            new_battle.coins_gained = battle.coins_gained;
            new_battle.materials_gained = battle.materials_gained;
            new_battle.unitcard_obtained = battle.unitcard_obtained;			
            new_battle.units_gained = battle.units_gained;
            new_battle.hp_wave_start = battle.hp_wave_start;
            new_battle.hp_max = battle.hp_max;
			
			D.Log("Checking heroes");
			
            Service.Get<SceneService>().EnterPuzzleScene();
		}
        else
        {
            // When the error handler returns true the buttons are shown; otherwise the player
            // picks retry or ending the event.
            if (GameUtility.HandleErrorMessage(httpresponse.Status))
            {
                this.showButtons();
            }
            else
            {
                PopupService popup = Service.Get<PopupService>();
                string btntext = Text.Get("EVENT_CONTINUE_FAIL_BTN");
                popup.ShowGeneralPopup(Text.Get("EVENT_CONTINUE_FAIL_TITLE"), Text.Get("EVENT_CONTINUE_FAIL_MSG"),
                                         Popup.ErrorType.OtherErrors, btntext, delegate(object[] action) {
                    ContinueEvent();
                }, Text.Get("EVENT_END_BTN"), delegate(object[] action) {
                    ClearEventData();
                });
            }
		}
	}
	
	public void LoginButtonPressed()
	{
		// The flag makes the flow after login go straight to PlayButtonPressed.
		_userInitiatedSignIn = true;
        CallFBInit();
	}

	public void MoreCyteraButtonPressed()
	{
		if (EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable();
		    return;
		}
		
		CyteraBridge.moreCyteraButtonPressed();
	}
	
	public void ResetButtonPressed()
	{
	}
	
	public void AgeOKButtonPressed()
	{
		// An empty or non-numeric field does nothing and the age input stays open.
		string age =  ageInput.GetComponent<UIInput>().text;
		int ageNumber;
		// For example, 15 stores 15, reruns checkPlayerLogin (which shows login and clears the age
		// prompt flag), then shows the buttons; 8 stores 8 and leaves login hidden.
		if(!string.IsNullOrEmpty(age) && int.TryParse(age, out ageNumber))
		{
			PlayerPrefs.SetInt("PLAYER_AGE",ageNumber);
			PlayerPrefs.Save();
			ageInput.SetActive(false);
			checkPlayerLogin();
			showButtons();
			AnalyticsManager.trackAge(ageNumber);
			AnalyticsManager.trackFirstTimeUserQuestExperience(3, "age_entered");
		}
	}
	
	/// <summary>
	/// Reads the options-screen age field found by path; any integer int.TryParse accepts is
	/// stored, and other text leaves the stored age unchanged.
	/// </summary>
	public void UpdateAge()
	{
		int age;
		if (!int.TryParse(GameObject.Find("Option - Age/UIInput").GetComponent<UIInput>().text, out age))
			return;
		PlayerPrefs.SetInt("PLAYER_AGE",age);
		PlayerPrefs.Save();
	}
	
	
    #region Facebook interactions

    /// <summary>
    /// Shows the network popup when offline. The first call runs FB.Init with the login or logout
    /// completion handler; later calls run that handler directly.
    /// </summary>
    private void CallFBInit(bool login = true)
	{
		if (EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable();
		    return;
		}
		if (!isInit) {
            if (login) {
                FB.Init(OnInitCompleteLogin, OnHideUnity, null);
			} else {
                FB.Init(OnInitCompleteLogout, OnHideUnity, null);
			}
		} else {
			if (login) {
                OnInitCompleteLogin();
            } else {
                OnInitCompleteLogout();
            }
		}
	}

	private void OnInitCompleteLogin()
	{
        isInit = true;
		// An existing session goes straight to LoginCallback with a null result, which counts as
		// success while FB.IsLoggedIn holds.
		if (FB.IsLoggedIn) {
			LoginCallback(null);
		} else {
            CallFBLogin();
        }
	}
	
	private void OnInitCompleteLogout()
	{
        isInit = true;
		CallFBLogout();
	}

	private void OnHideUnity(bool isGameShown)
	{
		D.Log("Is game showing? " + isGameShown);
	}
	
	private void CallFBLogin()
	{
		// Requests the user_friends and publish_actions permissions.
		FB.Login("user_friends,publish_actions", LoginCallback);
	}
	
	/// <summary>
	/// Three outcomes: an error result, no session (cancelled), or success. Success hides the
	/// buttons and requests basic profile and friends data.
	/// </summary>
	void LoginCallback(FBResult result) {
		if (result != null && result.Error != null) 
		{
			lastResponse = "Error Response:\n" + result.Error;
			FB.Init(null, null, null);
		}
		else if (!FB.IsLoggedIn) 
		{
			lastResponse = "Login cancelled by Player";
			FB.Init(null, null, null);
		}
		else
		{
			lastResponse = "Login was successful!";
			hideButtons();
			FacebookHelper.GetBasicFBData(BasicFacebookData);
			FacebookHelper.GetFBFriendsData(GetFacebookFriendsData);
		}
		D.Log(lastResponse);
	}
	
	public void CallFBLogout()
    {
		// The local FB marker and cached friends are cleared before the SDK logout.
		ClearSocialDetails();
        FacebookHelper.clearFriendsData();
        FB.Logout();
    }	
	
    private void BasicFacebookData(FBResult result) {
        if (result.Error != null)
        {
            lastResponse = "Error Response:\n" + result.Error;
            D.Log(lastResponse);
            return;
        }
		
        Dictionary<string, object> json = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
		
		// The profile's first_name and id are mapped to the game account as a Facebook social
		// link.
		GameLoader.Instance.MapSocial((string)json["first_name"], (string)json["id"], TYPE_SOCIAL.FACEBOOK);
	}
	
	private void GetFacebookFriendsData(FBResult result) {
        if (result.Error != null)
        {
            lastResponse = "Error Response:\n" + result.Error;
            D.Log(lastResponse);
            return;
        }
		
        Dictionary<string, object> json = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
		// Friends are read from the data array; a missing array ends the method with nothing
		// stored.
		List<object> friendsList = (json != null && json.ContainsKey("data")) ? json["data"] as List<object> : null;
		if (friendsList == null) return;
		
		foreach(Dictionary<string, object> friend in friendsList) {
			// Friends without an id are skipped; each one found gets its picture URL from
			// picture.data.url.
			string friendid =  friend.ContainsKey("id") ? (string)friend["id"].ToString() : null;
			
			if(friendid!=null) {
				string friendFirstName = (string)friend["first_name"].ToString();
				FacebookFriend friendObj = new FacebookFriend(friendid,friendFirstName);
				
				
				Dictionary<string,object> picture = friend["picture"] as Dictionary<string, object>;
				Dictionary<string,object> pictureResult = picture["data"] as Dictionary<string, object>;
				friendObj.pictureURL = (string)pictureResult["url"].ToString();

				Dictionary<string,object> scores =  friend.ContainsKey("scores") ? friend["scores"] as Dictionary<string, object> : null;
				if(scores != null) {
					List<object> applicationScores = scores["data"] as List<object>;
					// The score comes from the first entry whose application id equals this app's
					// FB.AppId.
					foreach(Dictionary<string,object> score in applicationScores) {
						string app_id = ((score["application"] as Dictionary<string,object>)["id"]).ToString();
						if(app_id.Equals(FB.AppId)) {
							friendObj.score = System.Convert.ToInt32(score["score"]);
							break;
						}
					}
				}
				
				// Stored by friend id, so a repeated id overwrites the earlier entry.
				FacebookHelper.fbFriends[friendid] = friendObj;
			}
		}
	}
    #endregion
	
	/// <summary>
	/// Each finished file records its version tag under its file name; the resource service is
	/// fetched here if not yet cached.
	/// </summary>
	public void SingleDownloadSuccess(Downloader downloader, WWW www, string path) {
		D.Log("SingleDownloadSuccess" + www.url + " " + downloader.GetTag() + " " + path);
		if(m_resource_service==null) {
			m_resource_service = Service.Get<ResourceService>();
		}
		m_resource_service.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
	}
	
	public void SingleDownloadFailed(Downloader Downloader, WWW www) {
		D.Log("SingleDownloadFailed" + www.url);
	}
	
	/// <summary>
	/// Counts batches with failures for this instance and is never reset here.
	/// </summary>
	int retry_count = 0;
	
	public void AllDownloadComplete(int failCount) {
		// With 3 auto retries, the first three failing batches resume automatically and the fourth
		// shows a popup whose button resumes manually. A clean batch hides the splash, clears
		// isDownloading and reruns StartGame.
		if(failCount > 0) {
			retry_count++;
			if(retry_count <= MAX_AUTO_RETRIES) {
                D.Log("------------------- AUTO RETRY");
				m_downloader.resumeFailedRequest(true);
			} else {
                PopupService popup = Service.Get<PopupService>();
                string btntext = Text.Get("DLC_ERROR_BTN");
                popup.ShowGeneralPopup(Text.Get("DLC_ERROR_TITLE"), Text.Get("DLC_ERROR_MESSAGE"),
                                         Popup.ErrorType.OtherErrors, btntext, delegate(object[] action)
                                        {
                                            m_downloader.resumeFailedRequest(true);
                                            Service.Get<PopupService>().CloseTopestPopup(false);
                                        });
            }
			
		}
		else {
			PopupService popup = Service.Get<PopupService>();
			popup.HideSplashPolling();
			isDownloading = false;
			StartGame();
		}

    }
    /// <summary>
    /// Highest completed count seen so far, so the bar never moves back: reports of 5 then 3 keep
    /// showing 5.
    /// </summary>
    int tempDisplayComplete = 0;
    public void DownloadProgress(int completedCount, int failedCount, int totalCount) {
		if(completedCount > tempDisplayComplete) {
			tempDisplayComplete = completedCount;
		}
		
		if(m_splash_polling!=null) {
			D.Log(completedCount + " " + totalCount);
			// For example, 5 done of 20 sets the bar to 0.25 and the text to 5/20.
			m_splash_polling.ForceProgress((float)tempDisplayComplete / (float)totalCount);
			m_splash_polling.SetProgressText(tempDisplayComplete + "/" + totalCount);
		}
	}
}
