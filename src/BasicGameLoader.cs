/*
 * Game-loading callbacks: InitializeGame hands this object to the GameLoader singleton and starts
 * loading, after which the loader reads app key, server URL, client id and meta-manager type from
 * the getters here and reports progress back through CurrentProgress. Progress reaching
 * Fetched_User_Data fires the static OnConnectSuccess event, while LoadingFailed and two specific
 * popup codes fire OnConnectFail. Because the events are static, subscribers hear from every
 * instance.
 */
using UnityEngine;
using System;
using EvbeDor;
using EvbeDor.Analytics;

public class BasicGameLoader : MonoBehaviour, IGameLoader
{
    public static event Action OnConnectSuccess;
    public static event Action OnConnectFail;
    
    public void InitializeGame ()
    {
        // The loader must be configured with this object before LoadGame so its queries and
        // callbacks reach this instance.
        GameLoader.Instance.Configure (this);
        GameLoader.Instance.LoadGame();
    }

    public IGameState GetGamePlayerHandler ()
    {
        // Returns a fresh handler on every call.
        return new GamePlayerHandler ();
    }

    public string GetClientAppKey ()
    {
        return BH6Constants.GALNOVO_LIVE_APP_KEY;
    }

    public string GetGameServerClientId ()
    {
        return BH6Constants.GameServerClientId;
    }

    public string GetLogType ()
    {
        return "test-log";
    }

    public string GetGameServerBaseUrl ()
    {
        return BH6Constants.GAME_SERVER_URL;
    }

    public Type GetGameMetaManager ()
    {
        return typeof(GameMetaManager);
    }
    public void StartGame ()
    {
        // Null checks skip the raise when no one has subscribed.
        if (OnConnectSuccess != null)
        {
            OnConnectSuccess();
        }
    }

    public void LoadingFailed (GameLoadingStatus lastStatus, StatusCode error_code)
    {
        if (OnConnectFail != null)
        {
            OnConnectFail();
        }
    }

    public void CurrentProgress (GameLoadingStatus status)
    {
        if(status == GameLoadingStatus.Initializing)
        {
            // An invalid player hash during initialization shows an error popup whose OK action
            // deletes the local game-state folder recursively and replaces the GamePlayer with one
            // from a new handler.
            if(!GameUtility.GetGamePlayer().hashValid())
            {
                PopupService popup_service = Service.Get<PopupService>();
                string ok_button_text = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
                popup_service.ShowGeneralPopup(Text.Get("POPUP_GENERAL_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), 
                                               Text.Get("ERRORMSG_LOGINBODY_01", TextSubjectVerbAgreement.SINGULAR), 
                                               ErrorType.OtherErrors, 
                                               ok_button_text, 
                                               (object[] action)=>{System.IO.Directory.Delete(LocalPath.GameStatePath, true);
                    Service.Get<GameStateManager>().GamePlayer = GetGamePlayerHandler().GetPlayer();},
                                               string.Empty, null, true, false);
            }
        }
        else if(status == GameLoadingStatus.Login)
        {
            GameUtility.GetGamePlayer().hashValid();
        }
        else if(status == GameLoadingStatus.Fetched_User_Data)
        {
            // Analytics credentials are requested and the login tracked before success is
            // announced.
            AnalyticsFileManager.GetS3AuthenticationDetails();
            AnalyticsManager.trackLogin();
            StartGame();
        }
    }
    public void SaveSocialDetails() { }
    public void ClearSocialDetails() { }

    public void ShowPopup (StatusCode code)
    {
        // Only these two codes raise OnConnectFail; any other code is ignored.
        switch (code)
        {
        case StatusCode.PLAYING_FROM_OTHER_DEVICE:
        case StatusCode.SOCIAL_ALREADY_BOUND:
            if (OnConnectFail != null)
            {
                OnConnectFail ();
            }
            break;
        }
    }
}
