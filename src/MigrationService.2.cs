using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Ionic.Zlib;

using EvbeDor;
using EvbeDor.Requests;
using JsonFx.Json; 

public class MigrationService : CSingleton
{
    public enum MigrationType
    {
        eNONE_MIGRATION = 0,
        eDEVICE_MIGRATION,
        eSOCIAL_MIGRATION,
    }

    private bool mDeviceMigrationRestartGame = false;
    private bool mSocialMigrationRestartedGame = false;
    private bool mMigrationPopupShowing = false;

    public MigrationService.MigrationType mMigrationType = MigrationService.MigrationType.eNONE_MIGRATION; 

    private LoginResponse   mLoginResponse = null;
    private Player          mAlternatePlayer = null; 

    private string alternameGameStatePath = string.Empty;
    private string alternameGameStateFileName = string.Empty;

    #region GETTER SETTER 

    public bool DeviceMigrationRestartedGame 
    { 
        get 
        {
            return mDeviceMigrationRestartGame; 
        } 
    }
    public bool SocialMigrationRestartedGame { get { return mSocialMigrationRestartedGame; } }
    public bool MigrationPopupShowing { get { return mMigrationPopupShowing; } set { mMigrationPopupShowing = value; } }

#endregion

    void Start()
    {
        Service.Get<MigrationService>().AddPostToS3Restriction();
    }

    #region DEVICE MIGRATION 
    private void DeviceMigrationPopup()
    {
        if (mMigrationPopupShowing)
        {
            return;
        }

        if (mAlternatePlayer == null)
        {
#if DEVELOPER_BUILD
            D.LogError("<color=lime>Alternate game state is null</color>");
#endif
        }

        string currentScene = Service.Get<SceneService>().CurrentScene;
        if (currentScene == Service.Get<SceneService>().StartScene)
        {
            mDeviceMigrationRestartGame = false;
        }
        else
        {
            mDeviceMigrationRestartGame = true;
        }
        
        Service.Get<PopupService>().ShowMigrationPopup(mAlternatePlayer, onMigrationProfileSelected, mMigrationType);
        mMigrationPopupShowing = true;
    }

#endregion

#region SOCIAL MIGRATION 
    public void SocialMigrationPopup()
    {
        if (mMigrationPopupShowing)
        {
            return;
        }

        if (mAlternatePlayer == null)
        {
#if DEVELOPER_BUILD
            D.LogError("<color=lime>Alternate game state is null</color>");
#endif
        }

        string currentScene = Service.Get<SceneService>().CurrentScene;
        if (currentScene == Service.Get<SceneService>().StartScene)
        {
            mSocialMigrationRestartedGame = false;
        }
        else
        {
            mSocialMigrationRestartedGame = true;
        }

        Service.Get<PopupService>().ShowMigrationPopup(mLoginResponse, onMigrationProfileSelected, MigrationType.eSOCIAL_MIGRATION);
        mMigrationPopupShowing = true;
    }

#endregion
    #region Post On S3 Restriction condition

    public void CheckForRestrictionCondition()
    {
        if (mMigrationPopupShowing)
        {
            return;
        }

        if (GameUtility.GetGamePlayer() == null || GameUtility.GetGamePlayer().game_user_id == null)
        {
            return;
        }
        Service.Get<ServerService>().Connect(1, new GalnovoAction(ConnectCompleted));
    }

    private void ConnectCompleted(params object[] param)
    {
        HttpResponse response = param[0] as HttpResponse;

        if (response.IsSuccess())
        {
            GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
        }
        else
        {
            if (response.Status == EvbeDor.StatusCode.PLAYING_FROM_OTHER_DEVICE) // 다른 기기에서 계정 사용 중
            {
                ShowMigrationPopup(MigrationType.eDEVICE_MIGRATION);
            }
            else
            {
                // Report failure in S3
                GameUtility.GetGameStateManager().PostReportStatus(false);
            }
        }
    }
#endregion
    public void AddPostToS3Restriction()
    {
        Service.Get<GameStateManager>().postingToS3RestrictionCheck -= CheckForRestrictionCondition;
        Service.Get<GameStateManager>().postingToS3RestrictionCheck += CheckForRestrictionCondition;
    }

	public void RemovePostToS3Restriction()
	{
		Service.Get<GameStateManager>().postingToS3RestrictionCheck -= CheckForRestrictionCondition;
	}

