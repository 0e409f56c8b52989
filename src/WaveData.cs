/*
 * Holds the enemy list for one wave and converts it to and from a dictionary under the mobUnits
 * key. FromDict builds MobUnit objects, and FromDictBoss builds BossUnit objects into the same
 * mobUnits list. Null entries are kept in place both ways, so unit positions survive a round trip.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;

public class WaveData : StateObject
{
	public List<MobUnit> mobUnits = null;
	public List<MobUnit> bossUnits = null;
	
	public WaveData()
		: base()
	{

	}

	/// <summary>
	/// Keeps the caller's list itself rather than a copy, so later changes to that list show here.
	/// </summary>
	public WaveData (List<MobUnit> units)
	{
		this.mobUnits = units;
	}
		
	public WaveData(Dictionary<string,object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{
	}

	public WaveData(DictionaryExtended info)
	: base(info)
	{
		this.FromDict(info);
	}
	public override void FromDict (DictionaryExtended info)
	{
		base.FromDict (info);
		object[] mobUnitsArray = info.Get<object[]> ("mobUnits");
		if (mobUnitsArray != null) {
			this.mobUnits = new List<MobUnit> ();
			foreach (object mobUnit in mobUnitsArray) {
				// A null slot stays null instead of being dropped, which keeps every other unit at
				// its index.
				if(mobUnit != null)
				{
					this.mobUnits.Add (new MobUnit (mobUnit as Dictionary<string, object>));
				}
				else
				{
					this.mobUnits.Add (null);
				}
			}
		}
	}

	public void FromDictBoss (DictionaryExtended info)
	{
		base.FromDict (info);
		object[] mobUnitsArray = info.Get<object[]> ("mobUnits");
		if(mobUnitsArray != null) {
			this.mobUnits = new List<MobUnit>();
			foreach(object mobUnit in mobUnitsArray) {
				
				// Boss data also fills mobUnits, with BossUnit objects; bossUnits is not touched.
				if(mobUnit != null)
					this.mobUnits.Add(new BossUnit(mobUnit as Dictionary<string,object>));	// Difference here from base
				else
					this.mobUnits.Add(null);
			}
		}
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> retDict = base.ToDict();
		
		List<Dictionary<string, object>> mob_units_dict = new List<Dictionary<string, object>>();
		if (this.mobUnits != null) {
			// Each entry is read as a Unit, so ToDict of the entry's own type writes it.
			foreach (Unit unit in this.mobUnits) {
				if (unit != null) {
					mob_units_dict.Add (unit.ToDict ());
				} else {
					mob_units_dict.Add (null);
				}
			}
			// The key is left out entirely when mobUnits is null.
			retDict.Add ("mobUnits", mob_units_dict);
		}
		
		return retDict;
	}
	
	public override string GetFileName ()
	{
		return this.GetType().Name;
	}
}
