/*
 * Stands in for the MoPub ads plug-in (MoPubHelper, MoPubAndroidManager's events and the banner
 * enums). No ad loads and nothing is shown: banners are not made, no interstitial is ever ready,
 * and each banner or interstitial request is logged with its keywords and answers with its failed
 * event.
 */
using System;

public enum MNMoPubBannerType
{
	eMNMoPubBannerType320x50,
	eMNMoPubBannerTypeHeader,
	eMNMoPubBannerTypeTreasureChest
}

public enum MNMoPubAdPlacement
{
	eMNMoPubAdPlacementLowerLeft,
	eMNMoPubAdPlacementLowerRight
}

public static class MoPubAndroidManager
{
	public static event Action onAdLoadedEvent;
	public static event Action onAdFailedEvent;
	public static event Action onAdClickedEvent;
	public static event Action onAdExpandedEvent;
	public static event Action onAdCollapsedEvent;
	public static event Action onInterstitialLoadedEvent;
	public static event Action onInterstitialFailedEvent;
	public static event Action onInterstitialShownEvent;
	public static event Action onInterstitialClickedEvent;
	public static event Action onInterstitialDismissedEvent;

	internal static void AdFailed()
	{
		if (onAdFailedEvent != null)
		{
			onAdFailedEvent();
		}
	}

	internal static void InterstitialFailed()
	{
		if (onInterstitialFailedEvent != null)
		{
			onInterstitialFailedEvent();
		}
	}
}

public static class MoPubHelper
{
	public static void ReportApplicationOpen(string appId)
	{
	}

	public static void CreateBanner(string adUnitId, MNMoPubAdPlacement placement, MNMoPubBannerType type, string keywords, int x = 0, int y = 0, int width = 0, int height = 0)
	{
		UnityEngine.Debug.Log("MoPub: banner " + adUnitId + " asked for with keywords " + keywords + ": no ad");
		MoPubAndroidManager.AdFailed();
	}

	public static void HideBanner(string adUnitId)
	{
	}

	public static void DestroyBanner(string adUnitId)
	{
	}

	public static bool IsInterstitalAdReady(string adUnitId)
	{
		return false;
	}

	public static void RequestInterstitialWithKeywords(string adUnitId, string keywords)
	{
		UnityEngine.Debug.Log("MoPub: interstitial " + adUnitId + " asked for with keywords " + keywords + ": no ad");
		MoPubAndroidManager.InterstitialFailed();
	}

	public static void ShowInterstitial(string adUnitId)
	{
	}
}
