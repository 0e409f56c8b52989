/*
 * A story chapter record holding scene fields and its rewards. Scalar rewards are plain fields.
 * Unit and evolution material rewards are semicolon-separated id strings that the RewardUnits and
 * RewardEvoMaterials properties turn into id-to-count dictionaries on every read. HasRewards,
 * RewardCount and GetRewardList all build on those properties, so each of their calls parses the
 * strings again.
 */
using System.Collections.Generic;
using EvbeDor;

public class MStory : MBaseObject
{
	public string env;
	public string loc;
	public int cha;
	public int cli;
	public int sta;
	public string senum;
	public int hp;
	public string uni;
	public string em;
	public int d;
	public int c;
	public int sp;

	public MStory()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		env = info.Get<string>("env");
		loc = info.Get<string>("loc");
		cha = info.Get<int>("cha");
		cli = info.Get<int>("cli");
		sta = info.Get<int>("sta");
		senum = info.Get<string>("senum");
		hp = info.Get<int>("hp");
		uni = info.Get<string>("uni");
		em = info.Get<string>("em");
		d = info.Get<int>("d");
		c = info.Get<int>("c");
		sp = info.Get<int>("sp");
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "env", env);
		ret.Add( "loc", loc);
		ret.Add( "cha", cha);
		ret.Add( "cli", cli);
		ret.Add( "sta", sta);
		ret.Add( "senum", senum);
		ret.Add( "hp", hp);
		ret.Add( "uni", uni);
		ret.Add( "em", em);
		ret.Add( "d", d);
		ret.Add( "c", c);
		ret.Add( "sp", sp);

		return ret;
	}
	
	public string Environment
	{
		get { return env; }
	}
	
	public string Location
	{
		get { return loc; }
	}
	
	public int Chapter
	{
		get { return cha; }
	}
	
	public int Cinematic
	{
		get { return cli; }
	}
	
	public int Staging
	{
		get { return sta; }
	}
	
	public string StoryEnum
	{
		get { return senum; }
	}
	
	public int RewardHeroPower
	{
		get { return hp; }
	}
	
	/// <summary>
	/// Builds a fresh dictionary on each access, so every read parses uni again.
	/// </summary>
	public Dictionary<uint, int> RewardUnits
	{
		get { return SplitUnitIds(); }
	}
	
	public Dictionary<uint, int> RewardEvoMaterials
	{
		get { return SplitEvoMaterials(); }
	}
	
	public int RewardDiamonds
	{
		get { return d; }
	}
	
	public int RewardCoins
	{
		get { return c; }
	}

	public int RewardSocialCurrency
	{
		get { return sp; }
	}
	
	/// <summary>
	/// Counts repeats: "5;5;7" gives {5: 2, 7: 1}. Each token is read as a float and truncated
	/// before it becomes the key, so "5.0" counts as 5. A null string yields an empty dictionary.
	/// </summary>
	private Dictionary<uint, int> SplitUnitIds()
	{
		var retVal = new Dictionary<uint, int>();
		
		if (uni != null)
		{
			var tokens = uni.Split(';');
			foreach (var s in tokens)
			{
				var val = (int)(float.Parse(s));
	
				var key = (uint)val;
				if (retVal.ContainsKey(key))
				{
					int count;
					if (retVal.TryGetValue(key, out count))
					{
						count++;
		
						// count is a copy of the stored value, so the entry is removed and
						// re-added to store the increment.
						retVal.Remove(key);
						retVal.Add(key, count);
					}
				}
				else
				{
					retVal.Add(key, 1);
				}
			}
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Counts repeats the same way as SplitUnitIds, but tokens are parsed directly as uint, so
	/// "5.0" or a negative id throws instead of being truncated.
	/// </summary>
	private Dictionary<uint, int> SplitEvoMaterials()
	{
		var retVal = new Dictionary<uint, int>();
		
		if (em != null)
		{
			var tokens = em.Split(';');
			foreach (var s in tokens)
			{
				var key = uint.Parse(s);
				if (retVal.ContainsKey(key))
				{
					int count;
					if (retVal.TryGetValue(key, out count))
					{
						count++;
		
						retVal.Remove(key);
						retVal.Add(key, count);
					}
				}
				else
				{
					retVal.Add(key, 1);
				}
			}
		}
		
		return retVal;
	}

	/// <summary>
	/// Returns true exactly when RewardCount would be above zero, stopping at the first reward
	/// found.
	/// </summary>
	public bool HasRewards()
	{
		if (RewardHeroPower > 0)
			return true;
			
		if (RewardUnits.Count > 0)
			return true;
			
		if (RewardEvoMaterials.Count > 0)
			return true;
			
		if (RewardDiamonds > 0)
			return true;
			
		if (RewardCoins > 0)
			return true;
			
		if (RewardSocialCurrency > 0)
			return true;

		return false;
	}
	
	/// <summary>
	/// Units and materials add one per distinct id, not per copy: uni "5;5;7" adds 2, not 3. With
	/// diamonds and coins also set, the total is 4.
	/// </summary>
	public int RewardCount()
	{
		int retVal = 0;
				
		if (RewardHeroPower > 0)
			retVal += 1;
			
		if (RewardUnits.Count > 0)
			retVal += RewardUnits.Count;
			
		if (RewardEvoMaterials.Count > 0)
			retVal += RewardEvoMaterials.Count;
			
		if (RewardDiamonds > 0)
			retVal += 1;
			
		if (RewardCoins > 0)
			retVal += 1;

		if (RewardSocialCurrency > 0)
			retVal += 1;

		return retVal;
	}
	
	/// <summary>
	/// Entries come out in a fixed order: diamonds, hero power, coins and social currency. Then
	/// come one "unit" and one "evo_mat" entry per id, with the value formatted as id:count, for
	/// example "5:2".
	/// </summary>
	public List<KeyValuePair<string, string>> GetRewardList()
	{
		var rewardList = new List<KeyValuePair<string, string>>();
		
		if (RewardDiamonds > 0)
		{
			rewardList.Add(new KeyValuePair<string, string>("diamonds", RewardDiamonds.ToString()));
		}
		
		if (RewardHeroPower > 0)
		{
			rewardList.Add(new KeyValuePair<string, string>("hero_power", RewardHeroPower.ToString()));
		}
		
		if (RewardCoins > 0)
		{
			rewardList.Add(new KeyValuePair<string, string>("coins", RewardCoins.ToString()));
		}

		if (RewardSocialCurrency > 0)
		{
			rewardList.Add(new KeyValuePair<string, string>("social_currency", RewardSocialCurrency.ToString()));
		}
		
		if (RewardUnits.Count > 0)
		{
			foreach (var kvp in RewardUnits)
			{
				rewardList.Add(new KeyValuePair<string, string>("unit", string.Format("{0}:{1}", kvp.Key, kvp.Value)));
			}
		}
		
		if (RewardEvoMaterials.Count > 0)
		{
			foreach (var kvp in RewardEvoMaterials)
			{
				rewardList.Add(new KeyValuePair<string, string>("evo_mat", string.Format("{0}:{1}", kvp.Key, kvp.Value)));
			}
		}
		
		return rewardList;
	}

    public override string getTableName()
    {
		return "story";
    }
}
