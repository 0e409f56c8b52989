/*
 * Drives the options popup by switching among settings, graphics and language panels, writing
 * graphics and language choices onto the game player and flagging it dirty, and filling two NGUI
 * grids with buttons at start. Static events for language toggles, Facebook, Google sign-out,
 * native sign-in and the Android back key are hooked only while the popup is enabled.
 * m_socialButtons keeps the Google rows so sign-in and sign-out can destroy and rebuild them.
 * Awake hands this component to GameLoader as its IGameLoader. The Facebook flow initialises the
 * SDK once, logs in, maps the player's id through GameLoader and fills FacebookHelper's friend
 * map.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using System;
using JsonFx.Json;
using System.Collections.Generic;
using UnityExtensions;

public class OptionsPopupHandler : MonoBehaviour, EvbeDor.IGameLoader
{
		#region Serialized Properties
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
		GameObject	m_graphicButton;
		[SerializeField]
		GameObject	m_languageButton;
		[SerializeField]
		GameObject	m_syncdataButton;
		[SerializeField]
		GameObject	m_notificationButton;		
		[SerializeField]
		GameObject	m_OKButton;
		[SerializeField]
		GameObject	m_settingsPanel;
		[SerializeField]
		GameObject	m_graphicsPanel;
		[SerializeField]
		GameObject	m_languagePanel;
		[SerializeField]
		GameObject	m_graphicsLowButton;
		[SerializeField]
		GameObject	m_graphicsHighButton;

		[SerializeField]
		UILabel m_languageTitleLabel;
		[SerializeField]
		GameObject m_languageScrollPanel;
		[SerializeField]
		GameObject m_languageGrid;

		[SerializeField]
		GameObject m_outerFrame;
		[SerializeField]
		Transform m_grid;
		[SerializeField]
		GameObject m_template;

		GameObject	m_fbLoginButton;
		/// <summary>
		/// Slot 0 holds the Google sign-in or sign-out row, and slots 1 and 2 hold the achievement
		/// and leaderboard rows. A slot stays null when its row was never created.
		/// </summary>
		GameObject[]	m_socialButtons = new GameObject[3];
		string 	lastResponse = string.Empty;
		/// <summary>
		/// Tracks the sync-data row so that ShowPopup adds one only when none exists.
		/// PopulateScrollPanel sets it when the "FB" pref is non-empty.
		/// </summary>
		GameObject	m_syncButton;

		/// <summary>
		/// Becomes true once FB.Init has completed through either callback. Later Facebook clicks
		/// then skip FB.Init and call the completion handler directly.
		/// </summary>
		bool	isInit;
		#endregion
		#region OnEnable OnDisable

		/// <summary>
		/// These are static events, so each += here must be matched by the -= in OnDisable.
		/// Otherwise a destroyed popup would still be called for language, Facebook, sign-in and
		/// back-key events.
		/// </summary>
		void OnEnable()
		{
				OptionToggleButton.m_OnButtonClickCallback += OnSetGameLanguageButtonClicked;
				OptionListButton.ON_FACEBOOK_CLICKED		   += OnFaceBookButtonClicked;
				OptionListButton.ON_GOOGLE_SIGN_OUT 	   += OnGoogleSignOut;
				NativeGameServicesManager.ON_LOGIN_SUCCESS += OnSignIn;
				ADUtilServiceManager.onAndroidBackClicked  += OnAndroidBackButton;
		}

		void OnDisable()
		{
				OptionToggleButton.m_OnButtonClickCallback -= OnSetGameLanguageButtonClicked;
				OptionListButton.ON_FACEBOOK_CLICKED 	   -= OnFaceBookButtonClicked;
				OptionListButton.ON_GOOGLE_SIGN_OUT 	   -= OnGoogleSignOut;
				NativeGameServicesManager.ON_LOGIN_SUCCESS -= OnSignIn;
				ADUtilServiceManager.onAndroidBackClicked  -= OnAndroidBackButton;
		}
		#endregion
		/// <summary>
		/// Counts a view of the options page and passes this component to GameLoader. The
		/// IGameLoader members at the end of the class are what it can call back.
		/// </summary>
		void Awake()
		{
				AnalyticsManager.trackViewCount("OPTIONS_PAGE");
				GameLoader.Instance.SwitchGameLoader(this);


		}

		/// <summary>
		/// Opens on the settings panel, fills labels from localized text and wires the five click
		/// handlers. It then mirrors the stored graphics level onto the toggles, showing any level
		/// other than Low as High, and starts building both grids.
		/// </summary>
		void Start ()
		{
				//init Texts
				m_labelTitle.text = Text.Get("BUTTON_OPTIONS", TextSubjectVerbAgreement.SINGULAR).ToUpper();

				// Exactly one of the three panels is active at a time. OnOKButtonClicked relies on
				// this to decide whether to close the popup or go back.
				m_settingsPanel.SetActive(true);
				m_graphicsPanel.SetActive(false);
				m_languagePanel.SetActive(false);

				m_labelMusic.text = Text.Get("OPTIONS_MUSIC", TextSubjectVerbAgreement.SINGULAR);
				m_labelEffects.text = Text.Get("OPTIONS_SOUND", TextSubjectVerbAgreement.SINGULAR);
				m_labelGraphics.text = Text.Get("OPTIONS_GRAPHICS", TextSubjectVerbAgreement.SINGULAR);
				m_labelLanguage.text = Text.Get("OPTIONS_LANGUAGE", TextSubjectVerbAgreement.SINGULAR);

				m_graphicsTitleLabel.text = Text.Get("OPTIONS_GRAPHICS_TITLE", TextSubjectVerbAgreement.SINGULAR);
				// The plain button and its toggle share the same text, so one lookup fills both
				// labels.
				m_graphicsHighButtonLabel.text = m_graphicsHighButtonToggleLabel.text = Text.Get("BUTTON_GRAPHICS_HIGH", TextSubjectVerbAgreement.SINGULAR);
				m_graphicsLowButtonLabel.text = m_graphicsLowButtonToggleLabel.text = Text.Get("BUTTON_GRAPHICS_LOW", TextSubjectVerbAgreement.SINGULAR);

				// Handlers are added with += in Start and never removed. Start runs once per
				// component, so each handler is attached once.
				UIEventListener.Get(m_graphicButton).onClick += OnGraphicsButtonClicked;
				UIEventListener.Get(m_languageButton).onClick += OnLanaguageButtonClicked;
				UIEventListener.Get(m_OKButton).onClick += OnOKButtonClicked;
				UIEventListener.Get(m_graphicsLowButton).onClick += OnGraphicsLowButtonClicked;
				UIEventListener.Get(m_graphicsHighButton).onClick += OnGraphicsHighButtonClicked;

				//init current setting toggle state
				if (GameUtility.GetGamePlayer().playerGraphicsLevel == GraphicsLevel.Low)
						SetGraphics(GraphicsLevel.Low);
				else
						SetGraphics(GraphicsLevel.High);

				// Each coroutine does all its work in its first step and yields once only at the
				// end.
				StartCoroutine(PopulateLanguageList());
				StartCoroutine(PopulateScrollPanel());
		}

		/// <summary>
		/// Builds one toggle button per language under m_languageGrid, in the order listed, then
		/// lays them out.
		/// </summary>
		IEnumerator PopulateLanguageList()
		{
				List<GameLanguage> buttonList = new List<GameLanguage>();

				buttonList.Add(GameLanguage.ENGLISH);
				buttonList.Add(GameLanguage.FRENCH);
				buttonList.Add(GameLanguage.ITALIAN);
				buttonList.Add(GameLanguage.GERMAN);
				buttonList.Add(GameLanguage.SPANISH);
				buttonList.Add(GameLanguage.PORTUGUESE);
				buttonList.Add(GameLanguage.RUSSIAN);

				m_languageTitleLabel.text = Text.Get("OPTIONS_LANGUAGE_TITLE", TextSubjectVerbAgreement.SINGULAR);
				

				GameLanguage playerLanguage = GameUtility.GetGamePlayer().playerGameLanguage;

				foreach(GameLanguage language in buttonList){
						// The prefab is loaded from Resources on every iteration, and
						// NGUITools.AddChild parents each copy to the language grid.
						GameObject languageButton = NGUITools.AddChild(m_languageGrid, Resources.Load("Info/OptionToggleButton") as GameObject);

						// The second argument is false only for the player's current language, so
						// that button starts disabled and the rest start selectable.
						// OnSetGameLanguageButtonClicked keeps the same rule after a change.
						languageButton.GetComponent<OptionToggleButton>().InitWithLanguage (language, !(playerLanguage == language));

                        // Children take this popup's layer so that they are drawn on the same
                        // layer as the popup.
                        GameUtility.SetLayerRecursively(languageButton, (BH6Constants.GameLayer)this.gameObject.layer);
				}

				// Lays out the newly added children in the grid.
				m_languageGrid.GetComponent<UIGrid>().Reposition();
				yield return null;
		}

		/// <summary>
		/// Fills m_grid with option rows in this order: a sync row when the "FB" pref is non-empty,
		/// Google rows only when the stored age is 13 or more, and always a notification row.
		/// </summary>
		IEnumerator PopulateScrollPanel()
		{
				// The value is -1 when no age is stored. That fails the age >= 13 test and hides
				// every Google row.
				int age = PlayerPrefs.GetInt("PLAYER_AGE", -1);

				// An empty or missing "FB" value adds no sync row.
				if(PlayerPrefs.GetString("FB" , string.Empty).Length <= 0){
				}
				else{
						m_syncButton = CreateButton(OptionListButton.BUTTONTYPE.SYNC_DATA, "OPTIONS_SYNC_DATA" , "MIGRATION_SYNC_DATA");
				}

				if(age >= 13){
			// Sign-in is offered only on Android to an unauthenticated user. On any other
			// platform, or once signed in, the row offers sign-out. For example, an
			// unauthenticated user on iOS gets GOOGLE_SIGN_OUT.
			if(!NativeGameServicesManager.Instance.IsUserAuthenticated() && Application.platform == RuntimePlatform.Android){
				m_socialButtons[0]   = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_IN 	, "OPTION_GOOGLE"  , "OPTION_SIGN_IN" );
			}
			else{
				m_socialButtons[0]   = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_OUT 	, "OPTION_GOOGLE"  , "OPTION_SIGN_OUT");
			}

			// Achievement and leaderboard rows need an authenticated user. Otherwise slots 1 and 2
			// stay null.
			if(NativeGameServicesManager.Instance.IsUserAuthenticated()){
				m_socialButtons[1] 	  = CreateButton(OptionListButton.BUTTONTYPE.ACHIEVEMENT 		, "OPTION_ACHIEVEMENT"  , "OPTION_VIEW");
				m_socialButtons[2]    = CreateButton(OptionListButton.BUTTONTYPE.LEADERBOARD 		, "OPTION_LEADER"  , "OPTION_VIEW");
			}
		}

				CreateButton(OptionListButton.BUTTONTYPE.NOTIFICATION 		, "OPTIONS_NOTIFICATION" , string.Empty);
				
				m_grid.GetComponent<UIGrid>().Reposition();

				yield return null;
		}

		/// <summary>
		/// Clones m_template under m_grid, activates the clone and initialises its OptionListButton
		/// with the type and two text keys. Callers must call Reposition on the grid afterwards for
		/// the layout to update.
		/// </summary>
		GameObject  CreateButton(OptionListButton.BUTTONTYPE type , string name , string buttonname)
		{
				GameObject socialButton = NGUITools.AddChild(m_grid.gameObject, m_template);
				socialButton.SetActive(true);
				socialButton.GetComponent<OptionListButton>().Init(type, name , buttonname);

				return socialButton;
		}

		/// <summary>
		/// Runs when native game services report a sign-in. The rebuild runs as a task so the old
		/// row is destroyed before the new rows are built.
		/// </summary>
		void OnSignIn(params object[] data)
		{
				this.StartTask(OnSignInRemove());
		}

		void OnGoogleSignOut(params object[] data)
		{
				this.StartTask(RemoveSocialButton());
		}

		/// <summary>
		/// Replaces the sign-in row with sign-out, achievement and leaderboard rows. Only slot 0 is
		/// destroyed first, so slots 1 and 2 are expected to be empty beforehand. They are empty
		/// after PopulateScrollPanel with no authenticated user, or after RemoveSocialButton.
		/// </summary>
		IEnumerator OnSignInRemove()
		{
				// RemoveSignIn yields one frame after calling destroy. Waiting on it lets Unity
				// finish removing the old row, which happens at the end of a frame, before the new
				// rows are added.
				yield return this.StartTask(RemoveSignIn()).UntilDone;

				m_socialButtons[0]   = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_OUT, 	"OPTION_GOOGLE"  , "OPTION_SIGN_OUT");
				m_socialButtons[1]   = CreateButton(OptionListButton.BUTTONTYPE.ACHIEVEMENT , 	"OPTION_ACHIEVEMENT"  , "OPTION_VIEW");
				m_socialButtons[2]    = CreateButton(OptionListButton.BUTTONTYPE.LEADERBOARD , 	"OPTION_LEADER"  , "OPTION_VIEW");

				m_grid.GetComponent<UIGrid>().Reposition();
		}

		IEnumerator RemoveSignIn()
		{
				if(m_socialButtons[0] != null){
						DestroyObject(m_socialButtons[0]);
				}

				yield return null;
		}

		/// <summary>
		/// After sign-out, destroys all three social rows and adds back only a sign-in row. Slots 1
		/// and 2 keep references to destroyed objects, and Unity compares those equal to null.
		/// </summary>
		IEnumerator RemoveSocialButton()
		{

				yield return this.StartTask(RemoveTask()).UntilDone;

				m_socialButtons[0]   = CreateButton(OptionListButton.BUTTONTYPE.GOOGLE_SIGN_IN, 	"OPTION_GOOGLE"  , "OPTION_SIGN_IN");

				m_grid.GetComponent<UIGrid>().Reposition();
		}

		IEnumerator RemoveTask()
		{
				foreach(GameObject obj in m_socialButtons){
						Destroy(obj);
				}
		
				yield return null;        	
		}

		#region OnClick Events
		/// <summary>
		/// Each panel switch leaves exactly one panel active, which keeps the rule that
		/// OnOKButtonClicked checks.
		/// </summary>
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
		/// The back key acts like OK: it leaves a sub-panel first and closes the popup only from
		/// the settings panel.
		/// </summary>
		void OnAndroidBackButton()
		{
				OnOKButtonClicked(null);
		}

		/// <summary>
		/// From the settings panel it closes the topmost popup and then shows the info popup. From
		/// the graphics or language panel it returns to settings. If no panel is active, nothing
		/// happens.
		/// </summary>
		void OnOKButtonClicked(GameObject param)
		{
				if(m_settingsPanel.activeSelf){
						Service.Get<PopupService>().CloseTopestPopup(false);
						Service.Get<PopupService>().ShowInfo();
				}
				else if(m_graphicsPanel.activeSelf){
						m_graphicsPanel.SetActive(false);
						m_languagePanel.SetActive(false);
						m_settingsPanel.SetActive(true);
				}
				else if(m_languagePanel.activeSelf){
						m_languagePanel.SetActive(false);
						m_graphicsPanel.SetActive(false);
						m_settingsPanel.SetActive(true);
				}
		}

		/// <summary>
		/// Returns early when Low is already stored, so the player is not flagged dirty for a
		/// no-op. Otherwise it stores the level, flags the player and swaps the toggles.
		/// </summary>
		void OnGraphicsLowButtonClicked(GameObject param)
		{
				if(GameUtility.GetGamePlayer().playerGraphicsLevel == GraphicsLevel.Low)
			return;
		
				GameUtility.GetGamePlayer().playerGraphicsLevel = GraphicsLevel.Low;
				GameUtility.GetGamePlayer().IsDirty = true;

				SetGraphics(GraphicsLevel.Low);
		}

		void OnGraphicsHighButtonClicked(GameObject param)
		{
				if(GameUtility.GetGamePlayer().playerGraphicsLevel == GraphicsLevel.High)
			return;

				GameUtility.GetGamePlayer().playerGraphicsLevel = GraphicsLevel.High;
				GameUtility.GetGamePlayer().IsDirty = true;

				SetGraphics(GraphicsLevel.High);
		}

		/// <summary>
		/// Shows the toggle for the chosen level and hides that level's clickable button, while the
		/// other level shows its button. For example, Low shows the low toggle and the high button,
		/// so only High can be clicked. Levels other than Low and High change nothing.
		/// </summary>
		void SetGraphics(GraphicsLevel level)
		{
				if(level == GraphicsLevel.Low)
				{
					m_graphicsLowButtonToggle.SetActive(true);
					m_graphicsHighButtonToggle.SetActive(false);
					m_graphicsLowButton.SetActive(false);
					m_graphicsHighButton.SetActive(true);
				}
				else if(level == GraphicsLevel.High)
				{
					m_graphicsLowButtonToggle.SetActive(false);
					m_graphicsHighButtonToggle.SetActive(true);
					m_graphicsLowButton.SetActive(true);
					m_graphicsHighButton.SetActive(false);
				}
		}

		/// <summary>
		/// param[0] is cast to GameLanguage, and grid children are matched by comparing their int
		/// m_value with it. The chosen language's button is disabled and every other one enabled.
		/// Every child of the grid needs an OptionToggleButton component.
		/// </summary>
		void OnSetGameLanguageButtonClicked(object[] param)
		{
				GameLanguage language = (GameLanguage)param[0];
				GameUtility.GetGamePlayer().playerGameLanguage = language;
				GameUtility.GetGamePlayer().IsDirty = true;

				foreach(Transform child in m_languageGrid.transform){
						if(child.gameObject.GetComponent<OptionToggleButton>().m_value == (int)language)
						{
							child.gameObject.GetComponent<OptionToggleButton>().SetEnable(false);
						}
						else
								child.gameObject.GetComponent<OptionToggleButton>().SetEnable(true);
				}

		}
		#endregion


		#region FB
		/// <summary>
		/// Requests the user_friends and publish_actions permissions, and LoginCallback receives
		/// the result.
		/// </summary>
		void CallFBLogin()
		{
				FB.Login("user_friends,publish_actions", LoginCallback);
		}

		/// <summary>
		/// Called by FB.Login and also directly with null when a session already exists. With null
		/// the error check is skipped, and because FB.IsLoggedIn is true the call reaches the
		/// success branch.
		/// </summary>
		void LoginCallback(FBResult result)
		{
				if(result != null && result.Error != null)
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
					if(m_fbLoginButton != null){
							DestroyObject(m_fbLoginButton);
					}
			
					m_grid.GetComponent<UIGrid>().Reposition();
					// Starts two requests: basic profile data, which is mapped through GameLoader,
					// and friends data, which is stored in FacebookHelper.fbFriends.
					FacebookHelper.GetBasicFBData(BasicFacebookData);
					FacebookHelper.GetFBFriendsData(GetFacebookFriendsData);
				}
		}

		/// <summary>
		/// Clears the stored "FB" pref and FacebookHelper's friends before logging out of the SDK.
		/// </summary>
		public void CallFBLogout()
		{
				ClearSocialDetails();
				FacebookHelper.clearFriendsData();
				FB.Logout();
		}



		/// <summary>
		/// Parses result.Text as JSON and passes first_name and id to GameLoader.MapSocial as a
		/// Facebook binding. The error branch only records the message in lastResponse.
		/// </summary>
		void BasicFacebookData(FBResult result)
		{
				if(result.Error != null)
				{
					lastResponse = "Error Response:\n" + result.Error;
				}

				var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string,object>;

				GameLoader.Instance.MapSocial(((string)dict["first_name"]) , ((string)dict["id"]) , TYPE_SOCIAL.FACEBOOK);
		}

		/// <summary>
		/// Each friend entry with an id becomes a FacebookFriend stored under that id in
		/// FacebookHelper.fbFriends, replacing any earlier entry with the same id.
		/// </summary>
		void GetFacebookFriendsData(FBResult result)
		{
				if(result.Error != null)
				{
					lastResponse = "Error Response:\n" + result.Error;
				}
				var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string,object>;
				var friendsList = dict["data"] as List<System.Object>;

				foreach(Dictionary<string,object> friend in friendsList){
					// Entries without an id are skipped. Entries that have one must also carry
					// first_name and picture.data.url.
					var id = friend.ContainsKey("id") ? friend["id"].ToString() : null;

					if(id != null){
						var name    = friend["first_name"].ToString();
						var fbFriend = new FacebookFriend(id,name);

						var pictureDetails	      = friend["picture"] as Dictionary<string,object>;
						var pictureDict 		      = pictureDetails["data"] as Dictionary<string,object>;
						fbFriend.pictureURL 	      = pictureDict["url"].ToString();

						var scores 					= friend.ContainsKey("scores") ? friend["scores"] as Dictionary<string, object> : null;
						if(scores != null){
							var scoreslist  = scores["data"] as List<System.Object>;
							foreach(Dictionary<string,object> gameDetailsDict in scoreslist){
								var gameDetails = gameDetailsDict["application"] as Dictionary<string,object>;
								var gameID = gameDetails["id"].ToString();

								// For example, if a friend has scores for two apps, only the entry
								// whose application id equals FB.AppId sets the score, and the
								// loop stops at that first match. With no match, the score is left
								// unset.
								if(gameID.Equals(FB.AppId)){
									fbFriend.score = System.Convert.ToInt32(gameDetailsDict["score"]);
									break;
								}
							}
						}

						FacebookHelper.fbFriends[id] = fbFriend;
					}
				}
		}

		/// <summary>
		/// Removing the "FB" key makes PopulateScrollPanel skip the sync row the next time the
		/// popup opens.
		/// </summary>
		void ClearSocialDetails()
		{
				PlayerPrefs.DeleteKey("FB");
				PlayerPrefs.Save();
		}

		/// <summary>
		/// Needs a network; without one it shows the network popup and stops. FB.Init runs only
		/// while isInit is false, with the login or logout handler as its completion callback.
		/// After that, the handler is called directly.
		/// </summary>
		void CallFBInit(bool login = true)
		{
				if(EvbeDorUtilities.IsNetworkNotAvailable()){
						Service.Get<PopupService>().ShowNetworkUnAvailable();
						return;
				}

				if(!isInit){
						if(login)
								FB.Init(OnInitCompleteLogin, OnHideUnity);
						else
								FB.Init(OnInitCompleteLogout, OnHideUnity);
				}
				else{
						if(login)
								OnInitCompleteLogin();
						else
								OnInitCompleteLogout();
				}
		}

		/// <summary>
		/// Marks init as complete. It then reuses LoginCallback(null) when a session already
		/// exists, or starts a fresh login otherwise.
		/// </summary>
		void OnInitCompleteLogin()
		{
				isInit = true;

				if(FB.IsLoggedIn)
						LoginCallback(null);
				else
						CallFBLogin();
		}

		void OnInitCompleteLogout()
		{
				isInit = true;

				CallFBLogout();
		}

		/// <summary>
		/// Passed to FB.Init as its visibility callback and only logs whether the game is shown.
		/// </summary>
		void OnHideUnity(bool isGameShown)
		{
				D.Log("Is game showing? " + isGameShown);
		}
		#endregion

		/// <summary>
		/// This popup does nothing with loading progress or failures.
		/// </summary>
		public void CurrentProgress(GameLoadingStatus status)
		{

		}

		public void LoadingFailed(GameLoadingStatus lastStatus , StatusCode error_code)
		{

		}

		/// <summary>
		/// No game-state handler is supplied, so the method returns null.
		/// </summary>
		public IGameState GetGamePlayerHandler()
		{
				return null;
		}

		/// <summary>
		/// The app key, client id and server URL come from BH6Constants, while the log type is a
		/// fixed string.
		/// </summary>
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

		public void StartGame()
		{

		}

		/// <summary>
		/// Records the Facebook login for analytics and writes the "FB" pref. A non-empty value
		/// there is what makes PopulateScrollPanel add a sync row.
		/// </summary>
		public void SaveSocialDetails()
		{
				D.Log("Saving Social Details");
				AnalyticsManager.trackFacebookLogin(FB.UserId);
				PlayerPrefs.SetString("FB" , "FB_ID");
				PlayerPrefs.Save();
		}

		/// <summary>
		/// Maps the device-migration and social-already-bound codes to the matching migration
		/// popup. Any other code opens no popup.
		/// </summary>
		public void ShowPopup(StatusCode code)
		{
				D.Log("Showing Popup");
				switch(code) {
						case StatusCode.PLAYING_FROM_OTHER_DEVICE:
								Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eDEVICE_MIGRATION);
								break;

						case StatusCode.SOCIAL_ALREADY_BOUND:
								Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eSOCIAL_MIGRATION);
								break;
				}

				// A sync button is appended once if none is shown yet, for any status code,
				// including codes not handled by the switch.
				if(m_syncButton == null){
						m_syncButton = CreateButton(OptionListButton.BUTTONTYPE.SYNC_DATA, "OPTIONS_SYNC_DATA" , "MIGRATION_SYNC_DATA");
						m_grid.GetComponent<UIGrid>().Reposition();
				}
		}

}
