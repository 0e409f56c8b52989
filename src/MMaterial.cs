/*
 * Maps one material_list row of name, rarity and price to fields and back.
 */
using System.Collections.Generic;
using EvbeDor;

public class MMaterial : MBaseObject
{
	public string _nm;

	public int mr;

	public int mp;

	public string material_name
	{
		get
		{
			return _nm;
		}
	}

	public int material_rarity
	{
		get
		{
			return mr;
		}
	}

	public int material_price
	{
		get
		{
			return mp;
		}
	}

	/// <summary>
	/// Neither this method nor ToDict calls the base class, so only these three keys are read and
	/// written.
	/// </summary>
	public override void FromDict(DictionaryExtended info)
	{
		_nm = info.Get<string>("_nm");
		mr = info.Get<int>("mr");
		mp = info.Get<int>("mp");
	}

	public override Dictionary<string, object> ToDict()
	{
		return new Dictionary<string, object>
		{
			{ "_nm", _nm },
			{ "mr", mr },
			{ "mp", mp }
		};
	}

	public override string getTableName()
	{
		return "material_list";
	}
}
