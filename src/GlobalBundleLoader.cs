/*
 * Loads one item from a shared bundle under global_assets/<device key>/ into a
 * GlobalAssetCollection, filed under the bundle's asset name and the item key. loadGlobalResource
 * runs the base steps in order on m_mono. The item is read only when overWrite is set or the
 * collection lacks it, but the bundle is still unpacked and opened either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlobalBundleLoader : BundlerLoader {
	
	/// <summary>
	/// Leaves m_mono null; only the two-argument constructor sets the MonoBehaviour that the steps
	/// run on.
	/// </summary>
	public GlobalBundleLoader()
	{
		m_assets = new GlobalAssetCollection();
	}	
	public GlobalBundleLoader(MonoBehaviour mono, GlobalAssetCollection assets)
	{
		this.m_mono = mono;
		this.m_assets = assets;
	}	
	
	protected MonoBehaviour m_mono;
	
	protected GlobalAssetCollection m_assets;
	
	protected string m_assetName;
	
	private static readonly string m_folder = "global_assets/" + EvbeDor.EvbeDorUtilities.GetDeviceTypeKey() + "/";
	
	protected override void saveResouce(string key, UnityEngine.Object asset)
	{
		m_assets.setAsset(m_assetName, key, asset);
	}
	
	public override void clear()
	{
		m_url = string.Empty;
		m_assets.clear();
	}

	public IEnumerator loadGlobalResource(string assetName, string key, bool overWrite = false)
	{
		m_assetName = assetName;
		string subPath = m_folder + m_assetName;
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, SetURL(subPath)).UntilDone;
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadBundleFlow()).UntilDone;
		if(overWrite || !m_assets.doesExist(assetName, key))
		{
			yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadAssetFlow(key)).UntilDone;
			D.Log.Invoke("Loading Global Asset " + m_assetName + ", " + key);
		}
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, unloadAssetFlow()).UntilDone;
		yield return null;
	}
}
