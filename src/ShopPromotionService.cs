/*
 * Decides which one offer is running, stores it in mPrismPromotionType, and counts its time down;
 * a starter bundle takes precedence over a timed sale. InitializePromotionType picks the type.
 * StartPromotionCountdown then rebuilds the offer dictionaries through SetPromotionCD and starts a
 * coroutine that runs once per second. Each second the coroutine shortens every offer's timespan
 * and removes the offers that have run out. When an offer runs out it calls OnPromotionExpired,
 * which updates the player's flags, fires the events and runs InitializePromotionType again.
 * mRunningCountdownCoroutine stops a second coroutine from starting, so it must be cleared
 * wherever the coroutine is stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityExtensions;
using EvbeDor;

public class ShopPromotionService : CSingleton
{
	
	public enum PrismPromotionType {NONE = 0, STARTER_PACK, PRISM_SALES};
	
	/// <summary>
	/// Only InitializePromotionType and OnPromotionExpired write this. It stays NONE until Start
	/// runs.
	/// </summary>
	private PrismPromotionType mPrismPromotionType;
	/// <summary>
	/// Offers being counted down, keyed by dpi. The first offer with a given dpi wins and later
	/// ones are skipped. Once this dictionary is empty, the countdown coroutine ends.
	/// </summary>
	public Dictionary<int, PackPromotion> mPrismPromotionDict = new Dictionary<int, PackPromotion>();
	/// <summary>
	/// Subscription sales, where nodpd is not zero. They are gathered here but never counted down.
	/// </summary>
	public Dictionary<int, PrismPromotion> mSubscriptionPromotionDict = new Dictionary<int, PrismPromotion>();
	
	public delegate void PromotionTimerTickDelegate();
	public PromotionTimerTickDelegate PromotionTimerTick = null;
	public GalnovoAction PromotionExpiry = null;
	public GalnovoAction PromotionRefresh = null;
	public GalnovoAction PromotionAvailable = null;

	/// <summary>
	/// Set just before StartCoroutine and cleared wherever the coroutine stops. It prevents two
	/// countdowns from running at once.
	/// </summary>
	private bool mRunningCountdownCoroutine = false;
	
	void Start()
	{
		InitializePromotionType();
	}
	
	void Update()
	{
		
	}
	
	public bool IsPromotionActive()
	{
		return GetPromotionType() != PrismPromotionType.NONE;
	}

	/// <summary>
	/// The starter pack is tested first, so when both offers qualify, STARTER_PACK is chosen.
	/// </summary>
	public void InitializePromotionType()
	{
		// Check for Starter Pack Activity
		if(IsStarterPackActive())
		{
			mPrismPromotionType = PrismPromotionType.STARTER_PACK;	
		}
		else if(IsPrismPromoActive())
		{
			mPrismPromotionType = PrismPromotionType.PRISM_SALES;
		}
		else
		{
			mPrismPromotionType = PrismPromotionType.NONE;
		}
		
		// Start the Promotion Countdown
		ShopPromotionService s = Service.Get<ShopPromotionService>();
		// The countdown is reached through the service registry, and this step is skipped if no
		// ShopPromotionService is registered.
		if (null != s)
		{
			s.StartPromotionCountdown(); 
		}
		
		HUDService hud = Service.Get<HUDService>();
		
		// Broadcast message
		if (IsPromotionActive())
		{
			// Listeners receive the type that was just chosen.
			if (PromotionAvailable != null)
				PromotionAvailable(mPrismPromotionType);
			
			if (null != hud)
			{
				EvbeDor.Service.Get<HUDService>().EnableNewEventBundleObject(true, HUDHandler.ShopTabAlertType.ShopNotifier);	
			}
		}
		else
		{	
			if (null != hud)
			{
				EvbeDor.Service.Get<HUDService>().EnableNewEventBundleObject(false, HUDHandler.ShopTabAlertType.ShopNotifier);
			}
		}
	}
	
	/// <summary>
	/// Only checks that the pack is unpurchased and has a start time. Whether its time has run out
	/// is decided by the countdown, not here.
	/// </summary>
	public bool IsStarterPackActive()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		
		if(player == null)
			return false;
		
		//check if starter pack has been purchased
		if(player.starter_pack_purchased)
			return false;
		
		//check starter pack start time
		if(player.starter_pack_start_time == 0)
			return false;

		return true;
	}
	
	/// <summary>
	/// Returns true if any sale's window contains the current server time. The loop keeps going
	/// after the first match.
	/// </summary>
	private bool IsPrismPromoActive()
	{
		bool active = false;
		
		IAPService iap = Service.Get<IAPService>();
		if(iap != null && iap.SalePromoList != null)
		{
			foreach (var pair in iap.SalePromoList)
			{
				double startDate = pair.Value.sd;
				double endDate = pair.Value.ed;
				
				if (CheckPrismPromotionDate(startDate, endDate) > 0)
				{
					active = true;
				}
			}
		}
		
		return active;
	}
	
	public PrismPromotionType GetPromotionType()
	{
		return mPrismPromotionType;
	}
	
	/// <summary>
	/// Runs each time any counted offer runs out, even if other offers remain. For a starter pack,
	/// the pre-DLC flag is always expired, and the post-DLC flag is also expired if that phase had
	/// started.
	/// </summary>
	private void OnPromotionExpired()
	{
		switch (mPrismPromotionType)
		{
			case PrismPromotionType.STARTER_PACK:
				mPrismPromotionType = PrismPromotionType.NONE;
				if(GameUtility.GetGamePlayer().starter_pack_postDLC_started)
				{
					GameUtility.GetGamePlayer().setPostDLCStarterPackExpired();
					GameUtility.GetGamePlayer().setPreDLCStarterPackExpired();
				}
				else
				{
					GameUtility.GetGamePlayer().setPreDLCStarterPackExpired();
				}
				break;
			case PrismPromotionType.PRISM_SALES:
				break;
		}
		// if We dont have any other promotions, stop the promotion countdown
		if (mPrismPromotionType == PrismPromotionType.NONE)
		{
			// The countdown stops only when the type became NONE. A sale keeps its type until
			// InitializePromotionType checks it again below.
			StopPromotionCountdown();
		}
		
		// Broadcast message
		if (PromotionExpiry != null)
			PromotionExpiry.InvokeEvent(mPrismPromotionType);
		
		if (PromotionRefresh != null)
			PromotionRefresh.InvokeEvent();		
		
		// Picks the type again and restarts the countdown, so a running sale can take over after a
		// starter pack expires.
		InitializePromotionType();
	}
	
	public void SetStarterPackPurchased()
	{
		GameUtility.GetGamePlayer().starter_pack_purchased = true;
		GameUtility.GetGamePlayer().IsDirty = true;
		// Stop coroutines
		StopCoroutine("PromotionTimerCDCoroutine");
		mRunningCountdownCoroutine = false;
			
		OnPromotionExpired();
		InitializePromotionType();
	}
	public void StartPostDLCStarterPack()
	{
		if(GameUtility.GetGamePlayer().starter_pack_postDLC_started == false && GameUtility.GetGamePlayer().starter_pack_purchased == false)
		{
			GameUtility.GetGamePlayer().starter_pack_postDLC_started = true;
			GameUtility.GetGamePlayer().setStarterPackStartTime();
			InitializePromotionType();
		}

	}
	public void StartPreDLCStarterPack()
	{
		if(GameUtility.GetGamePlayer().starter_pack_preDLC_started == false && GameUtility.GetGamePlayer().starter_pack_purchased == false)
		{
			GameUtility.GetGamePlayer().starter_pack_preDLC_started = true;
			GameUtility.GetGamePlayer().setStarterPackStartTime();
			InitializePromotionType();
		}
	}
		
	/// <summary>
	/// Example: with start 1000 and duration 172800, the end is 173800. At an adjusted time of
	/// 100000, the result is 73800. The result goes negative once the time has passed, and it is 0
	/// when the type is not STARTER_PACK.
	/// </summary>
	public double getStarterPackTimeLeft(long durationSeconds)
	{
		if(mPrismPromotionType != PrismPromotionType.STARTER_PACK)
			return 0;
		
		long start = GameUtility.GetGamePlayer().starter_pack_start_time;
		long end= start + durationSeconds;
		return end - (EvbeDorUtilities.GetCurrentTime() + GameUtility.GetGamePlayer().server_time_difference);
	}	
	
	/// <summary>
	/// Both dictionaries are rebuilt from the current clock. This is why resuming the app can
	/// correct timers that did not tick while it was paused.
	/// </summary>
	private void SetPromotionCD()
	{
		mPrismPromotionDict.Clear();
		mSubscriptionPromotionDict.Clear();
		
		IAPService iap = Service.Get<IAPService>();
		if (mPrismPromotionType == PrismPromotionType.STARTER_PACK)
		{
			var promoList = iap.FirstTimePromoList;
			if (promoList != null)
			{
				foreach (var pair in promoList)
				{
					var s = pair.Value;
					// The duration is in hours and is converted to seconds here, so 24 becomes
					// 86400.
					var leftOverTime = getStarterPackTimeLeft(s.getPromotionDuration() * 60 * 60);
		
					if (leftOverTime > 0 && mPrismPromotionDict.ContainsKey(s.dpi) == false)
					{
						s.timespan = TimeSpan.FromSeconds(leftOverTime);
						mPrismPromotionDict.Add(s.dpi, s);
					}
				}
			}
		}
		else if (mPrismPromotionType == PrismPromotionType.PRISM_SALES)
		{
			var promoList = iap.SalePromoList;
			if (promoList != null)
			{
				foreach (var pair in promoList)
				{
					// A nodpd of 0 marks an ordinary sale. Any other value is gathered as a
					// subscription further down.
					if(pair.Value.nodpd == 0)
					{
						var p = pair.Value;

						var leftOverTime = CheckPrismPromotionDate(p.getStartTime(), p.getEndTime());
						if (leftOverTime > 0 && mPrismPromotionDict.ContainsKey(p.dpi) == false)
						{
							p.timespan = TimeSpan.FromSeconds(leftOverTime);
							mPrismPromotionDict.Add(p.dpi, p);
						}
					}
				}
			}
		}
		
		// Assign Subscription Promotions
		var subscriptionCollection = iap.SalePromoList;
		// Subscriptions are gathered whatever the type is, including NONE.
		if(subscriptionCollection != null)
		{
			foreach (var pair in subscriptionCollection)
			{
				if(pair.Value.nodpd != 0)
				{
					var p = pair.Value;
					if (p.IB == false && false == mSubscriptionPromotionDict.ContainsKey(p.dpi))
					{
						mSubscriptionPromotionDict.Add(p.dpi, p);
					}
				}
			}
		}
	}

	public void StartPromotionCountdown()
	{
		IAPService iap = Service.Get<IAPService>();

		// Without IAP data, both dictionaries keep whatever they held before.
		if(false == iap.DoIAPDataExists())
			return;
		
		switch (mPrismPromotionType)
		{
			case PrismPromotionType.STARTER_PACK:
				SetPromotionCD();
			
				if (mRunningCountdownCoroutine == false)
				{
					mRunningCountdownCoroutine = true;
					StartCoroutine("PromotionTimerCDCoroutine");
				}
				break;
			case PrismPromotionType.PRISM_SALES:
				SetPromotionCD();
			
			
				// Only counted sales start a countdown; with none, its end would start the next one at once.
				if (mRunningCountdownCoroutine == false && mPrismPromotionDict.Count > 0)
				{
					mRunningCountdownCoroutine = true;
					StartCoroutine("PromotionTimerCDCoroutine");
				}
				break;
			default:
				// With type NONE, nothing is counted down, but the rebuild still empties the sale
				// dictionary and fills the subscriptions.
				SetPromotionCD();
				break;
		}
	}
	
	public void StopPromotionCountdown()
	{
		StopCoroutine("PromotionTimerCDCoroutine");
		mRunningCountdownCoroutine = false;
	}
	
	
	/// <summary>
	/// The keys are copied, and expired entries are removed only after the loop over them. This
	/// avoids changing the dictionary while it is being enumerated.
	/// </summary>
	IEnumerator PromotionTimerCDCoroutine()
	{
		while (mPrismPromotionDict.Count > 0)
		{
			List<int> expiredTimespan = new List<int>();
			
			yield return new WaitForSeconds(1);			
			List<int> myKeys= new List<int>(mPrismPromotionDict.Keys);
			
			foreach(var key in myKeys)
			{
				mPrismPromotionDict[key].timespan -= TimeSpan.FromSeconds(1);
				if (mPrismPromotionDict[key].timespan <= TimeSpan.FromSeconds(0))
				{
					expiredTimespan.Add(key);
				}
			}
			var expiredTimespanExists = expiredTimespan.Count > 0;
			
			foreach(var key in expiredTimespan)
			{
				mPrismPromotionDict.Remove(key);
			}
			
			// Fires here only if offers remain. When the last offer runs out, the loop ends and
			// the call after it fires instead, so each second gives at most one expiry.
			if (expiredTimespanExists && mPrismPromotionDict.Count > 0)
			{
				OnPromotionExpired();
			}
			
			if (PromotionTimerTick != null)
				PromotionTimerTick();	
		}
		
		// Also runs right away if the dictionary was already empty when the coroutine started.
		// The flag is cleared first, so a sale that InitializePromotionType finds there starts its
		// own countdown.
		mRunningCountdownCoroutine = false;
		OnPromotionExpired();
	}	
	
	/// <summary>
	/// Returns the seconds left only when the server time lies strictly inside the window, and 0
	/// otherwise. Example: with start 100, end 500 and server time 300, it returns 200.
	/// </summary>
	private double CheckPrismPromotionDate(double startDate, double endDate)
	{
		double currentServerTime = EvbeDorUtilities.GetCurrentTime();
		int server_time_diff = GameUtility.GetGamePlayer().server_time_difference;
	
		// Adds the player's stored offset to the device clock to get the server time.
		double serverTime = server_time_diff + currentServerTime;
		
		if (startDate < serverTime && serverTime < endDate)
		{
			return endDate - serverTime;
		}
		
		return 0.0;
	}
	
	/// <summary>
	/// When the app regains focus, the remaining times are recomputed from the clock. The type is
	/// not chosen again here.
	/// </summary>
	void OnApplicationFocus(bool focusStatus)
	{
		if (focusStatus == true)
		{
			SetPromotionCD();
		}				
	}
	
	void OnApplicationPause(bool pause)
	{
		if (pause == false)
		{		
			SetPromotionCD();
		}		
	}
}
