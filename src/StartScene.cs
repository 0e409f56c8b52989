/*
 * Runs the start screen from launch until the player enters a game scene. Awake sets up logging,
 * the splash and the localized logo, hides every button, starts the Facebook SDK with
 * checkPlayerLogin as its callback, and registers this object with GameLoader before starting a
 * device migration, a social migration or a normal load. GameLoader reports back through
 * CurrentProgress and LoadingFailed. Fetched_User_Data leads to StartGame, which can refresh
 * localization, download missing content through the IMultiDownloader callbacks below, or move on
 * to the age prompt, the buttons or PlayButtonPressed. The flags _showFBLogin, _showAgeSelector
 * and _userInitiatedSignIn are set by the login code and read by showButtons and StartGame.
 * PlayButtonPressed and ResumeGame choose the next scene from the player's event id, saved battle
 * data and tutorial step.
 */
using UnityEngine;
using EvbeDor;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using UnityExtensions;
using JsonFx.Json;

/// <summary>
/// シーン “スタート”
/// </summary>
public class StartScene : MonoBehaviour, IGameLoader, IMultiDownloader
{
	/// <summary>
	/// Prefix of the splash logo texture name. Awake appends the current language code to it and
	/// falls back to the prefix plus "EN".
	/// </summary>
	private readonly string SPLASH_LOGO = "Bot_Fight_Logo_";
	
	/// <summary>
	/// Scene objects assigned in the Inspector. Awake activates startPanel and hides the other
	/// four; they only reappear through ShowInput, showButtons or the age flow.
	/// </summary>
	public GameObject playButton;
	public GameObject loginButton;
	public GameObject moreCyteraButton;
	public GameObject ageInput;
	public GameObject startPanel;

	/// <summary>
	/// The show fb login.
	/// </summary>
	private bool _showFBLogin;
	/// <summary>
	/// Set by checkPlayerLogin when no age has been stored. ShowInput then shows the age field
	/// instead of the buttons.
	/// </summary>
	private bool _showAgeSelector;
	/// <summary>
	/// True after the player taps login, and also after CallFBLogout. StartGame then goes straight
	/// to PlayButtonPressed instead of ShowInput. OnApplicationPause uses it to notice that the app
	/// left the foreground during the login screen.
	/// </summary>
	private bool _userInitiatedSignIn;
	/// <summary>
	/// Read once in Awake from MigrationService. When set, Awake runs that migration instead of
	/// LoadGame.
	/// </summary>
	private bool _migratingDeviceData;
	private bool _migratingSocialData;

	/// <summary>
	/// Outcome text of the last Facebook call. It is only written to the log.
	/// </summary>
	private string lastResponse = string.Empty;
	/// <summary>
	/// Set when the app goes to the background during a user-started sign-in. When the app comes
	/// back without a login, the login counts as cancelled.
	/// </summary>
	private bool _leavingApp;

	public UILabel _PlayLabel;
	public UILabel _LoginLabel;
	public UILabel _EnterAgePromptLabel;
	public UILabel _EnterAgeLabel;
	public UILabel _OKLabel;

	public UITexture _SplashBG;
	public UITexture _SplashLogo;

	// Splash Screen
	private SplashPolling m_splash_polling;
	/// <summary>
	/// Filled by CheckAndDownloadDLC and read by SingleDownloadSuccess when it saves asset
	/// versions.
	/// </summary>
	private ResourceService m_resource_service;
	/// <summary>
	/// Set when the player cancels a download. Every later StartGame on this object then skips the
	/// missing-content check.
	/// </summary>
	public bool forceStopDLC;
	/// <summary>
	/// The show splash
	/// </summary>
	private static bool showSplash = true;
	
	/// <summary>
	/// The back-button event is reached through its type, so OnDisable must remove the same
	/// handler. Otherwise a disabled or destroyed start screen would still get back presses.
	/// </summary>
	void OnEnable()
	{
		// register to android back button event
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
		GeneralExtensions.SetButtonEnable(playButton, true);
	}
	
	void OnDisable()
	{
		// un-register to android back button event
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
		GeneralExtensions.SetButtonEnable(playButton, false);
	}
	
	void OnApplicationPause(bool paused)
	{
		if (paused) // Gone to background!
		{
			if (this._userInitiatedSignIn) // If we're in the FB login screen!
				this._leavingApp = true;
		}
		else // Focus is back!(Back from background)
		{
			// Only true when the player went to the background from the login screen and came back
			// not logged in. The SDK is re-initialized with no callback, so checkPlayerLogin does
			// not run again.
			if (this._leavingApp && !FB.IsLoggedIn)
			{
				this.lastResponse = "Application Focus Gone. Login cancelled.";
				FB.Init(null, null, null);
			}
		}
	}

