/*
 * Price row for a shop friend slot. Both values are read as objects and converted with
 * Convert.ToUInt32, so any boxed numeric type loads, but a negative value throws
 * OverflowException.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MShopFriendSlot : MBaseObject
{
	public uint dp;
	public uint fsg;
	
	public MShopFriendSlot()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		dp = Convert.ToUInt32(info.Get<object>("dp"));
		fsg = Convert.ToUInt32(info.Get<object>("fsg"));
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "dp", dp);
		ret.Add( "fsg", fsg);

		return ret;
	}

    public override string getTableName()
    {
		return "shop_friend_slots";
    }
}
