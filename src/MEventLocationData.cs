/*
 * One location inside an event, holding a stamina cost, level id, name, a count and a difficulty,
 * round-tripped under the same short keys after the base fields.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class MEventLocationData : MBaseObject
{
    public int cs;	//stamina cost
    public uint li; //level id
    public string _nm; //name
    public int mbc; //mob count
    public int d; //difficulty

    public MEventLocationData() : base() { }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        cs = info.Get<int>("cs");
        // Converted from an object; a negative value throws OverflowException and null gives 0.
        li = System.Convert.ToUInt32(info.Get<object>("li"));
        _nm = info.Get<string>("_nm");
        mbc = info.Get<int>("mbc");
        d = info.Get<int>("d");
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("cs", cs);
        info.Add("li", li);
        info.Add("_nm", _nm);
        info.Add("mbc", mbc);
        info.Add("d", d);

        return info;
    }

    public int Stamina { get { return cs; } }
    public uint LocationId { get { return li; } }
    public string Name { get { return _nm; } }
    public int WaveCount { get { return mbc; } }
    /// <summary>
    /// The setter lets MEventData.LocationIds overwrite the loaded d with the location's position
    /// in the event.
    /// </summary>
    public int Difficulty { get { return d; } set { d = value; } }

    /// <summary>
    /// Returns the class name as the table name.
    /// </summary>
    public override string getTableName()
    {
        return "MEventLocationData";
    }
}
