/*
 * Holds one "recipe_list" record: a name, item type, quantity, gold and required building level,
 * plus a keyed set of MMaterialRequest objects. FromDict builds that set from a nested dictionary,
 * and ToDict flattens it back into one.
 */
using System.Collections.Generic;
using EvbeDor;

public class MRecipe : MBaseObject
{
	public	string 		_nm;
	public	int 		it;
	public	int 		iq;
	public	Dictionary<string, MMaterialRequest> materialRequest;
	public	int			rbl;
	public	int			g;
	
	public MRecipe()
	{
	}

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        this._nm = info.Get<string>("_nm");
        this.it = info.Get<int>("it");
        this.iq = info.Get<int>("iq");

		// Each value under "materialRequest" is itself a dictionary, which is wrapped and handed
		// to a new MMaterialRequest's FromDict while the outer keys are kept as they are. When Get
		// yields null, materialRequest is left untouched, which on a new object means null.
		Dictionary<string, object> mreqGroup = info.Get<Dictionary<string, object>>("materialRequest");
		if(mreqGroup != null)
		{
			this.materialRequest = new Dictionary<string, MMaterialRequest>();
			foreach(var mreq in mreqGroup)
			{
				MMaterialRequest mreqObject = new MMaterialRequest();
				mreqObject.FromDict(new DictionaryExtended(mreq.Value as Dictionary<string, object>));
				this.materialRequest.Add(mreq.Key, mreqObject);
			}
		}
		this.rbl = info.Get<int>("rbl");
        this.g = info.Get<int>("g");
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = base.ToDict ();

        dict.Add ("_nm", this._nm);
        dict.Add("it", this.it);
        dict.Add("iq", this.iq);
        // A null materialRequest writes no key at all, so a record loaded without the group
        // round-trips without it.
        if(this.materialRequest != null)
		{
			Dictionary<string, object> mreqGroup = new Dictionary<string, object>();
			foreach(var mreq in this.materialRequest)
			{
				mreqGroup.Add(mreq.Key, mreq.Value.ToDict());
			}
			dict.Add("materialRequest", mreqGroup);
		}
        dict.Add("rbl", this.rbl);
        dict.Add("g", this.g);

        return dict;
    }
    
    public string Name { get { return this._nm; } }
    public int ItemType { get { return this.it; } }
    public int ItemQuantity { get { return this.iq; } }
    public int RequestBuildingLevel { get { return this.rbl; } }
    public int Gold { get { return this.g; } }

	public override string getTableName()
	{
		return "recipe_list";
	}
}
