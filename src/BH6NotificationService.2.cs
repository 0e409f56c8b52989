/*
 * Schedules local notifications through ELANNotification, each titled with the game title and
 * opening the same activity class: a one-off message at a given time, an "energy full" reminder,
 * and three come-back-to-play reminders at one, seven and thirty days. Start loads or creates a
 * persistent id for each of the four saved kinds in PlayerPrefs. The resched methods pass those
 * ids to CreateOrUpdateNotification, which builds the notification with the id the first time its
 * field is null and reuses the object afterwards. The resched methods do nothing without a game
 * player or when push notifications are off.
 */
using UnityEngine;
using System;

public class BH6NotificationService : EvbeDor.CSingleton {
	// we reuse a notification object for simple, one-time notifications
	private ELANNotification reusableNotification;
	
	// energy notification
	private ELANNotification energyNotification;
	
	// latest 3 return to play nudges
	private ELANNotification oneDayNotification;
	private ELANNotification sevenDayNotification;
	private ELANNotification monthNotification;
	
	// Notification id for each kind of notification that need to be saved.
	private int energyKey;
	/// <summary>
	/// Each key is stored in PlayerPrefs under its own name, so the same id is used across
	/// restarts; a key still at 0 because Start has not run makes CreateOrUpdateNotification use
	/// the parameterless constructor.
	/// </summary>
	private int oneDayKey;
	private int sevenDayKey;
	private int monthKey;
	void Start () {
		energyKey = PlayerPrefs.GetInt("ENERGY_NOTIFY_KEY", 0);
		// 0 is the PlayerPrefs default here and means no key was saved yet; a new key is the
		// milliseconds since startup plus a random int from 0 up to but not including
		// Int32.MaxValue/2, e.g. 1500 ms and 1000000 give 1001500.
		if ( energyKey == 0 ) {		
			energyKey = (int)(Time.time*1000.0f) + (int)UnityEngine.Random.Range(0, Int32.MaxValue/2);
			PlayerPrefs.SetInt("ENERGY_NOTIFY_KEY", energyKey);
		}
		
		oneDayKey = PlayerPrefs.GetInt("ONEDAY_NOTIFY_KEY", 0);
		if ( oneDayKey == 0 ) {		
			oneDayKey = (int)(Time.time*1000.0f) + (int)UnityEngine.Random.Range(0, Int32.MaxValue/2);
			PlayerPrefs.SetInt("ONEDAY_NOTIFY_KEY", oneDayKey);
		}

		sevenDayKey = PlayerPrefs.GetInt("SEVEN_DAY_NOTIFY_KEY", 0);
		if ( sevenDayKey == 0 ) {		
			sevenDayKey = (int)(Time.time*1000.0f) + (int)UnityEngine.Random.Range(0, Int32.MaxValue/2);
			PlayerPrefs.SetInt("SEVEN_DAY_NOTIFY_KEY", sevenDayKey);
		}
		
		monthKey = PlayerPrefs.GetInt("MONTH_NOTIFY_KEY", 0);
		if ( monthKey == 0 ) {		
			monthKey = (int)(Time.time*1000.0f) + (int)UnityEngine.Random.Range(0, Int32.MaxValue/2);
			PlayerPrefs.SetInt("MONTH_NOTIFY_KEY", monthKey);
		}
	
		// One Save writes all four keys to disk after any of them were set.
		PlayerPrefs.Save();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	// this is for quick testing purposes from the settings widget
	public void DebugReusableNotification(string message, DateTime fireDate) {
		// The reusable object is created on first use and its fields are overwritten on every
		// later call.
		if ( reusableNotification == null ) {
			reusableNotification = new ELANNotification() ;
		}
		
		reusableNotification.title = Text.Get("GAME_TITLE");
		
		reusableNotification.fullClassName = "com.unity.plugin.overrideActivity";
		
		reusableNotification.message = message;
		
		reusableNotification.setFireDate(fireDate);
		
		reusableNotification.send();
	}
	
	public void ScheduleLocalNotification(string message, DateTime fireDate) {
		// A new object is built on each call and no id is passed, unlike the saved kinds.
		ELANNotification notification = new ELANNotification();
		
		notification.title = Text.Get("GAME_TITLE");

		notification.fullClassName = "com.unity.plugin.overrideActivity";
		
		notification.message = message;
		
		notification.setFireDate(fireDate);

		notification.send();

		D.Log("Scheduling notification at " + fireDate.ToString() + ": " + message);
	}
	
	/// <summary>
	/// The ref parameter lets the caller's field keep the object created here, so later calls
	/// update it instead of creating another; the id is applied only when the object is first
	/// created, and 0 selects the parameterless constructor.
	/// </summary>
	void CreateOrUpdateNotification(ref ELANNotification notification, string message, DateTime fireDate, int id = 0) {
		if ( notification == null ) {
			if ( id == 0 ) {
				notification = new ELANNotification() ;
			} else {
				notification = new ELANNotification(id) ;
			}
		}
		notification.title = Text.Get("GAME_TITLE");

		notification.fullClassName = "com.unity.plugin.overrideActivity";
		
		notification.message = message;
		
		notification.setFireDate(fireDate);
		
		notification.send();
	}
	
	public void ClearAllLocalNotifications() {
			ELANManager.CancelAllNotifications();
	}
	
	/// <summary>
	/// Refreshes both the energy reminder and the three come-back reminders from the current player
	/// state.
	/// </summary>
	public void ReschedAllLocalNotifications() {
		ReschedNotificationForEnergyFull();
		ReschedNotificationForComeBackAndPlay();
	}
	
	void ReschedNotificationForComeBackAndPlay() {
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if ( gamePlayer == null ) {
			return;
		}
		
		if ( !gamePlayer.pushNotificationEnabled ) {
			return;
		}
		// Random.Range with int arguments excludes the upper bound, so each of the three reminders
		// independently gets one of COME_BACK_TO_PLAY_NOTIFY1 through COME_BACK_TO_PLAY_NOTIFY8.
		CreateOrUpdateNotification(ref oneDayNotification, Text.Get( string.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9) ) ), System.DateTime.Now.AddDays(1), oneDayKey);
		CreateOrUpdateNotification(ref sevenDayNotification, Text.Get( string.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9) ) ), System.DateTime.Now.AddDays(7), sevenDayKey);
		CreateOrUpdateNotification(ref monthNotification, Text.Get( string.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9) ) ), System.DateTime.Now.AddDays(30), monthKey);
		
	}
	
	public void ReschedNotificationForEnergyFull() {
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if ( gamePlayer == null ) {
			return;
		}
		
		if ( !gamePlayer.pushNotificationEnabled ) {
			return ;
		}
		
		int maxEnergy = gamePlayer.GetMaxEnergy();
		int currentEnergy = gamePlayer.GetEnergy();
		
		// Nothing is scheduled when energy is already at or above the maximum.
		if ( currentEnergy < maxEnergy ) {
			double lastSave = gamePlayer.GetEnergyLastSaveTime();
			double now = EvbeDor.EvbeDorUtilities.GetCurrentTime();
			
			double elapsedSince = now - lastSave;
			double fillTime = gamePlayer.GetEnergyFillTime();
			double timeUntilNextRestore = fillTime - elapsedSince;
			// Seconds until full are the time left on the current restore plus one full fill
			// period for each further missing point; with max 10, current 7, fill 300 and 120
			// elapsed, that is 180 plus (10-7-1)*300 = 600, giving 780 seconds.
			double scheduleTime = (maxEnergy-currentEnergy-1)*gamePlayer.GetEnergyFillTime();
			scheduleTime += timeUntilNextRestore;

			// Range(1, 6) picks one of ENERGY_IS_FULL_NOTIFY1 through ENERGY_IS_FULL_NOTIFY5.
			CreateOrUpdateNotification(ref energyNotification,
				Text.Get( string.Format("ENERGY_IS_FULL_NOTIFY{0}", UnityEngine.Random.Range(1, 6) ) ), 
				System.DateTime.Now.AddSeconds(scheduleTime), energyKey);
			
		}
	}
}
