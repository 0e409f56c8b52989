/*
 * Loads one item from a per-device global bundle into a GlobalAssetCollection, filed under the
 * bundle's name. loadGlobalResource runs the base loader's steps in order, each as a task on
 * m_mono, so it needs the constructor that supplies a MonoBehaviour.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class GlobalBundleLoader : BundlerLoader
{
	public GlobalBundleLoader()
	{
		m_assets = new GlobalAssetCollection();
	}

	public GlobalBundleLoader(MonoBehaviour mono, GlobalAssetCollection assets)
	{
		m_mono = mono;
		m_assets = assets;
	}

	protected MonoBehaviour m_mono;

	protected GlobalAssetCollection m_assets;

	protected string m_assetName;

	private static readonly string m_folder = "global_assets/" + EvbeDorUtilities.GetDeviceTypeKey() + "/";

	protected override void saveResouce(string key, Object asset)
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

		yield return m_mono.StartTask(SetURL(subPath)).UntilDone;

		yield return m_mono.StartTask(loadBundleFlow()).UntilDone;
 
		// The bundle is opened and unloaded even when the item is already stored; only the item
		// load is skipped.
		if (overWrite || (false == m_assets.doesExist(assetName, key)))
		{
			yield return m_mono.StartTask(loadAssetFlow(key)).UntilDone;
			D.Log("Loading Global Asset " + m_assetName + ", " + key);
		}

		yield return m_mono.StartTask(unloadAssetFlow()).UntilDone;
		yield return null;
	}
}
