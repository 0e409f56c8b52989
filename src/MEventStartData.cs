using System.Collections.Generic;
using System;

/// <summary>
/// Carries event mission fields plus location_id and a WaveData list. FromDict reads them from a
/// dictionary and builds a WaveData from each battle_data element, and ToDict writes the same keys
/// back.
/// </summary>
public class MEventStartData
{
	public uint event_mission_id;
	public int event_type;
	public int completed;
	public int current_wave;
	public int location_id;
	public List<WaveData> battle_data;
	
	public MEventStartData()
	{
	}
	
	public void FromDict(EvbeDor.DictionaryExtended info)
	{
		// Convert.ToUInt32 on the boxed value accepts any numeric type and throws
		// OverflowException on negative values.
		event_mission_id = Convert.ToUInt32(info.Get<object>("event_mission_id"));
		event_type = info.Get<int>("event_type");
		completed = info.Get<int>("completed");
		current_wave = info.Get<int>("current_wave");
		location_id = info.Get<int>("location_id");
		// Waves are read from and written as "battle_data".
		object[] arr = info.Get<object[]>("battle_data");
		if (arr != null)
		{
			battle_data = new List<WaveData>();
			foreach (object dict in arr)
			{
				battle_data.Add(new WaveData(dict as Dictionary<string, object>));
			}
		}
	}

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		
		dict.Add("event_mission_id", event_mission_id);
		dict.Add("event_type", event_type);
		dict.Add("completed", completed);
		dict.Add("current_wave", current_wave);
		dict.Add("location_id", location_id);
		
		// The wave list is added only when battle_data exists, so a missing wave list produces no
		// "battle_data" key.
		List<Dictionary<string, object>> wavelist = new List<Dictionary<string, object>>();
		if (battle_data != null)
		{
			foreach (WaveData wave in battle_data)
			{
				wavelist.Add(wave.ToDict());
			}
			dict.Add("battle_data", wavelist);
		}
		return dict;
	}
}
