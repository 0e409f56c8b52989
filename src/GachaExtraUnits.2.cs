using System.Collections.Generic;
using EvbeDor;

/// <summary>
/// GachaExtraUnits class.
/// </summary>
public class GachaExtraUnits : StateObject
{
	//   "21000": {
	//            "i": 21000,
	//            "q": 5
	//        }
	public uint i;
	public int q;
	
	public GachaExtraUnits() {}
	
	public GachaExtraUnits(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
	{
	}
	
	public GachaExtraUnits(DictionaryExtended info) : base(info) {}
	
	/// <summary>
	/// Gets the filename to save gacha extra units as JSON on disk.
	/// </summary>
	/// <returns>Returns the gacha extra units Filename</returns>
	public override string GetFileName()
	{
		return "GachaExtraUnits";
	}
}
