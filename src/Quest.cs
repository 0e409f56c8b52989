/*
 * Records a quest by its id, reading and writing it under the key "questId" in the saved
 * dictionary.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class Quest : StateObject
{
    public uint questId;

    public Quest() {}

    public Quest(uint q_id) 
    {
        questId = q_id;
    }

    public Quest(Dictionary<string,object> dictionary) : this( new DictionaryExtended( dictionary ) ) {}

    public Quest(DictionaryExtended info) : base(info) 
    {
        questId = Convert.ToUInt32(info.Get<object>("questId"));
    }

    /// <summary>
    /// Adds questId to whatever the base class writes.
    /// </summary>
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        dictionary.Add("questId", questId);

        return dictionary;
    }

    public override string GetFileName()
    {
        return "Quest";
    }
}
