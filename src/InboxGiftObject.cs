/*
 * Holds one gift attached to an inbox message: its kind as a string, a quantity, and the key and
 * level that InboxObject.ClaimRewards reads for unit and evolution-material gifts.
 */
using System.Collections.Generic;

using EvbeDor;

public class InboxGiftObject : StateObject
{
    public string type;
    public int quantity;
    public int key;
    public int level;

    public InboxGiftObject() {}

    public InboxGiftObject(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}

    public InboxGiftObject(DictionaryExtended info) : base(info) {}

    public override string GetFileName()
    {
        return "InboxGift";
    }
}
