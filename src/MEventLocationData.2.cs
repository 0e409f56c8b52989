using System;

/// <summary>
/// One event location with a stamina cost, ID, name, wave count and difficulty, each mapped to a
/// short key by FromDict and ToDict.
/// </summary>
public class MEventLocationData : EvbeDor.MBaseObject
{
	public int cs;
	public uint li;
	public string _nm;
	public int mbc;
	public int d;
	
	public MEventLocationData()
	{
	}
	
	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this.cs = info.Get<int>("cs");
		// Convert.ToUInt32 throws OverflowException on a negative ID instead of wrapping.
		this.li = Convert.ToUInt32(info.Get<object>("li"));
		this._nm = info.Get<string>("_nm");
		this.mbc = info.Get<int>("mbc");
		this.d = info.Get<int>("d");
	}
	
	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("cs", this.cs);
		dict.Add("li", this.li);
		dict.Add("_nm", this._nm);
		dict.Add("mbc", this.mbc);
		dict.Add("d", this.d);
		return dict;
	}
	
	public int Stamina
	{
		get { return this.cs; }
	}
	
	public uint LocationId
	{
		get { return this.li; }
	}

	public string Name
	{
		get { return this._nm; }
	}

	public int WaveCount
	{
		get { return this.mbc; }
	}
	
	public int Difficulty
	{
		get { return this.d; }
		// The setter lets MEventData.LocationIds overwrite the parsed difficulty with the
		// location's position in its list.
		set { this.d = value; }
	}
	
	public override string getTableName() { return "MEventLocationData"; }
}
