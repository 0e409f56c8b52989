/*
 * Holds one row of the "player_xp" table as five integers. FromDict fills them from a dictionary,
 * ToDict writes them back under the same keys, and read-only properties give each field a
 * descriptive name.
 */
using System.Collections.Generic;
using EvbeDor;

public class MPlayerLevel : MBaseObject
{
	public	int 	xp;
	public	int 	st;
	public	int 	ar;
	public	int		cs;
	public	int		fl;

	public MPlayerLevel()
	{
	}

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        this.xp = info.Get<int>("xp");
        this.st = info.Get<int>("st");
        this.ar = info.Get<int>("ar");
        this.cs = info.Get<int>("cs");
        this.fl = info.Get<int>("fl");
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = base.ToDict ();

        dict.Add ("xp", this.xp);
        dict.Add ("st", this.st);
        dict.Add ("ar", this.ar);
        dict.Add ("cs", this.cs);
        dict.Add ("fl", this.fl);

        return dict;
    }
    
    /// <summary>
    /// Each property below only returns its backing field, and writes go through the public fields,
    /// so setting st changes what energy_cap reports.
    /// </summary>
    public int xp_to_next_level { get { return this.xp; } }
    
    public int energy_cap { get { return this.st; } }
    
    public int battle_energy_cap { get { return this.ar; } }
    
    public int team_capacity_cap { get { return cs; } }
    
    public int friend_capacity_cap { get { return fl; } }
    

	public override string getTableName()
	{
		return "player_xp";
	}
}
