/*
 * Pairs a unit ID with a quantity inside a bundle, loaded from and saved to a dictionary under the
 * keys "uid" and "uq".
 */
using System;
using System.Collections.Generic;
using EvbeDor;

[Serializable]
public class BundleItemUnit : StateObject
{
    #region Variables
    public int uid;
    public int uq;
    #endregion

    #region Constructors
    public BundleItemUnit() { }  // empty constructor 
    public BundleItemUnit(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
    public BundleItemUnit(DictionaryExtended info) : base(info)
    {
        uid = info.Get<int>("uid");
        uq = info.Get<int>("uq");
    }
    #endregion

    #region Overrides
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = base.ToDict();
        dict.Add("uid", uid);
        dict.Add("uq", uq);
        return dict;
    }
    public override string GetFileName()
    {
        return "BundleItemUnit";
    }
    #endregion

    #region Properties
    public int UnitID { get { return uid; } }
    /// <summary>
    /// PurchaseBundle adds one unit per point of this quantity. Zero or a negative value adds none,
    /// but the unit is still marked as possessed.
    /// </summary>
    public int Quantity { get { return uq; } }
    #endregion
}
