/*
 * Holds one evolution material owned by the player: its id and a count that changes through
 * DeductAmount and AddAmount. It round-trips through the itemId and amount keys, and it looks up
 * its metadata record from the evo_material_list table the first time that record is requested.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class EvolutionItem
	: StateObject
{
	public uint itemId;
	public int amount;
	
	public EvolutionItem() {}
	public EvolutionItem(uint i_id) 
	{
		itemId = i_id;
	}
	public EvolutionItem(Dictionary<string, object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{
		
	}

	public EvolutionItem(DictionaryExtended info) : base(info)
	{
		
		itemId = Convert.ToUInt32(info.Get<object>("itemId"));
		amount = info.Get<int>("amount");
		
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("itemId", this.itemId);
		dictionary.Add("amount", this.amount);
		return dictionary;
	}
	
	public MEvolutionMaterial getEvolutionMaterial()
	{   
		// The lookup result is cached in _ref, so only the first call queries the metadata
		// manager.
		if (_ref == null) 
		{
			_ref = (MEvolutionMaterial)GameLoader.Instance.MetaDataManager.GetMetaObject( this.itemId, "evo_material_list");
		}
		return (MEvolutionMaterial)_ref;
	}
	
	public bool DeductAmount( int amt )
	{
		// Deducts only when enough is held. With amount 5, deducting 3 leaves 2 and returns true,
		// while deducting 6 changes nothing and returns false.
		if (this.amount >= amt)
		{
			this.amount -= amt;
			return true;
		}
		else
		{
		return false;
		}
	}

	public bool AddAmount( int amt )
	{
		this.amount += amt;
		return true;
	}

	public override string GetFileName()
	{
		return "EvolutionItem";
	}
}
