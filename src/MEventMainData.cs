/*
 * Top-level event payload. FromDict builds an MEventData for each element of the "event_list"
 * array and reads server_time, and ToDict writes the list back as dictionaries.
 */
using System.Collections.Generic;
using System;

public class MEventMainData
{
	public List<MEventData> event_list;
	public long server_time;
	
	public MEventMainData()
	{
	}
	
	public void FromDict( EvbeDor.DictionaryExtended info )
	{
		object[] eventList = info.Get<object[]>("event_list");
		// A missing array leaves event_list null, and ToDict then omits the key.
		if (eventList != null)
		{
			this.event_list = new List<MEventData>();
			foreach (object dict in eventList)
			{
				MEventData data = new MEventData();
				data.FromDict(new EvbeDor.DictionaryExtended(dict as Dictionary<string, object>));
				this.event_list.Add(data);
			}
		}
		// server_time is read even when the event list is absent.
		this.server_time = Convert.ToInt64(info.Get<object>("server_time"));
	}
	
	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		if (this.event_list != null)
		{
			List<Dictionary<string, object>> campList = new List<Dictionary<string, object>>();
			foreach (MEventData camp in this.event_list)
			{
				campList.Add(camp.ToDict());
			}
			dict.Add("event_list", campList);
		}
		dict.Add("server_time", this.server_time);
		return dict;
	}
}
