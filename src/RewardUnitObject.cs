/*
 * Describes one unit reward: which unit, at what level and in what quantity, exposed through
 * read-only properties. Building from a saved dictionary is handed to the StateObject base.
 * GetFileName returns a fixed name rather than the type name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EvbeDor;

[Serializable]
public class RewardUnitObject : StateObject
{
	public int unitID;
	public int level;
	public int quantity;

	public RewardUnitObject()
	: base()
	{
	}
	
	/// <summary>
	/// Wraps the raw dictionary so that both dictionary forms end in the DictionaryExtended
	/// constructor.
	/// </summary>
	public RewardUnitObject(Dictionary<string,object> dictionary)
	: this(new DictionaryExtended(dictionary))
	{
	}
	
	public RewardUnitObject(DictionaryExtended info)
	: base(info)
	{
	}
	
	// PROPERTIES ////////////////////////////////////////////////////////////

	public int UnitID
	{
		get { return unitID; }
	}
	
	public int Level
	{
		get { return level; }
	}
	
	public int Quantity
	{
		get { return quantity; }
	}
	
	// PUBLIC METHODS ////////////////////////////////////////////////////////
	
	// Return a filesystem-acceptable filename to this particular object.
	public override string GetFileName ()
	{
		return "RewardUnitObject";
	}
}