	void Awake()
	{
		// Logging is wired first so that D.Log calls made by the later steps of Awake already
		// reach LogService.
		LogService m_log = MonoSingleton<LogService>.instance;
		if (m_log != null)
		{
			m_log.logSavePath = LocalPath.LogPath + "logs.txt";
			m_log.enableLogging = true;
			D.Log = (message, debug) => m_log.Log(message);
			D.Warn = (message, debug) => m_log.LogWarning(message);
			D.Error = (message, debug) => m_log.LogError(message);
			D.Exception = m_log.LogException;
			m_log.strippingLevel = LogType.Warning;
			m_log.printToConsole = false;
		}
		
		// Caps rendering at 30 frames per second for the whole app.
		Application.targetFrameRate = 30;

		{
			BH6Service.Init ();
			InitGameService();
		}

		// Both migration flags are read before any loading, because they choose the branch at the
		// end of Awake.
		_migratingSocialData = Service.Get<MigrationService>().SocialMigrationRestartedGame;
		_migratingDeviceData = Service.Get<MigrationService>().DeviceMigrationRestartedGame;
		{
			CyteraBridge.comScoreStart();

			MoPubHelper.ReportApplicationOpen("YOUR_APP_ID");
		}

		{	// Show Splash
			PopupService popup = Service.Get<PopupService>();
			popup.ShowSplashPolling();
			// The splash component is kept so that InitDownload and DownloadProgress can drive its
			// text and progress bar.
			m_splash_polling = popup.SplashPolling.GetComponent<SplashPolling>();
			//Add galnovo splash popup
			if (showSplash)
			{
				GameObject splashGo = Instantiate( Service.Get<AssetService>().LoadFromResource("Popup", "galnovoSplashPopup") ) as GameObject;
				splashGo.SetActive(true);
				// showSplash is static, so the branded splash popup appears only once per app run,
				// even when this scene loads again.
				showSplash = false;
			}
		}

		{	// logo
			// Tries a texture named with the current language code first, then the "EN" one. If
			// neither loads, the logo keeps the texture it already had. MakePixelPerfect sizes it
			// to the texture and the next line shrinks it to 75%.
			Texture logo_tex = Resources.Load<Texture> ("Textures/Splash/" + SPLASH_LOGO + Text.LanguageISOFormat );
			if (logo_tex==null)
				logo_tex = Resources.Load<Texture> ("Textures/Splash/" + SPLASH_LOGO + "EN" );
			if (logo_tex!=null && _SplashLogo!=null)
			{
				_SplashLogo.mainTexture = logo_tex;
				_SplashLogo.MakePixelPerfect();
				_SplashLogo.transform.localScale = new Vector3( _SplashLogo.transform.localScale.x * 0.75f, _SplashLogo.transform.localScale.y * 0.75f, _SplashLogo.transform.localScale.z );
			}
		}

		//resize
		if (_SplashBG!=null)
		{
			Vector3 scale = _SplashBG.transform.localScale;
			
			scale.x = EvbeDor.EvbeDorUtilities.RootScreenWidth();
			scale.y = EvbeDor.EvbeDorUtilities.RootScreenHeight();
			_SplashBG.transform.localScale = scale;
		}
		// Only Simplified Chinese gets a fixed play-label scale of 50 by 50.
		if(Text.GetCurrentLanguage() == TextLanguage.SIMPLIFIEDCHINESE)
		{
			_PlayLabel.transform.localScale = new Vector3(50,50,1);
		}
		
		_PlayLabel.SetLocalizedText("BUTTON_PLAY");
		_LoginLabel.SetLocalizedText("BUTTON_LOGIN");
		_EnterAgePromptLabel.text = Text.Get("LABEL_ENTER_AGE_PROMPT");
		_EnterAgeLabel.SetLocalizedText("TEXT_BOX_AGE");
		_OKLabel.SetLocalizedText("BUTTON_OK");
		
		startPanel.SetActive(true);
		playButton.SetActive(false);
		loginButton.SetActive(false);
		moreCyteraButton.SetActive(false);
		ageInput.SetActive(false);
		
		// This callback, not Awake, sets the login-button and age-selector flags from the stored
		// age and the login state.
		FB.Init(checkPlayerLogin, null, null);
		
		// Must come before MigrateDevice, MigrateSocial or LoadGame, because it registers this
		// object as the IGameLoader whose methods below receive the loading results.
		GameLoader.Instance.Configure(this);
		Service.Get<GameStateManager>().m_GB_DEFAULT.publisher_id = "CYTERA";
		Service.Get<GameStateManager>().m_GB_DEFAULT.language = (byte)Text.GetCurrentLanguageForServer();

		if (_migratingDeviceData) 
		{
			hideButtons();
			GameLoader.Instance.MigrateDevice();
		} 
		else if(_migratingSocialData)
		{
			hideButtons();
			GameLoader.Instance.MigrateSocial();
		}
		else
		LoadGame();

		Service.Get<PluginBindingService>();
	}
	
	void Start()
	{
		// Title music starts only if it is not already playing, so coming back to this scene does
		// not restart the track.
		AnalyticsManager.trackViewCount("START_PAGE");
		if ( !Service.Get<SoundService>().isMusicPlaying( "BGM_TITLE" ) )
		{
			Service.Get<SoundService>().Play( "BGM_TITLE", SoundOpt.eSND_OPT_LOOP );
		}
	}
	
