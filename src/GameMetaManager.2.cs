/*
 * Keeps every game-data table in memory, keyed by table name, and mirrors each table to a file
 * under LocalPath.DataPath as JSON that is GZip-compressed and then Base64-encoded. LoadFromDisk
 * first seeds missing files from bundled DefaultState resources, wiping the folder when the bundle
 * version changes, and then decodes each file into its table. UpdateData takes the tables of
 * another manager, replaces local entries that carry a key, writes them back one at a time in a
 * coroutine, and then raises the meta-updated notification. GetLocalMetaHash reports each table's
 * key, or "0" when it has none.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using EvbeDor;
using Ionic.Zlib;
using JsonFx.Json;
using UnityExtensions;

public class GameMetaManager : MetaManager {
	/// <summary>
	/// Set while SaveMetaTables runs, so a repeated UpdateData call does not start a second save.
	/// Calls that arrive during a save are dropped, not queued.
	/// </summary>
	private bool savingMeta = false;
	
	/// <summary>
	/// The keys of this dictionary decide which files are seeded, loaded, saved and hashed.
	/// </summary>
	public Dictionary<string, MTable> tables = new Dictionary<string, MTable>
	{
		{GameConstant.TABLE_UNIT_MASTER_SKILLS, new MetaTable<MUnitMasterSkill>()},
		{GameConstant.TABLE_SKILLS_SUB_GROUP, new MetaTable<MSkillSubGroup>()},
		{GameConstant.TABLE_ATTACK_TYPE, new MetaTable<MAttackType>()},
		{GameConstant.TABLE_CLASS_TYPE, new MetaTable<MClassType>()},
		{GameConstant.TABLE_ELEMENTS_MODS, new MetaTable<MElementMods>()},
		{GameConstant.TABLE_FUSION_STATS, new MetaTable<MFusionStats>()},
		{GameConstant.TABLE_PLAYER_XP, new MetaTable<MPlayerLevel>()},
		{GameConstant.TABLE_STORY, new MetaTable<MStory>()},
		{GameConstant.TABLE_DAILY_BONUS, new MetaTable<MDailyLoginReward>()},
		{GameConstant.TABLE_DAILY_LOGIN_MAIN, new MetaTable<MDailyLoginMain>()},
		{GameConstant.TABLE_DAILY_LOGIN_DAY, new MetaTable<MDailyLoginDay>()},
		{GameConstant.TABLE_LEVEL_HERO, new MetaTable<MHero>()},
		{GameConstant.TABLE_EVO_MATERIAL_LIST, new MetaTable<MEvolutionMaterial>()},
		{GameConstant.TABLE_EVOLUTION_MATERIAL_REQ, new MetaTable<MEvolutionMaterialRequirement>()},
		{GameConstant.TABLE_EVOLUTION_MATERIAL_MAPPING, new MetaTable<MEvolutionMaterialElementMapping>()},
		{GameConstant.TABLE_LEVEL_REWARD, new MetaTable<MLevelReward>()},
		{GameConstant.TABLE_LEVEL_STATS, new MetaTable<MLevelStats>()},
		{GameConstant.TABLE_MASTER_LOOT_LIST, new MetaTable<MMasterLoot>()},
		{GameConstant.TABLE_PARENT_ZONE, new MetaTable<MParentZone>()},
		{GameConstant.TABLE_UNITS, new MetaTable<MUnit>()},
		{GameConstant.TABLE_UNIT_GROWTH, new MetaTable<MUnitGrowth>()},
		{GameConstant.TABLE_UNIT_XP, new MetaTable<MUnitLevel>()},
		{GameConstant.TABLE_BOSS_GROUP, new MetaTable<MBossGroup>()},
		{GameConstant.TABLE_MOB_GROUP, new MetaTable<MMobGroup>()},
		{GameConstant.TABLE_MOB_SPECIAL_COMPARISION, new MetaTable<MMobSpecialComparison>()},
		{GameConstant.TABLE_GLOBAL, new MetaTable<MGlobal>()},
	};

	public override bool UpdateData(MetaManager manager)
	{
		if(!savingMeta){
			Task.Create(SaveMetaTables(manager as GameMetaManager));
		}
		return true;
	}
	IEnumerator SaveMetaTables(GameMetaManager mgr){
		savingMeta = true;
		// Tables with an empty key are skipped, so the local copy stays and is not rewritten. Each
		// file write is awaited before the next table is processed.
		foreach(KeyValuePair<string, MTable> meta in mgr.tables){
			if(!string.IsNullOrEmpty(meta.Value.key))
			{
				tables[meta.Key] = meta.Value;
				string json = JsonWriter.Serialize(meta.Value.ToDict());

				yield return Task.Create(SaveMetaTable(LocalPath.DataPath, meta.Key, json)).UntilDone;
			}
		}
		// The flag is cleared and listeners are notified only after the last file has been
		// written.
		savingMeta = false;
		InformMetaUpdated();
	}
	IEnumerator SaveMetaTable(string filePath, string fileName, string data)
	{	
		//Compress the map data before encoding it to a string
		byte[] compressed = GZipStream.CompressString(data);
		// The stored form is Base64 text of GZip bytes, which LoadFromDisk decodes in the reverse
		// order.
		string encodedStr = EvbeDorUtilities.EncodeBytesToBase64(compressed);
		EvbeDorUtilities.saveDataToFile(filePath, fileName, encodedStr);
		yield return null;
	}
	
	public override void LoadFromDisk()
	{
		// This must run first, so that each table has a file, or a logged gap, before any reading
		// starts.
		copyFilesFromBundle();

		var keys = tables.Keys.ToList();
		foreach (string key in keys)
		{
			// Decode the map data
			string encodedData = EvbeDorUtilities.getDataFromFile(LocalPath.DataPath, key);
			byte[] compressedData = EvbeDorUtilities.DecodeBase64String(encodedData);
			
			// Uncompress and store the original data
			string mapData = GZipStream.UncompressString(compressedData);
			
			// A table whose file yields no text keeps its current contents.
			if (!string.IsNullOrEmpty(mapData))
				PopulateTable(key, JsonReader.Deserialize<Dictionary<string, object>>(mapData));
			
			// Forces a collection after each table, so the decoded strings and parsed dictionaries
			// of one table can be reclaimed before the next is read.
			System.GC.Collect();
		}
	}

	public override void FromDict(DictionaryExtended info)
	{
		var keys = tables.Keys.ToList();
		foreach (string key in keys) {
			// A table absent from info receives null and stays unchanged, because PopulateTable
			// ignores null.
			PopulateTable(key, info.Get<Dictionary<string, object>>(key));
		}
	}
	void PopulateTable(string tableName, Dictionary<string, object> dict)
	{
		if (dict != null)
			tables[tableName].FromDict(new DictionaryExtended(dict));
	}
	
	public override Dictionary<string, string> GetLocalMetaHash()
	{
		Dictionary<string, string> metaHash = new Dictionary<string, string>();
		var keys = tables.Keys.ToList();
		foreach(string key in keys){
			string metaKey = tables[key].key;
			if(string.IsNullOrEmpty(metaKey))
				metaHash[key] = "0";
			else
				metaHash[key] = metaKey;
		}
		return metaHash;
	}
	public MTable GetMetaTable(string tableName)
	{
		// An unknown table name throws KeyNotFoundException from the dictionary indexer.
		return tables[tableName];
	}
	public override MBaseObject GetMetaObject(long objId, string tableName)
	{
		return tables[tableName].getObject(objId);
	}
	
	private void copyFilesFromBundle()
	{
		string oldVersion = PlayerPrefs.GetString("CurrentVersion");
		string newVersion = UtilityBinding.getBundleVersion();
		// When the stored version differs from the running bundle version, all cached table files
		// are deleted, so they are re-seeded from this build's resources.
		if (oldVersion == null || oldVersion != newVersion)
		{
			if (Directory.Exists(LocalPath.DataPath))
				Directory.Delete(LocalPath.DataPath, true);
		}
		
		PlayerPrefs.SetString("CurrentVersion", UtilityBinding.getBundleVersion());
		var keys = tables.Keys.ToList();
		Directory.CreateDirectory(LocalPath.DataPath);
		foreach (string key in keys)
		{
			string resourcePath = "DefaultState/"+key;
			// This is plain concatenation, so LocalPath.DataPath must end with a path separator.
			string dst = LocalPath.DataPath + key;
			// Only missing files are seeded. An existing file, which a later save may have
			// written, is left as it is.
			if(!EvbeDorUtilities.CheckForExists(LocalPath.DataPath, key))
			{
				TextAsset fileData = Resources.Load(resourcePath) as TextAsset;
				if(fileData == null)
				{
					D.Log(string.Format("fileData is NULL for file {0}. Resource path is {1}", key, resourcePath));
				}
				else
				{
					File.WriteAllText(dst, fileData.text);
					if(!EvbeDorUtilities.CheckForExists(LocalPath.DataPath, key) )
					{
						D.Log(string.Format("Tried to copy a file {0} from {1} to {2} but failed", key, resourcePath, dst));
					}
				}
				Resources.UnloadAsset(fileData);
			}
		}
	}
}
