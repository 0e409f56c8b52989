/*
 * Holds one row of the "unit_growth" table. FromDict reads the growth type name and skill charge
 * under "_nm" and "_sc" after the base fields, and ToDict writes them back under the same keys, so
 * a record round-trips. The name and SkillCharge properties only expose those two fields.
 */
using System.Collections.Generic;

using EvbeDor;

//-----------------------------------------------------------------------
//		List of unit growth types
//-----------------------------------------------------------------------
public class MUnitGrowth : MBaseObject
{
    // user defined data.
    public string _nm;     // name of the growth type
    public int _sc;     // Skill Charge

    //---------------------------------------------------------
    // function FromDict
    //---------------------------------------------------------
    public override void FromDict(DictionaryExtended info)
    {
        // Base fields are read first so the shared record data is set before these two.
        base.FromDict(info);
        _nm = info.Get<string>("_nm");
        _sc = info.Get<int>("_sc");
    }

    //---------------------------------------------------------
    // function ToDict
    //---------------------------------------------------------
    public override Dictionary<string, object> ToDict()
    {
        // Add throws ArgumentException if the base dictionary already has "_nm" or "_sc".
        Dictionary<string, object> result = base.ToDict();
        result.Add("_nm", this._nm);
        result.Add("_sc", this._sc);
        return result;
    }

    //---------------------------------------------------------
    public string name
    {
        get
        {
            return _nm;
        }
    }

    //---------------------------------------------------------
    public int SkillCharge
    {
        get
        {
            return _sc;
        }
    }

    //Override
    public override string getTableName() { return "unit_growth"; }
}
