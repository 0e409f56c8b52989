/*
 * Pairs an evolution material ID with a quantity inside a bundle, loaded from and saved to a
 * dictionary under the keys "emid" and "emq".
 */
using System;
using System.Collections.Generic;
using EvbeDor;

[Serializable]
public class BundleItemEvoMaterial : StateObject
{
    #region Variables
    public int emid;
    public int emq;
    #endregion

    #region Constructors
    public BundleItemEvoMaterial() { }  // empty constructor 
    public BundleItemEvoMaterial(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
    public BundleItemEvoMaterial(DictionaryExtended info) : base(info)
    {
        emid = info.Get<int>("emid");
        emq = info.Get<int>("emq");
    }
    #endregion

    #region Overrides
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = base.ToDict();
        dict.Add("emid", emid);
        dict.Add("emq", emq);
        return dict;
    }
    public override string GetFileName()
    {
        return "BundleItemEvoMaterial";
    }
    #endregion

    #region Properties
    /// <summary>
    /// BundleObject shows these values as "id:quantity". PurchaseBundle reads the fields directly,
    /// parsing the ID to uint and passing the quantity to AddEvolutionItem.
    /// </summary>
    public int EvoMaterialID { get { return emid; } }
    public int Quantity { get { return emq; } }
    #endregion
}
