/*
 * A crafting recipe record: name, produced item type and quantity, required building level and
 * gold, plus a nested dictionary of material requests. FromDict turns each nested entry into an
 * MMaterialRequest under the same key, and ToDict turns them back, so the key shape survives a
 * round trip.
 */
using System.Collections.Generic;
using EvbeDor;

public class MRecipe : MBaseObject
{
	public string _nm;
	public int it;
	public int iq;
	public Dictionary<string, MMaterialRequest> materialRequest;
	public int rbl;
	public int g;

	public MRecipe()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		_nm = info.Get<string>("_nm");
		it = info.Get<int>("it");
		iq = info.Get<int>("iq");
		
		var materialReqsDict = info.Get<Dictionary<string, object>>("materialRequest");
		
		// Without a materialRequest entry the field stays null, and ToDict then leaves the key out
		// instead of writing an empty dictionary.
		if (materialReqsDict != null)
		{
			materialRequest = new Dictionary<string, MMaterialRequest>();
		
			foreach (var req in materialReqsDict)
			{
				var request = new MMaterialRequest();
				// Each value is expected to be a dictionary itself. It is wrapped so the request
				// can read it the same way this record reads info.
				request.FromDict(new DictionaryExtended(req.Value as Dictionary<string, object>));
				materialRequest.Add(req.Key, request);
			}
		}

		rbl = info.Get<int>("rbl");
		g = info.Get<int>("g");
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "_nm", _nm);
		ret.Add( "it", it);
		ret.Add( "iq", iq);

		if (materialRequest != null)
		{
			var requestDictionary = new Dictionary<string, object>();
			foreach (var item in materialRequest)
			{
				requestDictionary.Add(item.Key, item.Value.ToDict());
			}

			ret.Add("materialRequest", requestDictionary);
		}

		ret.Add( "rbl", rbl);
		ret.Add( "g", g);

		return ret;
	}
	
	public string Name
	{
		get { return _nm; }
	}
	
	public int ItemType
	{
		get { return it; }
	}
	
	public int ItemQuantity
	{
		get { return iq; }
	}
	
	public int RequestBuildingLevel
	{
		get { return rbl; }
	}
	
	public int Gold
	{
		get { return g; }
	}
	
	public override string getTableName()
	{
		return "recipe_list";
	}
}
