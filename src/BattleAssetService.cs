/*
 * Holds battle assets per category in dictionaries that live until Clear empties them.
 * LoadGenericBattleAssets builds a list of Tasks: one loads the battle's terrain through
 * TerrainBundleLoader, and one is for the current hero when QuestStatus has one. GetTerrainWithKey
 * then reads the terrain dictionary, returning the stored object or null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class BattleAssetService : CSingleton
{
    private Dictionary<string, Object> terrain_assets;
    private Dictionary<string, Object> character_assets;
    private Dictionary<string, Object> board_assets;

    void Awake()
    {
        terrain_assets = new Dictionary<string, Object>();
        character_assets = new Dictionary<string, Object>();
        board_assets = new Dictionary<string, Object>();
    }

    public void Clear()
    {
        if (terrain_assets != null)
        {
            foreach (var item in terrain_assets)
            {
                Object asset = item.Value;
                asset = null;
            }
            terrain_assets.Clear();
        }

        if (character_assets != null)
        {
            foreach (var item in character_assets)
            {
                Object asset = item.Value;
                asset = null;
            }
            character_assets.Clear();
        }

        if (board_assets != null)
        {
            foreach (var item in board_assets)
            {
                Object asset = item.Value;
                asset = null;
            }
            board_assets.Clear();
        }
    }


    /// <summary>
    /// Terrain always comes first in the list; the character task is added only when m_currenthID
    /// is not null.
    /// </summary>
    public List<Task> LoadGenericBattleAssets(uint level_id)
    {
        // result
        List<Task> tasks = new List<Task>();

        QuestService questService = EvbeDor.Service.Get<QuestService>();
        MLevelStats level = questService.GetLevelById(level_id);
        string terrainKey = level.BossLevelDifficulty;

        terrainKey = "t1";

        // terrain
        tasks.Add(generateSingleTerrainFlow(terrainKey));

        if (QuestStatus.m_currenthID != null)
        {
            tasks.Add(generateSingleCharacterFlow((uint)QuestStatus.m_currenthID));
        }

        return tasks;
    }

    public Task generateSingleTerrainFlow(string terrainKey)
    {
        return new Task(this, loadSingleTerrainFlow(terrainKey));
    }

    public IEnumerator loadSingleTerrainFlow(string terrainKey)
    {
        // The loader is handed the same terrain_assets dictionary that the ContainsKey check below
        // and GetTerrainWithKey read.
        TerrainBundleLoader loader = new TerrainBundleLoader(this, terrain_assets);

        // A terrain key that is already present skips loading, so repeated battles on the same
        // terrain reuse the stored object until Clear.
        if (!terrain_assets.ContainsKey(terrainKey))
        {
            yield return this.StartTask(loader.loadTerrainResource(terrainKey)).UntilDone;
        }
        yield return null;
    }

    public Task generateSingleCharacterFlow(uint characterID)
    {
        return new Task(this, loadSingleCharacterFlow(characterID));
    }

    public IEnumerator loadSingleCharacterFlow(uint characterID)
    {
        yield return null;
    }

    #region Utility manipulator method
    public Object GetTerrainWithKey(string terrainKey)
    {
        // A missing key gives null rather than throwing.
        if (terrain_assets.ContainsKey(terrainKey))
        {
            return terrain_assets[terrainKey];
        }

        return null;
    }
    #endregion
}
