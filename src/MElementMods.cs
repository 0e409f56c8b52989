/*
 * Element modifier record holding a name and four float stat values, read after the base fields
 * and written back under the same keys.
 */
using System;
using System.Collections.Generic;

public class MElementMods : EvbeDor.MBaseObject
{
	public string _nm; //element name
	public float hp; //element hp
	public float atk; //element attack
	public float def; //element defece
	public float rec; //element recovery

	public MElementMods() : base() {}

	public override void FromDict(EvbeDor.DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		// Converted from an object, so whole and fractional numbers both load as float; null
		// becomes 0.
		hp = Convert.ToSingle(info.Get<object>("hp"));
		atk = Convert.ToSingle(info.Get<object>("atk"));
		def = Convert.ToSingle(info.Get<object>("def"));
		rec = Convert.ToSingle(info.Get<object>("rec"));
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("_nm", _nm);
		info.Add("hp", hp);
		info.Add("atk", atk);
		info.Add("def", def);
		info.Add("rec", rec);
		return info;
	}

	public string Name { get { return _nm; } }
	public float HP { get { return hp; } }
	public float Attack { get { return atk; } }
	public float Defence { get { return def; } }
	public float Recovery { get { return rec; } }

	public override string getTableName() {
		return "element_mods";
	}
}
