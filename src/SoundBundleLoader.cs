/*
 * Loads one sound per bundle from sounds/<device key>/ into a dictionary keyed by sound ID, where
 * the item inside each bundle has the same name as its file. The caller can pass in the
 * dictionary, in which case filling it and clear() act on the caller's object. loadSoundResource
 * runs the base steps in order on m_mono.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class SoundBundleLoader : BundlerLoader {
	
	public SoundBundleLoader()
	{
		m_sound_assets = new Dictionary<string, UnityEngine.Object>();
	}
	public SoundBundleLoader(MonoBehaviour mono, Dictionary<string,  UnityEngine.Object> sound_assets)
	{
		this.m_mono = mono;
		this.m_sound_assets = sound_assets;
	}	
	
	protected MonoBehaviour m_mono;
	protected Dictionary<string,  UnityEngine.Object> m_sound_assets;
	protected string m_soundID;
	
	/// <summary>
	/// Holds the last object that saveResouce received, even when no dictionary is set.
	/// </summary>
	protected UnityEngine.Object m_asset; //for tmp
	
	private static readonly string m_folder = "sounds/" + EvbeDor.EvbeDorUtilities.GetDeviceTypeKey() + "/";
	
	protected override void saveResouce(string key, UnityEngine.Object asset)
	{
		// Existing keys are overwritten rather than added, since Add would throw on a duplicate
		// key.
		m_asset = asset;
		if(m_sound_assets != null)
		{
			if(m_sound_assets.ContainsKey(key))
			{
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
		if(m_sound_assets != null)
		{
			foreach(KeyValuePair<string, UnityEngine.Object> kv in m_sound_assets)
			{
				UnityEngine.Object asset = kv.Value;
				asset = null;
			}
			m_sound_assets.Clear();
		}
		
		m_soundID = string.Empty;
		
		m_url = string.Empty;
		
		m_asset = null;
	}

	public IEnumerator loadSoundResource(string soundID, bool overWrite = false,
	                                     bool bLoadFromStreaming = false
	                                     )
	{		
		m_soundID = soundID;
		string subPath = m_folder + m_soundID;
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, SetURL(subPath)).UntilDone;
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadBundleFlow()).UntilDone;
		
		// The bundle has already been unpacked and opened at this point. Only the item read is
		// skipped when the sound is present and overWrite is false.
		if(overWrite || !m_sound_assets.ContainsKey(m_soundID))
		{
			yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadAssetFlow(soundID)).UntilDone;
			D.Log.Invoke("Loading Sound " + soundID);
		}
		
		
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, unloadAssetFlow()).UntilDone;

		yield return null;
	}
}
