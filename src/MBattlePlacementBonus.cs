/*
 * Placement-bonus record of three float stat values, round-tripped under the keys atk, def and rec
 * after the base fields.
 */
using System;
using System.Collections.Generic;

public class MBattlePlacementBonus : EvbeDor.MBaseObject
{
	public float atk; //placement bonus attack
	public float def; //placement bonus defece
	public float rec; //placement bonus recovery

	public MBattlePlacementBonus() : base() {}

	public override void FromDict(EvbeDor.DictionaryExtended info)
	{
		base.FromDict(info);
		// Converted from an object, so any numeric JSON type loads as float; a null value converts
		// to 0.
		atk = Convert.ToSingle(info.Get<object>("atk"));
		def = Convert.ToSingle(info.Get<object>("def"));
		rec = Convert.ToSingle(info.Get<object>("rec"));
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("atk", atk);
		info.Add("def", def);
		info.Add("rec", rec);
		return info;
	}

	public float Attack { get { return atk; } }
	public float Defence { get { return def; } }
	public float Recovery { get { return rec; } }

	public override string getTableName() {
		return "battle_placement_bonus";
	}
}
