/*
 * Keeps a map from theme key to state key on disk as encrypted JSON: it is loaded once in Awake
 * and written when the app pauses or quits.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtensions;
using EvbeDor;
using System.IO;
using UnityEngine.SocialPlatforms;

public class GameStateService : EvbeDor.CSingleton
{
	#region Properties
	Dictionary<string, string> m_themeGameStateMap; // theme key, state key (level id)
	#endregion
	
	#region Game Event methods

	private void OnApplicationPause(bool paused)
    {
		if(paused)
		{
            SaveStateFromDisk();
		}
    }

    private void OnApplicationQuit()
    {
        SaveStateFromDisk();
    }

    private void Awake()
    {
		LoadStateFromDisk();
	}

	#endregion

	#region Private methods


	private void LoadStateFromDisk()
	{
		// With no file the map stays null; since saving skips a null or empty map, no file is
		// created until entries exist.
		if(EvbeDorUtilities.CheckForExists(LocalPath.DataPath, BH6Constants.GameStateFileName))
		{
			string encData = System.IO.File.ReadAllText(LocalPath.DataPath + BH6Constants.GameStateFileName);
			m_themeGameStateMap = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(encData.Decrypt());
		}
	}
	
	private void SaveStateFromDisk()
	{
		// The directory is created before the check, so it exists after any save attempt even when
		// nothing is written.
		Directory.CreateDirectory(LocalPath.DataPath);
		if(m_themeGameStateMap != null && m_themeGameStateMap.Count > 0)
		{
			string jsonState = JsonFx.Json.JsonWriter.Serialize(m_themeGameStateMap);
			System.IO.File.WriteAllText(LocalPath.DataPath + BH6Constants.GameStateFileName, jsonState.Encrypt());
		}
	}
	#endregion
}
