/*
 * Plain reward item, not a table record, nested inside MDailyLoginMain's items. It carries four
 * integer fields and converts to and from a dictionary with the same four keys, so MDailyLoginMain
 * can round-trip it.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MDailyLoginItem
{
    public int type_id; //Type ID
    public int evo_mat_id; //Evolution Material ID
    public int unit_id; //Unit ID
    public int quantity; //Quantity

	public MDailyLoginItem()
	{
	}

	public void FromDict(DictionaryExtended info)
	{
		type_id = info.Get<int>("type_id");
        evo_mat_id = info.Get<int>("evo_mat_id");
        unit_id = info.Get<int>("unit_id");
        quantity = info.Get<int>("quantity");
    }

    public Dictionary<string, object> ToDict()
	{
        // Starts from an empty dictionary because this class has no base fields to write.
        Dictionary<string, object> info = new Dictionary<string, object>();
        info.Add("type_id", type_id);
        info.Add("evo_mat_id", evo_mat_id);
        info.Add("unit_id", unit_id);
        info.Add("quantity", quantity);
		return info;
	}

	public int TypeID { get { return type_id; } }
    public int EvolutionMaterialID { get { return evo_mat_id; } }
    public int UnitID { get { return unit_id; } }
    public int Quantity { get { return quantity; } }

}
