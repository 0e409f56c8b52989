/*
 * Holds every configuration table the game reads, keyed by a name that is also the file name under
 * LocalPath.DataPath and the resource name under DefaultState. On load, bundled defaults are first
 * copied into the data folder, and every file is replaced when the stored bundle version differs.
 * Each file is then decoded from Base64, gunzipped and parsed as JSON into its table. Updates from
 * another manager are written back one table at a time by a coroutine in the same JSON, GZip and
 * Base64 format, and listeners are told once every file is written. The savingMeta flag keeps two
 * saves from running at once.
 */
using System.Collections;
using EvbeDor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameMetaManager : MetaManager
{
    /// <summary>
    /// Set for the whole run of SaveMetaTables; while it is true, UpdateData starts no new save.
    /// </summary>
    private bool savingMeta = false;
	/// <summary>
	/// Table name to table. The key set is fixed by the constructor and is what LoadFromDisk,
	/// FromDict, GetLocalMetaHash and copyFilesFromBundle walk over.
	/// </summary>
	public Dictionary<string, MTable> tables;

    public GameMetaManager() : base() {
        // Each name must match a file in Resources/DefaultState and the key of that table in any
        // dictionary given to FromDict; a table left out here is never loaded or saved.
        var manager_tables = new Dictionary<string, MTable>
            {   
                { "unit_master_skills", new MetaTable<MUnitMasterSkill> ()},
                { "skill_sub_group", new MetaTable<MSkillSubGroup> ()},
                { "attack_type", new MetaTable<MAttackType> ()},
                { "class_type", new MetaTable<MClassType> ()},
                { "element_mods", new MetaTable<MElementMods> ()},
                { "fusion_stats", new MetaTable<MFusionStats> ()},
                { "player_xp_revised", new MetaTable<MPlayerLevel> ()},
                { "story", new MetaTable<MStory> ()},
                { "daily_login_thirty_day", new MetaTable<MDailyLoginReward> ()},
                { "daily_login_main_bonus", new MetaTable<MDailyLoginMain> ()},
                { "daily_login_main_bonus_day", new MetaTable<MDailyLoginDay> ()},                
                { "level_hero", new MetaTable<MHero> ()},
                { "evo_material_list", new MetaTable<MEvolutionMaterial> ()},
                { "evo_material_requirements", new MetaTable<MEvolutionMaterialRequirement> ()},
                { "evo_material_element_mapping", new MetaTable<MEvolutionMaterialElementMapping> ()},
                { "level_rewards", new MetaTable<MLevelReward> ()},
                { "level_stats", new MetaTable<MLevelStats> ()},
                { "master_loot_list", new MetaTable<MMasterLoot> ()},
                { "parent_zone", new MetaTable<MParentZone> ()},
                { "unit_stats", new MetaTable<MUnit> ()},
                { "unit_growth", new MetaTable<MUnitGrowth> ()},
                { "unit_xp", new MetaTable<MUnitLevel> ()},
                { "boss_group", new MetaTable<MBossGroup> ()},
                { "mob_group", new MetaTable<MMobGroup> ()},
                { "mob_special_comparison", new MetaTable<MMobSpecialComparison> ()},
                { "shop_hero_power", new MetaTable<MShopHeroPower> ()},
                { "shop_friend_slots", new MetaTable<MShopFriendSlot> ()},
                { "shop_inventory_slots", new MetaTable<MShopInventorySlot> ()},                
                { "dlc_global_assets", new MetaTable<MGlobal> () },
                { "player_talent_main", new MetaTable<MTalent>() },
                { "player_talent_gold_cost", new MetaTable<MTalentGoldCost>() },
                { "player_talent_point_cost", new MetaTable<MTalentPointCost>() },
            };

            this.tables = manager_tables;
	}
	
	/// <summary>
	/// Starts a background save of the given manager's tables and returns true at once without
	/// waiting. It also returns true when a save is already running, and in that case the given
	/// tables are not taken.
	/// </summary>
	public override bool UpdateData (MetaManager manager)
	{
        //coroutine to save file
        if (!savingMeta)
        {
            EvbeDor.Task.Create(SaveMetaTables(manager as GameMetaManager));
        }
		return true;
	}



    /// <summary>
    /// Walks the incoming tables in order, adopting each one into this manager and writing it to
    /// its own file; each write must finish (UntilDone) before the next table starts.
    /// </summary>
    private IEnumerator SaveMetaTables(GameMetaManager mgr) { 
        savingMeta = true;

        foreach (var meta in mgr.tables)
        {
            // A table with an empty key is neither adopted nor written, so the previous table and
            // its file stay in place.
            if (string.IsNullOrEmpty(meta.Value.key)) {
                continue;
            }
            // Replaces the table object itself, so references obtained earlier through
            // GetMetaTable still point at the old table.
            tables[meta.Key] = meta.Value;
            // Serialized from ToDict, the same shape that PopulateTable later reads back through
            // FromDict.
            var json = JsonFx.Json.JsonWriter.Serialize(meta.Value.ToDict());
            yield return EvbeDor.Task.Create(SaveMetaTable(LocalPath.DataPath, meta.Key , json)).UntilDone;
        }

        // Cleared before InformMetaUpdated, so a listener reacting to the update can start another
        // save.
        savingMeta = false;
        InformMetaUpdated();
    }

    /// <summary>
    /// File content is the JSON compressed with GZip and then Base64-encoded as text; LoadFromDisk
    /// undoes the three steps in reverse order.
    /// </summary>
    private IEnumerator SaveMetaTable(string filePath, string fileName, string data) { 

        byte[] compressed = Ionic.Zlib.GZipStream.CompressString(data);
        string encodedStr = EvbeDorUtilities.EncodeBytesToBase64(compressed);

        EvbeDorUtilities.saveDataToFile (filePath, fileName, encodedStr);

        // All the work is done before this single yield, which only makes the method a coroutine
        // that the Task can wait on.
        yield return null;
    }



    /// <summary>
    /// Must run before the tables are used: it copies missing default files first, so each
    /// registered table normally has a file to read, and then fills every table from its file.
    /// </summary>
    public override void LoadFromDisk() {
        //Copy over files from DefaultState
        copyFilesFromBundle();

        List<string> tableNames = tables.Keys.ToList();
        foreach (var tableName in tableNames)
        {
            // Read as text: a Base64 string holding the gzipped JSON written by SaveMetaTable or
            // copied from the bundle.
            string encodedData = EvbeDorUtilities.getDataFromFile(LocalPath.DataPath, tableName);
            byte[] inputData = EvbeDorUtilities.DecodeBase64String(encodedData);
            string json = Ionic.Zlib.GZipStream.UncompressString(inputData);

            // An empty JSON result leaves the table as the constructor built it.
            if (!string.IsNullOrEmpty(json))
            {
                PopulateTable(tableName, JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(json)); //read each json file into a Dictionary<string,object> which will then be read into the tables
            }
            // Runs after every table, so the decoded string and buffers of one table can be
            // reclaimed before the next is read.
            System.GC.Collect();
        }
    }

    /// <summary>
    /// Fills each registered table from the entry with the same name; names not in the registry are
    /// ignored, and a table whose entry is null is left unchanged.
    /// </summary>
    public override void FromDict(DictionaryExtended info)
    {
        List<string> tableNames = tables.Keys.ToList();
        foreach (var tableName in tableNames)
        {
            PopulateTable(tableName, info.Get<Dictionary<string, object>>(tableName));
        }
    }

    /// <summary>
    /// A null dict returns without touching the table.
    /// </summary>
    private void PopulateTable(string tableName, Dictionary<string, object> dict)
    {
        if (dict == null)
            return;
        tables[tableName].FromDict(new DictionaryExtended(dict));
    }

    /// <summary>
    /// Maps each registered table name to that table's key, putting "0" where the key is null or
    /// empty.
    /// </summary>
    public override Dictionary<string, string> GetLocalMetaHash ()
	{
		Dictionary<string, string> info = new Dictionary<string, string>();
        List<string> tableNames = tables.Keys.ToList();
        foreach (var tablename in tableNames)
        {
            var keyname = tables[tablename].key;
            if (string.IsNullOrEmpty(keyname))
                info[tablename] = "0";
            else
                info[tablename] = keyname;
        }
        return info;
	}

    /// <summary>
    /// Throws KeyNotFoundException for a name not registered in the constructor.
    /// </summary>
    public MTable GetMetaTable(string tableName) {
		return tables [tableName];
	}

	public MetaTable<T> GetMetaTable<T>(string tableName) where T : MBaseObject, new() {
		return (MetaTable<T>)tables [tableName];
	}

	/// <summary>
	/// The table is looked up by name first, so an unknown name throws before any object lookup.
	/// </summary>
	public override MBaseObject GetMetaObject (long objId, string tableName)
	{
		return tables [tableName].getObject (objId);
	}

    /// <summary>
    /// Replaces the data folder when the installed bundle version is new, then fills in only the
    /// table files that are missing.
    /// </summary>
    private void copyFilesFromBundle() {
        // The default is null, so a first run with no stored version also counts as a version
        // change.
        var currVersion = PlayerPrefs.GetString("CurrentVersion", null);
        if (currVersion == null || currVersion != UtilityBinding.getBundleVersion())
        {
            if (System.IO.Directory.Exists(LocalPath.DataPath))
            {
                // Deleting the folder recursively removes every saved table, so all of them are
                // copied fresh from the bundle below.
                System.IO.Directory.Delete(LocalPath.DataPath, true);
            }
        }
        // Stored even when nothing changed, so the next launch compares against this bundle.
        PlayerPrefs.SetString("CurrentVersion",UtilityBinding.getBundleVersion());
        List<string> tables = this.tables.Keys.ToList();
        System.IO.Directory.CreateDirectory(LocalPath.DataPath);
        foreach (var tableName in tables)
        {
            var source = "DefaultState/" + tableName;
            var destination = LocalPath.DataPath + tableName;
            // An existing file is never overwritten here, so saved tables survive launches with
            // the same version.
            if (!EvbeDorUtilities.CheckForExists(LocalPath.DataPath, tableName))
            {
                // The resource text is already in the on-disk format (Base64 of gzipped JSON) and
                // is written out unchanged.
                var fileData = Resources.Load(source) as TextAsset;
                if (fileData == null)
                    D.Log(string.Format("fileData is NULL for file {0}. Resource path is {1}", tableName, source));
                else
                {
                    var bytes = fileData.text;
                    System.IO.File.WriteAllText(destination, bytes);
                    // Re-checks the file to report a copy that did not land on disk; the loop
                    // still goes on to the next table.
                    if (!EvbeDorUtilities.CheckForExists(LocalPath.DataPath, tableName))
                        D.Log(string.Format("Tried to copy a file {0} from {1} to {2} but failed", tableName, source, destination));
                }
                Resources.UnloadAsset(fileData);
            }
        }
    }

}
