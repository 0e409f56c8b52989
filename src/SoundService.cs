/*
 * Plays, stops and rescales game audio using Unity AudioSources. Play and PlayFromDLC load a clip
 * from Resources or from SoundAssetService's DLC asset dictionary. Each clip gets its own
 * GameObject with an AudioSource and an AudioSourceExt that remembers the per-sound volume and BGM
 * flag, parented under a persistent BGM or SFX container. Event sounds take a separate path
 * through m_eventSoundMap and m_soundObjectList. Each volume is the per-sound volume times the
 * player's music or effects setting times the mute factors, and OnMusicVolumeChanged and
 * OnSFXVolumeChanged reapply that product to live sources whenever a factor changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;
using JsonFx.Json;

public class SoundService : CSingleton
{
    /// <summary>
    /// Both containers are created in Awake and marked DontDestroyOnLoad, so sounds parented under
    /// them survive scene loads; Stop, GetSoundGameObject, isMusicPlaying and the volume handlers
    /// search their direct children by name.
    /// </summary>
    GameObject m_containerSFX;
    GameObject m_containerBGM;
    /// <summary>
    /// Current BGM object; a BGM Play destroys it before creating the next one, so Play keeps at
    /// most one BGM object alive.
    /// </summary>
    GameObject m_bgmObj;

    /// <summary>
    /// Event name to SoundForEvent, filled by LoadSoundMapFromDisk and read by the event and volume
    /// methods; the event volume handlers use First on it, which throws when no entry matches a
    /// playing object's name.
    /// </summary>
    Dictionary<string, SoundForEvent> m_eventSoundMap = new Dictionary<string, SoundForEvent>();
    /// <summary>
    /// Event-sound objects created by CheckSoundForEvent and found again by GameObject name;
    /// cleared before each scene load.
    /// </summary>
    List<GameObject> m_soundObjectList = new List<GameObject>();
    /// <summary>
    /// Clip cache filled by PreloadSFX and read first by GetAudioClip.
    /// </summary>
    Dictionary<string, AudioClip> m_preloadedAudioClip = new Dictionary<string, AudioClip>();


    /// <summary>
    /// Both name lists hold each name once, because their adders check Contains first.
    /// </summary>
    List<string> m_consolidatedSFX = new List<string>();
    List<string> m_onUpdatePlayList = new List<string>();

	/// <summary>
	/// Both factors start at 1, meaning no change; the mute methods set them to 0 to silence or 0.3
	/// to lower, and unMuteAllSound restores both to 1.
	/// </summary>
	float m_MuteVolume = 1f;
	float m_MusicMuteVolume = 1f;


    /// <summary>
    /// The containers exist only after this runs, so Play, Stop and the volume handlers need Awake
    /// to have happened first.
    /// </summary>
    void Awake()
    {
        gameObject.AddComponent<AudioListener>();
        m_containerSFX = new GameObject("SFXContainer");
        m_containerBGM = new GameObject("BGMContainer");

        DontDestroyOnLoad(m_containerSFX);
        DontDestroyOnLoad(m_containerBGM);
        
        IPodHandler.RegisterUnityIPodCallbackListener();
    }

    void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled service gets no scene-load
        // callbacks.
        SceneService.OnPreSceneLoaded += this.OnPreSceneLoaded;
    }

    void OnDisable()
    {
        SceneService.OnPreSceneLoaded -= this.OnPreSceneLoaded;
    }

    /// <summary>
    /// Each queued name plays once on this frame and the queue is emptied; a name queued several
    /// times in one frame plays only once.
    /// </summary>
    void Update()
    {
        foreach (string soundName in m_onUpdatePlayList)
        {
            Play(soundName);
        }

        m_onUpdatePlayList.Clear();
    }

    public void PreloadSFXFromList()
    {
    }

    /// <summary>
    /// The first clip cached for a name wins and later calls return at once; a name that is not
    /// found is not cached, so a later call tries again.
    /// </summary>
    public void PreloadSFX(string soundName, SoundOpt soundOpt = SoundOpt.None)
    {
        if (m_preloadedAudioClip.ContainsKey(soundName))
        {
            return;
        }

        AudioClip audioClip = null;

        if ((soundOpt & SoundOpt.IsDLC) != 0)
        {
            UnityEngine.Object audioData = null;
            if(Service.Get<SoundAssetService>().sound_assets != null)
            {
                Service.Get<SoundAssetService>().sound_assets.TryGetValue(soundName, out audioData);
            }
            audioClip = audioData as AudioClip;
        }
        else
        {
            audioClip = Service.Get<SoundAssetService>().LoadFromResource("Sounds", soundName) as AudioClip;
        }

        if (audioClip == null)
        {
            D.Warn("AudioClip " + soundName + " not found");
            return;
        }

        m_preloadedAudioClip.Add(soundName, audioClip);
    }

    /// <summary>
    /// Deduplicated, so repeated calls before the next Update still give a single Play.
    /// </summary>
    public void PlayOnUpdate(string soundName)
    {
        if (!m_onUpdatePlayList.Contains(soundName))
        {
            m_onUpdatePlayList.Add(soundName);
        }
    }

    public void PlayNormalBattleBGM(string soundName)
    {
        // A null or empty name plays the default looping BGM from Resources; any other name is
        // loaded as DLC. Either way the current BGM object is replaced.
        if (soundName == null || soundName == string.Empty)
        {
            soundName = "normal_bgm_1";
            
            // default sound
            Play(soundName, SoundOpt.IsBGM | SoundOpt.Loop);
        }
        else
        {
            PlayFromDLC(soundName, SoundOpt.IsBGM | SoundOpt.Loop);
        }
    }

    public void PlayBossBattleBGM(string soundName)
    {
        if (soundName == null || soundName == string.Empty)
        {
            // default sound
            soundName = "boss_bgm_1";
            Play(soundName, SoundOpt.IsBGM | SoundOpt.Loop);
        }
        else
        {
            PlayFromDLC(soundName, SoundOpt.IsBGM | SoundOpt.Loop);
        }
    }


	public void lowerAllSoundVolume()
	{
		// m_MuteVolume is one shared factor for music and effects; muteMusic uses m_MusicMuteVolume,
		// which scales music only.
		m_MuteVolume = 0.3f;
		// For example, a sound at per-sound volume 1 with EffectsVolume 1 plays at 0.3 after this
		// call.
		this.OnMusicVolumeChanged ();
		this.OnSFXVolumeChanged ();
	}

	public void muteMusic()
	{
		// Only this factor changes, so effects keep playing; only unMuteAllSound sets it back to
		// 1.
		m_MusicMuteVolume = 0f;
		this.OnMusicVolumeChanged ();
	}

	public void muteAllSound()
	{
		m_MuteVolume = 0f;
		this.OnMusicVolumeChanged ();
		this.OnSFXVolumeChanged ();
	}

	public void unMuteAllSound()
	{
		m_MuteVolume = 1f;
		m_MusicMuteVolume = 1f;
		this.OnMusicVolumeChanged ();
		this.OnSFXVolumeChanged ();
	}

    public void PlayFromDLC(string soundObjName, SoundOpt soundOpt = SoundOpt.None, string soundName = "", bool restart = true, float volume = 1, float pitch = 1, int priority = 128)
    {
        // Same as Play with IsDLC added, which makes Play fetch the clip through
        // SoundAssetService.getAsset.
        Play(soundObjName, soundOpt | SoundOpt.IsDLC, soundName, restart, volume, pitch, priority);
    }

    /// <summary>
    /// Checks only the Resources "Sounds" folder, not DLC assets.
    /// </summary>
    public bool ExistSound(string soundObj)
    {
        AudioClip audioClip = Service.Get<SoundAssetService>().LoadFromResource("Sounds", soundObj) as AudioClip;
        if(audioClip != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// soundObjName names the GameObject that Stop and the lookups search for; soundName names the
    /// clip and falls back to soundObjName when empty.
    /// </summary>
    public void Play(string soundObjName, SoundOpt soundOpt = SoundOpt.None, string soundName = "", bool restart = true, float volume = 1, float pitch = 1, int priority = 128, float delay = 0.0f, bool preventDuplicates = false)
    {   
        AudioSource audioSource = null;
	    SoundProperty soundProp = null;
	
	    bool isBGM = (soundOpt & SoundOpt.IsBGM) != 0;
        
	    if (soundName == string.Empty)
	    {
            soundName = soundObjName;
	    }

	    // Reuses an object of the same name from either container; a reused object keeps its clip
	    // and AudioSourceExt values, and only volume, pitch, loop, priority and playback below are
	    // applied.
	    if (preventDuplicates)
        {
            GameObject existing = GetSoundGameObject(soundObjName);
            if (existing != null)
            {
                audioSource = existing.GetComponent<AudioSource>();
            }
        }
	
	    if (audioSource == null)
        {
            AudioClip audioClip = null;

            if ((soundOpt & SoundOpt.IsDLC) != 0)
            {
                D.Log("=========================== playing DLC sound");
                UnityEngine.Object audioData = null;
                if(Service.Get<SoundAssetService>().sound_assets != null)
                {
                    audioData = Service.Get<SoundAssetService>().getAsset(soundName, true);
                }
                audioClip = audioData as AudioClip;
            }
            else
            {
                audioClip = Service.Get<SoundAssetService>().LoadFromResource("Sounds", soundName) as AudioClip;
            }

            if (audioClip == null)
            {
                D.Warn("Cannot find the sound that you want to play - " + soundName);
                return;
            }

            GameObject soundGameObject;
            if (isBGM)
            {
                // A new BGM always replaces the old object, even one with a different name.
                if (m_bgmObj != null)
                {
                    Destroy(m_bgmObj);
                }

                soundGameObject = new GameObject(soundObjName);
                m_bgmObj = soundGameObject;
                
                soundGameObject.transform.parent = m_containerBGM.transform;
            }
            else
            {
                soundGameObject = new GameObject(soundObjName);
                soundGameObject.transform.parent = m_containerSFX.transform;
            }

            audioSource = soundGameObject.AddComponent<AudioSource>();
            audioSource.clip = audioClip;
            soundProp = new SoundProperty(soundGameObject, isBGM, volume);

            AudioSourceExt audioSourceExt = soundGameObject.AddComponent<AudioSourceExt>();
            audioSourceExt.DoNotDestroy = false;
            audioSourceExt.IsBGM = isBGM;
            audioSourceExt.Volume = volume;

            // StartedPlayback stays false until AudioSourcePlayWithDelay fires.
            if (delay > 0.0f)
            {
                audioSourceExt.StartedPlayback = false;
            }
            else
            {
                audioSourceExt.StartedPlayback = true;
            }

	    }

	    if (audioSource != null)
        {
            // default is sfx
            if (isBGM)
            {
                if (IsIPodMusicPlaying())
                {
                    audioSource.volume = 0;
                }
                else
                {
                    // Example: volume 0.5, MusicVolume 0.8, m_MusicMuteVolume 1 and m_MuteVolume
                    // 0.3 give 0.5 × 0.8 × 1 × 0.3 = 0.12.
                    audioSource.volume = volume * Service.Get<PlayerService>().MusicVolume * m_MusicMuteVolume * m_MuteVolume;
                }
            }
            else
            {
                audioSource.volume = volume * Service.Get<PlayerService>().EffectsVolume * m_MuteVolume;
            }
            
		    audioSource.pitch = pitch;  
		    audioSource.loop = (soundOpt & SoundOpt.Loop) != 0;
		    audioSource.priority = priority;

		    // The fade branch starts playback at once and ignores both delay and restart.
		    if ((soundOpt & SoundOpt.FadeOut) != 0)
		    {
			    this.StartTask(this.PlayAndFadeOut (audioSource));				
		    }//restart sound
            else if(restart || !audioSource.isPlaying)
            {
                if (delay > 0.0f)
                {
                    StartCoroutine(AudioSourcePlayWithDelay(audioSource, delay));
                }
                else
                {
                    audioSource.Play();
                }
            }
            else
            {
                D.Log("Already playing source: " + soundName);
            }
	    }
    }

    /// <summary>
    /// Returns a cached clip when present; otherwise it does the same lookup as PreloadSFX without
    /// storing the result.
    /// </summary>
    AudioClip GetAudioClip(string soundName, SoundOpt soundOpt = SoundOpt.None)
    {
        if (m_preloadedAudioClip.ContainsKey(soundName))
        {
            return m_preloadedAudioClip[soundName];
        }

        AudioClip audioClip = null;

        if ((soundOpt & SoundOpt.IsDLC) != 0)
        {
            UnityEngine.Object audioData = null;
            if(Service.Get<SoundAssetService>().sound_assets != null)
            {
                Service.Get<SoundAssetService>().sound_assets.TryGetValue(soundName, out audioData);
            }
            audioClip = audioData as AudioClip;
        }
        else
        {
            audioClip = Service.Get<SoundAssetService>().LoadFromResource("Sounds", soundName) as AudioClip;
        }

        if (audioClip == null)
        {
            D.Warn("AudioClip " + soundName + " not found");
            return null;
        }

        return audioClip;
    }

    IEnumerator AudioSourcePlayWithDelay(AudioSource audioSource, float delay)
    {
        yield return new WaitForSeconds(delay);

        // The source's GameObject must still carry an AudioSourceExt when the delay ends; Play
        // adds one to every object it creates.
        audioSource.GetComponent<AudioSourceExt>().StartedPlayback = true;
        audioSource.Play();
    }

    /// <summary>
    /// Stops every child with this name in both containers; the Destroy inside Stop(GameObject) is
    /// deferred to the end of the frame, so the iteration is not disturbed.
    /// </summary>
    public void Stop(string soundObjectName)
    {
	    foreach (Transform child in m_containerBGM.transform) {

			if (child.gameObject.name == soundObjectName)
			{
				Stop (child.gameObject);
			}
        }

	    foreach (Transform child in m_containerSFX.transform) {

			if (child.gameObject.name == soundObjectName)
			{
				Stop (child.gameObject);
			}
        }
    }

    /// <summary>
    /// BGM objects are only stopped and kept, so isMusicPlaying and the volume handlers still find
    /// them; SFX objects are destroyed. The object needs an AudioSourceExt.
    /// </summary>
    public void Stop(GameObject soundGameObject)
    {
        AudioSource audioSource = soundGameObject.GetComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.Stop();
        }

        if (!soundGameObject.GetComponent<AudioSourceExt>().IsBGM)
        {
            Destroy(soundGameObject);
        }
    }

    public void StopEventSound(string eventName)
    {
        // Stops the event's PlaySound object but leaves it in m_soundObjectList, so
        // CheckSoundForEvent can replay it without reloading the clip.
        if (!m_eventSoundMap.ContainsKey(eventName))
        {
            D.Log("No sound to play or stop for event " + eventName);
            return;
        }

        GameObject soundObject = m_soundObjectList.FirstOrDefault(arg => arg.name == m_eventSoundMap[eventName].PlaySound);

        if (soundObject != null)
        {
            AudioSource audioSource = soundObject.GetComponent<AudioSource>();
            audioSource.Stop();
        }
    }

    /// <summary>
    /// First stops the event's StopSound object if one is live, then finds or creates the PlaySound
    /// object and plays it with the pitch, loop, priority, type and volume from its SoundForEvent.
    /// </summary>
    public void CheckSoundForEvent(string eventName)
    {
        if (!m_eventSoundMap.ContainsKey(eventName))
        {
            D.Log("No sound to play or stop for event " + eventName);
            return;
        }

        // If there is another sound which is triggered when we want to stop this event.
        GameObject soundObject = m_soundObjectList.FirstOrDefault(arg => arg.name == m_eventSoundMap[eventName].StopSound);

        if (soundObject != null)
        {
            AudioSource audioSource = soundObject.GetComponent<AudioSource>();
            audioSource.Stop();
        }

        if (m_eventSoundMap[eventName].PlaySound == string.Empty)
        {
            D.Log("No sound to play for this event " + eventName);
            return;
        }

        AudioSource audioSource1 = null;

        GameObject sound = m_soundObjectList.FirstOrDefault(arg => arg.name == m_eventSoundMap[eventName].PlaySound);

        if (sound != null)
        {
            audioSource1 = sound.GetComponent<AudioSource>();
        }
        else
        {
            AudioClip clip = null;
            // A nonzero IsGeneric loads from the Resources "Sound" folder; zero reads the DLC
            // asset dictionary.
            if (m_eventSoundMap[eventName].IsGeneric != 0)
            {
                clip = Service.Get<SoundAssetService>().LoadFromResource("Sound", m_eventSoundMap[eventName].PlaySound) as AudioClip; 
            }
            else
            {
                UnityEngine.Object audioData = null;
                // sound_assets is null-checked on this path, as in the DLC branches in Play
                // and PreloadSFX.
                if(Service.Get<SoundAssetService>().sound_assets != null)
                {
                    Service.Get<SoundAssetService>().sound_assets.TryGetValue(m_eventSoundMap[eventName].PlaySound, out audioData);
                }
                clip = audioData as AudioClip;
            }
            

            if (clip == null)
            {
                D.Warn("Sound you want to play is not on disk for this event " + eventName);
                return;
            }

            // The object is not parented under either container, so Stop(string),
            // GetSoundGameObject and the container loops of the volume handlers never reach it;
            // only m_soundObjectList does.
            GameObject soundGameObject = new GameObject(m_eventSoundMap[eventName].PlaySound);
            audioSource1 = soundGameObject.AddComponent<AudioSource>();
            audioSource1.clip = clip;
            
            m_soundObjectList.Add(soundGameObject);
        }


        if (audioSource1 != null)
        {
            
            SoundForEvent soundEvent = m_eventSoundMap[eventName];

            audioSource1.pitch = soundEvent.Pitch;
            audioSource1.loop = soundEvent.Loop == 1 ? true : false;
            audioSource1.priority = soundEvent.Priority;

            // Replaying a cached event object reuses its AudioSourceExt, and its Volume is
            // used when setting audioSource1.volume here.
            AudioSourceExt audioSourceExt = audioSource1.gameObject.GetComponent<AudioSourceExt>();
            if (audioSourceExt == null)
            {
                audioSourceExt = audioSource1.gameObject.AddComponent<AudioSourceExt>();
            }
            audioSourceExt.DoNotDestroy = false;
            // Type 1 takes the music factors and any other value takes the effects factor,
            // matching the split in the two volume handlers.
            audioSourceExt.IsBGM = soundEvent.Type == 1 ? true : false;
            audioSourceExt.Volume = soundEvent.Volume;
            audioSource1.volume = soundEvent.Volume * (audioSourceExt.IsBGM ? Service.Get<PlayerService>().MusicVolume * m_MusicMuteVolume : Service.Get<PlayerService>().EffectsVolume) * m_MuteVolume;

            // A positive FadeOut plays the clip once while its volume fades to zero; the value
            // itself only acts as a switch.
            if (soundEvent.FadeOut > 0)
            {
                this.StartTask(this.PlayAndFadeOut(audioSource1));
            }
            else
            {
                audioSource1.Play();
            }
        }
    }

    /// <summary>
    /// Collects unique names to be played together later by PlayConsolidatedSFX.
    /// </summary>
    public void ConsolidateSFX(string soundName)
    {
        if (!m_consolidatedSFX.Contains(soundName))
        {
            m_consolidatedSFX.Add(soundName);
        }
    }
    public void ClearConsolidatedSFXList()
    {
        m_consolidatedSFX.Clear();
    }
    public void PlayConsolidatedSFX()
    {
        // Each collected name plays once as a plain SFX with default options, and the list is then
        // emptied.
        foreach (string sound in m_consolidatedSFX)
        {
            Play(sound);
        }

        ClearConsolidatedSFXList();
    }

	public bool isMusicPlaying(string musicName)
	{
		// Finds only a direct child of the BGM container, so a name used only for SFX returns
		// false.
		Transform music = m_containerBGM.transform.Find (musicName);
		if(music != null && music.GetComponent<AudioSource>().isPlaying)
		{
			return true;	
		}
		return false;
	}

	#region iPod Methods
	
    public void IPodNotification(string message)
    {
        // Overriden in order to avoid the "missing method" exception caused by the lack of this function in firstpass class.
        OnMusicVolumeChanged();
    }

    public bool IsIPodMusicPlaying()
    {
        // When native music is playing, the BGM volume is forced to 0 in Play and
        // OnMusicVolumeChanged.
        return UtilityBinding.isNativeMusicPlaying();
    }

    #endregion  
    
	#region Events

    //not used at the moment
    void LoadSoundMapFromDisk()
    {
        TextAsset textAsset = Service.Get<AssetService>().LoadFromResource(string.Empty, "EventSoundMap") as TextAsset;
        List<List<string>> sounds = textAsset.text.Parse();
        List<string> strSounds = sounds.GetJsonFromTable(1);
        
        // i starts at 1, so the nth JSON string is keyed by the first cell of row n of the parsed
        // table; a repeated key makes Add throw.
        int i = 1;
        foreach(string soundJson in strSounds)
        {
            D.Log(soundJson);
            SoundForEvent soundForEvent = JsonReader.Deserialize<SoundForEvent>(soundJson);
            m_eventSoundMap.Add(sounds[i][0], soundForEvent);
            D.Log(sounds[i][0]);
            D.Log(m_eventSoundMap[sounds[i++][0]]);
        }
    }

    /// <summary>
    /// Volume follows startVolume × cos(π t / 2L) over the clip length L, so it is full at t = 0
    /// and zero at t = L; with L = 2 s, at t = 1 s it is about 0.707 of startVolume.
    /// </summary>
    private IEnumerator PlayAndFadeOut(AudioSource audioSource)
    {
		AudioSourceExt audioSourceExt = audioSource.gameObject.GetComponent<AudioSourceExt>();

        audioSource.Play();
        
		float length = audioSource.clip.length;
		float time = 0f;
		
		while(time < length)
		{
			float volume = 0f;
			// The start volume is recomputed every frame so that a settings change mid-fade takes
			// effect. m_MuteVolume is applied here too, so a mute silences the fade.
			float startVolume = audioSourceExt.Volume * (audioSourceExt.IsBGM ? Service.Get<PlayerService>().MusicVolume * m_MusicMuteVolume : Service.Get<PlayerService>().EffectsVolume) * m_MuteVolume;
			// time is advanced before the volume is computed, so even the first frame sits
			// slightly below the start volume, and the loop ends once time reaches the clip
			// length.
			time += Time.deltaTime;
			volume = startVolume * Mathf.Cos((Mathf.PI / (2f * length)) * time);
			if(audioSource != null)
			{
				audioSource.volume = volume >= 0.0f ? volume : 0.0f;
			}
			yield return null;
		}
    }

    GameObject GetSoundGameObject(string soundName)
    {
        // The SFX container is searched first, so a name present in both containers returns the
        // SFX object.
        Transform child = m_containerSFX.transform.Find(soundName); 
        if (child != null)
        {
            return child.gameObject;
        }

        child = m_containerBGM.transform.Find(soundName);
        if (child != null)
        {
            return child.gameObject;
        }

        return null;
    }

    void OnPreSceneLoaded(params object[] param)
    {
        // Event objects are created at the scene root without DontDestroyOnLoad, so the scene
        // change removes them; clearing the list drops the stale references.
        m_soundObjectList.Clear();
    }
	#endregion
    /// <summary>
    /// Rescales playing Type 1 event objects and every BGM container child, using each one's stored
    /// volume; native music playback forces both to 0.
    /// </summary>
    public void OnMusicVolumeChanged()
    {
        foreach (GameObject sound in m_soundObjectList)
        {
            var audio = sound.GetComponent<AudioSource>();
            if(audio.isPlaying)
            {
                // ENHANCEMENT: it is not ideal. It would be better to store sound volume for each event.
                var data = m_eventSoundMap.First(arg => arg.Value.PlaySound == sound.name);
                if (data.Value.Type != 1)
                    continue;
                if (IsIPodMusicPlaying())
                    audio.volume = 0;
                else
                    audio.volume = data.Value.Volume * Service.Get<PlayerService>().MusicVolume * m_MusicMuteVolume * m_MuteVolume;
            }
        }

        foreach (Transform child in m_containerBGM.transform)
        {
            var audio = child.gameObject.GetComponent<AudioSource>();
            if (audio != null)
            {
                if (IsIPodMusicPlaying())
                    audio.volume = 0;
                else
                    audio.volume = child.gameObject.GetComponent<AudioSourceExt>().Volume * Service.Get<PlayerService>().MusicVolume * m_MusicMuteVolume * m_MuteVolume;
            }
        }
    }

    /// <summary>
    /// Rescales playing event objects whose Type is not 1 and every SFX container child; unlike the
    /// music path, native music playback is not checked here.
    /// </summary>
    public void OnSFXVolumeChanged()
    {
        foreach (GameObject sound in m_soundObjectList)
        {
            var audio = sound.GetComponent<AudioSource>();
            if (audio.isPlaying)
            {
                // ENHANCEMENT: it is not ideal. It would be better to store sound volume for each event.
                var data = m_eventSoundMap.First(arg => arg.Value.PlaySound == sound.name);
                if (data.Value.Type == 1)
                    continue;
                audio.volume = data.Value.Volume * Service.Get<PlayerService>().EffectsVolume * m_MuteVolume;
            }
        }

        foreach (Transform child in m_containerSFX.transform)
        {
            var audio = child.gameObject.GetComponent<AudioSource>();
            if (audio != null)
            {
                // As with BGM, the per-sound volume passed to Play is kept here. Sounds still
                // waiting on a delay are rescaled too.
                audio.volume = child.gameObject.GetComponent<AudioSourceExt>().Volume * Service.Get<PlayerService>().EffectsVolume * m_MuteVolume;
            }
        }
    }

   /// <summary>
   /// Runs on both pause and resume, so BGM volume catches up with any native music that started or
   /// stopped while the app was away.
   /// </summary>
   void OnApplicationPause(bool paused)
    {
        OnMusicVolumeChanged();
    }
}
