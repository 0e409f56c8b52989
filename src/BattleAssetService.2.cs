/*
 * Loads battle assets into keyed maps through tasks handed back to callers.
 * LoadGenericBattleAssets returns a terrain task and, when a current character ID is set, a
 * character task. The terrain task gives the shared terrain map to a TerrainBundleLoader, and this
 * class later reads that map through GetTerrainWithKey. Awake must run before any load or lookup,
 * because it creates the maps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class BattleAssetService : CSingleton
{
    Dictionary<string, Object> terrain_assets;
    Dictionary<string, Object> character_assets;
    Dictionary<string, Object> board_assets;

    public BattleAssetService() : base()
    {
    }

    void Awake()
    {
        terrain_assets = new Dictionary<string, UnityEngine.Object>();
        character_assets = new Dictionary<string, UnityEngine.Object>();
        board_assets = new Dictionary<string, UnityEngine.Object>();
    }

    /// <summary>
    /// Empties each map; the null checks cover calls made before Awake.
    /// </summary>
    public void Clear()
    {
        if(terrain_assets != null)
        {
            foreach(var asset in terrain_assets)
            {
                Object o = asset.Value;
                o = null;
            }

            terrain_assets.Clear();
        }

        if(character_assets != null)
        {
            foreach(var asset in character_assets)
            {
                Object o = asset.Value;
                o = null;
            }

            character_assets.Clear();
        }

        if(board_assets != null)
        {
            foreach(var asset in board_assets)
            {
                Object o = asset.Value;
                o = null;
            }

            board_assets.Clear();
        }
    }

    /// <summary>
    /// The returned list holds one or two tasks: terrain always, and character only when
    /// QuestStatus.m_currenthID is set.
    /// </summary>
    public List<Task> LoadGenericBattleAssets(uint level_id )
    {
        List<EvbeDor.Task> ret_tasks = new List<EvbeDor.Task>();

        var quest_service = Service.Get<QuestService>();

        var quest_data = quest_service.GetLevelById(level_id);

        string terrain_key = quest_data.BossLevelDifficulty;

        terrain_key = "t1";
        ret_tasks.Add(generateSingleTerrainFlow(terrain_key));
        
        if(QuestStatus.m_currenthID != (SecureUInt) null)
            ret_tasks.Add(generateSingleCharacterFlow((uint) QuestStatus.m_currenthID));

        return ret_tasks;
    }

    #region Terrain Asset Flows

    /// <summary>
    /// Generates an async root task to load a single terrain asset.
    /// </summary>
    /// <returns>The single terrain flow.</returns>
    /// <param name="terrainKey">Terrain key.</param>
    public Task generateSingleTerrainFlow(string terrainKey)
    {
        // Wraps the coroutine in a task owned by this service.
        return new Task(this, loadSingleTerrainFlow(terrainKey), false);
    }

    /// <summary>
    /// Coroutine to load terrain. Will check to insure keys are not already not present in loaded assets
    /// </summary>
    /// <returns>The single terrain flow.</returns>
    /// <param name="terrainKey">Terrain key.</param>
    public IEnumerator loadSingleTerrainFlow(string terrainKey)
    {
        // The loader receives the shared terrain map, so whatever it loads becomes visible to
        // GetTerrainWithKey.
        TerrainBundleLoader loader = new TerrainBundleLoader(this, terrain_assets);

        // Skips loading when the key is already present, so the asset is reused until Clear is
        // called.
        if(!terrain_assets.ContainsKey(terrainKey))
            yield return this.StartTask(loader.loadTerrainResource(terrainKey, false, false)).UntilDone;

        yield return null;
    }

    #endregion

    #region Character Asset Flows

    /// <summary>
    /// Preps a root task for asset loading
    /// </summary>
    /// <returns>The single character flow.</returns>
    /// <param name="characterID">Character I.</param>
    public Task generateSingleCharacterFlow(uint characterID )
    {
        return new Task(this, loadSingleCharacterFlow(characterID), false);
    }

    public IEnumerator loadSingleCharacterFlow(uint characterID)
    {
        yield return null;
    }

    #endregion


    /// <summary>
    /// Returns null for a key that was never loaded or has been cleared.
    /// </summary>
    public Object GetTerrainWithKey(string terrainKey)
    {
        if(terrain_assets.ContainsKey(terrainKey))
        {
            return terrain_assets[terrainKey];
        }

        return null;
    }
}
