/*
 * Main daily login bonus record whose items map a string key to an MDailyLoginItem. FromDict
 * builds each item from its nested dictionary, and ToDict writes the items back under the same
 * keys.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MDailyLoginMain : MBaseObject
{
	public Dictionary<string, MDailyLoginItem> items; //Array of items

	public MDailyLoginMain() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		Dictionary<string, System.Object> itemsDict = info.Get<Dictionary<string, System.Object>>("items");	//Array of bonuses for each day
		// When the entry has no items, the field stays null and ToDict then leaves out the items
		// key, so the absence survives a round trip.
		if(itemsDict != null)
		{
			items = new Dictionary<string, MDailyLoginItem>();
			foreach(KeyValuePair<string, System.Object> item in itemsDict)
			{
				MDailyLoginItem itemData = new MDailyLoginItem();
				// Each value is expected to be the item's own dictionary; any other value becomes
				// null through the as cast.
				itemData.FromDict(new DictionaryExtended(item.Value as Dictionary<string, System.Object>));
				items.Add(item.Key, itemData);
			}
		}
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		
		if(items != null)
		{
			Dictionary<string, object> itemsDict = new Dictionary<string, object>();
			foreach(KeyValuePair<string, MDailyLoginItem> item in items)
			{
				itemsDict.Add(item.Key, item.Value.ToDict());
			}
			info.Add("items", itemsDict);
		}
		return info;
	}

	
	public override string getTableName() {
		return "daily_login_main_bonus";
	}

	public Dictionary<string, MDailyLoginItem> ItemGroup
	{
		get { return items; }
	}
}
