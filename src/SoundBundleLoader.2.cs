/*
 * Loads a sound from a per-device sound bundle; the sound ID is both the bundle file name and the
 * key inside it. Each loaded object goes into m_asset, which keeps the last one, and into a
 * dictionary that can be shared with the caller.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class SoundBundleLoader : BundlerLoader
{
	public SoundBundleLoader()
	{
		m_sound_assets = new Dictionary<string, Object>();	
	}

	public SoundBundleLoader(MonoBehaviour mono, Dictionary<string, Object> sound_assets)
	{
		m_mono = mono;
		m_sound_assets = sound_assets;
	}

	protected MonoBehaviour m_mono;

	protected Dictionary<string, Object> m_sound_assets;

	private static readonly string m_folder = "sounds/" + EvbeDorUtilities.GetDeviceTypeKey() + "/";

	protected string m_soundID;

	protected Object m_asset;

	protected override void saveResouce(string key, Object asset)
	{
		m_asset = asset;

		if (m_sound_assets != null)
		{
			if (m_sound_assets.ContainsKey(key))
			{
				// A repeated key replaces the earlier object instead of throwing, as Add would.
				m_sound_assets[key] = asset;
			}
			else
			{
				m_sound_assets.Add(key, asset);
			}
		}
	}

	public override void clear()
	{
		if (m_sound_assets != null)
		{
			foreach (KeyValuePair<string, Object> _entry in m_sound_assets)
			{
				Object _obj = _entry.Value;
				_obj = null;
			}
			// This empties the dictionary passed to the constructor, so every holder of that
			// dictionary sees it empty.
			m_sound_assets.Clear();
		}
		m_soundID = string.Empty;
		m_url = string.Empty;
		m_asset = null;
	}

	public IEnumerator loadSoundResource(string soundID, bool overWrite = false, bool bLoadFromStreaming = false)
	{
		m_soundID = soundID;
		string subPath = m_folder + m_soundID;

		yield return m_mono.StartTask(SetURL(subPath)).UntilDone;

		yield return m_mono.StartTask(loadBundleFlow()).UntilDone;

		// Skips the item load when the ID is already stored unless overWrite is set; the bundle is
		// still opened and unloaded.
		if (overWrite || (false == m_sound_assets.ContainsKey(m_soundID)))
		{
			yield return m_mono.StartTask(loadAssetFlow(soundID)).UntilDone;
			D.Log("Loading Sound " + soundID);
		}

		yield return m_mono.StartTask(unloadAssetFlow()).UntilDone;
		yield return null;
	}
}
