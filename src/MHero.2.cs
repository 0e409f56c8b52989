using System;

/// <summary>
/// Hero record with a skill id and text string IDs.
/// </summary>
public class MHero : EvbeDor.MBaseObject
{
	public string _desc; // This is a tet string ID like "DESC_HERO_SKILL" + skill id.
	public uint hsi;
	public string _nm; // The text string name like "HERO_URANUS"
	public string _hsn;
	public string _pusd; // This is a tet string ID like "BUDDY_POWER_UP_SHORT_DESC_SURPRISE_BONUS" + skill id
	
	public MHero()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this._desc = info.Get<string>("_desc");
		// hsi goes through Convert to accept any numeric type, and it throws on negative values.
		this.hsi = Convert.ToUInt32(info.Get<object>("hsi"));
		this._nm = info.Get<string>("_nm");
		this._hsn = info.Get<string>("_hsn");
		// _pusd is a string ID that is built with the skill id appended.
		this._pusd = info.Get<string>("_pusd");
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("_desc", _desc);
		dict.Add("hsi", hsi);
		dict.Add("_nm", _nm);
		dict.Add("_hsn", _hsn);
		dict.Add("_pusd", _pusd);
		return dict;
	}

	public string Name
	{
		get { return this._nm; }
	}

	public uint HeroSkillID
	{
		get { return this.hsi; }
	}

	public string Description
	{
		get { return this._desc; }
	}

	public string HeroSkillName
	{
		get { return this._hsn; }
	}

	public string PowerUpShortDescription
	{
		get { return this._pusd; }
	}

	public override string getTableName() { return "level_hero"; }
}
