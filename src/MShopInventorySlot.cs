/*
 * Price row for a shop inventory slot. Both values are converted with Convert.ToUInt32, so any
 * boxed number loads. A fractional value is rounded to the nearest even integer: 2.5 becomes 2 and
 * 3.5 becomes 4.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MShopInventorySlot : MBaseObject
{
	public uint dp;
	public uint isg;
	
	public MShopInventorySlot()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		dp = Convert.ToUInt32(info.Get<object>("dp"));
		isg = Convert.ToUInt32(info.Get<object>("isg"));
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "dp", dp);
		ret.Add( "isg", isg);

		return ret;
	}
	
    public override string getTableName()
    {
		return "shop_inventory_slots";
    }
}
