/*
 * Price row for a hero power purchase. Both values are read as objects and converted with
 * Convert.ToUInt32, so any boxed number loads, while a negative one throws OverflowException.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MShopHeroPower : MBaseObject
{
	public uint dp;
	public uint hpg;
	
	public MShopHeroPower()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		dp = Convert.ToUInt32(info.Get<object>("dp"));
		hpg = Convert.ToUInt32(info.Get<object>("hpg"));
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "dp", dp);
		ret.Add( "hpg", hpg);

		return ret;
	}

    public override string getTableName()
    {
		return "shop_hero_power";
    }
}
