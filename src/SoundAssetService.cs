/*
 * Caches loaded sound objects in a dictionary keyed by sound id, and can translate a friendly key
 * into that id first. Coroutines pass the shared dictionary to a loader and skip ids already
 * cached, loading either one after another or as separate tasks for the caller to run. Awake must
 * run first, since it creates the dictionary the load flow reads unchecked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class SoundAssetService : CSingleton {
	/// <summary>
	/// Passed to every loader the load flow creates.
	/// </summary>
	public Dictionary<string, UnityEngine.Object> sound_assets;
	public readonly Dictionary<string, string> SOUNDKEYS = new Dictionary<string, string>() {
		{"Ambient_BG_Sound", "s1"}
	};
	
	void Awake() {
		sound_assets = new Dictionary<string, UnityEngine.Object>();
	}

	public UnityEngine.Object getAsset(string key, bool isID = false) {
		UnityEngine.Object ret = null;
		string id = key;
		// When isID is false the key is translated first, e.g. "Ambient_BG_Sound" becomes "s1" and
		// that entry is looked up.
		if(isID == false && SOUNDKEYS != null && SOUNDKEYS.Count > 0){
			if(SOUNDKEYS.TryGetValue(key, out id) == false)
				id = key;
		}
		
		// Returns null when nothing is cached under the id.
		if(sound_assets != null)
			sound_assets.TryGetValue(id, out ret);
		
		return ret;
	}
	
	public void Clear() {
		if(sound_assets != null) {
			foreach(KeyValuePair<string, UnityEngine.Object> pairs in sound_assets) {
				UnityEngine.Object uo_sound = pairs.Value;
				uo_sound = null;
			}
			sound_assets.Clear();
		}
	}

	public void Clear(string soundID) {
		if(sound_assets != null)
			sound_assets.Remove(soundID);
	}
	
	public bool isNotLoaded() {
		// True when the dictionary is missing or holds nothing.
		return (sound_assets == null || sound_assets.Count == 0);
	}
	
	public bool isSoundLoaded(string soundID) {
		return (sound_assets != null && sound_assets.ContainsKey(soundID));
	}
	
	public List<Task> generateListLoadTask(List<string> soundList) {
		List<Task> ret = new List<Task>();
		foreach (string sound_id in soundList) {
			// One task per id, in list order.
			ret.Add(new Task(this, loadSingleSoundFlow(sound_id), false));
		}
		return ret;
	}
	
	public Task generateSingleFlow(string soundID) {
		return new Task(this, loadSingleSoundFlow(soundID), false);
	}
	
	public IEnumerator loadSingleSoundFlow(string soundID) {
		SoundBundleLoader loader = new SoundBundleLoader(this, sound_assets);

		// Ids already cached are skipped, so repeated calls load each sound once.
		if(sound_assets.ContainsKey(soundID) == false) {
			yield return this.StartTask(loader.loadSoundResource(soundID, false, false)).UntilDone;
		}
		yield return null;
	}
	
	public UnityEngine.Object LoadFromResource(string filePath, string fileName) {
		// Adds a separator when missing, e.g. "Sounds" and "hit" give "Sounds/hit"; an empty path
		// loads fileName directly.
		if(filePath != string.Empty && filePath[filePath.Length - 1] != '/') {
			filePath += "/";
		}
		return Resources.Load(filePath + fileName);
	}


	public IEnumerator LoadBattleSounds() {
		yield return null;
	}

	public IEnumerator LoadQuestSounds() {
		yield return this.StartTask(loadSingleSoundFlow("s71")).UntilDone;
	}

	public IEnumerator UnloadBattleSounds() {
		yield return null;
	}

	public IEnumerator UnloadQuestSounds() {
		yield return null;
	}

	public IEnumerator loadMultipleSounds(List<string> soundList) {
		foreach(string id in soundList) {
			// Each load finishes before the next starts, so sounds load one after another.
			yield return this.StartTask(loadSingleSoundFlow(id)).UntilDone;
		}
	}
}

public sealed class SoundProperty {
	public GameObject soundObject;
	public bool isBGM;
	public float volume;
	
	public SoundProperty(GameObject soundObject, bool isBGM, float volume) {
		this.soundObject = soundObject;
		this.isBGM = isBGM;
		this.volume = volume;
	}
}

public sealed class SoundForEvent {
	public int Type {get; set; }
	public string PlaySound {get; set; }
	public string StopSound {get; set; }
	public int Loop {get; set; }
	public float Volume {get; set; }
	public float Pitch {get; set; }
	public int Priority {get; set; }
	public int FadeOut {get; set; }
	public int IsGeneric { get; set; }
}
