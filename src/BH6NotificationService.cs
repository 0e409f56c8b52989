/*
 * Schedules local notifications through ELAN: one for when energy will be full again and three
 * reminders to come back after one, seven and thirty days. Each of the four has a numeric id
 * created once and kept in PlayerPrefs, so later runs pass the same id to ELANNotification. Start
 * must run before the Resched methods so the ids are set. Both rescheduling paths do nothing when
 * there is no player or push notifications are turned off.
 */
using System;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class BH6NotificationService : EvbeDor.CSingleton
{
	// reschedulable notification example
	ELANNotification reusableNotification;
	
	
	// One-off notification examples
	ELANNotification energyNotification;
	ELANNotification oneDayNotification;
	ELANNotification sevenDayNotification;
	ELANNotification monthNotification;

	/// <summary>
	/// These are the persisted ids; zero means not yet created, which is also the PlayerPrefs
	/// default used when reading them.
	/// </summary>
	int energyKey;
	int oneDayKey;
	int sevenDayKey;
	int monthKey;

	// Use this for initialization
	void Start ()
	{
		energyKey = PlayerPrefs.GetInt("ENERGY_NOTIFY_KEY", 0);
		if(energyKey == 0)
		{
			// This is seconds since startup times 1000 plus a random value below 2^30; the sum
			// cannot overflow unless Time.time passes about 298 hours, and a result of zero would
			// simply be regenerated on the next run.
			energyKey = ((int)(Time.time * 1000.0f)) + UnityEngine.Random.Range(0, 1073741823);
			PlayerPrefs.SetInt("ENERGY_NOTIFY_KEY", energyKey);
		}

		oneDayKey = PlayerPrefs.GetInt("ONEDAY_NOTIFY_KEY", 0);
		if(oneDayKey == 0)
		{
			oneDayKey = ((int)(Time.time * 1000.0f)) + UnityEngine.Random.Range(0, 1073741823);
			PlayerPrefs.SetInt("ONEDAY_NOTIFY_KEY", oneDayKey);
		}
		
		sevenDayKey = PlayerPrefs.GetInt("SEVEN_DAY_NOTIFY_KEY", 0);
		if(sevenDayKey == 0)
		{
			sevenDayKey = ((int)(Time.time * 1000.0f)) + UnityEngine.Random.Range(0, 1073741823);
			PlayerPrefs.SetInt("SEVEN_DAY_NOTIFY_KEY", sevenDayKey);
		}
		
		monthKey = PlayerPrefs.GetInt("MONTH_NOTIFY_KEY", 0);
		if(monthKey == 0)
		{
			monthKey = ((int)(Time.time * 1000.0f)) + UnityEngine.Random.Range(0, 1073741823);
			PlayerPrefs.SetInt("MONTH_NOTIFY_KEY", monthKey);
		}
		PlayerPrefs.Save();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}


	public void DebugReusableNotification(string message, System.DateTime fireDate)
	{
		if(reusableNotification == null)
		{
			reusableNotification = new ELANNotification();
		}

		reusableNotification.title = Text.Get("GAME_TITLE", TextSubjectVerbAgreement.SINGULAR);
		reusableNotification.fullClassName = "com.unity.plugin.overrideActivity";

		reusableNotification.message = message;
		reusableNotification.setFireDate(fireDate);
		reusableNotification.send();
	}
	
	public void ScheduleLocalNotification(string message, System.DateTime fireDate)
	{
		ELANNotification notify = new ELANNotification();
		notify.title = Text.Get("GAME_TITLE", TextSubjectVerbAgreement.SINGULAR);
		notify.fullClassName = "com.unity.plugin.overrideActivity";
		
		notify.message = message;
		notify.setFireDate(fireDate);
		notify.send();
		D.Log("Scheduling notification at " + fireDate.ToString() + ": " + message);
	}
	
	void CreateOrUpdateNotification(ref ELANNotification notification, string message, System.DateTime fireDate, int id = 0)
	{
		if(notification == null)
		{
			// Id zero falls back to the parameterless constructor; an existing instance is reused
			// and keeps its first id even if a different id is passed.
			if(id == 0)
			{
				notification = new ELANNotification();
			}
			else
			{
				notification = new ELANNotification(id);
			}

		}
		notification.title = Text.Get("GAME_TITLE", TextSubjectVerbAgreement.SINGULAR);
		notification.fullClassName = "com.unity.plugin.overrideActivity";
		
		notification.message = message;
		notification.setFireDate(fireDate);
		notification.send();
	}
	
	public void ClearAllLocalNotifications()
	{
		ELANManager.CancelAllNotifications();
	}

	public void ReschedAllLocalNotifications()
	{
		ReschedNotificationForEnergyFull();
		ReschedNotificationForComeBackAndPlay();
	}

	void ReschedNotificationForComeBackAndPlay()
	{
		GamePlayer gp = GameUtility.GetGamePlayer();
		if(gp == null)
			return;

		if(!gp.pushNotificationEnabled)
			return;

		// Random.Range with ints excludes the upper bound, so message keys 1 to 8 are picked here
		// and 1 to 5 for energy; fire dates are in local time from DateTime.Now.
		CreateOrUpdateNotification(ref oneDayNotification, Text.Get(String.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9)), TextSubjectVerbAgreement.SINGULAR), System.DateTime.Now.AddDays(1), oneDayKey);
		CreateOrUpdateNotification(ref sevenDayNotification, Text.Get(String.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9)), TextSubjectVerbAgreement.SINGULAR), System.DateTime.Now.AddDays(7), sevenDayKey);
		CreateOrUpdateNotification(ref monthNotification, Text.Get(String.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9)), TextSubjectVerbAgreement.SINGULAR), System.DateTime.Now.AddDays(30), monthKey);
	}
	
	public void ReschedNotificationForEnergyFull()
	{
		GamePlayer gp = GameUtility.GetGamePlayer();
		if(gp == null)
			return;

		if(!gp.pushNotificationEnabled)
			return;

		int maxEnergy = gp.GetMaxEnergy();
		int curEnergy = gp.GetEnergy();
		
		// Nothing is scheduled when energy is already full, and an energy notification sent
		// earlier is not cancelled here.
		if(curEnergy < maxEnergy)
		{
			double lastTime = gp.GetEnergyLastSaveTime();
			double nowTime = EvbeDorUtilities.GetCurrentTime();
			double timeDiff = nowTime - lastTime;
			double timePerRegen = gp.GetEnergyFillTime();
			double timeToNextRegen = timePerRegen - timeDiff;
			// Example: max 10, current 7, fill time 300 s, 100 s since the last save: the next
			// point comes in 200 s and two more take 600 s, so energy is full in 800 s.
			double timeFullEnergy = (maxEnergy - curEnergy - 1) * gp.GetEnergyFillTime();
			timeFullEnergy += timeToNextRegen;
			CreateOrUpdateNotification(ref energyNotification, Text.Get(String.Format("ENERGY_IS_FULL_NOTIFY{0}", UnityEngine.Random.Range(1, 6)), TextSubjectVerbAgreement.SINGULAR), System.DateTime.Now.AddSeconds(timeFullEnergy), energyKey);
		}
	}
}
