/*
 * Holds the enemy units of one wave as a StateObject and converts mobUnits to and from
 * dictionaries, keeping null entries so slot positions survive a round trip. bossUnits is neither
 * saved nor loaded here and exists only in memory.
 */
using System.Collections.Generic;
using EvbeDor;

public class WaveData : StateObject
{
	public List<MobUnit> mobUnits; //mob units uses unit
    public List<MobUnit> bossUnits;
    public WaveData() { }
	public WaveData(List<MobUnit> units)
	{
		this.mobUnits = units;
	}
    public WaveData(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
    {
    }

    public WaveData(DictionaryExtended info) : base(info) 
	{
        // The list is filled by an explicit FromDict call once the base constructor has run.
        FromDict(info);
	}
    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        // mobUnits stays unset when the key is absent, matching ToDict, which omits it for a null
        // list.
        object[] mobUnitsArray = info.Get<object[]>("mobUnits");
        if (mobUnitsArray != null)
        {
            mobUnits = new List<MobUnit>();
            foreach (object mobUnit in mobUnitsArray)
            {
                if(mobUnit != null)
                    this.mobUnits.Add(new MobUnit(mobUnit as Dictionary<string, object>));
                else
                    this.mobUnits.Add(null);
            }
        }

    }
    public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = base.ToDict();	
		
		List<Dictionary<string, object>> mob_units_dict = new List<Dictionary<string, object>>();
        if (this.mobUnits != null)
        {
            foreach (Unit unit in this.mobUnits)
            {
                if(unit != null)
                    mob_units_dict.Add(unit.ToDict());
                else
                    mob_units_dict.Add(null);
            }
			// The key is written only when mobUnits is non-null, so a null list reloads as null.
			dict.Add("mobUnits", mob_units_dict);
		}
		
		return dict;
	}

	public override string GetFileName()
	{
		return this.GetType().Name;
	}
}
