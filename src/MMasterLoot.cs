/*
 * Holds one master_loot_list row, read and written by FromDict and ToDict under short keys and
 * exposed through read-only properties; level rows filter these by LootId, and CompareLoots orders
 * them by LootNumber.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MMasterLoot : MBaseObject
{
	/// <summary>
	/// Values run from 0 to 5 in declaration order, so LootItemGold is 4; RewardType returns the
	/// raw int, not this enum.
	/// </summary>
	public enum LootItemType
	{
		LootItemNone = 0,
		LootItemMaterial,
		LootItemEvoMaterial,
		LootItemUnitChance,
		LootItemGold,
		LootItemNothing
	}

	public string _nm;

	public int li;

	public int ln;

	public int mi;

	public int emi;

	public int mc;

	public int bc;

	public int rt;

	public string Name
	{
		get
		{
			return _nm;
		}
	}

	public int LootId
	{
		get
		{
			return li;
		}
	}

	public int LootNumber
	{
		get
		{
			return ln;
		}
	}

	public int MaterialId
	{
		get
		{
			return mi;
		}
	}

	public int EvolveMaterialId
	{
		get
		{
			return emi;
		}
	}

	public int MobChance
	{
		get
		{
			return mc;
		}
	}

	public int BossChance
	{
		get
		{
			return bc;
		}
	}

	public int RewardType
	{
		get
		{
			return rt;
		}
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		li = info.Get<int>("li");
		ln = info.Get<int>("ln");
		mi = info.Get<int>("mi");
		emi = info.Get<int>("emi");
		mc = info.Get<int>("mc");
		bc = info.Get<int>("bc");
		rt = info.Get<int>("rt");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("_nm", _nm);
		dictionary.Add("li", li);
		dictionary.Add("ln", ln);
		dictionary.Add("mi", mi);
		dictionary.Add("emi", emi);
		dictionary.Add("mc", mc);
		dictionary.Add("bc", bc);
		dictionary.Add("rt", rt);
		return dictionary;
	}

	public override string getTableName()
	{
		return "master_loot_list";
	}

	/// <summary>
	/// Lists every property in one line; RewardType prints as its number.
	/// </summary>
	public override string ToString()
	{
		return $"Loot Entry Name:{Name} LootId:{LootId} LootNumber:{LootNumber} MaterialId:{MaterialId} EvoMaterial:{EvolveMaterialId} MobChance:{MobChance} BossChance:{BossChance}, RewardType:{RewardType}";
	}

	/// <summary>
	/// Ascending by LootNumber, in the Comparison&lt;MMasterLoot&gt; shape that List.Sort accepts;
	/// rows with equal LootNumber compare as 0 and keep no guaranteed order.
	/// </summary>
	public static int CompareLoots(MMasterLoot a, MMasterLoot b)
	{
		return a.LootNumber.CompareTo(b.LootNumber);
	}
}
