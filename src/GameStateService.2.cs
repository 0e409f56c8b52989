/*
 * Keeps a string-to-string state map that is read from an encrypted JSON file on Awake and written
 * back when the app pauses or quits. The file is written only when the map has entries, so an
 * empty or never-loaded map leaves the existing file untouched.
 */
using UnityEngine;
using EvbeDor;

using JsonFx.Json;
using UnityExtensions;

using System.IO;
using System.Collections.Generic;

public class GameStateService : CSingleton
{
    public GameStateService()
    {
    }

    Dictionary<string, string> m_themeGameStateMap;

    void OnApplicationPause(bool paused)
    {
        if(paused)
        {
            SaveStateFromDisk();
        }
        else
        {

        }
    }

    void OnApplicationQuit()
    {
        SaveStateFromDisk();
    }

    void Awake()
    {
        LoadStateFromDisk();
    }

    void LoadStateFromDisk()
    {
        if(EvbeDorUtilities.CheckForExists(LocalPath.DataPath, BH6Constants.GameStateFileName))
        {
            string temp_read = File.ReadAllText(LocalPath.DataPath + BH6Constants.GameStateFileName);

            // The file text is decrypted before parsing; when the file is absent the map stays
            // null.
            m_themeGameStateMap = JsonReader.Deserialize<Dictionary<string, string>>(temp_read.Decrypt());
        }
    }

    void SaveStateFromDisk()
    {
        // Creates the data folder first so the write does not fail when the folder is missing.
        Directory.CreateDirectory(LocalPath.DataPath);

        if(m_themeGameStateMap != null && m_themeGameStateMap.Count != 0)
        {
            string jsonString = JsonWriter.Serialize(m_themeGameStateMap);
            File.WriteAllText(LocalPath.DataPath + BH6Constants.GameStateFileName, jsonString.Encrypt());
        }
    }
}
