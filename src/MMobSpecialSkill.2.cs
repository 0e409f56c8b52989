/*
 * Describes one special skill nested in a mob group: four raw fields come from the dictionary, and
 * turn start, cooldown and priority are derived from the ';'-separated tsd string, each defaulting
 * to 1.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MMobSpecialSkill
{
	public int dbo;

	public int msi;

	public int noc;

	public string tsd;

	private int turnStart = 1;

	private int cooldown = 1;

	private int priority = 1;

	public int TurnStart
	{
		get
		{
			return turnStart;
		}
	}

	public int Cooldown
	{
		get
		{
			return cooldown;
		}
	}

	public int Priority
	{
		get
		{
			return priority;
		}
	}

	public string TurnStartDuration
	{
		get
		{
			return tsd;
		}
	}

	public int MobSpecialId
	{
		get
		{
			return msi;
		}
	}

	public int NumberOfCast
	{
		get
		{
			return noc;
		}
	}

	public int DamageBoostOthers
	{
		get
		{
			return dbo;
		}
	}

	public void FromDict(DictionaryExtended info)
	{
		dbo = info.Get<int>("dbo");
		msi = info.Get<int>("msi");
		noc = info.Get<int>("noc");
		tsd = info.Get<string>("tsd");
		// The derived values depend on tsd, so this must run after tsd is read; ToDict writes only
		// tsd, and the next FromDict rebuilds the derived values.
		TokenizeTSD();
	}

	public Dictionary<string, object> ToDict()
	{
		return new Dictionary<string, object>
		{
			{ "dbo", dbo },
			{ "msi", msi },
			{ "noc", noc },
			{ "tsd", tsd }
		};
	}

	/// <summary>
	/// Each of the first three fields is parsed as a double with the invariant culture and
	/// truncated, so "2;3.5;4" gives 2, 3 and 4, and "2" leaves cooldown and priority at 1; later
	/// fields are ignored, and an empty or non-numeric field throws FormatException.
	/// </summary>
	private void TokenizeTSD()
	{
		string[] array = tsd.Split(';');
		for (int i = 0; i < array.Length; i++)
		{
			if (i == 0)
			{
				turnStart = (int)Convert.ToDouble(array[i], System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (i == 1)
			{
				cooldown = (int)Convert.ToDouble(array[i], System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (i == 2)
			{
				priority = (int)Convert.ToDouble(array[i], System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}
