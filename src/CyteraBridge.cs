/*
 * Static wrapper over an Android Java bridge object plus MoPub banners and interstitials driven
 * through MoPubHelper. setMoPubKeywords builds a keyword string that is stored in a static field
 * and passed to every later banner and interstitial request, so requests made before it runs send
 * null keywords. Each banner is created at most once per process, because its shown flag is set
 * here and never cleared. isTablet picks between tablet and phone ad units everywhere; a pending
 * interstitial id is kept between a load call and showLoadedInterstitial.
 */
using UnityEngine;

public static class CyteraBridge
{
	static AndroidJavaObject s_cyteraBridge = null;
	/// <summary>
	/// Created on first access and then reused for every later call; AndroidJavaObject only reaches
	/// Java on an Android player.
	/// </summary>
	static AndroidJavaObject AndroidCyteraBridge	{ get { return s_cyteraBridge ?? (s_cyteraBridge = new AndroidJavaObject("com.cytera.CyteraBridge")); } }
	
	public static void comScoreStart()
	{
		AndroidCyteraBridge.Call("comScoreStart");
	}

	public static void moreCyteraButtonPressed()
	{
		AndroidCyteraBridge.Call("moreCyteraButtonPressed");
		AnalyticsManager.trackMoreCyteraButtonPressed();
	}
	
	/// <summary>
	/// Ad unit id of an interstitial that was requested but not yet shown; null when nothing is
	/// pending.
	/// </summary>
	private static string interstitialId = null;
	/// <summary>
	/// Set only by setMoPubKeywords; null until that has run.
	/// </summary>
	private static string mopubKeywords;
	/// <summary>
	/// Set once the banner is created and never reset here, so the show methods stay no-ops
	/// afterwards, even after dismissMoPubBanners.
	/// </summary>
	private static bool shownMoPubBanner = false;
	private static bool shownMoPubTileBanner = false;
	
	public static void setMoPubKeywords(int curLevel, int highestLevel, int age, bool payer)
	{
		// Age buckets map to 1..12 (e.g. 20 gives 7, 17 gives 6); negative ages match no branch
		// and stay 0.
		int ageValue = 0;
		if (age >= 0 && age <= 3)
		{
			ageValue = 1;
		}
		else if (age >= 4 && age <= 6)
		{
			ageValue = 2;
		}
		else if (age >= 7 && age <= 9)
		{
			ageValue = 3;
		}
		else if (age >= 10 && age <= 12)
		{
			ageValue = 4;
		}
		else if (age >= 13 && age <= 15)
		{
			ageValue = 5;
		}
		else if (age >= 16 && age <= 17)
		{
			ageValue = 6;
		}
		else if (age >= 18 && age <= 24)
		{
			ageValue = 7;
		}
		else if (age >= 25 && age <= 34)
		{
			ageValue = 8;
		}
		else if (age >= 35 && age <= 44)
		{
			ageValue = 9;
		}
		else if (age >= 45 && age <= 54)
		{
			ageValue = 10;
		}
		else if (age >= 55 && age <= 64)
		{
			ageValue = 11;
		}
		else if (age >= 65)
		{
			ageValue = 12;
		}
		
		int payerValue = 0;
		if (payer)
		{
			payerValue = 1;
		}

		string deviceType = SystemInfo.deviceModel;
		// Commas separate the keyword pairs, so a model string "a,b" becomes "a_b" to keep it
		// inside one pair.
		deviceType = deviceType.Replace(',', '_');

		// Example: highestLevel 12, age 20, payer true, model "X" gives
		// "DAS_rp_hlev:12,DAS_rp_age:7,DAS_rp_mon:1,DAS_rp_dev:X,DAS_rp_rot:0".
		mopubKeywords = "DAS_rp_hlev:" + highestLevel + ",DAS_rp_age:" + ageValue + ",DAS_rp_mon:" + payerValue + ",DAS_rp_dev:" + deviceType + ",DAS_rp_rot:0";
	}
	
	public static void showMoPubBanner()
	{
		if (!shownMoPubBanner)
		{
			// The tablet header banner is used only when the screen is also wider than 728 pixels;
			// narrower tablets fall back to the phone 320x50 unit.
			if (isTablet() && (Screen.width > 728))
			{
				string keywords = mopubKeywords;
				MoPubHelper.CreateBanner("MOPUB_BANNER_TABLET_AD_UNIT_ID", MNMoPubAdPlacement.eMNMoPubAdPlacementLowerLeft, MNMoPubBannerType.eMNMoPubBannerTypeHeader, keywords);
			}
			else
			{
				string keywords = mopubKeywords;
				MoPubHelper.CreateBanner("MOPUB_BANNER_PHONE_AD_UNIT_ID", MNMoPubAdPlacement.eMNMoPubAdPlacementLowerLeft, MNMoPubBannerType.eMNMoPubBannerType320x50, keywords);
			}
			
			shownMoPubBanner = true;
		}
	}
	
