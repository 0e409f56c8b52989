/*
 * Class-type record holding a name and six float modifiers, loaded and saved under the same keys
 * as the fields after the base object's own fields.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MClassType : MBaseObject
{
	public string _nm;
	public float hp;
	public float atk;
	public float def;
	public float rec;
	public float ldmg;
	public float resi;

	public MClassType() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		// Each number is read as an object and converted, so whole and fractional JSON values both
		// load; null becomes 0.
		hp = Convert.ToSingle(info.Get<object>("hp"));
		atk = Convert.ToSingle(info.Get<object>("atk"));
		def = Convert.ToSingle(info.Get<object>("def"));
		rec = Convert.ToSingle(info.Get<object>("rec"));
		ldmg = Convert.ToSingle(info.Get<object>("ldmg"));
		resi = Convert.ToSingle(info.Get<object>("resi"));

    }

    public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("_nm", _nm);
		info.Add("hp", hp);
		info.Add("atk", atk);
		info.Add("def", def);
		info.Add("rec", rec);
		info.Add("ldmg", ldmg);
		info.Add("resi", resi);
		return info;
	}

	/// <summary>
	/// Read-only views over public fields; the fields themselves can still be set directly.
	/// </summary>
	public string Name { get { return _nm; } }
	public float HP { get { return hp; } }
	public float Attack { get { return atk; } }
	public float Defence { get { return def; } }
	public float Recovery { get { return rec; } }
	public float LessDamage { get { return ldmg; } }
	public float Resist { get { return resi; } }

	public override string getTableName() {
		return "class_type";
	}
}
