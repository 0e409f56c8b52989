/*
 * Maps one items_main_group row between a DictionaryExtended and typed fields: FromDict reads each
 * key into a field, ToDict writes the same keys back on top of the base dictionary, and read-only
 * properties plus GetEquipment expose the values.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MItemMainGroup : MBaseObject
{
	public string _desc;

	public int gt;

	public int r;

	public int sp;

	public string _nm;

	public Dictionary<string, int> equipments;

	public int isc;

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_desc = info.Get<string>("_desc");
		gt = info.Get<int>("gt");
		r = info.Get<int>("r");
		sp = info.Get<int>("sp");
		_nm = info.Get<string>("_nm");
		// Equipment values arrive as objects and go through Convert.ToInt32, so a boxed long or a
		// numeric string becomes an int; when the key is absent, equipments keeps its prior value,
		// which is null on a new instance.
		Dictionary<string, object> dictionary = info.Get<Dictionary<string, object>>("equipments");
		if (dictionary != null)
		{
			equipments = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> item in dictionary)
			{
				equipments.Add(item.Key, Convert.ToInt32(item.Value));
			}
		}
		isc = info.Get<int>("isc");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("_desc", _desc);
		dictionary.Add("gt", gt);
		dictionary.Add("r", r);
		dictionary.Add("sp", sp);
		dictionary.Add("_nm", _nm);
		dictionary.Add("equipments", equipments);
		dictionary.Add("isc", isc);
		return dictionary;
	}

	public string Name
	{
		get
		{
			return _nm;
		}
	}

	public string Description
	{
		get
		{
			return _desc;
		}
	}

	public int GroupType
	{
		get
		{
			return gt;
		}
	}

	public int Rarity
	{
		get
		{
			return r;
		}
	}

	public int StackCount
	{
		get
		{
			return isc;
		}
	}

	public int SellPrice
	{
		get
		{
			return sp;
		}
	}

	/// <summary>
	/// Looks up by the id's decimal string, so eId 12 reads key "12"; returns 0 when equipments is
	/// null or lacks that key.
	/// </summary>
	public int GetEquipment(int eId)
	{
		string key = eId.ToString();
		if (equipments != null && equipments.ContainsKey(key))
		{
			return equipments[key];
		}
		return 0;
	}

	public override string getTableName()
	{
		return "items_main_group";
	}
}
