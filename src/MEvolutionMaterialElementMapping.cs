/*
 * Master-data row of "evo_material_element_mapping" that maps level keys, kept as strings, to
 * evolution material IDs. MEvolutionMaterialRequirement looks up this row by element to turn
 * level-based counts into counts per material ID.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>
/// 進化アイテム（テーブル）のクラス
/// </summary>
public class MEvolutionMaterialElementMapping : MBaseObject
{
	public Dictionary<string, uint> levels;
	
	public MEvolutionMaterialElementMapping() {}
	
	/// <summary> ディクショナリデータから取得する </summary>
	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict(info);
		
		Dictionary<string, object> levelsinfo = info.Get<Dictionary<string, object>>("levels");
		
		if ( levelsinfo != null )
		{
			levels = new Dictionary<string, uint>();
			foreach( KeyValuePair<string, object> keyvalue in levelsinfo )
			{
				// Each value is converted to uint. Keys cannot repeat because they come from a
				// dictionary.
				levels.Add(keyvalue.Key, Convert.ToUInt32(keyvalue.Value));
			}
		}
	}
	
	/// <summary>
	/// ディクショナリのフォーマットに変換する
	/// </summary>
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		
		if ( levels != null )
		{
			// The typed Dictionary<string, uint> is stored as it is, not turned back into object
			// values.
			info.Add("levels", levels);
		}

		return info;
	}

	public override string getTableName()
	{
		return "evo_material_element_mapping";
	}
}
