/*
 * Attack-type record holding a name and description, read and written under the keys _nm and _desc
 * after the fields that the base object handles.
 */
using EvbeDor;
using System.Collections.Generic;

public class MAttackType : MBaseObject
{
	public string _nm; //attack_type name
	public string _desc; //attack_type description

	public MAttackType() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		_desc = info.Get<string>("_desc");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("_nm", _nm);
		info.Add("_desc", _desc);
		return info;
	}

	public string Name { get { return _nm; } }
	public string Description { get { return _desc; } }

	/// <summary>
	/// Matches the "attack_type" name registered in GameMetaManager.
	/// </summary>
	public override string getTableName() {
		return "attack_type";
	}
}
