/*
 * Holds an evolution-material reward as a material id and a quantity, exposed through read-only
 * properties; the dictionary constructors pass the data to the base class without reading any
 * field here.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

[Serializable]
public class RewardEvolutionMaterialObject : StateObject
{
    public int materialID;
    public int quantity;

    public RewardEvolutionMaterialObject() {}

    public RewardEvolutionMaterialObject(System.Collections.Generic.Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}

    public RewardEvolutionMaterialObject(DictionaryExtended info) : base(info) {}

    public int MaterialID
    {
        get { return materialID; }
    }

    public int Quantity
    {
        get { return quantity;}
    }

    public override string GetFileName()
    {
        return "RewardEvolutionMaterialObject";
    }
}
