/// <summary>
/// Record for the "unit_growth" table holding _nm and _sc, read in FromDict and written in ToDict
/// under the same keys after the base fields, and exposed read-only as name and SkillCharge.
/// </summary>
public class MUnitGrowth : EvbeDor.MBaseObject
{
	public string _nm;	
	public int _sc;
	
	public MUnitGrowth () {}
	
	public override void FromDict (EvbeDor.DictionaryExtended info)
	{
		base.FromDict (info);
		
		this._nm			= info.Get<string>("_nm"	);
		this._sc			= info.Get<int>("_sc"	);
	}
	
	public override System.Collections.Generic.Dictionary<string, object> ToDict ()
	{
		var data = base.ToDict ();
		
		data.Add("_nm"		,this._nm	);
		data.Add("_sc"		,this._sc	);
		
		return data;
	}
	
	public string name 
	{
		get{
			return _nm;
		}
	}
	
	public int SkillCharge 
	{
		get{
			return _sc;
		}
	}

    public override string getTableName()
    {
        return "unit_growth";
    }

}
