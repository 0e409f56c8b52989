/*
 * Marks an interstitial as showing and mutes all sound while the Cytera popup is open, and undoes
 * both when it closes.
 */
using UnityEngine;

public class PluginBindingService : EvbeDor.CSingleton {
	
	public void OnCyteraPopupClose() {
		GameStatus.ShowingInterstitial = false;
		EvbeDor.Service.Get<SoundService>().unMuteAllSound();
	}
	
	public void OnCyteraPopupOpen() {
		GameStatus.ShowingInterstitial = true;
		EvbeDor.Service.Get<SoundService>().muteAllSound();
	}
}
