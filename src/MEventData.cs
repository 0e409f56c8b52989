/*
 * Timed event record and the data shown about it: dates, banner, event type, its ordered locations
 * and the raw per-player location state. FromDict builds an MEventLocationData for each element of
 * the li array, and ToDict writes them back as a list of dictionaries. Time checks compare the
 * start and end dates against the player's server_time or GameUtility.GetCurrentServerTimeDiff(),
 * so both dates must use the same units as those values. MEventEndData alongside it is a plain
 * holder for the result of finishing an event mission.
 */
using EvbeDor;
using System;
using System.Collections.Generic;

public class MEventData : MBaseObject
{
	public string _nm;		// Event name.
	public long sd;		// Start date.
	public long ed;		// End date.
    public string bin;   // Banner image name.
    public List<MEventLocationData> li; // Ids of locations in this event.
    public int uib;     // Unit to show in banner.
    public int t;        // Type of event.
    public uint pcl;     // Current player location

    /// <summary>
    /// Kept as raw JSON; IsLocationNew reads its li entry as a dictionary keyed by location id
    /// strings.
    /// </summary>
    public Dictionary<string, object> ple;	// player location event data
	
	/// <summary>Event type (t) of an XP bonus event, which has no end date.</summary>
	public const int ES_EXP_BONUS = 2;

	public MEventData() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		// Converted from an object, so any whole-number JSON type loads; null becomes 0.
		sd = Convert.ToInt64(info.Get<object>("sd"));
		ed = Convert.ToInt64(info.Get<object>("ed"));
        bin = info.Get<string>("bin");

        // When li is missing, the list stays null and ToDict leaves the key out.
        var locationArray = info.Get<object[]>("li");
        if (locationArray != null)
        {
            li = new List<MEventLocationData>();
            foreach (var locObj in locationArray)
            {
                var loc = new MEventLocationData();
                loc.FromDict(new DictionaryExtended(locObj as Dictionary<string, object>));
                li.Add(loc);
            }
        }

        uib = info.Get<int>("uib");
        t = info.Get<int>("t");

        ple = info.Get<Dictionary<string, object>>("ple");

        // A negative stored value throws OverflowException; null becomes 0.
        pcl = Convert.ToUInt32(info.Get<object>("pcl"));
	}

	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
        info.Add("_nm", _nm);
        info.Add("sd", sd);
        info.Add("ed", ed);
        info.Add("bin", bin);

        if (li != null)
        {
            var locationList = new List<Dictionary<string, object>>();
            foreach (var loc in li)
            {
                locationList.Add(loc.ToDict());
            }
            info.Add("li", locationList);
        }

        info.Add("uib", uib);
        info.Add("t", t);

        if (ple != null)
        {
            info.Add("ple", ple);
        }

        info.Add("pcl", pcl);
    	return info;
	}

	/// <summary>
	/// Returns an empty table name.
	/// </summary>
	public override string getTableName() {
		return string.Empty;
	}

    public uint PlayerCurrentLocation { get { return pcl; } }
    public long StartDate { get { return sd; } }
    public long EndDate { get { return ed; } }
    public string BannerImageName { get { return bin; } }
    public int EventType { get { return t; } }
    /// <summary>
    /// Each read renumbers Difficulty by list position, overwriting the loaded d values: the first
    /// location gets 1 and the third gets 3. Reordering li therefore changes the difficulties
    /// reported.
    /// </summary>
    public List<MEventLocationData> LocationIds
    {
        get
        {
            if (li != null) // Set difficulty
            {
                for (var i = 0; i < li.Count; ++i)
                {
                    var loc = li[i];
                    loc.Difficulty = i + 1;
                }
            }

            return li;
        }
    }
    public int UnitIDBanner { get { return uib; } }

    /// <summary>
    /// Return remaining time for the event.
    /// </summary>
	public int GetTimeRemaining()
	{
		// EndDate minus the value from GetCurrentServerTimeDiff, rounded to an int. For example,
		// an EndDate of 5000 and a returned value of 3500 give 1500, and a negative result means
		// the end has passed. Convert.ToInt32 throws OverflowException when the difference is
		// outside the int range.
		var doubleTime = (double)(EndDate - GameUtility.GetCurrentServerTimeDiff());
		return Convert.ToInt32(doubleTime);
	}
    /// <summary>
    /// Same computation, but against a supplied end value instead of EndDate.
    /// </summary>
    public int GetTimeRemaining(long _ed)
    {
        var doubleTime = (double)(_ed - GameUtility.GetCurrentServerTimeDiff());
        return Convert.ToInt32(doubleTime);
    }
    /// <summary>
    /// Return remaining time to unlock for event if is locked.
    /// </summary>
    public int GetTimeToUnlock()
    {
        // The lock state comes from server_time, while the countdown uses
        // GetCurrentServerTimeDiff; an unlocked event returns -1.
        if (IsEventLocked())
        {
            var doubleTime = (double)(StartDate - GameUtility.GetCurrentServerTimeDiff());
            return Convert.ToInt32(doubleTime);
        }
        else
            return -1;
    }
    /// <summary>
    /// Is event expired.
    /// </summary>
    public bool IsEventExpired()
    {
        // At exactly EndDate the event already counts as expired.
        return GameUtility.GetGamePlayer().server_time >= EndDate;
    }
    /// <summary>
    /// Is event still locked.
    /// </summary>
    public bool IsEventLocked()
    {
        // At exactly StartDate the event already counts as unlocked.
        return StartDate > GameUtility.GetGamePlayer().server_time;
    }
    /// <summary>
    /// Return if the location is marked as new.
    /// </summary>
    public bool IsLocationNew(MEventLocationData location)
    {
        // A location is new unless ple holds an li dictionary with the location id as a string
        // key. For example, location 1204 stops being new once ple["li"] has the key "1204".
        var isNew = true;
        if (ple != null && ple.ContainsKey("li"))
        {
            // The cast throws InvalidCastException if ple["li"] is not a Dictionary<string,
            // object>.
            var levelInfo = (Dictionary<string, object>)ple["li"];
            if (levelInfo.ContainsKey(location.LocationId.ToString()))
            {
                isNew = false;
            }
        }

        return isNew;
    }
}

/// <summary>
/// Has no serialization methods; its fields are filled and read directly.
/// </summary>
public class MEventEndData
{
    public uint event_mission_id;
    public int completed;
    public int current_wave;
    public int stars;
    public int primary_currency;

    public List<RewardItem> reward_list; // Reward items.
    public LevelRewards level_rewards;   // Rewards got for completing this level for the first time.
    public LevelRewards zone_rewards;    // Rewards got for completing parent zone for the first time.
}
