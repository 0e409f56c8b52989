using System.Collections.Generic;
using EvbeDor;

/// <summary>
/// bossUnits is neither read by FromDict nor written by ToDict.
/// </summary>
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
        FromDict(info);
	}
    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        object[] array = info.Get<object[]>("mobUnits");
        if (array != null)
        {
            mobUnits = new List<MobUnit>();
            foreach (object obj in array)
            {
                // Null slots stay null so that unit positions match the saved order.
                if(obj != null)
                    this.mobUnits.Add(new MobUnit(obj as Dictionary<string, object>));
                else
                    this.mobUnits.Add(null);
            }
        }

    }
    public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = base.ToDict();	
		
		List<Dictionary<string, object>> array = new List<Dictionary<string, object>>();
        // When mobUnits is null the key is left out, and loading then leaves mobUnits null.
        if (this.mobUnits != null)
        {
            foreach (Unit unit in this.mobUnits)
            {
                if(unit != null)
                    array.Add(unit.ToDict());
                else
                    array.Add(null);
            }
			dict.Add("mobUnits", array);
		}
		
		return dict;
	}

	public override string GetFileName()
	{
		return this.GetType().Name;
	}
}