    public void ShowMigrationPopup(MigrationService.MigrationType migrationType)
    {
        mMigrationType = migrationType;

        if (mMigrationType == MigrationService.MigrationType.eDEVICE_MIGRATION)
        {
            Service.Get<GameStateManager>().FetchGameStateOnS3(OnGetGameState);
        }
        else if (mMigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
        {
            // Request for bring this user data
            Service.Get<ServerService>().GetBySocial(GameLoader.Instance.CurrentSocialRequestData.name,
                                            GameLoader.Instance.CurrentSocialRequestData.social_id,
                                            GameLoader.Instance.CurrentSocialRequestData.social_type,
                                            0,
                                            new GalnovoAction(GetBySocialCompleted));
        }
    }

 private void OnGetGameState(params object[] data)
    {
        // Retriving Updated Player Data 
        bool fileExists = (bool)data[0];
        string filepath = (string)data[1];
        string filename = (string)data[2];

        if (EvbeDorUtilities.CheckForExists(filepath, filename))
        {
            //Try to decompress...
            try
            {
                alternameGameStatePath = filepath;
                alternameGameStateFileName = filename;

                byte[] bytes = System.IO.File.ReadAllBytes(filepath + filename);

                if (bytes != null && bytes.Length > 0)
                {

                    string responseUTF8 = System.Text.Encoding.UTF8.GetString(bytes);

                    string decryptResult = responseUTF8.Decrypt();

                    byte[] decodedData = EvbeDorUtilities.DecodeBase64String(decryptResult);

                    string responseJson = GZipStream.UncompressString(decodedData);

                    mAlternatePlayer = new GamePlayer(JsonReader.Deserialize<Dictionary<string, object>>(responseJson));

                    if (mMigrationType == MigrationService.MigrationType.eDEVICE_MIGRATION)
                    {
                        DeviceMigrationPopup();
                    }
                }
            }
            catch (ZlibException ex)
            {
                throw new System.SystemException("Invalid Data compression: " + ex.Message);
            }
        }
        else
        {
            return; // if no alternate gamestate proceed..
        }
    }

    // 계정 마이그레이션 post
    private void onMigrationProfileSelected(params object[] param)
    {
        int mode = (int)param[0]; // Android back button - 1, Colliders 0
        mMigrationPopupShowing = false;

        if (mMigrationType == MigrationType.eDEVICE_MIGRATION)
        {
            if (mDeviceMigrationRestartGame)
            {
                if (mode == (int)EvbeDor.MigrationType.PROGRESS_USER_CHOICE) // Progress
                {
                    Service.Get<ServerService>().MigrateDevice(0, new GalnovoAction(MigrateDeviceCompleted));
                }
                else
                {
                    // Ignore the progress 
                    // Load Game Again
                    Service.Get<SceneService>().EnterStartScene();
                }
            }
            else if (!mDeviceMigrationRestartGame)
            {
                if (mode == (int)EvbeDor.MigrationType.PROGRESS_USER_CHOICE)
                {
                    Service.Get<ServerService>().MigrateDevice(0, new GalnovoAction(MigrateDeviceCompleted));
                }
                else
                {
                    GameLoader.Instance.MigrateDevice();
                }
            }
        }
        else if (mMigrationType == MigrationType.eSOCIAL_MIGRATION)
        {
            if (mSocialMigrationRestartedGame)
            {
            }
            else if (!mSocialMigrationRestartedGame)
            {
                if (mode == (int)EvbeDor.MigrationType.PROGRESS_USER_CHOICE)
                {
                    StartScene startScene = GameLoader.Instance.M_gameLoader as StartScene;

                    if (startScene)
                    {
                            startScene.CallFBLogout();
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

    private void MigrateDeviceCompleted(params object[] param)
    {
        HttpResponse response = param[0] as HttpResponse;

        if (response.IsSuccess())
        {
            LoginResponse res = JsonReader.Deserialize<LoginResponse>(response.GetDecodedResponse());
            
            GameUtility.GetGamePlayer().previous_online_time = GameUtility.GetGamePlayer().last_online_time;
            GameUtility.GetGamePlayer().last_online_time = res.last_login;
            GameUtility.GetGamePlayer().IsDirty = true;
        }

        StartCoroutine(delayPostToS3());

        if (!mDeviceMigrationRestartGame)
        {
			GameLoader.Instance.M_gameLoader.StartGame();

        }

        ResetParameters();
    }

    private void GetBySocialCompleted(params object[] param)
    {
        HttpResponse response = param[0] as HttpResponse;

        if (response.IsSuccess())
        {
            mLoginResponse = JsonReader.Deserialize<LoginResponse>(response.GetDecodedResponse());
            if (mMigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
            {
                SocialMigrationPopup();
            }
        }
        else
        {
            // for not hanging the screen
            StartScene startScene = GameLoader.Instance.M_gameLoader as StartScene;
			Service.Get<PopupService>().ShowErrorPopup (Text.Get("ERRORMSG_LOGINTITLE_01"), Text.Get("ERRORMSG_LOGINBODY_01"), ErrorType.OtherErrors, "OK",
                (action) =>
					{
                    if (startScene != null) startScene.showButtons();
						});
        }
    }

    private void ResetParameters()
    {
        mDeviceMigrationRestartGame     = false;
        mSocialMigrationRestartedGame   = false;
        mMigrationPopupShowing          = false;
        mAlternatePlayer = null;
        mMigrationType = MigrationService.MigrationType.eNONE_MIGRATION;
        // FOR ALTERNATE GAME STATE
        EvbeDorUtilities.RemoveFile(alternameGameStatePath, alternameGameStateFileName);
    }

    #region UTILITY METHOD
    IEnumerator delayPostToS3()
    {
        yield return 0;
        GameUtility.GetGameStateManager().PostGameStateOnS3WithoutAdditionalConditions();
    }
    #endregion
}
