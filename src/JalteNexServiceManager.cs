/*
 * Wraps native device services behind static methods and turns native callbacks into static
 * events. The static methods forward straight to ADUtilServiceBinding for notifications, badge
 * counts, locale, time zone, review prompts and tracking. The instance On methods log each
 * callback and raise the matching event when it has subscribers. MakeAlive finds or creates the
 * component, and Awake keeps it across scene loads. Back and menu presses are filtered by popup
 * and game state before any handler runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class JalteNexServiceManager : CSingleton {
    private static JalteNexServiceManager   s_instance = null;
	private static GameObject s_gameObject;

	public static string AndroidProjectID = "YOUR_ANDROID_PROJECT_ID";
	
	public static event Action< string > remoteRegistrationDidSucceed;
	public static event Action< string > remoteRegistrationDidFail;
	public static event Action< string > remoteNotificationWasReceived;
		
	public static event Action< string > galnovoLiveRegistrationDidSucceed;
	public static event Action< string > galnovoLiveRegistrationDidFail;

	public static event Action< string > alertRateInAppClickedButton;

	public static event Action onAndroidBackClicked;
	public static event Action onAndroidMenuClicked;

	/// <summary>
	/// Reuses an instance already in the scene, otherwise creates one on a new GameObject named
	/// after the class.
	/// </summary>
	public static void MakeAlive() {
		
		if (s_instance == null) {
			s_instance = FindObjectOfType(typeof(JalteNexServiceManager)) as JalteNexServiceManager;
			if (s_instance == null) {
				s_gameObject = new GameObject("JalteNexServiceManager");
				s_instance = s_gameObject.AddComponent<JalteNexServiceManager>();				
			}
		}
	}
	
	void Awake() {
		DontDestroyOnLoad(this);
	}

	/*
		UIInterface Orientation
	 */
	public static ADUIInterfaceOrientation GetStatusBarOrientation() {
		return ADUtilServiceBinding.getStatusBarOrientation();
	}

	/*
		Misc Optimizers
	 */
	public static void CreateMIOptimizer() {
		ADUtilServiceBinding.CreateMIOptimizer();
	}

	/*
		For Local and Remote Notifications
	 */	
	public static void RegisterForRemoteNotifcations(ADRemoteNotificationType types) 
	{	
		ADUtilServiceBinding.registerForRemoteNotifcations(types);
	}
	
	public static void UnRegisterForRemoteNotifcations() {
		ADUtilServiceBinding.unregisterForRemoteNotifcations();
	}

	public static ADRemoteNotificationType getEnabledRemoteNotificationTypes()
	{
		return ADUtilServiceBinding.getEnabledRemoteNotificationTypes();
	}

	public static int getBadgeCount() {
		return ADUtilServiceBinding.getBadgeCount();	
	}

	public static void setBadgeCount(int badgeCount) {
		ADUtilServiceBinding.setBadgeCount(badgeCount);
	}

	public static void RegisterLocalNotifications(string content, int afterSeconds) {
		ADUtilServiceBinding.registerForLocalNotifications(content, afterSeconds);
	}
	
	public static void UnRegisterLocalNotificatinos() {
		ADUtilServiceBinding.unregisterForLocalNotifications();
	}

	/*
		Time Zone util
	*/
	public static int GetCurrentTimeZone() {
		return ADUtilServiceBinding.getCurrentTimeZone();
	}

	/*
		locale
	*/
	public static string GetCurrentLocale() {
		return ADUtilServiceBinding.getCurrentLocale();
	}

	public static string GetCurrentDeviceLocale() {
		return ADUtilServiceBinding.getCurrentDeviceLocale();
	}
	/*
		AppReview util
	 */
	public static bool NeedToShowReview() {
		return ADUtilServiceBinding.needToShowReview();
	}
	
	public static void AskForReview(string p_Url, string p_Title
	                                , string p_Body, string p_Btn1, string p_Btn2, string p_Btn3) {
		// Marks a rating prompt as open; OnRateInAppClickedButton clears the flag when one of its
		// buttons is pressed.
		GameStatus.RatingApp = true;
		
		
		ADUtilServiceBinding.askForReview(p_Url, p_Title
		                                  , p_Body, p_Btn1, p_Btn2, p_Btn3);
		
	}

	/*
		Zip Log File
	 */
	public static void ZipLogFile() {
		ADUtilServiceBinding.zipLogFile();
	}

	/// <summary>
	/// Each native callback below logs its payload and raises its event only when there are
	/// subscribers, so a callback with no listeners is just logged.
	/// </summary>
	public void OnRemoteRegistrationDidSucceed(string deviceToken) {
		D.Log("OnRemoteRegistrationDidSucceed : " + deviceToken, false);
		
		if (remoteRegistrationDidSucceed != null)
			remoteRegistrationDidSucceed(deviceToken);
	}
	
	public void OnRemoteRegistrationDidFail(string error) {
		D.Log("OnRemoteRegistrationDidFail : " + error, false);
		
		if (remoteRegistrationDidFail != null)
			remoteRegistrationDidFail(error);
	}

	public void OnRemoteNotificationWasReceived(string json) {

		D.Log("OnRemoteNotificationWasReceived : " + json, false);
		
		if (remoteNotificationWasReceived != null)
			remoteNotificationWasReceived(json);
	}

	public void OnGalnovoLiveRegistrationDidSucceed(string empty) {

		D.Log("OnGalnovoLiveRegistrationDidSucceed : " + empty, false);
		
		if (galnovoLiveRegistrationDidSucceed != null)
			galnovoLiveRegistrationDidSucceed(empty);
	}
	
	public void OnGalnovoLiveRegistrationDidFail(string error) {
		
		D.Log("OnGalnovoLiveRegistrationDidFail : " + error, false);
		
		if (galnovoLiveRegistrationDidFail != null)
			galnovoLiveRegistrationDidFail(error);
	}

	public void OnAndroidBackClicked() {

		// Back presses are dropped while the popup service is polling.
		if (Service.Get<PopupService>().IsPolling == true) {
			return;
		}

		D.Log("UnityLogCat---->++++on android back button clicked++++", false);
		
		if (onAndroidBackClicked != null) {
			// Only the most recently subscribed handler runs, so the newest subscriber takes the
			// back press and earlier ones get it only after it unsubscribes. The handler is called
			// by reflection with no arguments, which fits the parameterless Action type.
			Delegate[] invokeList = onAndroidBackClicked.GetInvocationList();

			if (invokeList != null && invokeList.Length > 0) {
				int lastItem = invokeList.Length - 1;
				Delegate thisInvokeEvent = invokeList[lastItem];
				thisInvokeEvent.Method.Invoke(thisInvokeEvent.Target, null);
			}
		}
	}

	public void OnAndroidMenuClicked() {
		// Menu presses are dropped while the popup service is polling or while the game is not
		// idle. Unlike the back button, the whole event goes to InvokeEvent instead of one chosen
		// handler.
		if (Service.Get<PopupService>().IsPolling == true
		    || GameStatus.IdleInGame == false) {
			return;
		}
		
		D.Log("UnityLogCat---->++++on android menu button clicked++++", false);
		
		if (onAndroidMenuClicked != null) {
			onAndroidMenuClicked.InvokeEvent();
		}
	}

	public void OnRateInAppClickedButton(string title) {
		GameStatus.RatingApp = false;
		
		if(alertRateInAppClickedButton != null) {
			alertRateInAppClickedButton(title);
		}
	}

	public void OnReceiveMemoryWarning(){
		// A memory warning unloads unused assets through the asset service.
		Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
	}
	#region AD Tracker
	public static void SetUserData(string userId, int level, int friendCount) {

		ADUtilServiceBinding.setUserData(userId, level, friendCount);
	}
	
	//currency : The ISO 4217 currency code for the actual transaction-currency used. For example EUR, USD, CAD.
	public static void TrackPruchase(string productId, string currency, double price) {
		
		ADUtilServiceBinding.trackPurchase(productId, currency, price);
	}

	#endregion AD Tracker

	/// <summary>
	/// Registers the device token with the server and waits on UntilDone before reading the status.
	/// Only an OK status is logged; other outcomes end without a message.
	/// </summary>
	private IEnumerator RegisterDeviceTokenCoroutine(string deviceToken) {
		D.Log("UnityLogCat---->start device token galnovo live registration", false);
		var request = Service.Get<ServerService>().RegisterGalnovoLiveDeviceToken(deviceToken);
		yield return request.UntilDone;
		
		var responseType = request.Response.Status;
		if (responseType == StatusCode.OK) {

			D.Log("++++++device token registration done++++", false);

			D.Log("UnityLogCat---->device token galnovo live registration done", false);
		}
		
		yield return null;
	}
}
