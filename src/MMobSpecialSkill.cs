/*
 * Holds one mob special skill row: three integers copied straight from the dictionary, and a
 * semicolon-separated string that FromDict splits into turn start, cooldown and priority. It has
 * no base class, id or table name, and ToDict writes back the raw string rather than the split
 * numbers.
 */
using System.Collections.Generic;
using EvbeDor;

public class MMobSpecialSkill
{
	public int dbo;     // damage boost to others
	public int msi;
	public int noc;  	  // number of cast	
    public string tsd;    // turn start duration, cooldown and priority

    private int turnStart = 1;
    private int cooldown = 1;
    private int priority = 1;

    public int TurnStart { get { return turnStart; } }
    public int Cooldown { get { return cooldown; } }
    public int Priority { get { return priority; } }
    
	public MMobSpecialSkill()
	{
	}

	public void FromDict(DictionaryExtended info)
	{
		dbo = info.Get<int>("dbo");
		msi = info.Get<int>("msi");		
		noc = info.Get<int>("noc");
        tsd = info.Get<string>("tsd");
        // Must run after tsd is set. The three split values change only here, so assigning tsd
        // directly leaves them stale.
        TokenizeTSD();
	}

	public Dictionary<string, object> ToDict()
	{
		var ret = new Dictionary<string, object>();

		ret.Add( "dbo", dbo);
		ret.Add( "msi", msi);
		ret.Add( "noc", noc);
        ret.Add("tsd", tsd);

		return ret;
	}
	
	public string TurnStartDuration
	{
		get { return tsd; }
	}
	
	public int MobSpecialId
	{
		get { return msi; }
	}
	
	public int NumberOfCast
	{
		get { return noc; }
	}
	
	public int DamageBoostOthers
	{
		get { return dbo; }	
	}

    /// <summary>
    /// Position picks the field: "3;2;1" gives turn start 3, cooldown 2 and priority 1. Each part
    /// is read as a double and truncated, so "2.9" becomes 2. Missing parts keep the default 1, and
    /// parts past the third are ignored.
    /// </summary>
    private void TokenizeTSD()
    {
        var arr = tsd.Split(';');

        for (int i = 0; i < arr.Length; i++)
        {
            if (i == 0)
                turnStart = (int)System.Convert.ToDouble(arr[i], System.Globalization.CultureInfo.InvariantCulture);
            else if (i == 1)
                cooldown = (int)System.Convert.ToDouble(arr[i], System.Globalization.CultureInfo.InvariantCulture);
            else if (i == 2)
                priority = (int)System.Convert.ToDouble(arr[i], System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
