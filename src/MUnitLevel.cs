/*
 * Holds one row of the "unit_xp" table: a map from an experience modifier, stored as a string key,
 * to the experience needed. FromDict copies that map out of the record, converting each value to
 * uint. GetXP looks up a modifier by its decimal string.
 */
using System;
using System.Collections.Generic;

using EvbeDor;

//-----------------------------------------------------------------------
//		List of Unit experience to get next level up for the unit
//-----------------------------------------------------------------------
public class MUnitLevel : MBaseObject
{
    // user defined data.
    public Dictionary<string, uint> mod_xps;

    //-------------------------------------------------
    // function FromDict
    //-------------------------------------------------
    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        // When the record has no mod_xps dictionary, the field is not touched and keeps whatever
        // it held before.
        Dictionary<string, object> xps = info.Get<Dictionary<string, object>>("mod_xps");
        if (xps != null)
        {
            mod_xps = new Dictionary<string, uint>();
            foreach (KeyValuePair<string, object> pair in xps)
            {
                // Convert.ToUInt32 accepts any numeric type the record holds, but a negative or
                // too large value throws OverflowException.
                mod_xps.Add(pair.Key, Convert.ToUInt32(pair.Value));
            }
        }
    }

    //-------------------------------------------------
    // function ToDict
    //-------------------------------------------------
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> result = base.ToDict();
        if (mod_xps != null)
        {
            result.Add("mod_xps", mod_xps);
        }
        return result;
    }

    //-------------------------------------------------
    // function Get Experience from game data
    //-------------------------------------------------
    public uint GetXP(int xp_mod)
    {
        // Keys are the modifier's ToString, so xp_mod 3 looks up "3". A missing map or key gives
        // 0, the same as a stored 0.
        string modStr = xp_mod.ToString();
        if (mod_xps != null && mod_xps.ContainsKey(modStr))
        {
            return mod_xps[modStr];
        }
        return 0;
    }

    //Override
    public override string getTableName() { return "unit_xp"; }
}
