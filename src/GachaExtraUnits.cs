/*
 * Serializable state record with fields i and q. Its constructors hand the payload to the base
 * StateObject, and GetFileName names its storage.
 */
using System.Collections.Generic;
using EvbeDor;

public class GachaExtraUnits
	: StateObject
{
    public uint i;
    public int q;
	
	public GachaExtraUnits() { }
	public GachaExtraUnits(Dictionary<string, object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{
		
	}
	public GachaExtraUnits(DictionaryExtended info) : base(info)
	{
		
	}
	
	public override string GetFileName()
	{
		return "GachaExtraUnits";
	}
}
