/*
 * Maps one items_sub_group row to typed fields and back in the same way as the main-group row:
 * FromDict copies the scalar keys and converts the parameters map to ints, ToDict rebuilds the
 * same keys, and GetParameter reads one parameter by number.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MItemSubGroup : MBaseObject
{
	public string _nm;

	public int gt;

	public string _desc;

	public int tti;

	public int eti;

	public int ski;

	public Dictionary<string, int> parameters;

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		_nm = info.Get<string>("_nm");
		gt = info.Get<int>("gt");
		_desc = info.Get<string>("_desc");
		tti = info.Get<int>("tti");
		eti = info.Get<int>("eti");
		ski = info.Get<int>("ski");
		// Each parameter value goes through Convert.ToInt32; if the key is missing, parameters
		// keeps its prior value, which is null on a fresh object.
		Dictionary<string, object> dictionary = info.Get<Dictionary<string, object>>("parameters");
		if (dictionary != null)
		{
			parameters = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> item in dictionary)
			{
				parameters.Add(item.Key, Convert.ToInt32(item.Value));
			}
		}
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("_nm", _nm);
		dictionary.Add("gt", gt);
		dictionary.Add("_desc", _desc);
		dictionary.Add("tti", tti);
		dictionary.Add("eti", eti);
		dictionary.Add("ski", ski);
		// parameters is added even when it is null, so the key is always present in the output.
		dictionary.Add("parameters", parameters);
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

	public int TargetTypeId
	{
		get
		{
			return tti;
		}
	}

	public int EffectTargetId
	{
		get
		{
			return eti;
		}
	}

	public int SkillTypeId
	{
		get
		{
			return ski;
		}
	}

	/// <summary>
	/// Parameter 3 reads key "3"; a missing key or a null map yields 0.
	/// </summary>
	public int GetParameter(int parameterNumber)
	{
		string key = parameterNumber.ToString();
		if (parameters != null && parameters.ContainsKey(key))
		{
			return parameters[key];
		}
		return 0;
	}

	public override string getTableName()
	{
		return "items_sub_group";
	}
}
