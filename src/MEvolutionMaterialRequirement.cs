/*
 * Holds material counts per element and per level, and turns them into counts per material ID by
 * joining them with that element's MEvolutionMaterialElementMapping row.
 * GetEvolutionMaterialRequirement returns null until FromDict has filled element_levels.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>
/// 進化アイテム（テーブル）のクラス
/// </summary>
public class MEvolutionMaterialRequirement : MBaseObject
{
	/// <summary> elementIDに対するLv毎の素材要求マスターデータ </summary>
	public Dictionary<string, Dictionary<string, int>> element_levels;
	
	public MEvolutionMaterialRequirement() {}
	
	/// <summary> ディクショナリデータから取得する </summary>
	public override void FromDict( DictionaryExtended info )
	{
		base.FromDict(info);
		
		var element_levelsinfo = info.Get<Dictionary<string, object>>("element_levels");
		
		if ( element_levelsinfo != null )
		{
			element_levels = new Dictionary<string, Dictionary<string, int>>();
			foreach( KeyValuePair<string, object> keyvalue in element_levelsinfo )
			{
				var levelsobj = keyvalue.Value as Dictionary<string, object>;
				// An element whose value is not a dictionary is skipped and gets no entry.
				if ( levelsobj != null )
				{
					var levelsDic = new Dictionary<string, int>();
					foreach( KeyValuePair<string, object> level in levelsobj )
					{
						levelsDic.Add(level.Key, Convert.ToInt32(level.Value));
					}
					element_levels.Add(keyvalue.Key, levelsDic);
				}
			}
		}
	}
	
	/// <summary>
	/// ディクショナリのフォーマットに変換する
	/// </summary>
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		
		// Unlike the parsing side, this key is written even when element_levels is null.
		info.Add("element_levels", element_levels);

		return info;
	}

	public Dictionary<uint, int> GetEvolutionMaterialRequirement(int elementMode)
	{
		if (element_levels != null)
		{
			// An element key missing from element_levels gives null. For example, elementMode 2 looks
			// up "2".
			Dictionary<string, int> elementLevel;
			element_levels.TryGetValue(elementMode.ToString(), out elementLevel);
			if (elementLevel != null)
			{
				var requirementDict = new Dictionary<uint, int>();
				var mapping = GameUtility.GetMetaManager().GetMetaObject(elementMode, "evo_material_element_mapping") as MEvolutionMaterialElementMapping;
				// Example: element_levels["2"] = {"1":3, "2":5} and mapping.levels = {"1":101,
				// "2":102} give {101:3, 102:5}. Levels that are not in the mapping are dropped.
				foreach (var pair in elementLevel)
				{
					var levelStr = pair.Key;
					if (mapping.levels.ContainsKey(levelStr))
					{
						uint matid = mapping.levels[levelStr];
						// If two levels map to the same material ID, Add throws on the second one.
						requirementDict.Add(matid, pair.Value);
					}
				}
				return requirementDict;
			}
		}
		return null;
	}

	public override string getTableName()
	{
		return "evo_material_requirements";
	}
}
