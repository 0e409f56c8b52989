using System.Collections.Generic;
using EvbeDor;

/// <summary>
/// Evolution item.
/// </summary>
public class EvolutionItem : StateObject
{
	public uint itemId;
	public int amount;
	public EvolutionItem() {}
	/// <summary>
	/// Amount starts at 0.
	/// </summary>
	public EvolutionItem(uint i_id) {
		itemId = i_id;
	}
	public EvolutionItem(Dictionary<string, object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{}

	public EvolutionItem(DictionaryExtended info) : base(info)
	{
		// Converts through object, so a stored id in any numeric type loads as uint.
		itemId = System.Convert.ToUInt32(info.Get<object>("itemId"));
		amount = info.Get<int>("amount");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("itemId", itemId);
		dictionary.Add("amount", amount);
		return dictionary;
	}

	// Returns the evolution material meta data for this item's ID
	public MEvolutionMaterial getEvolutionMaterial()
	{
		// The meta object is looked up once and cached in _ref.
		if(_ref == null)
		{
			_ref = GameLoader.Instance.MetaDataManager.GetMetaObject(itemId, "evo_material_list");
		}
		return (MEvolutionMaterial)_ref;
	}

	// Deduct the Amount of the Item
	public bool DeductAmount(int amt)
	{
		// Refuses the whole deduction when the stock is short, leaving the amount unchanged.
		if(amount >= amt)
		{
			amount -= amt;
			return true;
		}
		return false;
	}

	// Add the Amount of the Item
	public bool AddAmount(int amt)
	{
		amount += amt;
		return true;
	}

	// Return the filename
	public override string GetFileName()
	{
		return "EvolutionItem";
	}
}
