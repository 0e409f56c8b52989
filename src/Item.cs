/*
 * Stores one owned item as a metadata id and an amount, saves both under their field names, and
 * looks up its metadata lazily.
 */
using System;
using System.Collections.Generic;

using EvbeDor;

public class Item : StateObject, ICloneable
{
    public uint itemId;
    public int amount;

    public Item() {}

    public Item(uint i_id) 
    {
        itemId = i_id;    
    }

    public Item(Dictionary<string,object> dictionary) : this( new DictionaryExtended( dictionary ) ) { }

    public Item(DictionaryExtended info) : base(info) 
    {
        itemId = Convert.ToUInt32(info.Get<object>("itemId"));
        amount = info.Get<int>("amount");
    }

    #region ICloneable

    /// <summary>
    /// The clone copies only itemId, so its amount starts at 0.
    /// </summary>
    public object Clone()
    {
        return new Item {
            itemId = this.itemId
        };
    }
        
    #endregion

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        dictionary.Add( "itemId", itemId );
        dictionary.Add( "amount", amount );
        return dictionary;
    }

    /// <summary>
    /// The metadata lookup runs once; the result is kept in _ref and reused.
    /// </summary>
    public MItemMainGroup getMetaItem()
    {
        if(_ref == null) {
            _ref = GameLoader.Instance.MetaDataManager.GetMetaObject(itemId, "items_main_group");
        }
        return (MItemMainGroup)_ref;
    }

    /// <summary>
    /// Refuses without change when the amount is short: with 3 held, deducting 5 returns false and
    /// leaves 3.
    /// </summary>
    public bool DeductAmount(int amt)
    {
        if(amount >= amt) {
            amount -= amt;
            return true;
        }
        return false;
    }

    /// <summary>
    /// No upper bound is applied and it always returns true.
    /// </summary>
    public bool AddAmount(int amt)
    {
        amount += amt;
        return true;
    }

    public bool isConsumable()
    {      
        return false;
    }

    public override string GetFileName()
    {
        return "Item";
    }
}
