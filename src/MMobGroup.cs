/*
 * Holds one mob_group row: which unit appears in a group, its list order, rates, cooldowns and a
 * map of numbered special skills. FromDict converts the unsigned and float fields with Convert and
 * builds an MMobSpecialSkill for each nested entry, ToDict reverses this, and the helpers read
 * single values; level rows select these by GroupId.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MMobGroup : MBaseObject
{
	public uint mob_id;

	public int rl;

	public uint gi;

	public int rate;

	public int tr;

	public float enc_rate;

	public string msad1;

	public string msad2;

	public string msad3;

	public int ec;

	public int sc;

	public Dictionary<string, MMobSpecialSkill> special;

	public int mdd;

	public uint MobId
	{
		get
		{
			return mob_id;
		}
	}

	public uint GroupId
	{
		get
		{
			return gi;
		}
	}

	public int RandomList
	{
		get
		{
			return rl;
		}
	}

	public int Tier
	{
		get
		{
			return tr;
		}
	}

	public int Rate
	{
		get
		{
			return rate;
		}
	}

	public float EncounterRate
	{
		get
		{
			return enc_rate;
		}
	}

	public string MobSpecialAttackDefence1
	{
		get
		{
			return msad1;
		}
	}

	public string MobSpecialAttackDefence2
	{
		get
		{
			return msad2;
		}
	}

	public string MobSpecialAttackDefence3
	{
		get
		{
			return msad3;
		}
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		// Convert.ToUInt32 and Convert.ToSingle take the boxed value whatever its numeric type; a
		// null becomes 0 and a negative id throws OverflowException.
		mob_id = Convert.ToUInt32(info.Get<object>("mob_id"));
		rl = info.Get<int>("rl");
		gi = Convert.ToUInt32(info.Get<object>("gi"));
		rate = info.Get<int>("rate");
		tr = info.Get<int>("tr");
		enc_rate = Convert.ToSingle(info.Get<object>("enc_rate"));
		msad1 = info.Get<string>("msad1");
		msad2 = info.Get<string>("msad2");
		msad3 = info.Get<string>("msad3");
		ec = info.Get<int>("ec");
		sc = info.Get<int>("sc");
		mdd = info.Get<int>("mdd");
		Dictionary<string, object> specialEntries = info.Get<Dictionary<string, object>>("special");
		if (specialEntries != null)
		{
			special = new Dictionary<string, MMobSpecialSkill>();
			foreach (KeyValuePair<string, object> item in specialEntries)
			{
				MMobSpecialSkill specialSkill = new MMobSpecialSkill();
				// Each nested value must be a Dictionary<string, object>; the 'as' cast gives null
				// for any other type, and that null is what DictionaryExtended receives.
				specialSkill.FromDict(new DictionaryExtended(item.Value as Dictionary<string, object>));
				special.Add(item.Key, specialSkill);
			}
		}
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("mob_id", mob_id);
		dictionary.Add("rl", rl);
		dictionary.Add("gi", gi);
		dictionary.Add("rate", rate);
		dictionary.Add("tr", tr);
		dictionary.Add("enc_rate", enc_rate);
		dictionary.Add("msad1", msad1);
		dictionary.Add("msad2", msad2);
		dictionary.Add("msad3", msad3);
		dictionary.Add("ec", ec);
		dictionary.Add("sc", sc);
		dictionary.Add("mdd", mdd);
		// special is omitted when null, so a row read without that key is written back without it.
		if (special != null)
		{
			Dictionary<string, object> specialEntries = new Dictionary<string, object>();
			foreach (KeyValuePair<string, MMobSpecialSkill> item in special)
			{
				specialEntries.Add(item.Key, item.Value.ToDict());
			}
			dictionary.Add("special", specialEntries);
		}
		return dictionary;
	}

	public override string getTableName()
	{
		return "mob_group";
	}

	/// <summary>
	/// Skills are keyed by number strings, so number 2 reads key "2"; returns null when there is no
	/// map or no such key.
	/// </summary>
	public MMobSpecialSkill GetMobSpecialSkill(int number)
	{
		string key = number.ToString();
		if (special != null && special.ContainsKey(key))
		{
			return special[key];
		}
		return null;
	}

	/// <summary>
	/// Ascending by RandomList, in the Comparison&lt;MMobGroup&gt; shape that List.Sort accepts.
	/// </summary>
	public static int CompareMobs(MMobGroup a, MMobGroup b)
	{
		return a.RandomList.CompareTo(b.RandomList);
	}

	public int GetStartCooldown()
	{
		return sc;
	}

	public int GetNormalCooldown()
	{
		return ec;
	}

	/// <summary>
	/// True only when mdd is exactly 1; 0, 2 and every other value give false.
	/// </summary>
	public bool IsMobDisableDrop()
	{
		return mdd == 1;
	}

	public override string ToString()
	{
		return $"mob_id {mob_id}, rl {rl} mdd {mdd}";
	}
}
