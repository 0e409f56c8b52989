/*
 * Keeps loaded sound assets in a dictionary keyed by sound ID and loads missing ones through
 * SoundBundleLoader inside Task coroutines, one after another when several are requested. Lookups
 * may use a friendly name that SOUNDKEYS maps to an ID. sound_assets is created in Awake, which
 * must run before any load or lookup that reads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class SoundAssetService : CSingleton
{
	public Dictionary<string, UnityEngine.Object> sound_assets;

	/// <summary>
	/// Maps friendly sound names to asset IDs for getAsset.
	/// </summary>
	public readonly Dictionary<string, string> SOUNDKEYS = new Dictionary<string, string>
	{
		{"Ambient_BG_Sound", "s1"}
	};

	#region Other methods

	void Awake()
	{
		sound_assets = new Dictionary<string, UnityEngine.Object>();
	}

	/// <summary>
	/// Gets loaded asset
	/// </summary>
	/// <returns>The asset.</returns>
	/// <param name="key">Key.</param>
	/// <param name="isID">If set to <c>true</c> is ID.</param>
	public UnityEngine.Object getAsset(string key, bool isID = false)
	{
		UnityEngine.Object get = null;
		string tempKey = key;

		if (!isID && SOUNDKEYS != null && SOUNDKEYS.Count > 0)
		{
			// TryGetValue leaves tempKey null on a miss, so the key is restored and used as an ID,
			// e.g. "s5" is looked up as "s5".
			if (!SOUNDKEYS.TryGetValue(key, out tempKey))
			{
				tempKey = key;
			}
		}

		if (sound_assets != null)
		{
			sound_assets.TryGetValue(tempKey, out get);
		}

		return get;
	}

	/// <summary>
	/// Clear dictionary
	/// </summary>
	public void Clear()
	{
		if (sound_assets != null)
		{
			foreach (var kvp in sound_assets)
			{
				var assetBundle = kvp.Value;
				assetBundle = null;
			}
			sound_assets.Clear();
		}
	}

	public void Clear(string soundID)
	{
		if (sound_assets != null)
		{
			sound_assets.Remove(soundID);
		}
	}

	/// <summary>
	/// True when the dictionary is missing or holds no asset.
	/// </summary>
	public bool isNotLoaded()
	{
		return (sound_assets == null ||
			sound_assets.Count == 0);
	}

	public bool isSoundLoaded(string soundID)
	{
		return (sound_assets != null &&
			sound_assets.ContainsKey(soundID));
	}

	#endregion

	#region Coroutine methods

	/// <summary>
	/// Generate tasks
	/// </summary>
	/// <returns>The list load task.</returns>
	/// <param name="soundList">Sound key list.</param>
	public List<Task> generateListLoadTask(List<string> soundList)
	{
		// Builds one Task per key, each wrapping loadSingleSoundFlow, in the order of soundList.
		List<Task> taskList = new List<Task>();

		foreach (var sound in soundList)
		{
			taskList.Add(new Task(this, loadSingleSoundFlow(sound)));
		}

		return taskList;
	}

	public Task generateSingleFlow(string soundID)
	{
		return new Task(this, loadSingleSoundFlow(soundID));
	}

	public IEnumerator loadSingleSoundFlow(string soundID)
	{
		// The loader is given this service and the shared asset dictionary.
		var loader = new SoundBundleLoader (this, sound_assets);

		// An ID already in the dictionary is not loaded again.
		if (!sound_assets.ContainsKey(soundID))
		{
			yield return this.StartTask(loader.loadSoundResource(soundID)).UntilDone;
		}

		yield return null;
	}

	public IEnumerator loadMultipleSounds(List<string> soundList)
	{
		foreach (var sound in soundList)
		{
			// Waits for each load to finish before starting the next.
			yield return this.StartTask(loadSingleSoundFlow(sound)).UntilDone;
		}
	}

	#endregion

	#region LOAD REALTIME METHODS
	public UnityEngine.Object LoadFromResource(string filePath, string fileName){
		// Adds a separator unless the path is empty or already ends with '/', e.g. "Audio" and
		// "hit" load "Audio/hit".
		if (filePath != string.Empty && filePath[filePath.Length - 1] != '/') {
			filePath += "/";
		}
		return Resources.Load (filePath + fileName);
	}

	#endregion
	#region LOAD BATTLE SOUNDS
	public IEnumerator LoadBattleSounds(){
		yield return null;
	}
	#endregion

	#region QUEST SOUNDS
	public IEnumerator LoadQuestSounds(){
		// Loads only the sound with ID s71.
		yield return this.StartTask (loadSingleSoundFlow ("s71")).UntilDone;
	}
	#endregion

	#region UNLOAD REALTIME METHODS

	public IEnumerator UnloadBattleSounds(){
		yield return null;
	}

	public IEnumerator UnloadQuestSounds(){
		yield return null;
	}
	#endregion
}

/// <summary>
/// Pairs a sound object with its BGM flag and volume.
/// </summary>
public sealed class SoundProperty
{
	public GameObject soundObject;
	public bool isBGM;
	public float volume;

	public SoundProperty(GameObject soundObject, bool isBGM, float volume)
	{
		this.soundObject = soundObject;
		this.isBGM = isBGM;
		this.volume = volume;
	}
}

/// <summary>
/// Settable properties with no logic of their own.
/// </summary>
public sealed class SoundForEvent
{
	public int Type{ get; set;}
	public string PlaySound{ get; set;}
	public string StopSound{ get; set;}
	public int Loop{ get; set;}
	public float Volume{ get; set;}
	public float Pitch{ get; set;}
	public int Priority{ get; set;}
	public int FadeOut{ get; set;}
	public int IsGeneric{ get; set;}

	public SoundForEvent()
	{
	}
}