	public static void showMoPubTileBanner()
	{
		if (!shownMoPubTileBanner)
		{
			if (isTablet())
			{
				string keywords = mopubKeywords;
				MoPubHelper.CreateBanner("MOPUB_TILE_TABLET_AD_UNIT_ID", MNMoPubAdPlacement.eMNMoPubAdPlacementLowerRight, MNMoPubBannerType.eMNMoPubBannerTypeTreasureChest, keywords, 0, 0, 72, 72);
			}
			else
			{
				string keywords = mopubKeywords;	
				MoPubHelper.CreateBanner("MOPUB_TILE_PHONE_AD_UNIT_ID", MNMoPubAdPlacement.eMNMoPubAdPlacementLowerRight, MNMoPubBannerType.eMNMoPubBannerTypeTreasureChest, keywords, 0, 0, 57, 57);
			}
			
			shownMoPubTileBanner = true;
		}
	}

	public static void dismissMoPubBanners()
	{
		// Recomputes the same condition as showMoPubBanner instead of remembering which unit was
		// created, so a screen width change between show and dismiss targets the other id.
		if (isTablet() && (Screen.width > 728))
		{
			MoPubHelper.HideBanner("MOPUB_BANNER_TABLET_AD_UNIT_ID");
			MoPubHelper.DestroyBanner("MOPUB_BANNER_TABLET_AD_UNIT_ID");
		}
		else
		{
			MoPubHelper.HideBanner("MOPUB_BANNER_PHONE_AD_UNIT_ID");
			MoPubHelper.DestroyBanner("MOPUB_BANNER_PHONE_AD_UNIT_ID");
		}

		if (isTablet())
		{
			MoPubHelper.HideBanner("MOPUB_TILE_TABLET_AD_UNIT_ID");
			MoPubHelper.DestroyBanner("MOPUB_TILE_TABLET_AD_UNIT_ID");
		}
		else
		{
			MoPubHelper.HideBanner("MOPUB_TILE_PHONE_AD_UNIT_ID");
			MoPubHelper.DestroyBanner("MOPUB_TILE_PHONE_AD_UNIT_ID");
		}
	}
	
	public static void loadPreGameInterstitial()
	{
		if (isTablet())
		{
			interstitialId = "MOPUB_PREGAME_INTERSTITIAL_TABLET_AD_UNIT_ID";
		}
		else
		{
			interstitialId = "MOPUB_PREGAME_INTERSTITIAL_PHONE_AD_UNIT_ID";
		}

		// A ready ad is shown now and the id cleared; otherwise the request is sent and the id
		// kept so showLoadedInterstitial can show it later.
		if (MoPubHelper.IsInterstitalAdReady(interstitialId))
		{
			MoPubHelper.ShowInterstitial(interstitialId);
			interstitialId = null;
		}
		else
		{
			MoPubHelper.RequestInterstitialWithKeywords(interstitialId, mopubKeywords);
		}
	}
	
	public static void loadPostGameInterstitial()
	{
		if (isTablet())
		{
			interstitialId = "MOPUB_POSTGAME_INTERSTITIAL_TABLET_AD_UNIT_ID";
		}
		else
		{
			interstitialId = "MOPUB_POSTGAME_INTERSTITIAL_PHONE_AD_UNIT_ID";
		}

		if (MoPubHelper.IsInterstitalAdReady(interstitialId))
		{
			MoPubHelper.ShowInterstitial(interstitialId);
			interstitialId = null;
		}
		else
		{
			MoPubHelper.RequestInterstitialWithKeywords(interstitialId, mopubKeywords);
		}
	}

	public static void showLoadedInterstitial()
	{
		// Shows whatever id is pending without checking readiness, then clears it, so a second
		// call does nothing until another load.
		if (!string.IsNullOrEmpty(interstitialId))
		{
			MoPubHelper.ShowInterstitial(interstitialId);
		}
		
		interstitialId = null;
	}

	private static bool isTablet()
	{
		// Screen size in inches; the squared diagonal above 36 means a diagonal over 6 inches.
		// Example: 1536x2048 at 264 dpi gives about 5.8 by 7.8 inches, 94 > 36, tablet; 720x1280
		// at 320 dpi gives 2.25 by 4, about 21, phone.
		float width  = Screen.width  / Screen.dpi;
		float height = Screen.height / Screen.dpi;
		float size = width*width + height*height;
		return size > 36;
	}
}
