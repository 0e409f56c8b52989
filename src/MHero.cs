/*
 * Master-data row of "level_hero": a hero's name, description, hero skill ID and name, and short
 * power-up description. These are copied field for field between the dictionary and public fields
 * and exposed through read-only properties.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MHero : MBaseObject
{
	public string _desc;
	public uint   hsi;
	public string _nm;
	public string _hsn;
	public string _pusd;
	public MHero() {}
	
	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict(info);
		
		_desc = info.Get<string>("_desc");
		// hsi is converted from object so that any numeric type is accepted. A missing value
		// becomes 0.
		hsi =Convert.ToUInt32(info.Get<System.Object>("hsi"));
		_nm = info.Get<string>("_nm");
		_hsn = info.Get<string>("_hsn");
		_pusd = info.Get<string>("_pusd");
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		
		info.Add("_desc",_desc);
		info.Add("hsi",hsi);
		info.Add("_nm",_nm);
		info.Add("_hsn",_hsn);
		info.Add("_pusd",_pusd);
		
		return info;
	}
	
	public string Name
	{
		get
		{
			return _nm;
		}
	}
	
	public uint HeroSkillID
	{
		get
		{
			return hsi;
		}
	}
	
	public string Description
	{
		get
		{
			return _desc;
		}
	}
	
	public string HeroSkillName 
	{
		get
		{
			return _hsn;
		}
	}
	
	public string PowerUpShortDescription
	{
		get
		{
			return _pusd;
		}
	}
public override string getTableName()
{
	return "level_hero";
}
}
