/*
 * A thin static bridge from C# to one Java object on Android. Each method calls the matching Java
 * method through a single lazily created AndroidJavaObject. Calls with no Android counterpart
 * return fixed values or only log.
 */
using UnityEngine;

public sealed class ADUtilServiceBinding {


	private static AndroidJavaObject m_IADUtilWrapper;
	/// <summary>
	/// Created on first use and then shared by every call for the rest of the process.
	/// </summary>
	private static AndroidJavaObject IADUtilWrapper {
		get {
			if (m_IADUtilWrapper == null) {
				m_IADUtilWrapper = new AndroidJavaObject ("com.unity.ADUtilService.ADUtilService");
			}
			return m_IADUtilWrapper;
		}
	}
	
	public static void CreateMIOptimizer() {
		D.Log ("Android [_createMIOptimizer] - Not Supported yet!");
	}

    public static string getCurrentLocale() {
		return IADUtilWrapper.Call<string> ("getCurrentLocale");
	}

    public static string getCurrentDeviceLocale() {
        return getCurrentLocale();
    }

	public static string getCurrentLanguage() {
		return IADUtilWrapper.Call<string> ("getCurrentLanguage");
	}
		
	public static int getCurrentTimeZone() {
		return IADUtilWrapper.Call<int> ("getCurrentTimeZone");
	}

	//push notification
	public static void registerForRemoteNotifcations(ADRemoteNotificationType types) {
		// The types argument is not passed on; native registration receives only
		// ADUtilServiceManager.AndroidProjectID.
		IADUtilWrapper.Call("registerForRemoteNotifcations", ADUtilServiceManager.AndroidProjectID);
	}
	
	public static void unregisterForRemoteNotifcations() {
		//don't implement for Android
	}
	
	//local push
	public static void registerForLocalNotifications(string content, int afterSeconds) {
		IADUtilWrapper.Call("registerForLocalNotifications", content, afterSeconds);
	}
	
	public static void unregisterForLocalNotifications() {
		IADUtilWrapper.Call("unregisterForLocalNotifications");
	}
		
	public static ADRemoteNotificationType getEnabledRemoteNotificationTypes() {
		// Always None here, and getBadgeCount always returns 0, whatever the device settings.
		return ADRemoteNotificationType.None;
	}
	
	//badge
	public static int getBadgeCount() {
		return 0;
	}
	
	public static void setBadgeCount(int badgeCount) {
		D.Log ("Android [setBadgeCount] - Not Supported yet!");
	}
	
	public static ADUIInterfaceOrientation getStatusBarOrientation() {
		// The Java int is cast straight to the enum, so the native side must use the same
		// numbering as ADUIInterfaceOrientation.
		return (ADUIInterfaceOrientation)IADUtilWrapper.Call<int> ("getStatusBarOrientation");
	}
	
	public static void askForReview(string p_Url, string p_Title, string p_Body, string p_Btn1, string p_Btn2, string p_Btn3) {
		IADUtilWrapper.Call ("askForReview", p_Url, p_Title, p_Body, p_Btn1, p_Btn2, p_Btn3);
	}
	
	public static bool needToShowReview() {
		return IADUtilWrapper.Call<bool> ("needToShowReview");
	}

	public static void zipLogFile() {
		IADUtilWrapper.Call ("zipLogFile");
	}

    public static void setUserData(string userId, int level, int friendCount) {
        //NOT USED FOR ANDROID YET
    }

    public static void trackPurchase(string productId, string currency, double price) {
        // Price is passed as a double, so the Java method must accept that type for the call to
        // resolve.
        IADUtilWrapper.Call("trackPurchase", productId, currency, price);
    }


}
