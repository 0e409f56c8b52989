/*
 * Named hidden-bonus record holding four float stat values, loaded and saved with the base
 * object's fields first and the same keys in both directions.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MBattleHiddenBonus : MBaseObject
{
	public string _nm; //hidden bonus name
	public float atk; //hidden bonus attack
	public float def; //hidden bonus defece
	public float rec; //hidden bonus recovery
	public float hp; //hidden bonus hp

	public MBattleHiddenBonus() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		// Converted from an object, so int, long or double JSON values all load; null becomes 0,
		// and a non-numeric string throws FormatException.
		atk = Convert.ToSingle(info.Get<object>("atk"));
		def = Convert.ToSingle(info.Get<object>("def"));
		rec = Convert.ToSingle(info.Get<object>("rec"));
		hp = Convert.ToSingle(info.Get<object>("hp"));
	}

	/// <summary>
	/// Uses Add, so these keys must differ from any key the base ToDict already wrote, or
	/// ArgumentException is thrown.
	/// </summary>
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("_nm", _nm);
		info.Add("atk", atk);
		info.Add("def", def);
		info.Add("rec", rec);
		info.Add("hp", hp);
		return info;
	}

	public string Name { get { return _nm; } }
	public float Attack { get { return atk; } }
	public float Defence { get { return def; } }
	public float Recovery { get { return rec; } }
	public float HP { get { return hp; } }


	public override string getTableName() {
		return "battle_hidden_bonus";
	}
}
