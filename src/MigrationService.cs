/*
 * Resolves an account that is in use on another device or reached through a different social
 * login, and offers a restore for a corrupted game state. Start hooks CheckForRestrictionCondition
 * onto GameStateManager's postingToS3RestrictionCheck. That check connects to the server: success
 * posts the game state, while PLAYING_FROM_OTHER_DEVICE starts a device migration, which fetches
 * the stored state file, decodes it into mAlternatePlayer and shows a popup. A social migration
 * first fetches a LoginResponse by the current social data and then shows its popup.
 * onMigrationProfileSelected acts on the player's choice, branching on whether the popup appeared
 * outside the start scene, and mMigrationPopupShowing keeps two migration popups from stacking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;
using System.IO;
using System.Text;
using UnityExtensions;

public class MigrationService : CSingleton {
	public enum MigrationType {
		eNONE_MIGRATION,
		eDEVICE_MIGRATION,
		eSOCIAL_MIGRATION,
		eSTATE_MIGRATION
	};
	
	/// <summary>
	/// True when the device popup opened outside the start scene; a non-zero choice then calls
	/// EnterStartScene instead of GameLoader.MigrateDevice, and MigrateDeviceCompleted skips
	/// StartGame.
	/// </summary>
	private bool mDeviceMigrationRestartGame = false;
	private bool mSocialMigrationRestartedGame = false;
	/// <summary>
	/// While true, both popup methods return early and CheckForRestrictionCondition makes no
	/// connection check.
	/// </summary>
	private bool mMigrationPopupShowing = false;
	
	public MigrationType mMigrationType = MigrationType.eNONE_MIGRATION;
	
	/// <summary>
	/// Filled by GetBySocialCompleted and handed to the social migration popup.
	/// </summary>
	LoginResponse mLoginResponse = null;
	/// <summary>
	/// Static event raised when choice 0 is picked on a social popup shown outside the start scene.
	/// </summary>
	public static GalnovoAction OnContinueSelected;

	public bool DeviceMigrationRestartedGame {
		get { return mDeviceMigrationRestartGame; }
	}
	public bool SocialMigrationRestartedGame {
		get { return mSocialMigrationRestartedGame; }
	}
	public bool MigrationPopupShowing {
		get { return mMigrationPopupShowing; }
		set { mMigrationPopupShowing = value; }
	}

	EvbeDor.Player mAlternatePlayer = null;


	void Start () 
	{
		//restricting posting to s3 when a different device has logged in
		Service.Get<MigrationService>().AddPostToS3Restriction();
	}

	/// <summary>
	/// Location of the last fetched game state file, kept so ResetParameters can delete it.
	/// </summary>
	string alternameGameStatePath=string.Empty;
	string alternameGameStateFileName=string.Empty;

	/// <summary>
	/// Params are (exists, path, file name), and the file is decoded in order: UTF-8 text, Decrypt,
	/// Base64, gunzip, JSON dictionary, GamePlayer. A zlib failure is rethrown as SystemException
	/// carrying its message; other exceptions pass up unchanged.
	/// </summary>
	private void OnGetGameState(object[] param) 
	{
		bool exists = (bool)param[0];
		string savePath = (string)param[1];
		string saveFile = (string)param[2];
		if(EvbeDorUtilities.CheckForExists(savePath, saveFile)) {
			try {
				// Recorded before the read so the file can still be deleted by ResetParameters
				// even if decoding throws.
				alternameGameStatePath = savePath;
				alternameGameStateFileName = saveFile;
				
				byte[] bytes = File.ReadAllBytes(savePath + saveFile);
				if(bytes != null && bytes.Length > 0) {
					string data = Encoding.UTF8.GetString(bytes);
					string decrypted = data.Decrypt();
					byte[] decoded = EvbeDorUtilities.DecodeBase64String(decrypted);
					string uncompressString = Ionic.Zlib.GZipStream.UncompressString(decoded);
					
					mAlternatePlayer = new GamePlayer(JsonReader.Deserialize<Dictionary<string, object>>(uncompressString));
					
					if (mMigrationType == MigrationType.eDEVICE_MIGRATION)
					{
						DeviceMigrationPopup();
					}
				}
			} catch (Ionic.Zlib.ZlibException ex) {
				throw new SystemException("Invalid Data compression: " + ex.Message);
			}
		}
	}

	/// <summary>
	/// The confirm action restores the game state through RestoreGameStateFromS3; the cancel action
	/// does nothing.
	/// </summary>
	public void showMigrationPopUpForCorruptedGame(LoginResponse cLoginResponse)
	{
		Service.Get<PopupService>().ShowMigrationConfirmationPopup(null, cLoginResponse, MigrationType.eSTATE_MIGRATION,
		                                                           (object[] action) => {
			GameUtility.GetGameStateManager().RestoreGameStateFromS3();
		}, 
		(object[] action) => {
				return;
		},						   
		                                                           true
		                                                       );
	}


	private void DeviceMigrationPopup() 
	{
		if (mMigrationPopupShowing)
			return;
		
		string currentscene = Service.Get<SceneService>().CurrentScene;
		// For example, a popup raised while CurrentScene equals StartScene leaves the flag false,
		// so the later choice is handled by the GameLoader branches.
		if (currentscene == Service.Get<SceneService>().StartScene)
			mDeviceMigrationRestartGame = false;
		else
			mDeviceMigrationRestartGame = true;
		
		Service.Get<PopupService>().ShowMigrationPopup(mAlternatePlayer, new GalnovoAction(onMigrationProfileSelected),mMigrationType);
		mMigrationPopupShowing = true;
	}

	/// <summary>
	/// Reads mLoginResponse, so it is meant to run after GetBySocialCompleted has filled it.
	/// </summary>
	public void SocialMigrationPopup()
	{
		if (mMigrationPopupShowing)
			return;
		
		string currentscene = Service.Get<SceneService>().CurrentScene;
		if (currentscene == Service.Get<SceneService>().StartScene)
			mSocialMigrationRestartedGame = false;
		else
			mSocialMigrationRestartedGame = true;
		
		Service.Get<PopupService>().ShowMigrationPopup(mLoginResponse, new GalnovoAction(onMigrationProfileSelected), MigrationType.eSOCIAL_MIGRATION);
		mMigrationPopupShowing = true;
	}

	public void CheckForRestrictionCondition()
	{
		if (!mMigrationPopupShowing)
		{
			// Skipped when there is no player or the player has no game_user_id.
			if(GameUtility.GetGamePlayer()!=null  && GameUtility.GetGamePlayer().game_user_id!= null )
			{
				ServerService server = Service.Get<EvbeDor.ServerService>();
				if( null != server)
				{
					server.Connect(1,new GalnovoAction(ConnectCompleted));
				}
			}
		}
    }
	
	private void ConnectCompleted(object[] param)
	{
		HttpResponse response = param[0] as HttpResponse;
		// Success posts the state directly; failures other than PLAYING_FROM_OTHER_DEVICE report
		// status false.
		if(null != response && response.IsSuccess()){
			GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
		}
		else{
			if(response.Status == StatusCode.PLAYING_FROM_OTHER_DEVICE)
			{
				ShowMigrationPopup(MigrationType.eDEVICE_MIGRATION);
			}
			else {
				GameUtility.GetGameStateManager().PostReportStatus(false);
			}
		}
		
	}

	public void AddPostToS3Restriction()
	{
		// Removing before adding keeps the handler registered at most once however often this
		// runs, because removing a delegate that is not attached does nothing.
		Service.Get<EvbeDor.GameStateManager>().postingToS3RestrictionCheck -= CheckForRestrictionCondition;
		Service.Get<EvbeDor.GameStateManager>().postingToS3RestrictionCheck += CheckForRestrictionCondition;
	}
	
	public void RemovePostToS3Restriction()
	{
		Service.Get<EvbeDor.GameStateManager>().postingToS3RestrictionCheck -= CheckForRestrictionCondition;
	}
	
	
	/// <summary>
	/// Device migration opens its popup from OnGetGameState, and social migration from
	/// GetBySocialCompleted; any other type only sets mMigrationType.
	/// </summary>
	public void ShowMigrationPopup(MigrationType migrationType) {
		mMigrationType = migrationType;
		if (mMigrationType == MigrationType.eDEVICE_MIGRATION)
		{
			Service.Get<EvbeDor.GameStateManager>().FetchGameStateOnS3(new GalnovoAction(OnGetGameState));
		}
		else if (mMigrationType == MigrationType.eSOCIAL_MIGRATION)
		{
			Service.Get<PopupService>().ShowPolling(string.Empty);
			Service.Get<EvbeDor.ServerService>().GetBySocial(GameLoader.Instance.CurrentSocialRequestData.name, GameLoader.Instance.CurrentSocialRequestData.social_id, GameLoader.Instance.CurrentSocialRequestData.social_type, 0, new GalnovoAction(GetBySocialCompleted));
		}
	}
	
	private void GetBySocialCompleted(object[] param) {
		// The polling indicator is hidden first, on both success and failure.
		Service.Get<PopupService>().HidePolling();
		
		HttpResponse res = param[0] as HttpResponse;
		if(res.IsSuccess()) {
			mLoginResponse = JsonReader.Deserialize<LoginResponse>(res.GetDecodedResponse());
			if (mMigrationType == MigrationType.eSOCIAL_MIGRATION)
			{
				SocialMigrationPopup();
			}
		}
		else {
			StartScene callBackScene = GameLoader.Instance.M_gameLoader as StartScene;
	
			// On failure, OK on the error popup calls showButtons on the loader when it is a
			// StartScene.
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERRORMSG_LOGINTITLE_01"), Text.Get("ERRORMSG_LOGINBODY_01"), ErrorType.OtherErrors, "OK",
													   new GalnovoAction((object[] action) => { if (callBackScene != null) callBackScene.showButtons();}),
													   true);
	
		}
	
	}

	/// <summary>
	/// param[0] is the popup choice, and only 0 versus any other value matters. Device: 0 always
	/// calls MigrateDevice; otherwise EnterStartScene when restarted, else
	/// GameLoader.MigrateDevice. Social restarted: 0 clears friends data, logs out of Facebook and
	/// raises OnContinueSelected; otherwise EnterStartScene. Social at start scene: 0 logs out
	/// through StartScene when the loader is one, then StartGame; otherwise MigrateSocial.
	/// </summary>
	private void onMigrationProfileSelected(object[] param) {
		int iValue = (int)(param[0]);
		
		// Cleared first so that a later migration popup is not blocked.
		mMigrationPopupShowing = false;

		if (mMigrationType == MigrationType.eDEVICE_MIGRATION)
		{

			if(mDeviceMigrationRestartGame) 
			{
			
				if (iValue == 0)
				{
					Service.Get<EvbeDor.ServerService>().MigrateDevice(0, new GalnovoAction(MigrateDeviceCompleted));
				}
				else
				{
					Service.Get<SceneService>().EnterStartScene();
				}
			}
			else
			{			
				if (iValue == 0)
				{
					Service.Get<EvbeDor.ServerService>().MigrateDevice(0, new GalnovoAction(MigrateDeviceCompleted));
				}
				else
				{
					GameLoader.Instance.MigrateDevice();
				}
			}

		}
		else if (mMigrationType == MigrationType.eSOCIAL_MIGRATION)
		{
			if(mSocialMigrationRestartedGame)
			{
				if (iValue == 0)
				{
					FacebookHelper.clearFriendsData();
					FB.Logout();
					if(OnContinueSelected != null){
						OnContinueSelected.InvokeEvent();
					}
				}
				else
				{
					Service.Get<SceneService>().EnterStartScene();
				}
			}
			else
			{
				if (iValue == 0)
				{
				StartScene callBackScene = GameLoader.Instance.M_gameLoader as StartScene;
					if (callBackScene != null) {
				callBackScene.CallFBLogout();					
				
					}
						GameLoader.Instance.M_gameLoader.StartGame();
				}
				else
				{
					GameLoader.Instance.MigrateSocial();
				}
			}
		}
		
		
	}
	
	private void MigrateDeviceCompleted(object[] param) {
	//the login user id response object should be returned here
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess()){
			LoginResponse dmLoginResponse = JsonReader.Deserialize<LoginResponse>(response.GetDecodedResponse());
			// On success the old last_online_time moves to previous_online_time before last_login
			// replaces it.
			GameUtility.GetGamePlayer().previous_online_time = GameUtility.GetGamePlayer().last_online_time;
			GameUtility.GetGamePlayer().last_online_time = dmLoginResponse.last_login;
			GameUtility.GetGamePlayer().IsDirty = true;
		}
		// Runs whether or not the migration succeeded; the post happens one frame later.
		StartCoroutine(delayPostToS3());

		// StartGame runs here only when the popup was shown at the start scene.
		if (!mDeviceMigrationRestartGame)
			GameLoader.Instance.M_gameLoader.StartGame();

		ResetParameters();
	}
	
	private void ResetParameters()
	{
		mDeviceMigrationRestartGame = false;
		mSocialMigrationRestartedGame = false;
		mMigrationPopupShowing = false;
		mAlternatePlayer = null;
		mMigrationType = MigrationType.eNONE_MIGRATION;
		// Also returns the type to eNONE_MIGRATION and deletes the game state file fetched by
		// OnGetGameState.
		EvbeDorUtilities.RemoveFile(alternameGameStatePath, alternameGameStateFileName);
	}
	
	IEnumerator delayPostToS3()
	{
		// Yielding 0 suspends the coroutine until the next frame.
		yield return 0;
		GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
	}

}
