/*
 * Pairs a loot type with a reward value, saved under the keys "rt" and "rw".
 */
using System.Collections.Generic;

using EvbeDor;

public class RewardItem : StateObject
{
    public MMasterLoot.LootItemType rt;
    public uint rw;

    public RewardItem() { }

    public RewardItem(int type, uint reward)
    {
        // Casts the number without checking it, so a value outside MMasterLoot.LootItemType is
        // kept as an unnamed enum value.
        rt = (MMasterLoot.LootItemType)type;
        rw = reward;
        D.Log("Reward Type: " + rt, debug: false);
        D.Log("Reward: " + rw, debug: false);
    }
    public MMasterLoot.LootItemType RewardType
    {
        get { return rt; }
    }
    
    public uint Reward
    {
        get { return rw; }
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        rt = (MMasterLoot.LootItemType)System.Convert.ToInt32(info.Get<object>("rt"));
        rw = System.Convert.ToUInt32(info.Get<object>("rw"));
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        // The type is written as an int and FromDict converts it back through Convert.ToInt32, so
        // the value round-trips.
        dictionary.Add("rt", (int)rt);
        dictionary.Add("rw", rw);

        return dictionary;
    }

    public override string GetFileName()
    {
        return GetType().Name;
    }
}
