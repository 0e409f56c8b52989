/*
 * Holds a unit reward as a unit id, level and quantity with read-only properties; the dictionary
 * constructors hand the data to the base class and set no field here.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

[Serializable]
public class RewardUnitObject : StateObject
{
    public int unitID;
    public int level;
    public int quantity;

    public RewardUnitObject() {}

    public RewardUnitObject(System.Collections.Generic.Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}

    public RewardUnitObject(DictionaryExtended info) : base(info) {}

    public int UnitID
    {
        get { return unitID; }
    }

    public int Level
    {
        get { return level;}
    }

    public int Quantity
    {
        get { return quantity;}
    }

    public override string GetFileName()
    {
        return "RewardUnitObject";
    }
}
