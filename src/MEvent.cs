/*
 * Turns server event data held in key-value dictionaries into three record types and writes them
 * back out. MEventMainData holds the event list and the server clock, and each entry of
 * "event_list" is passed to a new MEventData's FromDict. MEventProgressData and MEventStartData
 * hold one event mission's state and wrap each "battle_data" element in a WaveData. Every class
 * has an empty constructor, so FromDict must run before the fields hold data.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MEventMainData
{
	public List<MEventData>	event_list;
	public long				server_time;

	public MEventMainData(){ }
	public void FromDict( DictionaryExtended info )
	{
		// If "event_list" is missing or is not an array, event_list stays null rather than an
		// empty list, and ToDict then leaves the key out.
		object[] _event_list = info.Get<object[]>("event_list");
		if ( _event_list != null )
		{
			event_list = new List<MEventData>();
			foreach ( object event_data in _event_list )
			{
				MEventData new_event_data = new MEventData();
				new_event_data.FromDict(new DictionaryExtended(event_data as Dictionary<string, object>));
				event_list.Add(new_event_data);
			}
		}
		// The value is read as object and converted, so any integer type the parser produced is
		// accepted. Convert.ToInt64 of a missing (null) value gives 0.
		server_time = Convert.ToInt64(info.Get<object>("server_time"));
	}

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();

		if (event_list != null)
		{
			// event_list
			List<Dictionary<string, object>> event_list_array= new List<Dictionary<string, object>>();

			foreach (MEventData event_data in event_list)
			{
				event_list_array.Add(event_data.ToDict());
			}
			d.Add("event_list", event_list_array);
		}

		d.Add("server_time", server_time);

		return d;
	}
}

public class MEventProgressData
{
	public uint event_mission_id;	//!< マスターテーブルに依存：レベルのIDとかになってる
	public int  event_type;
	public int completed;			// ステージを攻略済み
	public int current_wave;		// 現在の波
	public int mode_type;
	// 戦闘開始ステージのジェネレータ
	public List<WaveData>	battle_data;

	public MEventProgressData()
	{
	}

	// DictionaryからAPIデータを作成
	public void FromDict(DictionaryExtended info)
	{
		// The ID is converted from object because the parser may return various numeric types. A
		// null value becomes 0.
		event_mission_id = Convert.ToUInt32(info.Get<System.Object>("event_mission_id"));
		event_type       = info.Get<int>("event_type");
		completed        = info.Get<int>("completed");
		current_wave     = info.Get<int>("current_wave");
		mode_type			 = info.Get<int>("mode_type");

		// 戦闘開始ステージのジェネレータ
		object[] _waveData = info.Get<object[]>("battle_data");

		// Without "battle_data", battle_data stays null instead of becoming an empty list.
		if ( _waveData != null )
		{
			battle_data = new List<WaveData>();
			foreach ( object battle_wave in _waveData )
			{
				battle_data.Add(new WaveData(battle_wave as Dictionary<string, object>));
			}
		}
	}

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		
		dict.Add("event_mission_id",    event_mission_id);
		dict.Add("event_type",          event_type);
		dict.Add("completed",           completed);
		dict.Add("current_wave",        current_wave);
		dict.Add("mode_type",				mode_type);
	
		// ジェネレータ
		List<Dictionary<string,object>> stage_data = new List<Dictionary<string, object>>();
		if ( battle_data != null )
		{
			foreach(WaveData wave_data in battle_data)
			{
				stage_data.Add((wave_data as WaveData).ToDict());
			}

			dict.Add("battle_data", stage_data);
		}

		return dict;
	}
}

/// <summary>
/// Has the same fields and parsing as MEventProgressData, plus location_id.
/// </summary>
public class MEventStartData
{
	public uint event_mission_id;	//!< マスターテーブルに依存：レベルのIDとかになってる
	public int  event_type;
	public int  completed;			// ステージを攻略済み
	public int  current_wave;		// 現在の波
	public int	location_id;
	public int	mode_type;
	// 戦闘開始ステージのジェネレータ
	public List<WaveData>	battle_data;

	public MEventStartData()
	{
	}

	// DictionaryからAPIデータを作成
	public void FromDict(DictionaryExtended info)
	{
		event_mission_id    = Convert.ToUInt32(info.Get<System.Object>("event_mission_id"));
		event_type          = info.Get<int>("event_type");
		completed           = info.Get<int>("completed");
		current_wave        = info.Get<int>("current_wave");
		location_id			= info.Get<int>("location_id");
		mode_type			= info.Get<int>("mode_type");

		// 戦闘開始ステージのジェネレータ
		object[] _waveData = info.Get<object[]>("battle_data");

		if ( _waveData != null )
		{
			battle_data = new List<WaveData>();
			foreach(object battle_wave in _waveData)
			{
				battle_data.Add(new WaveData(battle_wave as Dictionary<string, object>));
			}
		}
	}

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		
		dict.Add("event_mission_id",    event_mission_id);
		dict.Add("event_type",          event_type);
		dict.Add("completed",           completed);
		dict.Add("current_wave",        current_wave);
		dict.Add("location_id",         location_id);
		dict.Add("mode_type",           mode_type);
		
		// ジェネレータ
		List<Dictionary<string,object>> stage_data = new List<Dictionary<string, object>>();
		if ( battle_data != null )
		{
			foreach(WaveData wave_data in battle_data)
			{
				stage_data.Add((wave_data as WaveData).ToDict());
			}

			// The waves go out under "battle_data", the key FromDict reads, and only when battle_data was set.
			dict.Add("battle_data", stage_data);
		}

		return dict;
	}
}
