/*
 * Static helpers that fetch the app version, device id and music state from a Java object. They
 * also keep tokens in PlayerPrefs, passing each value through the Encrypt and Decrypt string
 * extensions. Each value is stored under service plus "+" plus key, so the player key lives at
 * "tokens+KEY" and a session token for "abc" lives at "tokens+s_abc".
 */
using System;
using UnityEngine;
using UnityExtensions;

public sealed class UtilityBinding
{
	private static AndroidJavaObject m_BindingWrapper;
	private static AndroidJavaObject BindingWrapper {
		get {
			if (m_BindingWrapper == null) {
				m_BindingWrapper = new AndroidJavaObject ("com.unity.GameClasses.BindingUtility");
			}
			return m_BindingWrapper;
		}
	}
	
	public static string getBundleIdentifier() { 
		// Always empty on this platform.
		return String.Empty;
	}
	
	public static string getBundleVersion() {
		return BindingWrapper.Call<string> ("getAppVersionName");
	}
	
	public static string getUUID() {
		return BindingWrapper.Call<string> ("getUUID");
	}
	
	public static void storeInKeychain(string service, string key, string secret) {
		// A null or empty secret is ignored, which leaves any stored value unchanged rather than
		// erasing it.
		if (string.IsNullOrEmpty(secret)) {
			return;
		}

		secret = secret.Encrypt();
		PlayerPrefs.SetString(service + "+" + key,  secret);
		// Saves immediately so the value survives an abrupt exit.
		PlayerPrefs.Save();
	}
	
	public static string getFromKeychain(string service, string key) {
		string tempData = string.Empty;

		tempData = PlayerPrefs.GetString(service + "+" + key);
		// A missing key yields an empty string from PlayerPrefs, which is returned without
		// attempting to decrypt.
		if (string.IsNullOrEmpty(tempData)) {
			return string.Empty;
		}
		
		return tempData.Decrypt();
	}
	
	public static void deleteFromKeychain(string service, string key) {
		PlayerPrefs.DeleteKey(service + "+" + key);
	}

	public static bool isNativeMusicPlaying () {
		return BindingWrapper.Call<bool> ("isMusicPlaying");
	}

	//for convenience
	public static void storePlayerKey(string playerKey) {
		storeInKeychain("tokens", "KEY", playerKey);
	}
	
	public static string getPlayerKey() {
		return getFromKeychain("tokens", "KEY");
	}
	
	public static void deletePlayerKey() {
		deleteFromKeychain("tokens", "KEY");
	}
	
	public static void storePlayerToken(string key, string token)
	{
		storeInKeychain("tokens", key, token);
	}
	
	public static string getPlayerToken(string key)
	{
		return getFromKeychain("tokens", key);
	}
	
	public static void storeSessionToken(string key, string token)
	{
		key = "s_" + key;
		storeInKeychain("tokens", key, token);
	}
	
	public static string getSessionToken(string key)
	{
		key = "s_" + key;
		return getFromKeychain("tokens", key);
	}
}
