/*
 * Holds one level_rewards row of currency amounts, three unit ids and a reward type, read by
 * FromDict, written back by ToDict and exposed through read-only properties.
 */
using System.Collections.Generic;
using EvbeDor;

public class MLevelReward : MBaseObject
{
	public enum LevelRewardType
	{
		/// <summary>
		/// Numbering starts at 1, so LevelRewardTypeEntire is 2 and an lt of 0 matches no named
		/// member.
		/// </summary>
		LevelRewardTypeSimple = 1,
		LevelRewardTypeEntire
	}

	public int coins;

	public int dia;

	public int un1;

	public int un2;

	public int un3;

	public int lt;

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		coins = info.Get<int>("coins");
		dia = info.Get<int>("dia");
		un1 = info.Get<int>("un1");
		un2 = info.Get<int>("un2");
		un3 = info.Get<int>("un3");
		lt = info.Get<int>("lt");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("coins", coins);
		dictionary.Add("dia", dia);
		dictionary.Add("un1", un1);
		dictionary.Add("un2", un2);
		dictionary.Add("un3", un3);
		dictionary.Add("lt", lt);
		return dictionary;
	}

	public int Coins
	{
		get
		{
			return coins;
		}
	}

	public int Diamonds
	{
		get
		{
			return dia;
		}
	}

	public int Unit1Id
	{
		get
		{
			return un1;
		}
	}

	public int Unit2Id
	{
		get
		{
			return un2;
		}
	}

	public int Unit3Id
	{
		get
		{
			return un3;
		}
	}

	public LevelRewardType RewardType
	{
		get
		{
			// The raw int is cast without any check, so a stored value other than 1 or 2 comes
			// back as an unnamed enum value.
			return (LevelRewardType)lt;
		}
	}

	public override string getTableName()
	{
		return "level_rewards";
	}
}
