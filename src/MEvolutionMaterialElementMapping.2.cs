/*
 * Maps string level keys to uint material IDs for one evo_material_element_mapping row.
 * MEvolutionMaterialRequirement uses levels to turn per-level counts into counts by material ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class MEvolutionMaterialElementMapping : EvbeDor.MBaseObject
{
	public Dictionary<string, uint> levels;
	
	public MEvolutionMaterialElementMapping()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		Dictionary<string, object> dict = info.Get<Dictionary<string, object>>("levels");
		if (dict != null)
		{
			this.levels = new Dictionary<string, uint>();
			foreach (KeyValuePair<string, object> pair in dict)
			{
				// Convert.ToUInt32 throws on negative or non-numeric values, so one bad entry
				// aborts the whole parse.
				this.levels.Add(pair.Key, Convert.ToUInt32(pair.Value));
			}
		}
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		if (this.levels != null)
		{
			// The key is omitted when levels is null, mirroring FromDict.
			dict.Add("levels", this.levels);
		}
		return dict;
	}
	
	public override string getTableName() { return "evo_material_element_mapping"; }
}