	/// <summary>
	/// method called when android back button is pressed
	/// </summary>
	private void OnAndroidBackButton()
	{
		// Back presses are ignored while any popup is open. Otherwise an exit confirmation
		// appears: OK quits the application and Cancel closes only that popup.
		PopupService popupService = Service.Get<PopupService>();
		if (popupService == null)
		{
			return;
		}
		
		// return if there was a popup
		if (Service.Get<PopupService>().HasPopup())
		{
			return;
		}
		
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("APP_EXIT_TITLE"), 
			Text.Get("APP_EXIT_MESSAGE"),
			ErrorType.OtherErrors, 
			Text.Get("BUTTON_OK"),
			delegate(object[] action)
			{
				Application.Quit();
			}, 
			Text.Get("BUTTON_CANCEL"),
			delegate(object[] action)
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			},
			false);		
	}
	
	private void InitGameService()
	{
		GooglePlayGames.PlayGamesPlatform.Activate();
	}
	
	private void InitializeGame()
	{
		GameLoader.Instance.LoadGame();
	}

	private void LoadGame()
	{
		// The coroutine yields once before GameLoader.LoadGame, so the load begins on a later
		// frame than Awake.
		this.StartTask(CheckAndDownloadPrerequiredAssetsCoroutine());
	}

	private IEnumerator CheckAndDownloadPrerequiredAssetsCoroutine()
	{
		yield return null;
		InitializeGame ();
	}

	private void checkPlayerLogin()
	{
		// Missing age reads as -1. Not logged in: -1 shows the age selector and no login button,
		// 10 shows neither, and 20 shows the login button. Logged in: any age below 13, including
		// -1, logs out. An age of 13 or more logs in again silently, leaving _userInitiatedSignIn
		// false so StartGame shows the buttons instead of playing.
		int age = PlayerPrefs.GetInt("PLAYER_AGE", -1);
		_showAgeSelector = false;

		if (FB.IsLoggedIn == false)   // first time - must login to get user ID and get FB user
		{
			if (age < 13) // don't show FB login unless player is confirmed old enough
			{
				_showFBLogin = false;
				if (age < 0)
				{
					_showAgeSelector = true;
				}
			}
			else
			{
				_showFBLogin = true;
			}
		}
		else
		{
			_showFBLogin = false;
			
			if (age < 13) // FB login found but age is found to be less than 13 or is not set, so Log Off FB
			{
				CallFBLogout();
			}
			else
			{
				_userInitiatedSignIn = false;
				CallFBLogin();
			}
		}
	}

	/// <summary>
	/// Hides the splash and shows the play and more buttons, then sets up the ad banners and the
	/// pre-game interstitial using the last played and latest completed levels, the age and the
	/// paid flag. The login button follows _showFBLogin.
	/// </summary>
	public void showButtons()
	{
		Service.Get<PopupService>().HideSplashPolling();
		playButton.SetActive(true);		
		moreCyteraButton.SetActive(true);
		CyteraBridge.setMoPubKeywords(Service.Get<QuestService>().GetLastPlayedLevel().NodeId, Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt( "PLAYER_AGE" ), GameUtility.GetGamePlayer().paidUser);
		CyteraBridge.showMoPubBanner();
		CyteraBridge.showMoPubTileBanner();
		CyteraBridge.loadPreGameInterstitial();
		loginButton.SetActive(_showFBLogin);

		// GetInt without a default gives 0 when no age is stored, so native game services start
		// only for an entered age of 13 or more, and only when LastScene is empty.
		int age = PlayerPrefs.GetInt("PLAYER_AGE");
		if (age >= 13 &&
				Service.Get<SceneService>().LastScene == string.Empty) 
		{
			NativeGameServicesManager.Instance.Initialize();
		}
	}
	
	private void hideButtons()
	{
		// Null-checked because the migration, login, download and popup paths call this as well as
		// the loading path.
		if(playButton != null)
		{
			playButton.SetActive(false);
		}
		
		if(loginButton != null)
		{
			loginButton.SetActive(false);
		}
	}	
	
	public void CurrentProgress(GameLoadingStatus status)
	{
		if (status == GameLoadingStatus.Initializing )
		{
			// A failed hash check during Initializing offers only OK. HandleLoginBodyOK then
			// discards the local save and creates a fresh player.
			if (!GameUtility.GetGamePlayer().hashValid())
			{
				PopupService ps = Service.Get<PopupService>();
				ps.ShowGeneralPopup(Text.Get("POPUP_GENERAL_FAILURE_TITLE"),
				                    Text.Get("ERRORMSG_LOGINBODY_01"),
				                    ErrorType.OtherErrors,
				                    Text.Get("BUTTON_OK"),
				                    HandleLoginBodyOK,
				                    string.Empty, null,
				                    true);
			}
		}
		
		else if (status == GameLoadingStatus.Login )
		{
			// The result of the hash check at the Login stage is not used.
			GameUtility.GetGamePlayer().hashValid();
		}
		else if (status == GameLoadingStatus.Connect)
		{
			
		}
		else if (status == GameLoadingStatus.Fetched_User_Data)
		{
			// User data has arrived, which is the usual way into StartGame. The other way is a
			// completed download.
			EvbeDor.Analytics.AnalyticsFileManager.GetS3AuthenticationDetails(false);
			AnalyticsManager.trackLogin();
			StartGame();
		}
		
		else if (status == GameLoadingStatus.Migration_Data_Corrupted)
		{
			// Migraion has failed.
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_GENERAL_FAILURE_TITLE"),
				Text.Get("MIGRATION_DATA_CORRUPTED_MESSAGE"),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK"),
				(a)=>
				{
					// Deletes the whole local game-state folder recursively, then replaces the
					// GamePlayer with one from a new handler. This is the same reset that
					// HandleLoginBodyOK performs.
					if (Directory.Exists(LocalPath.GameStatePath)) Directory.Delete(LocalPath.GameStatePath, true);
					Service.Get<GameStateManager>().GamePlayer = GetGamePlayerHandler().GetPlayer();				
				}, string.Empty, null,
				true);
		}
		else if(status == GameLoadingStatus.Gamestate_Not_Loaded)
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_GENERAL_FAILURE_TITLE"),
				Text.Get("MIGRATION_DATA_CORRUPTED_MESSAGE"),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK"),
				(a)=>
				{
						// A game state that failed to load is restored from the server copy
						// instead of being reset.
						GameUtility.GetGameStateManager().RestoreGameStateFromS3();
				}, string.Empty, null,
			true);
		}
	}
	
	private void HandleLoginBodyOK(object[] action)
	{
		if (Directory.Exists(LocalPath.GameStatePath))
			Directory.Delete(LocalPath.GameStatePath, true);
		Service.Get<GameStateManager>().GamePlayer = GetGamePlayerHandler().GetPlayer();
	}
	
	/// <summary>
	/// Returns true only when a downloader was created, no download is running and at least one
	/// resource is missing. The caller must then stop and wait for the download callbacks. With
	/// nothing missing it returns false and StartGame carries on. The downloader uses up to 15
	/// parallel requests.
	/// </summary>
	private bool CheckAndDownloadDLC()
	{
		m_resource_service = Service.Get<ResourceService>();
		List<MBaseObject> items = m_resource_service.GetFullPackage();
		List<Dictionary<string, object>> missing = m_resource_service.GetMissingResources(items);
		m_downloader = m_resource_service.GetDownloaderForResources(missing, this);
		if(m_downloader!=null && !isDownloading)
		{
			m_downloader.SetParallelTask(15, this);
			if(missing.Count>0)
			{
				PreDownload();
				return true;
			}
		}
		return false;
	}
	
	private void PreDownload()
	{
		// Single-button notice. Nothing is fetched until the player taps the button, which calls
		// InitDownload.
		Service.Get<PopupService>().ShowGeneralPopup(
			Text.Get("DLC_PRE_TITLE"),
			Text.Get("DLC_PRE_MESSAGE"),
			ErrorType.OtherErrors,
			Text.Get("DLC_BUTTON"),
			delegate(object[] action)
			{
				InitDownload();
			}, string.Empty, null,
			true );
	}
	
	private void InitDownload()
	{
		// isDownloading is set before anything else, so a StartGame reached meanwhile returns
		// early instead of starting a second check.
		isDownloading = true;
		m_downloader.StartDownloading(true);
		hideButtons();
		PopupService ps = Service.Get<PopupService>();
		ps.ShowSplashPolling();
		m_splash_polling = ps.SplashPolling.GetComponent<SplashPolling>();
		if(m_splash_polling != null)
		{
			m_splash_polling.SetText(Text.Get("SPLASH_DOWNLOAD"));
			m_splash_polling.SetProgressBarOpacity(1.0f);
			m_splash_polling.SetProgress(0.0f);
			m_splash_polling.cancelButton.SetActive(true);
			m_splash_polling.cancelButton.SetLocalizedText("USS_BUTTON_NEGATIVE");
			// Cancel stops the download and starts play without the missing content
			// (cancelDownloadAndStartGame).
			m_splash_polling.canceldownloaddelegate += cancelDownloadAndStartGame;
		}
	}
	
	private void cancelDownloadAndStartGame()
	{
		PopupService ps = Service.Get<PopupService>();
		ps.HideSplashPolling();
		isDownloading = false;
		// Marking the saved battle finished keeps PlayButtonPressed from offering to resume a
		// quest battle that may need the content that was not downloaded. forceStopDLC stops later
		// StartGame calls from checking again.
		m_downloader.Invalidate();
		if(GameUtility.GetGamePlayer() !=null && GameUtility.GetGamePlayer().battleData !=null)
			GameUtility.GetGamePlayer().battleData.finished = true;
		PlayButtonPressed();
		forceStopDLC = true;
	}
	
	private void ShowInput()
	{
		// Other popups are closed first unless the forced-update prompt is on screen, so that
		// prompt stays in front of the age field.
		if(_showAgeSelector)
		{
			if (! BH6Service.IsForceUpdateShown())
				Service.Get<PopupService>().CloseAllPopups();

			Service.Get<PopupService>().ShowIAPDisclaimerPopup();
			Service.Get<PopupService>().HideSplashPolling();
			
			ageInput.SetActive(true);
		}
		else
		{
			showButtons();
		}
	}
	
	public void LoadingFailed(GameLoadingStatus lastStatus, StatusCode error_code)
	{	
		// After reporting the error the screen still moves on to the age field or the buttons, so
		// it never stays on the splash.
		D.Log("Loading Failed Error code = "+ error_code);
		GameUtility.HandleErrorMessage(error_code);
		ShowInput();
	}
	
	public IGameState GetGamePlayerHandler()
	{
		// Each call builds a new handler. The reset paths use it to get a fresh player.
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
	
	public Type GetGameMetaManager()
	{
		return typeof(GameMetaManager);
	}

	public void StartGame()
	{
		// After a migration, the quest and player services are re-initialized, cached friends are
		// dropped, and the publisher and language defaults set in Awake are written again.
		if ( Service.Get<MigrationService>().mMigrationType != MigrationService.MigrationType.eNONE_MIGRATION )
		{
			Service.Get<QuestService>().ReInit();
			Service.Get<PlayerService>().ReInit();
			GameUtility.GetGamePlayer().socialData.flushFriends();
			Service.Get<GameStateManager>().m_GB_DEFAULT.publisher_id = "CYTERA";
			Service.Get<GameStateManager>().m_GB_DEFAULT.language = (byte)Text.GetCurrentLanguageForServer();
		}

		if (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			// Localization is refreshed only when the network is up and config data exists. Its
			// coroutine runs alongside the checks below.
			if (EvbeDor.EvbeDorUtilities.getConfigData() != null)
			{
				TextDownloader dl = new TextDownloader();
				this.StartTask(dl.CheckAndDownloadLocalization(EvbeDor.EvbeDorUtilities.getConfigData().dlc_base_url,
															   EvbeDor.EvbeDorUtilities.getConfigData().localization_file_name));
			}
		}

		// A download is in progress. AllDownloadComplete clears the flag and calls StartGame again
		// once every file has arrived.
		if (isDownloading)
			return;
		
		if( !forceStopDLC)
		{
			// Missing content is checked only while online, and only after the gacha tutorial is
			// complete or when the player came here from another scene (LastScene set). A started
			// download returns early, and the starter pack begins only when nothing is missing.
			if(EvbeDor.Service.Get<TutorialService>().HasCompleteGachaTutorial() && (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable()))
			{
				//download if any unit prefab is missing
				if(CheckAndDownloadDLC())
				{
					return;
				}			
				Service.Get<ShopPromotionService>().StartPostDLCStarterPack();
			}
			else if(!string.IsNullOrEmpty(Service.Get<SceneService>().LastScene) && (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable()))
			{
				//download if any unit prefab is missing				
				if(CheckAndDownloadDLC())
				{
					return;
				}
				Service.Get<ShopPromotionService>().StartPostDLCStarterPack();
			}
		}
		
		// A player who tapped login goes straight into the game once the data arrives. Everyone
		// else gets the age field or the buttons.
		if(!_userInitiatedSignIn)
			ShowInput();
		else
			PlayButtonPressed();
	}


	public void SaveSocialDetails()
	{
		AnalyticsManager.trackFacebookLogin( FB.UserId );
	}

	public void ShowPopup(StatusCode code)
	{
		// Only these two codes open a migration popup. Any other code is ignored.
		switch (code)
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

	public void PlayButtonPressed(GameObject button = null)
	{
		//disable play button to prevent from twice pressing
		if (button != null)
		{
			button.SetActive(false);
			button.SetButtonEnable(false, "btn_big_green");
		}
		
		AnalyticsManager.trackPlayPressed();
		if(GameUtility.GetGamePlayer() != null)
			AnalyticsManager.trackPlayerLevel(GameUtility.GetGamePlayer().level, GameUtility.GetGamePlayer().level, 0);
		if (!Service.Get<TutorialService>().TutorialComplete)
			AnalyticsManager.trackFirstTimeUserQuestExperience(4, "press_play"); 
		
		CyteraBridge.loadPreGameInterstitial( ); 
		CyteraBridge.dismissMoPubBanners();
		
		// Order of checks: an event in progress, then tutorial step 0 (puzzle scene), then a quest
		// battle that can be resumed, otherwise the quest scene. The player-key, purchase,
		// state-upload, social and talent calls at the end run whichever branch was taken.
		if(GameUtility.GetGamePlayer().event_mission_id > 0)
		{
			if (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
			{
				Service.Get<PopupService>().ShowGeneralPopup( Text.Get("EVENT_RESUME"),
				                                             Text.Get("EVENT_RESUME_QNS"),
				                                             ErrorType.OtherErrors,
				                                             Text.Get("EVENT_CONTINUE_BTN"),
				                                             delegate(object[] onclick)
				{
					ContinueEvent();
				},
				Text.Get("EVENT_END_BTN"),
				delegate(object[] onclick)
				{
					ClearEventData();
				},
				false );
			}
			else
			{
				Service.Get<PopupService>().ShowGeneralPopup( Text.Get("EVENT_RESUME"),
				                                             Text.Get("EVENT_CONTINUE_INTERNET_PROMPT"),
				                                             ErrorType.OtherErrors,
				                                             Text.Get("EVENT_RETRY_BTN"),
				                                             delegate(object[] onclick)
				{
					// Retry while offline closes the popup and runs this whole method again, which
					// shows the same popup if the network is still down.
					Service.Get<PopupService>().CloseTopestPopup(false);
					PlayButtonPressed();
				},
				Text.Get("EVENT_END_BTN"),
				delegate(object[] onclick)
				{
					ClearEventData();
					
				},
				false );
			}
		}
		else if(GameUtility.GetGamePlayer().tutorialStep ==0)
		{
			Service.Get<SceneService>().EnterPuzzleScene();
		}
		//for resume Quest battle
		else if(GameUtility.GetGamePlayer()!=null && GameUtility.GetGamePlayer().battleData!= null && !GameUtility.GetGamePlayer().battleData.finished && GameUtility.GetGamePlayer().tutorialStep > 6 &&  !(GameUtility.GetGamePlayer().battleData.isTutorial() )
			&& GameUtility.GetGamePlayer().battleData.boardStateAtStartofWave != null && GameUtility.GetGamePlayer().battleData.boardStateAtStartofWave.Count>0) //If boardstate count is 0 or battledata is not set, we cannot resume the quest because there is not data to setup the board.
		{	
			GameUtility.GetGamePlayer().battleData.resumingQuestBattle = true;
			Service.Get<PopupService>().ShowGeneralPopup( Text.Get("BATTLE_RESUME"),
			                                             Text.Get("BATTLE_RESUME_MESSAGE"),
			                                             ErrorType.OtherErrors,
			                                             Text.Get("EVENT_CONTINUE_BTN"),
			                                             delegate(object[] onclick)
				                                             {
				GameUtility.GetGamePlayer().battleData.resumingQuestBattle = true;
				Service.Get<SceneService>().EnterPuzzleScene();
			},
			Text.Get("EVENT_END_BTN"),
			delegate(object[] onclick)
				                                             {
				// Ending the battle marks it finished and clears both resume flags, so it is not
				// offered again. ClearEventData then clears the player's data and opens the quest
				// scene.
				GameUtility.GetGamePlayer().battleData.finished = true;
				ClearEventData();
				GameUtility.GetGamePlayer().battleData.resumingBattle = false;
				GameUtility.GetGamePlayer().battleData.resumingQuestBattle = false;
			}, 
			false );
		}
		else if(GameUtility.GetGamePlayer()!=null)
		{
			// The quest scene is skipped while resumingQuestBattle is still set from an earlier
			// resume choice.
			if(GameUtility.GetGamePlayer().battleData == null || !GameUtility.GetGamePlayer().battleData.resumingQuestBattle)
			Service.Get<SceneService>().EnterQuestScene();
		}
		
		if(string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey())){
			BH6Service.requestPlayerKey();
		}

		AppstoreManager.loadTransactionHistory();

		Service.Get<IAPService>().GetInAppPurchaseData(IAPDataRequestLocation.IAPDataRequestLocationStartScene);
		GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
		GameUtility.GetGamePlayer().updateSocialData();

		GameUtility.GetGamePlayer().RetrieveTalentLevel();
	}
	
	/// <summary>
	/// Resumes last state of game.
	/// </summary>
	public void ResumeGame()
	{
		
		AnalyticsManager.trackPlayPressed();
		if(GameUtility.GetGamePlayer() != null)
			AnalyticsManager.trackPlayerLevel(GameUtility.GetGamePlayer().level, GameUtility.GetGamePlayer().level, 0);
		if (!Service.Get<TutorialService>().TutorialComplete)
			AnalyticsManager.trackFirstTimeUserQuestExperience(4, "press_play"); 
		
		
		// Unlike PlayButtonPressed, any unfinished battle resumes at once with no question, and it
		// is checked before tutorial step 0. No ad, in-app purchase or talent calls are made. The
		// offline retry here calls PlayButtonPressed, not ResumeGame.
		if(GameUtility.GetGamePlayer().event_mission_id > 0)
		{
			if (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
			{
				Service.Get<PopupService>().ShowGeneralPopup( Text.Get("EVENT_RESUME"),
				                                             Text.Get("EVENT_RESUME_QNS"),
				                                             ErrorType.OtherErrors,
				                                             Text.Get("EVENT_CONTINUE_BTN"),
				                                             delegate(object[] onclick)
				{
					ContinueEvent();
				},
				Text.Get("EVENT_END_BTN"),
				delegate(object[] onclick)
				{
					ClearEventData();
				},
				false );
			}
			else
			{
				Service.Get<PopupService>().ShowGeneralPopup( Text.Get("EVENT_RESUME"),
				                                             Text.Get("EVENT_CONTINUE_INTERNET_PROMPT"),
				                                             ErrorType.OtherErrors,
				                                             Text.Get("EVENT_RETRY_BTN"),
				                                             delegate(object[] onclick)
				                                             {
					Service.Get<PopupService>().CloseTopestPopup(false);
					PlayButtonPressed();
				},
				Text.Get("EVENT_END_BTN"),
				delegate(object[] onclick)
				{
					ClearEventData();
					
				},
				false );
			}
		}
		else if(GameUtility.GetGamePlayer()!=null
		   && GameUtility.GetGamePlayer().battleData != null && !GameUtility.GetGamePlayer().battleData.finished)
		{
			GameUtility.GetGamePlayer().battleData.resumingBattle = true;
			Service.Get<SceneService>().EnterPuzzleScene();
		}
		else if(GameUtility.GetGamePlayer().tutorialStep ==0)
		{
			Service.Get<SceneService>().EnterPuzzleScene();
		}
		else
		{
			Service.Get<SceneService>().EnterQuestScene();
		}
		if(string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey())){
			BH6Service.requestPlayerKey();
		}

		AppstoreManager.loadTransactionHistory();
		
		GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
		GameUtility.GetGamePlayer().updateSocialData();
	}
	
	private void ClearEventData()
	{
		// Shared by every "end" choice. It clears the player's data and always lands in the quest
		// scene.
		GamePlayer myPlayer = GameUtility.GetGamePlayer();
		myPlayer.ClearData();
		Service.Get<SceneService>().EnterQuestScene();
	}
	
	private void ContinueEvent()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		
		// The server identifies the event to continue by its type and mission id. The polling
		// overlay stays up until ContinueEventResponse hides it.
		Dictionary<string,object> continueApiMap = new Dictionary<string, object>(); 
		continueApiMap.Add("event_type", player.event_type);
		continueApiMap.Add("event_mission_id", player.event_mission_id);

		Service.Get<ServerService>().ContinueEvent(continueApiMap, 0 , new GalnovoAction(ContinueEventResponse));
		
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowPolling(string.Empty);
	}
	
	private void ContinueEventResponse(params object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		
		// The callback expects an HttpResponse as the first argument.
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			Service.Get<PopupService>().HidePolling();
			D.Log("Get Continue Start success");
			string json =  response.GetDecodedResponse() ;
			D.Log("GetEventList Json is "+ json );
			MEventStartData startData  = JsonReader.Deserialize<MEventStartData>(json);
			QuestStatus.isEvent = true;
			QuestStatus.m_event_startdata = startData;
			
			BattleData savedData = GameUtility.GetGamePlayer().battleData;
			// The old battle data is taken before this call so its values are still at hand. The
			// battle rebuilt for the event location then gets back the old wave, turns, rewards,
			// HP, card energy and star progress, so the player picks up where they left off.
			BattleData storingData =  GameUtility.GetGamePlayer().ContinueBattleForEvent(startData, (uint)startData.location_id);
			//Reset to previous setup
			
			storingData.curr_wave = savedData.curr_wave;
			storingData.turns_taken = savedData.turns_taken;
			storingData.coins_gained = savedData.coins_gained;
			storingData.materials_gained = savedData.materials_gained;
			storingData.unitcard_obtained = savedData.unitcard_obtained;
			storingData.units_gained = savedData.units_gained;
			storingData.hp_wave_start = savedData.hp_wave_start;
			storingData.hp_max = savedData.hp_max;
			storingData.cardEnergy = savedData.cardEnergy;
			storingData.star_progress_1 = savedData.star_progress_1;
			storingData.star_progress_2 = savedData.star_progress_2;
			int index = 0;
				
			// Copies each saved card energy into the rebuilt battle by position.
			foreach(int cardEnergy in savedData.cardEnergy)
			{
				storingData.cardEnergy[index] = savedData.cardEnergy[index];
				++index;
			}
			
			D.Log("Checking heroes");
			
			Service.Get<SceneService>().EnterPuzzleScene();
		}
		else
		{
			// When the shared error handler deals with the status, the buttons are shown.
			// Otherwise the player can retry the continue call or end the event.
			if(GameUtility.HandleErrorMessage(response.Status))
			{
				showButtons();
				return;
			}
			
			Service.Get<PopupService>().ShowGeneralPopup( Text.Get("EVENT_CONTINUE_FAIL_TITLE"),
			                                             Text.Get("EVENT_CONTINUE_FAIL_MSG"),
			                                             ErrorType.OtherErrors,
			                                             Text.Get("EVENT_CONTINUE_FAIL_BTN"),
			                                             delegate(object[] onclick)
			                                             {
				ContinueEvent();
			},
			Text.Get("EVENT_END_BTN"),
			delegate(object[] onclick)
			{
				ClearEventData();
				
			},
			false );
		}
	}
	
	public void LoginButtonPressed()
	{
		// The flag is set before the login starts so that StartGame goes straight to play once the
		// login has loaded the player's data.
		_userInitiatedSignIn = true;
		CallFBLogin();
	}
	
	public void MoreCyteraButtonPressed()
	{
		// The offline case shows the shared network popup and stops before the external link.
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable(null);
			return;
		}
		CyteraBridge.moreCyteraButtonPressed();
		
	}

	public void ResetButtonPressed()
	{
	}
	
	public void AgeOKButtonPressed()
	{
		string ageString = ageInput.GetComponent<UIInput>().text;
		
		// if player doesn't input anything, DO NOTHING. The age input window should still be shown
		if(!string.IsNullOrEmpty(ageString))
		{
			// Text that is not a whole number is ignored like empty text, and the window stays shown.
			int playerAge;
			if (!int.TryParse(ageString, out playerAge))
				return;
			
			PlayerPrefs.SetInt("PLAYER_AGE", playerAge);
			PlayerPrefs.Save();
			
			ageInput.SetActive(false);
			// checkPlayerLogin runs again with the new age before showButtons reads _showFBLogin.
			// For example, entering 15 while logged out shows the login button, and entering 9
			// hides it.
			checkPlayerLogin();
			
			showButtons();

			AnalyticsManager.trackAge(playerAge);
			AnalyticsManager.trackFirstTimeUserQuestExperience(3, "age_entered"); 
		}
	}
	
	/// <summary>
	/// sets the entered text when input field text is changed
	/// </summary>
	public void UpdateAge()
	{
		// Finds the input by its scene path and saves the age whenever the text is a whole number.
		int playerAge;
		if (!int.TryParse(GameObject.Find("Option - Age/UIInput").GetComponent<UIInput>().text, out playerAge))
			return;
		
		PlayerPrefs.SetInt("PLAYER_AGE", playerAge);
		PlayerPrefs.Save();
		
	}

	private void CallFBLogin()
	{
		//no network connection!!! 
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
        { 
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }
		// Asks for friend-list and publish permissions. The result goes to LoginCallback.
		FB.Login("user_friends,publish_actions", LoginCallback);
	}
	
	private void LoginCallback(FBResult result)
	{
		// Three outcomes: on an error the SDK is re-initialized with no callback; if the player is
		// not logged in, the login counts as cancelled; on success the buttons are hidden and the
		// basic profile and friend list are requested.
		if (result != null && result.Error != null)
		{
			lastResponse = "Error Response:\n" + result.Error;
			FB.Init(null, null, null);
		}
		
		else if (!FB.IsLoggedIn)
		{
			lastResponse = "Login cancelled by Player";
		}
		else
		{
			lastResponse = "Login was successful!";
			hideButtons();
			
			FacebookHelper.GetBasicFBData(CallBackBasicFBData);
			FacebookHelper.GetFBFriendsData(CallBackGetFBFriendsData);
			
			AnalyticsManager.trackFacebookLogin( FB.UserId );
		}
		
		D.Log(lastResponse);
	}
	
	
	public void CallFBLogout()
	{
		// Cached friends are cleared before logging out. _userInitiatedSignIn becomes true, so the
		// next StartGame plays at once instead of showing the buttons.
		FacebookHelper.clearFriendsData();
		FB.Logout();
		_userInitiatedSignIn = true;
	}
	
	//CallBacks
	private void CallBackBasicFBData(FBResult result)
	{
		if (result.Error != null)
		{
			lastResponse = "Error Response:\n" + result.Error;
			return;
		}
		
		// The profile's first_name and id are passed to GameLoader.MapSocial as a Facebook
		// account.
		var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
		GameLoader.Instance.MapSocial((string)dict["first_name"], 
		                              (string)dict["id"],  
		                              TYPE_SOCIAL.FACEBOOK, 
		                              true);
	}
	
	private void CallBackGetFBFriendsData(FBResult result)
	{
		if (result.Error != null)
		{
			lastResponse = "Error Response:\n" + result.Error;
			return;
		}
		
		// Each entry under "data" needs first_name and picture.data.url. Entries without an id are
		// skipped. Under the optional "scores", only the first entry whose application.id equals
		// this app's AppId sets the score. Friends are stored by id, so a repeated id overwrites
		// the earlier entry.
		var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
		var data = dict["data"] as List<object>;
		foreach (Dictionary<string,object> friend in data)
		{
			string id = friend.ContainsKey("id") ? friend["id"].ToString() : null;
			
			if ( id != null)
			{
				string name = friend["first_name"].ToString();
				
				// Add FB friends info to list
				FacebookFriend fbFriend = new FacebookFriend(id, name);
				var pictureDictionary = friend["picture"] as Dictionary<string, object>;
				var pictureData = pictureDictionary["data"] as Dictionary<string, object>;
				fbFriend.pictureURL = pictureData["url"].ToString();
				
				Dictionary<string, object> scoresDictionary = friend.ContainsKey("scores") ? friend["scores"] as Dictionary<string,object> : null;
				
				if (scoresDictionary != null) // If player has played game through FB
				{
					var scoreData = scoresDictionary["data"] as List<object>;
					
					foreach ( Dictionary<string, object> scoresEntry in scoreData )
					{
						string s_userid = (((scoresEntry["application"] as Dictionary<string, object>)["id"])).ToString();
						if ( s_userid.Equals(FB.AppId) )
						{
							fbFriend.score = Convert.ToInt32(scoresEntry["score"]);
							break;
						}
					}
				}
				
				FacebookHelper.fbFriends[id] = fbFriend;
			}
		}
	}

	#region MultiDownloader Delegate
	
	/// <summary>
	/// Counts download rounds that ended with failures. AllDownloadComplete compares it with
	/// MAX_AUTO_RETRIES.
	/// </summary>
	private int m_retry_count = 0;
	private readonly int MAX_AUTO_RETRIES = 3;
	/// <summary>
	/// Static, so the flag lasts across reloads of this scene. StartGame and CheckAndDownloadDLC
	/// both refuse to start another check while it is set.
	/// </summary>
	private static bool isDownloading = false;
	
	private MultiDownloader m_downloader;
	private Dictionary<Downloader, int> m_retry_list; // failed list. Use only to check wehter total download has been done.
	
	
	public void SingleDownloadSuccess(Downloader downloader, WWW www, string path)
    {
        D.Log("SingleDownloadSuccess" + www.url + " " + downloader.GetTag() + " " + path );
		if(m_resource_service != null)
			m_resource_service = Service.Get<ResourceService>();
		
        // Stores the downloaded file name with the downloader's tag as the local asset version.
        m_resource_service.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
    }
	
    public void SingleDownloadFailed(Downloader Downloader, WWW www)
    {
        D.Log("SingleDownloadFailed" +www.url);
    }
	
    public void AllDownloadComplete(int failCount)
    {
        // Example: the first three rounds with failures retry automatically (counts 1, 2 and 3).
        // From the fourth on, a popup appears whose button retries the failed requests by hand.
        if (failCount > 0)
		{
			m_retry_count++;
			
			if(m_retry_count <= MAX_AUTO_RETRIES)
			{
				D.Log ("------------------- AUTO RETRY");
				m_downloader.resumeFailedRequest( true );
			}
			else
			{
				Service.Get<PopupService>().ShowGeneralPopup(
					Text.Get("DLC_ERROR_TITLE"),
					Text.Get("DLC_ERROR_MESSAGE"),
					ErrorType.OtherErrors,
					Text.Get("DLC_ERROR_BTN"),
					delegate(object[] action)
					{
						m_downloader.resumeFailedRequest( true );
						Service.Get<PopupService>().CloseTopestPopup(false);
					},  string.Empty, null,
					true);
			}
		}
		else
		{
			// Download-complete analytics are sent only if the post-download starter pack has not
			// started yet.
			if(!GameUtility.GetGamePlayer().starter_pack_postDLC_started)
				AnalyticsManager.trackDLCCompleteDownload();
			
			Service.Get<ShopPromotionService>().StartPostDLCStarterPack();
			PopupService ps = Service.Get<PopupService>();
			ps.HideSplashPolling();
			// The flag is cleared before StartGame. Otherwise StartGame would return at its
			// isDownloading check and the screen would stay on the splash.
			isDownloading = false;
			StartGame();
		}
    }

	private int tempDisplayComplete=0;
	
	public void DownloadProgress(int completedCount, int failedCount, int totalCount)
    {
		// Only the highest completed count is kept, so the bar never moves backwards. For example,
		// a report of 12 completed out of 40 shows 0.3 and the text "12/40".
		if(completedCount > tempDisplayComplete)
			tempDisplayComplete = completedCount;
		
		if(m_splash_polling != null)
		{
			D.Log(completedCount + " " + totalCount );
			m_splash_polling.ForceProgress( ((float)tempDisplayComplete)/totalCount );
			m_splash_polling.SetProgressText( tempDisplayComplete + "/" + totalCount );
		}
    }
	#endregion

}
