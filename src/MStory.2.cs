/*
 * Holds one "story" record and turns its reward columns into usable forms. Plain fields are loaded
 * by FromDict and saved by ToDict. uni and em stay as ';'-separated id strings, which the
 * RewardUnits and RewardEvoMaterials properties parse into id-to-count dictionaries on every read.
 * HasRewards, RewardCount and GetRewardList build on those properties and on the positive numeric
 * rewards.
 */
using System.Collections.Generic;
using EvbeDor;

public class MStory : MBaseObject
{
	//Table: "story",
	//Columns: ["env", "loc", "cha", "cli", "sta", "senum", "hp", "uni", "em", "d", "c", "sp"]
	
	public	string 	env;
	public	string 	loc;
	public	int 	cha;
	public	int 	cli;
	public	int 	sta;
	public	string	senum;
	public	int 	hp;
	public	string	uni;
	public	string	em;
	public	int 	d;
	public	int 	c;
	public	int 	sp;

	public MStory()
	{
	}

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        this.env = info.Get<string>("env");
        this.loc = info.Get<string>("loc");
        this.cha = info.Get<int>("cha");
		this.cli = info.Get<int>("cli");
		this.sta = info.Get<int>("sta");
		this.senum = info.Get<string>("senum");
        this.hp = info.Get<int>("hp");
		this.uni = info.Get<string>("uni");
		this.em = info.Get<string>("em");
		this.d = info.Get<int>("d");
		this.c = info.Get<int>("c");
		this.sp = info.Get<int>("sp");
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = base.ToDict ();

        dict.Add ("env", this.env);
		dict.Add("loc", this.loc);
		dict.Add("cha", this.cha);
		dict.Add("cli", this.cli);
		dict.Add("sta", this.sta);
		dict.Add("senum", this.senum);
		dict.Add("hp", this.hp);
		dict.Add("uni", this.uni);
		dict.Add("em", this.em);
		dict.Add("d", this.d);
		dict.Add("c", this.c);
		dict.Add("sp", this.sp);

        return dict;
    }
	
	public	string 	Environment { get { return this.env; } }
	public	string 	Location { get { return this.loc; } }
	public	int 	Chapter { get { return this.cha; } }
	public	int 	Cinematic { get { return this.cli; } }
	public	int 	Staging { get { return this.sta; } }
	public	string	StoryEnum { get { return this.senum; } }
	public	int 	RewardHeroPower { get { return this.hp; } }
	/// <summary>
	/// Each read of these two properties builds a new dictionary, so the reward helpers below parse
	/// the strings several times per call, and changes made to a returned dictionary are not kept.
	/// </summary>
	public	Dictionary<uint,int>	RewardUnits { get { return SplitUnitIds(); } }
	public	Dictionary<uint,int>	RewardEvoMaterials { get { return SplitEvoMaterials(); } }
	public	int 	RewardDiamonds { get { return this.d; } }
	public	int 	RewardCoins { get { return this.c; } }
	public	int 	RewardSocialCurrency { get { return this.sp; } }
	
	/// <summary>
	/// Counts repeats of each id, so uni "12;12;7" gives {12: 2, 7: 1}; a null uni gives an empty
	/// dictionary.
	/// </summary>
	private Dictionary<uint,int> SplitUnitIds() {
		Dictionary<uint,int> result = new Dictionary<uint,int>();
		if (uni != null) {
			string[] valueStrs=uni.Split(';');
			foreach (string valueStr in valueStrs) {
				// Parsing through float accepts a segment like "12.0", and the cast truncates
				// toward zero, so "7.9" becomes 7; an empty segment, such as one left by a
				// trailing ';', makes float.Parse throw FormatException.
				int valueInt = (int)float.Parse(valueStr);
				uint unitId = (uint) valueInt;
				if (result.ContainsKey(unitId)) {
					int count;
					if (result.TryGetValue(unitId, out count)) {
						count++;
						// The entry is removed and re-added with the raised count, while the else
						// branch below handles the first time an id is seen.
						result.Remove(unitId);
						result.Add(unitId, count);
					}
				} else {
					result.Add(unitId, 1);
				}
			}
		}
		return result;
	}
	
	private Dictionary<uint,int> SplitEvoMaterials() {
		Dictionary<uint,int> result = new Dictionary<uint,int>();
		if (em != null) {
			string[] valueStrs=em.Split(';');
			foreach (string valueStr in valueStrs) {
				// Unlike unit ids, material ids go straight to uint.Parse, so a segment with a
				// decimal point or a minus sign throws instead of being converted.
				uint materialId = uint.Parse(valueStr);
				if (result.ContainsKey(materialId)) {
					int count;
					if (result.TryGetValue(materialId, out count)) {
						count++;
						result.Remove(materialId);
						result.Add(materialId, count);
					}
				} else {
					result.Add(materialId, 1);
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Stops at the first positive reward; zero or negative numeric values count as no reward.
	/// </summary>
	public bool HasRewards() {
		if (RewardHeroPower>0) return true;
		if (RewardUnits.Count>0) return true;
		if (RewardEvoMaterials.Count>0) return true;
		if (RewardDiamonds>0) return true;
		if (RewardCoins>0) return true;
		if (RewardSocialCurrency>0) return true;
		return false;
	}
	
	/// <summary>
	/// Units and materials add one per distinct id, not per copy: hp 5 with uni "12;12;7" gives 1 +
	/// 2 = 3.
	/// </summary>
	public int RewardCount() {
		int result = 0;
		if (RewardHeroPower>0) result++;
		if (RewardUnits.Count>0) result = result + RewardUnits.Count;
		if (RewardEvoMaterials.Count>0) result = result + RewardEvoMaterials.Count;
		if (RewardDiamonds>0) result++;
		if (RewardCoins>0) result++;
		if (RewardSocialCurrency>0) result++;
		return result;
	}
	
	/// <summary>
	/// Entries come in a fixed order: diamonds, hero_power, coins and social_currency, then one
	/// "unit" and one "evo_mat" entry per distinct id, each value formatted as "id:count", for
	/// example "12:2".
	/// </summary>
	public List<KeyValuePair<string,string>> GetRewardList() {
		List<KeyValuePair<string,string>> result = new List<KeyValuePair<string,string>>();

        if(RewardDiamonds > 0) {
            result.Add(new KeyValuePair<string, string>("diamonds", RewardDiamonds.ToString()));
		}
		if(RewardHeroPower > 0) {
			result.Add(new KeyValuePair<string, string>("hero_power", RewardHeroPower.ToString()));
		}
		if(RewardCoins > 0) {
			result.Add(new KeyValuePair<string, string>("coins", RewardCoins.ToString()));
		}
		if(RewardSocialCurrency > 0) {
			result.Add(new KeyValuePair<string, string>("social_currency", RewardSocialCurrency.ToString()));
		}
		
		if (RewardUnits.Count>0) { //dictionary
			foreach (KeyValuePair<uint,int> unit in RewardUnits) {
				result.Add(new KeyValuePair<string, string>("unit", string.Format("{0}:{1}", unit.Key, unit.Value)));
			}
		}
		if (RewardEvoMaterials.Count>0) {
			foreach (KeyValuePair<uint,int> material in RewardEvoMaterials) {
				result.Add(new KeyValuePair<string, string>("evo_mat", string.Format("{0}:{1}", material.Key, material.Value)));
			}
		}
		
		return result;
	}
	
	public override string getTableName()
	{
		return "story";
	}
}
