/*
 * One row of the player level table: five integers read and written under short keys, each exposed
 * through a read-only property with a descriptive name, on top of the fields the base class
 * handles.
 */
using System.Collections.Generic;
using EvbeDor;

public class MPlayerLevel : MBaseObject {
	public int xp;
	public int st;
	public int ar;
	public int cs;
	public int fl;
	
	public MPlayerLevel()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		xp = info.Get<int>("xp");
		st = info.Get<int>("st");
		ar = info.Get<int>("ar");
		cs = info.Get<int>("cs");
		fl = info.Get<int>("fl");
	}

	/// <summary>
	/// Uses the same five keys as FromDict, so a saved row loads back unchanged.
	/// </summary>
	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "xp", xp);
		ret.Add( "st", st);
		ret.Add( "ar", ar);
		ret.Add( "cs", cs);
		ret.Add( "fl", fl);

		return ret;
	}
	
	public int xp_to_next_level
	{
		get { return xp; }
	}
	
	public int energy_cap
	{
		get { return st; }
	}
	
	public int battle_energy_cap
	{
		get { return ar; }
	}
	
	public int team_capacity_cap
	{
		get { return cs; }
	}

	public int friend_capacity_cap
	{
		get { return fl; }
	}
	
	public override string getTableName()
	{
		return "player_xp_revised";
	}
}
