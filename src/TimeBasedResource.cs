/*
 * Models a resource that regains one point per fill_time while it is below max_value. Refill is
 * applied lazily: the Value getter, DeductValue and AddValue first credit whole periods elapsed
 * since last_save_time. Every change marks the game player dirty. last_save_time is saved and
 * anchors the next refill period.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EvbeDor;

public class TimeBasedResource : StateObject
{
	public int fill_time;
	public int value;
	public int max_value;
	public int unit;
	/// <summary>
	/// Start of the refill period in progress, in the same time units as
	/// EvbeDorUtilities.GetCurrentTime and fill_time.
	/// </summary>
	public double last_save_time;
	
	// CONSTRUCTION //////////////////////////////////////////////////////////

	public TimeBasedResource()
	: base()
	{
	}
	
	public TimeBasedResource(Dictionary<string,object> dictionary)
	: this(new DictionaryExtended(dictionary))
	{
	}
	
	public TimeBasedResource(DictionaryExtended info)
	: base(info)
	{
		fill_time = info.Get<int>("fill_time");
		value = info.Get<int>("value");
		max_value = info.Get<int>("max_value");
		unit = info.Get<int>("unit");
		last_save_time = Convert.ToDouble (info.Get<System.Object>("last_save_time"));
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> retDict = base.ToDict();
		retDict.Add("fill_time",fill_time);
		retDict.Add("value",value);
		retDict.Add("max_value",max_value);
		retDict.Add("unit",unit);
		retDict.Add("last_save_time",last_save_time);		
		return retDict;
	}
	
	// PROPERTIES ////////////////////////////////////////////////////////////
	
	public int Value
	{
		get { 
			this.CheckValueIncreament ();
			return this.value; 
		}
	}

	public int MaxValue
	{
		get { return this.max_value; }
	}
	
	public bool DeductValue(int val)
	{
		// Fails with no change when there is not enough; deducting exactly value is allowed and
		// leaves zero.
		if(this.value >= val)
		{	
			// when full, the refill timer starts from now
			// otherwise pending refills are applied first so they are not lost
			if(this.value >= this.max_value)
			{
				last_save_time = EvbeDorUtilities.GetCurrentTime();
			}
			else
				this.CheckValueIncreament();
			
			this.value -= val;
			GameUtility.GetGamePlayer().IsDirty = true;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Pending refill is applied first, then val is added with no cap, so value can go above
	/// max_value. Refill then stays idle until value drops below max_value.
	/// </summary>
	public bool AddValue(int val)
	{
		this.CheckValueIncreament();
			
		this.value += val;
		GameUtility.GetGamePlayer().IsDirty = true;
		return true;
	}

	// PUBLIC METHODS ////////////////////////////////////////////////////////

	// Return a filesystem-acceptable filename to this particular object.
	public override string GetFileName()
	{
		return this.GetType().Name;	
	}

	// PRIVATE ///////////////////////////////////////////////////////////////
	private void CheckValueIncreament()
	{
		if (this.value < this.max_value)
		{
			double currtime = EvbeDorUtilities.GetCurrentTime ();
			// The int cast drops any fraction of a time unit.
			int difft = (int)(currtime - this.last_save_time);

			// Example: fill_time 300 and 700 elapsed give 2 points and leftover 100.
			// last_save_time moves to now minus 100, so the partial period carries into the next
			// check.
			if (difft > 0 && difft >= this.fill_time) {
				int filltime_mul = difft / this.fill_time;
				int leftover = difft % this.fill_time;
				
				this.value += filltime_mul;
				if (this.value > max_value)
					this.value = max_value;
				
				last_save_time = currtime - leftover;
				GameUtility.GetGamePlayer().IsDirty = true;
			}
		}
	}
}
