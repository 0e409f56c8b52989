/*
 * Works like the sound loader but for terrain: the bundle at terrain/<device key>/<terrainKey>
 * holds one item named terrainKey, which lands in a dictionary under the same key. With the
 * two-argument constructor that dictionary belongs to the caller, and clear() empties it along
 * with the URL and key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class TerrainBundleLoader : BundlerLoader {
	
	/// <summary>
	/// Without a MonoBehaviour, m_mono stays null, and loadTerrainResource starts every step on
	/// m_mono.
	/// </summary>
	public TerrainBundleLoader()
	{
		m_terrain_assets = new Dictionary<string, UnityEngine.Object>();
	}
	public TerrainBundleLoader(MonoBehaviour mono, Dictionary<string,  UnityEngine.Object> terrain_assets)
	{
		this.m_mono = mono;
		this.m_terrain_assets = terrain_assets;
	}	
	
	protected MonoBehaviour m_mono;
	protected Dictionary<string,  UnityEngine.Object> m_terrain_assets;
	protected string m_terrainKey;
	
	protected UnityEngine.Object m_asset; //for tmp
	
	
	private static readonly string m_folder = "terrain/" + EvbeDor.EvbeDorUtilities.GetDeviceTypeKey() + "/";
	
	
	protected override void saveResouce(string key, UnityEngine.Object asset)
	{
		m_asset = asset;
		if(m_terrain_assets != null)
		{
			// Replaces an existing entry instead of calling Add, which throws on a duplicate key.
			if(m_terrain_assets.ContainsKey(key))
			{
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
		if(m_terrain_assets != null)
		{
			foreach(KeyValuePair<string, UnityEngine.Object> kv in m_terrain_assets)
			{
				UnityEngine.Object asset = kv.Value;
				asset = null;
			}
			m_terrain_assets.Clear();
		}
		
		m_terrainKey = string.Empty;
		
		m_url = string.Empty;
		
		m_asset = null;
	}

	public IEnumerator loadTerrainResource(string terrainKey, bool overWrite = false,
	                                       bool bLoadFromStreaming = false
	                                       )
	{		
		m_terrainKey = terrainKey;
		string subPath = m_folder + m_terrainKey;
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, SetURL(subPath)).UntilDone;
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadBundleFlow()).UntilDone;
		
		
		// Reads the item only when overWrite is set or the key is missing. The bundle is opened
		// regardless and closed again by unloadAssetFlow.
		if(overWrite || !m_terrain_assets.ContainsKey(m_terrainKey))
		{
			yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadAssetFlow(terrainKey)).UntilDone;
			D.Log.Invoke("Loading Terrain " + terrainKey);
		}

		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, unloadAssetFlow()).UntilDone;


		yield return null;
	}
}
