/*
 * Loads terrain assets from per-device terrain bundles; the terrain key names both the bundle file
 * and the object inside it. Each object is kept in m_asset, which holds the most recent one, and
 * in a dictionary keyed by terrain key that can be shared with the caller.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class TerrainBundleLoader : BundlerLoader
{
	public TerrainBundleLoader()
	{
		m_terrain_assets = new Dictionary<string, Object>();	
	}

	public TerrainBundleLoader(MonoBehaviour mono, Dictionary<string, Object> terrain_assets)
	{
		m_mono = mono;
		m_terrain_assets = terrain_assets;
	}

	protected MonoBehaviour m_mono;

	protected Dictionary<string, Object> m_terrain_assets;

	private static readonly string m_folder = "terrain/" + EvbeDorUtilities.GetDeviceTypeKey() + "/";

	protected string m_terrainKey;

	protected Object m_asset;

	protected override void saveResouce(string key, Object asset)
	{
		m_asset = asset;

		if (m_terrain_assets != null)
		{
			if (m_terrain_assets.ContainsKey(key))
			{
				// Overwrites the entry on a repeated key instead of letting Add throw
				// ArgumentException.
				m_terrain_assets[key] = asset;
			}
			else
			{
				m_terrain_assets.Add(key, asset);
			}
		}
	}

	public override void clear()
	{
		if (m_terrain_assets != null)
		{
			foreach (KeyValuePair<string, Object> _entry in m_terrain_assets)
			{
				Object _obj = _entry.Value;
				_obj = null;
			}
			// Empties the shared dictionary itself, so other holders lose their entries too, then
			// resets the key, the URL and the last asset.
			m_terrain_assets.Clear();
		}
		m_terrainKey = string.Empty;
		m_url = string.Empty;
		m_asset = null;
	}

	public IEnumerator loadTerrainResource(string terrainKey, bool overWrite = false, bool bLoadFromStreaming = false)
	{
		m_terrainKey = terrainKey;
		string subPath = m_folder + m_terrainKey;

		yield return m_mono.StartTask(SetURL(subPath)).UntilDone;

		yield return m_mono.StartTask(loadBundleFlow()).UntilDone;

		// An existing key skips only the item load, unless overWrite is set.
		if (overWrite || (false == m_terrain_assets.ContainsKey(m_terrainKey)))
		{
			yield return m_mono.StartTask(loadAssetFlow(terrainKey)).UntilDone;
			D.Log("Loading Terrain " + terrainKey);
		}

		yield return m_mono.StartTask(unloadAssetFlow()).UntilDone;
		yield return null;
	}
}
