/*
 * Sets up the game's global services at startup and keeps retrying until a player key exists. Init
 * runs once, guarded by the shared instance. It registers services, hooks the force-update event
 * and adds an immersive-mode component on API level 19 and above. requestPlayerKey runs a
 * coroutine on the shared instance that starts the game loader when the network is available and
 * no request is in flight. The loader's success and fail events clear the requesting flag so a
 * later pass can try again.
 */
using System.Collections;

using EvbeDor;

using UnityEngine;

public class BH6Service : Service
{
    /// <summary>
    /// Static, so the update popup appears at most once per run.
    /// </summary>
    static bool forceUpdateShown = false;

    /// <summary>
    /// True while a loader request is in flight; ConnectSuccess and ConnectFail clear it.
    /// </summary>
    static bool requesting = false;

    static GalnovoAction aaf;

	public BH6Service ()
	{
	}
    
    /// <summary>
    /// Initializes global classes, secure optional auth requirements
    /// </summary>

    static int delay = 15;
    static int maxDelay = 300;
    public new static void Init()
    {
        // Returns early once the base service exists, so repeated calls neither re-register
        // services nor add the event handler a second time.
        if(Service.s_instance != null) return;

        HttpTask.security_salt = "<SECURITY_SALT>";
        HttpTask.e_token = "<E_TOKEN>";

        Service.Init();

        // Global classes are initialized here
        Service.Add<SoundService>();
        Service.Add<PlayerService>();
        Service.Add<BH6NotificationService>();
        Service.Add<MigrationService>();
        
        AppstoreManager.Init("<STORE_PUBLIC_KEY>");
        ADUtilServiceManager.MakeAlive();

        HttpTask.OnForceUpdateRequired += ForceUpdateRequired;

        // Reads SDK_INT through the Java bridge; the using block disposes the Java class
        // reference.
        using(var version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            int sdkInt = version.GetStatic<int>("SDK_INT");
            
            //if greater than and equal to api level 19
            if(s_instance && sdkInt >= 19)
                s_instance.gameObject.AddComponent<ImmersiveModeEnabler>();
        }
    }

    public void IPodNotification(string message)
    {
        var sound_service = Service.Get<SoundService>();

        if(sound_service != null)
            sound_service.IPodNotification(message);
    }

    public static bool IsForceUpdateShown()
    {
        return forceUpdateShown;
    }

    static void ForceUpdateRequired (params object[] param)
    {
        // Only the first force-update event shows the popup. The flag is not reset here, so later
        // events are ignored.
        if(!forceUpdateShown)
        {
            forceUpdateShown = true;

            var popup = Service.Get<PopupService>();

            var ok_txt = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
            popup.ShowGeneralPopup(Text.Get("NEW_UPDATE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                                    Text.Get("NEW_UPDATE_BODY", TextSubjectVerbAgreement.SINGULAR),
                                    ErrorType.OtherErrors, ok_txt,
                                    (o) => 
                                    {
                                        // The OK button opens the app URL but does not clear the
                                        // flag.
                                        Application.OpenURL(BH6Constants.AppUrl);
                                    });

        }
    }

    public static void requestPlayerKey()
    {
        Service.s_instance.StartCoroutine(request());
    }

    static IEnumerator request()
    {
        // The handlers stay attached for the life of the coroutine and are removed only when the
        // loop ends with a key.
        BasicGameLoader.OnConnectSuccess += ConnectSuccess;
        BasicGameLoader.OnConnectFail += ConnectFail;
        int wait = delay;

        // Keeps looping until a player key exists, waiting the current backoff on each pass.
        while(string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
        {
            if(!EvbeDorUtilities.IsNetworkNotAvailable()
                && !requesting)
            {
                // Reuses a loader component already on the instance before adding a new one.
                BasicGameLoader loader = (BasicGameLoader)Service.s_instance.gameObject.GetComponent(typeof(BasicGameLoader));
                if(loader == null) loader = (BasicGameLoader)Service.s_instance.gameObject.AddComponent(typeof(BasicGameLoader));

                loader.InitializeGame();

                requesting = true;
            }

            // wait doubles from 15 to 30, 60, 120, 240, then is capped at maxDelay, where it stays.
            // It is local, so each call starts again from delay.
            if(wait < maxDelay)
            {
                wait = Mathf.Min(wait * 2, maxDelay);
            }

            yield return new WaitForSeconds(wait);
        }

        BasicGameLoader.OnConnectSuccess -= ConnectSuccess;
        BasicGameLoader.OnConnectFail -= ConnectFail;
    }

    static void ConnectSuccess()
    {
        requesting = false;
    }

    static void ConnectFail()
    {
        requesting = false;
    }

} // end BH6Service class
