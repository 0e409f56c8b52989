/*
 * Holds, for each element mode, how many of each material level an evolution needs. FromDict
 * parses the two-level "element_levels" map into string keys and int counts.
 * GetEvolutionMaterialRequirement converts one mode's entry into counts by material ID, using the
 * evo_material_element_mapping row with the same number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class MEvolutionMaterialRequirement : EvbeDor.MBaseObject
{
	public Dictionary<string, Dictionary<string, int>> element_levels;
	
	public MEvolutionMaterialRequirement()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		// Parse list of materials
		Dictionary<string, object> data = info.Get<Dictionary<string, object>>("element_levels");
		if (data != null)
		{
			this.element_levels = new Dictionary<string, Dictionary<string, int>>();
			
			foreach (KeyValuePair<string, object> entry in data)
			{
				Dictionary<string, object> matList = entry.Value as Dictionary<string, object>;
				// Entries whose value is not a dictionary are skipped instead of causing a
				// failure.
				if (matList != null)
				{
					Dictionary<string, int> materials = new Dictionary<string, int>();
					
					foreach (KeyValuePair<string, object> valEntry in matList)
					{
						materials.Add(valEntry.Key, Convert.ToInt32(valEntry.Value));
					}
					this.element_levels.Add(entry.Key, materials);
				}
			}
		}
	}
	
	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("element_levels", this.element_levels);
		return dict;
	}
	
	public Dictionary<uint, int> GetEvolutionMaterialRequirement( int elementMode )
	{
		if (this.element_levels != null)
		{
			Dictionary<string, int> materialRequirement;
			// Keys are strings, so mode 3 looks up "3"; a missing mode leaves materialRequirement
			// null, and the method then returns null.
			this.element_levels.TryGetValue(elementMode.ToString(), out materialRequirement);
			if (materialRequirement != null)
			{
				Dictionary<uint, int> reqs = new Dictionary<uint, int>();
				
				MEvolutionMaterialElementMapping evolutionMaterialElementMapping = (MEvolutionMaterialElementMapping)(GameUtility.GetMetaManager().GetMetaObject(elementMode,"evo_material_element_mapping"));
				foreach(KeyValuePair<string, int> pair in materialRequirement)
				{
					string key = pair.Key;
					// Level keys absent from the mapping are dropped. For example, a requirement
					// of {"1": 5, "2": 3} with mapping levels {"1": 101} yields {101: 5}.
					if (evolutionMaterialElementMapping.levels.ContainsKey(key))
					{
						uint matLevelId = evolutionMaterialElementMapping.levels[key];
						// Add throws ArgumentException if two level keys map to the same material
						// ID.
						reqs.Add(matLevelId, pair.Value);
					}
				}
				
				return reqs;
			}
		}
		return null;
	}
	
	public override string getTableName() { return "evo_material_requirements"; }
}
