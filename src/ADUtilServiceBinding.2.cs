using UnityEngine;

public sealed class ADUtilServiceBinding
{
public ADUtilServiceBinding() { }


#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID
	private static AndroidJavaObject m_IADUtilWrapper = null;
	private static AndroidJavaObject IADUtilWrapper
	{
		get {
			if ( m_IADUtilWrapper == null )
			{
				m_IADUtilWrapper = new AndroidJavaObject( "com.unity.ADUtilService.ADUtilService" );
			}
			return m_IADUtilWrapper;
		}
	}
	public static void CreateMIOptimizer() { D.Log("Android [_createMIOptimizer] - Not Supported yet!"); }
	public static /*locale_identifier*/string getCurrentLocale() { return IADUtilWrapper.Call</*locale_identifier*/string>("getCurrentLocale"); }
	public static /*locale_identifier*/string getCurrentDeviceLocale() { return getCurrentLocale(); }
	public static /*locale_identifier*/string getCurrentLanguage() { return IADUtilWrapper.Call</*locale_identifier*/string>("getCurrentLanguage"); }
	public static int getCurrentTimeZone() { return IADUtilWrapper.Call<int>("getCurrentTimeZone"); }
	public static void registerForRemoteNotifcations( ADRemoteNotificationType types ) { IADUtilWrapper.Call("registerForRemoteNotifcations", ADUtilServiceManager.AndroidProjectID); }
	public static void unregisterForRemoteNotifcations() { }
	public static void registerForLocalNotifications( /*utf8*/string content, /*n_sec*/int afterSeconds ) { IADUtilWrapper.Call("registerForLocalNotifications", content, afterSeconds); }
	public static void unregisterForLocalNotifications() { IADUtilWrapper.Call("unregisterForLocalNotifications"); }
	public static ADRemoteNotificationType getEnabledRemoteNotificationTypes() { return ADRemoteNotificationType.None; }
	public static /*count*/int getBadgeCount() { return 0; }
	public static void setBadgeCount( /*count*/int badgeCount ) { D.Log("Android [setBadgeCount] - Not Supported yet!"); }
	public static ADUIInterfaceOrientation getStatusBarOrientation() { return (ADUIInterfaceOrientation)IADUtilWrapper.Call<int>("getStatusBarOrientation"); }
	public static void askForReview(string p_Url, string p_Title, string p_Body, string p_Btn1, string p_Btn2, string p_Btn3) { IADUtilWrapper.Call("askForReview", p_Url, p_Title, p_Body, p_Btn1, p_Btn2, p_Btn3); }
	public static /*true/false*/bool needToShowReview() {
		return IADUtilWrapper.Call<bool>("needToShowReview");
	}
	public static void zipLogFile() { IADUtilWrapper.Call("zipLogFile"); }
	public static void setUserData(string userId, int level, int friendCount)
	{
	}

	public static void trackPurchase(string productId, string currency, double price)
	{
		IADUtilWrapper.Call("trackPurchase", productId, currency, price);
	}
#endif
}
