/*
 * Tracks the star result of one level: three condition flags, the best star count so far, and a
 * level_rewards metadata entry loaded on first use. Callers merge a run's results with
 * UpdateStars, then call CalculateStars to turn the flags into stars. ToDict and the
 * DictionaryExtended constructor save and restore levelId, stars and the flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EvbeDor;

public class Rewards : StateObject
{

	public UInt32	levelId;
	public int		stars;
	public bool		cond1;
	public bool		cond2;
	public bool		cond3;
	public bool		hasRewarded;

	public Rewards()
			: base()
	{
	}

	public Rewards (uint i_id)
	{
		this.levelId = i_id;
	}

	public Rewards (uint i_id,bool _cond1,bool _cond2,bool _cond3)
	{
		this.levelId = i_id;
		this.cond1 = _cond1;
		this.cond2 = _cond2;
		this.cond3 = _cond3;
	}

	public Rewards(Dictionary<string,object> dictionary)
:this (new DictionaryExtended (dictionary))
	{
	}

	public Rewards(DictionaryExtended info)
	{
		// Convert.ToUInt32 on the raw object accepts whichever numeric type the dictionary holds
		// for the id.
		this.levelId = Convert.ToUInt32 (info.Get<System.Object> ("levelId"));
		this.stars = info.Get<int> ("stars");
		this.cond1 = info.Get<bool> ("cond1");
		this.cond2 = info.Get<bool> ("cond2");
		this.cond3 = info.Get<bool> ("cond3");
	}

	/// <summary>
	/// Flags only ever go from false to true, so a run that misses a condition met before keeps it
	/// met.
	/// </summary>
	public void UpdateStars (bool _cond1, bool _cond2, bool _cond3)
	{
		this.cond1 = _cond1 || this.cond1;
		this.cond2 = _cond2 || this.cond2;
		this.cond3 = _cond3 || this.cond3;
	}

	/// <summary>
	/// Counts the set flags and raises stars only when that count is higher, returning whether it
	/// rose. For example, cond1 and cond3 set with stars 1 gives stars 2 and true, and a second
	/// call then returns false.
	/// </summary>
	public bool CalculateStars ()
	{
		bool ret = false;
		int totalStarsCollected = 0;
		if(cond1) totalStarsCollected++;
		if(cond2) totalStarsCollected++;
		if(cond3) totalStarsCollected++;

		if(totalStarsCollected > stars) {
			ret = true;
			stars = totalStarsCollected;
		}

		return ret;
	}

	public override Dictionary<string, object> ToDict ()
	{
		Dictionary<string, object> retDict = base.ToDict ();
		retDict.Add ("levelId", levelId);
		retDict.Add ("stars", stars);
		retDict.Add ("cond1",cond1);
		retDict.Add ("cond2",cond2);
		retDict.Add ("cond3",cond3);
		return retDict;
	}

	public MLevelReward getMetaUnit()
	{
		// The metadata lookup runs once, and later calls reuse the cached _ref.
		if (this._ref == null)
		{
			this._ref = EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(this.levelId, "level_rewards");
		}
		return this._ref as MLevelReward;
	}

	public override string GetFileName ()
	{
		return this.GetType().Name;
	}
}
