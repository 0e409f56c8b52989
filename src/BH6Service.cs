using System;
using EvbeDor;
using UnityEngine;
using UnityExtensions;
using System.Collections;

public class BH6Service : Service
{
	static bool forceUpdateShown = false;
		
	new public static void Init()
    {
		if(s_instance != null) return;
		HttpTask.security_salt = "YOUR_SECURITY_SALT";
		HttpTask.e_token = "YOUR_E_TOKEN";
		Service.Init ();
		Service.Add <BH6Service>();
		Service.Add <SoundService>();
		Service.Add <PlayerService>();
		Service.Add <BH6NotificationService>();
		Service.Add <MigrationService> ();

#if UNITY_ANDROID
		AppstoreManager.Init ("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
#endif
		ADUtilServiceManager.MakeAlive ();
		EvbeDor.Analytics.AnalyticsFileManager.MakeAlive ();
		HttpTask.OnForceUpdateRequired += ForceUpdateRequired;

		// sticky immersive mode is ON by default in Kitkat or higher
		using(AndroidJavaClass androidVersion = new AndroidJavaClass("android.os.Build$VERSION")) {
			int SDKVersion = androidVersion.GetStatic<int>("SDK_INT");
			if (Service.s_instance && SDKVersion >= 19) {
				Service.s_instance.gameObject.AddComponent<ImmersiveModeEnabler>();
			}
		}
    }

	public void IPodNotification(string message)
	{
		SoundService soundService = Service.Get<SoundService>();
		if(soundService != null)
		{
			soundService.IPodNotification(message);
		}
	}

	public static bool IsForceUpdateShown ()
	{
		return forceUpdateShown;
	}
	
	private static void ForceUpdateRequired(object[] param)
	{
		if (!forceUpdateShown) {
			forceUpdateShown = true;
			PopupService popupService = Service.Get<PopupService>();
			string okTitle = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			string updateTitle = Text.Get("NEW_UPDATE_TITLE", TextSubjectVerbAgreement.SINGULAR);
			string updateMessage = Text.Get("NEW_UPDATE_BODY", TextSubjectVerbAgreement.SINGULAR);

			popupService.ShowGeneralPopup(updateTitle, 
												updateMessage, 
												ErrorType.ERR_UPDATE,
												okTitle,
												delegate(object[] obj)
												{
													// Force update game
													Application.OpenURL(BH6Constants.AppUrl);
												});
		}
	}
	
	#region Utils for the Web Team

	public static void requestPlayerKey(){
		s_instance.StartCoroutine(request());
	}
	static int delay = 15;
	static int maxDelay = 300;

	static IEnumerator request() {
		BasicGameLoader.OnConnectSuccess += ConnectSuccess;
		BasicGameLoader.OnConnectFail += ConnectFail;
		int wait = delay;

		while (String.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey())) {
			if(!EvbeDorUtilities.IsNetworkNotAvailable()){
				if(!requesting){
					BasicGameLoader loader = (BasicGameLoader)s_instance.gameObject.GetComponent(typeof(BasicGameLoader));
					if (loader == null) loader = (BasicGameLoader)s_instance.gameObject.AddComponent(typeof(BasicGameLoader));
					loader.InitializeGame();
					requesting = true;
				}
			}
			if(wait < maxDelay){
				wait = Mathf.Min(wait * 2, maxDelay);
			}
			yield return new WaitForSeconds(wait);
		}
		BasicGameLoader.OnConnectSuccess -= ConnectSuccess;
		BasicGameLoader.OnConnectFail -= ConnectFail;
	}
	
	static bool requesting = false;

	private static void ConnectSuccess() {
		requesting = false;
	}

	private static void ConnectFail() {
		requesting = false;
	}
	#endregion
	
	private static GalnovoAction ckp;
	private void OnApplicationPause(bool paused)
	{
		if(!paused)
		{
			Service.Get<ServerService>().Session(1);
		}
	}
}
