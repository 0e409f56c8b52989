/*
 * A Unity component that survives scene loads and forwards game calls to ADUtilServiceBinding.
 * Incoming string messages reach its public instance methods, which log them and raise the
 * matching static event. The back and menu handlers also check PopupService and GameStatus before
 * dispatching. MakeAlive must run before any message can find the object. AskForReview and
 * OnRateInAppClickedButton bracket a review prompt by setting and then clearing
 * GameStatus.RatingApp.
 */
using System;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class ADUtilServiceManager : CSingleton {

	private static ADUtilServiceManager s_instance;
	private static GameObject s_gameObject;

	/// <summary>
	/// Passed to native remote-notification registration as its only argument.
	/// </summary>
	public static string AndroidProjectID = "YOUR_GCM_SENDER_ID";

	public static event Action<string> remoteRegistrationDidSucceed;
	public static event Action<string> remoteRegistrationDidFail;
	public static event Action<string> remoteNotificationWasReceived;
	public static event Action<string> galnovoLiveRegistrationDidSucceed;
	public static event Action<string> galnovoLiveRegistrationDidFail;
	public static event Action<string> alertRateInAppClickedButton;
	public static event Action onAndroidBackClicked;
	public static event Action onAndroidMenuClicked;


	/// <summary>
	/// Reuses any instance already in the scene before creating one, so repeated calls still yield
	/// a single component.
	/// </summary>
	public static void MakeAlive() {
		if (s_instance == null) {
			s_instance = FindObjectOfType (typeof(ADUtilServiceManager)) as ADUtilServiceManager;
			if (s_instance == null) {
				// Messages addressed by GameObject name, as with UnitySendMessage, find this
				// component only under this exact name.
				s_gameObject = new GameObject ("ADUtilServiceManager");
				s_instance = s_gameObject.AddComponent<ADUtilServiceManager> ();
			}
		}
	}

	void Awake () {
		// Keeps the component and its GameObject through scene loads, so the handlers stay
		// reachable.
		DontDestroyOnLoad (this);
	}

	public static ADUIInterfaceOrientation GetStatusBarOrientation() {
		return ADUtilServiceBinding.getStatusBarOrientation();
	}

	public static void CreateMIOptimizer() {
		ADUtilServiceBinding.CreateMIOptimizer();
	}
	
	public static void RegisterForRemoteNotifcations(ADRemoteNotificationType types) {
		ADUtilServiceBinding.registerForRemoteNotifcations(types);
	}
	
	public static void UnRegisterForRemoteNotifcations() {
		ADUtilServiceBinding.unregisterForRemoteNotifcations();
	}
	
	public static ADRemoteNotificationType getEnabledRemoteNotificationTypes() {
		return ADUtilServiceBinding.getEnabledRemoteNotificationTypes();
	}
	
	//Badges
	public static int getBadgeCount() {
		return ADUtilServiceBinding.getBadgeCount();
	}
	
	public static void setBadgeCount(int badgeCount) {
		ADUtilServiceBinding.setBadgeCount(badgeCount);
	}
	
	//Local Notifications
	public static void RegisterLocalNotifications(string content, int afterSeconds) {
		ADUtilServiceBinding.registerForLocalNotifications(content, afterSeconds);
	}
	
	public static void UnRegisterLocalNotificatinos() {
		ADUtilServiceBinding.unregisterForLocalNotifications();
	}

	public static int GetCurrentTimeZone() {
		return ADUtilServiceBinding.getCurrentTimeZone();
	}

	public static string GetCurrentLocale() {
		return ADUtilServiceBinding.getCurrentLocale();
	}

    public static string GetCurrentDeviceLocale() {
        return ADUtilServiceBinding.getCurrentDeviceLocale();
    }

	public static bool NeedToShowReview() {
		return ADUtilServiceBinding.needToShowReview();
	}

	public static void AskForReview(string p_Url, string p_Title, string p_Body, string p_Btn1, string p_Btn2, string p_Btn3) {
		// Set before the prompt opens; OnRateInAppClickedButton clears it when a button is
		// pressed.
		GameStatus.RatingApp = true;
		ADUtilServiceBinding.askForReview(p_Url, p_Title, p_Body,	p_Btn1, p_Btn2, p_Btn3);
	}

	public static void ZipLogFile() {
		ADUtilServiceBinding.zipLogFile();
	}
	
	public void OnRemoteRegistrationDidSucceed(string deviceToken) {
		D.Log ("OnRemoteRegistrationDidSucceed : " + deviceToken);
		
		// Events are checked for null because raising one with no subscribers would throw
		// NullReferenceException.
		if (remoteRegistrationDidSucceed != null)
			remoteRegistrationDidSucceed(deviceToken);		
		// The token is registered with the account server for push messages.
		StartCoroutine(RegisterDeviceTokenCoroutine(deviceToken));
	}
	
	public void OnRemoteRegistrationDidFail(string error) {
		D.Log ("OnRemoteRegistrationDidFail : " + error);
		
		if (remoteRegistrationDidFail != null)
			remoteRegistrationDidFail(error);
	}
	
	
	public void OnRemoteNotificationWasReceived(string json) {
		D.Log ("OnRemoteNotificationWasReceived : " + json);
		
		if (remoteNotificationWasReceived != null)
			remoteNotificationWasReceived(json);
	}
	
	public void OnGalnovoLiveRegistrationDidSucceed(string empty) {
		D.Log ("OnGalnovoLiveRegistrationDidSucceed : " + empty);
		
		if (galnovoLiveRegistrationDidSucceed != null)
			galnovoLiveRegistrationDidSucceed(empty);
		
	}
	
	public void OnGalnovoLiveRegistrationDidFail(string error) {

		D.Log ("OnGalnovoLiveRegistrationDidFail : " + error);
		
		if (galnovoLiveRegistrationDidFail != null)
			galnovoLiveRegistrationDidFail(error);
	}

	/// <summary>
	/// Only the most recently subscribed handler runs. With A subscribed and then B, B alone
	/// handles the press, and the last subscriber owns the button until it unsubscribes. Nothing
	/// runs while PopupService is polling.
	/// </summary>
	public void OnAndroidBackClicked () {

        if (!Service.Get<PopupService>().IsPolling) {
    		Debug.Log("UnityLogCat---->++++on android back button clicked++++");
	    	Debug.Log("onAndroidBackClicked: " + onAndroidBackClicked);

            if (onAndroidBackClicked != null) {
                // GetInvocationList returns handlers in subscription order, so the last element is
                // the newest.
                var delegates = onAndroidBackClicked.GetInvocationList();

                if (delegates != null && delegates.Length > 0) {
                    var length = delegates.Length;
                    var delegateAction = delegates[length-1];

                    if (delegateAction != null) {
                        // Invoked by reflection with no arguments; an exception thrown by the
                        // handler arrives wrapped in TargetInvocationException.
                        delegateAction.Method.Invoke(delegateAction.Target, null);            
                    } else {
                        D.Error ("delegateAction == null");
                    }
                }
            }
        }

	}

	public void OnAndroidMenuClicked() {
        // Menu presses are dropped while PopupService is polling or while GameStatus.IdleInGame is
        // false.
        if (!Service.Get<PopupService>().IsPolling && GameStatus.IdleInGame) {
            D.Log("UnityLogCat---->++++on android menu button clicked++++");

            if (onAndroidMenuClicked != null)
                onAndroidMenuClicked.InvokeEvent();
        }
	}
	
	/// <summary>
	/// Forwards the pressed button's title to listeners after clearing the rating flag.
	/// </summary>
	public void OnRateInAppClickedButton(string title) {
		GameStatus.RatingApp = false;
		
		if (alertRateInAppClickedButton != null)
			alertRateInAppClickedButton(title);
	}

	public void OnReceiveMemoryWarning() {
		// Responds by asking AssetService to unload unused assets.
		Service.Get<AssetService> ().UnloadUnusedAssetsFromResource ();
	}

    public static void SetUserData(string userId, int level, int friendCount) {
        ADUtilServiceBinding.setUserData(userId, level, friendCount);
    }

    public static void TrackPruchase(string productId, string currency, double price) {
        ADUtilServiceBinding.trackPurchase(productId, currency, price);
    }


    /// <summary>
    /// Waits for the server registration request to finish and logs only on Success; every other
    /// status ends the coroutine silently.
    /// </summary>
    private System.Collections.IEnumerator RegisterDeviceTokenCoroutine(string deviceToken) {
        D.Log("UnityLogCat---->start device token galnovo live registration");

        var request = Service.Get<ServerService>().RegisterGalnovoLiveDeviceToken(deviceToken, 1, null);
        yield return request.UntilDone;

        StatusCode responseType = request.Response.Status;
        switch (responseType) {
        case StatusCode.Success:
            D.Log("++++++device token registration done++++");
            D.Log("UnityLogCat---->device token galnovo live registration done");
            break;
        }
        yield return null;
    }
    


        
}
