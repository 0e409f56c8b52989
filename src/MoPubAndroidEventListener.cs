/*
 * Connects this component to the Android MoPub ad events for as long as it is enabled. OnEnable
 * subscribes one handler to each banner and interstitial event, and OnDisable removes the same
 * set, so re-enabling does not double the calls and a destroyed component is not called back. Most
 * handlers only log. The interstitial handlers show the ad as soon as it loads, and they mute
 * sound and set GameStatus.ShowingInterstitial while it is on screen.
 */
using UnityEngine;

public class MoPubAndroidEventListener : MonoBehaviour
{

	private void OnEnable()
	{
		// Listen to all impression-related events
		MoPubAndroidManager.onAdLoadedEvent += onAdLoadedEvent;
		MoPubAndroidManager.onAdFailedEvent += onAdFailedEvent;
		MoPubAndroidManager.onAdClickedEvent += onAdClickedEvent;
		MoPubAndroidManager.onAdExpandedEvent += onAdExpandedEvent;
		MoPubAndroidManager.onAdCollapsedEvent += onAdCollapsedEvent;

		// Listen to all interstitial-related events
		MoPubAndroidManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
		MoPubAndroidManager.onInterstitialFailedEvent += onInterstitialFailedEvent;
		MoPubAndroidManager.onInterstitialShownEvent += onInterstitialShownEvent;
		MoPubAndroidManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
		MoPubAndroidManager.onInterstitialDismissedEvent += onInterstitialDismissedEvent;
	}

	private void OnDisable()
	{
		// Banners are dismissed through CyteraBridge whenever this component is disabled.
		CyteraBridge.dismissMoPubBanners();
		// Remove all listeners

		// Impressions
		MoPubAndroidManager.onAdLoadedEvent -= onAdLoadedEvent;
		MoPubAndroidManager.onAdFailedEvent -= onAdFailedEvent;
		MoPubAndroidManager.onAdClickedEvent -= onAdClickedEvent;
		MoPubAndroidManager.onAdExpandedEvent -= onAdExpandedEvent;
		MoPubAndroidManager.onAdCollapsedEvent -= onAdCollapsedEvent;

		// Interstitials
		MoPubAndroidManager.onInterstitialLoadedEvent -= onInterstitialLoadedEvent;
		MoPubAndroidManager.onInterstitialFailedEvent -= onInterstitialFailedEvent;
		MoPubAndroidManager.onInterstitialShownEvent -= onInterstitialShownEvent;
		MoPubAndroidManager.onInterstitialClickedEvent -= onInterstitialClickedEvent;
		MoPubAndroidManager.onInterstitialDismissedEvent -= onInterstitialDismissedEvent;
	}

	// Impressions
	void onAdLoadedEvent()
	{
		// Banner events only log and change no state.
		Debug.Log("onAdLoadedEvent");
	}

	void onAdFailedEvent()
	{
		Debug.Log("onAdFailedEvent");
	}

	void onAdClickedEvent()
	{
		Debug.Log("onAdClickedEvent");
	}

	void onAdExpandedEvent()
	{
		Debug.Log("onAdExpandedEvent");
	}

	void onAdCollapsedEvent()
	{
		Debug.Log("onAdCollapsedEvent");
	}

	// Interstitials
	void onInterstitialLoadedEvent()
	{
		// A loaded interstitial is shown immediately, with no check of game state.
		CyteraBridge.showLoadedInterstitial();
	}

	void onInterstitialFailedEvent()
	{
		Debug.Log("onInterstitialFailedEvent");
	}

	void onInterstitialShownEvent()
	{
		Debug.Log("onInterstitialShownEvent");
		// The flag and the mute set here are undone only by the dismissed handler.
		GameStatus.ShowingInterstitial = true;
		//Turn off audio while playing ad
		EvbeDor.Service.Get<SoundService>().muteAllSound();
	}

	void onInterstitialClickedEvent()
	{
		Debug.Log("onInterstitialClickedEvent");
	}

	void onInterstitialDismissedEvent()
	{
		Debug.Log("onInterstitialDismissedEvent");
		GameStatus.ShowingInterstitial = false;
		EvbeDor.Service.Get<SoundService>().unMuteAllSound();
	}
}
