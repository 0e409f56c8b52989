/*
 * Pairs a material id with a requested value; it has no base class or table name and converts to
 * and from a two-key dictionary.
 */
using System.Collections.Generic;
using EvbeDor;

public class MMaterialRequest
{
	public int mi;

	public int rv;

	public int MaterialId
	{
		get
		{
			return mi;
		}
	}

	public int RequestValue
	{
		get
		{
			return rv;
		}
	}

	public void FromDict(DictionaryExtended info)
	{
		mi = info.Get<int>("mi");
		rv = info.Get<int>("rv");
	}

	public Dictionary<string, object> ToDict()
	{
		return new Dictionary<string, object>
		{
			{ "mi", mi },
			{ "rv", rv }
		};
	}
}
