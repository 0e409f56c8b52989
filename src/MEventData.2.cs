/*
 * Describes one event: its name, start and end times as longs, banner image and unit, type,
 * location list and a raw progress dictionary. FromDict parses the "li" array into
 * MEventLocationData objects. The time methods compare StartDate and EndDate with server time to
 * report whether the event is locked or expired and how many seconds remain. LocationIds renumbers
 * each location's Difficulty on every read, and IsLocationNew looks up a location's ID in the
 * "ple" dictionary.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class MEventData : EvbeDor.MBaseObject
{
	public string _nm;
	public long sd;
	public long ed;
	public string bin;
	public List<MEventLocationData> li;
	public int uib;
	public int t;
	public Dictionary<string, object> ple;
	public uint pcl;
	
	public MEventData()
	{
	}
	
	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this._nm = info.Get<string>("_nm");
		this.sd = Convert.ToInt64(info.Get<object>("sd"));
		this.ed = Convert.ToInt64(info.Get<object>("ed"));
		this.bin = info.Get<string>("bin");
		
		// li stays null when the array is absent, and ToDict then writes no "li" key.
		object[] list = info.Get<object[]>("li");
		if (list != null)
		{
			this.li = new List<MEventLocationData>();
			foreach (object dict in list)
			{
				MEventLocationData data = new MEventLocationData();
				data.FromDict(new EvbeDor.DictionaryExtended(dict as Dictionary<string, object>));
				this.li.Add(data);
			}
		}
		
		this.uib = info.Get<int>("uib");
		this.t  = info.Get<int>("t");
		// ple is kept as a raw dictionary, and IsLocationNew reads its nested "li" entry directly.
		this.ple = info.Get<Dictionary<string, object>>("ple");
		this.pcl = Convert.ToUInt32(info.Get<object>("pcl"));
	}
	
	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("_nm", this._nm);
		dict.Add("sd", this.sd);
		dict.Add("ed", this.ed);
		dict.Add("bin", this.bin);
		if (this.li != null)
		{
			List<Dictionary<string, object>> campList = new List<Dictionary<string, object>>();
			foreach (MEventLocationData camp in this.li)
			{
				campList.Add(camp.ToDict());
			}
			dict.Add("li", campList);
		}
		dict.Add("uib", this.uib);
		dict.Add("t", this.t);
		if (this.ple != null)
		{
			dict.Add("ple", this.ple);
		}
		dict.Add("pcl", this.pcl);
		return dict;
	}
	
	public override string getTableName() { return string.Empty; }
	
	public uint PlayerCurrentLocation
	{
		get { return this.pcl; }
	}
	
	public long StartDate
	{
		get { return this.sd; }
	}
	
	public long EndDate
	{
		get { return this.ed; }
	}
	
	public string BannerImageName
	{
		get { return this.bin; }
	}
	
	public int EventType
	{
		get { return this.t; }
	}
	
	public List<MEventLocationData> LocationIds
	{
		get
		{
			// Assign difficulty levels in order of list.
			if (this.li != null)
			{
				// List position sets the difficulty: a three-item list gets 1, 2 and 3, replacing
				// whatever "d" held when the data was parsed.
				for (int i = 0; i < this.li.Count; ++i)
				{
					MEventLocationData event_location = this.li[i];
					event_location.Difficulty = i+1;
				}
			}
			
			return this.li;
		}
	}
	
	public int UnitIDBanner
	{
		get { return this.uib; }
	}
	
	public int GetTimeRemaining()
	{
		// The difference is held as a double, and Convert.ToInt32 rounds it to the nearest
		// integer, throwing OverflowException if it falls outside the int range.
		double remainingSeconds = this.EndDate - GameUtility.GetCurrentServerTimeDiff();
		return Convert.ToInt32(remainingSeconds);
	}
	
	public int GetTimeRemaining( long _ed )
	{
		double remainingSeconds = _ed - GameUtility.GetCurrentServerTimeDiff();
		return Convert.ToInt32(remainingSeconds);
	}
	
	public int GetTimeToUnlock()
	{
		if (this.IsEventLocked())
		{
			double remainingSeconds = this.StartDate - GameUtility.GetCurrentServerTimeDiff();
			return Convert.ToInt32(remainingSeconds);
		}
		else
		{
			// -1 means the event has already started, so there is no wait left.
			return -1;
		}
	}
	
	public bool IsEventExpired()
	{
		// The check uses >=, so the event counts as expired at exactly EndDate.
		return (GameUtility.GetGamePlayer().server_time >= this.EndDate)
			? true : false;
	}
	
	public bool IsEventLocked()
	{
		// The check uses a strict >, so the event unlocks at exactly StartDate.
		return (this.StartDate > GameUtility.GetGamePlayer().server_time)
			? true : false;
	}
	
	public bool IsLocationNew( MEventLocationData location )
	{
		bool is_new = true;
		if (this.ple != null && this.ple.ContainsKey("li"))
		{
			Dictionary<string, object> progressLocations = (Dictionary<string, object>)this.ple["li"];
			// Keys are compared as strings, so location 42 matches key "42"; a location counts as
			// new unless its key is found.
			if (progressLocations.ContainsKey(location.LocationId.ToString()))
			{
				is_new = false;
			}
		}
		
		return is_new;
	}
}
