using UnityEngine;
using EvbeDor;

	

using JsonFx.Json;

public class PluginBindingService: CSingleton
{
	#if UNITY_IPHONE || UNITY_ANDROID
	
	public PluginBindingService(){
	}
	
	public void OnCyteraPopupClose()
	{
		GameStatus.ShowingInterstitial = false;
		Service.Get<SoundService>().unMuteAllSound();
	}
	
	public void OnCyteraPopupOpen()
	{
		GameStatus.ShowingInterstitial = true;
		Service.Get<SoundService>().muteAllSound();
	}
	#endif
	
}
