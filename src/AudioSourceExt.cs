/*
 * Removes a one-shot audio GameObject once its sound has finished. Start caches the AudioSource on
 * the same object, and Update destroys the whole GameObject when playback has stopped, unless the
 * flags say to keep it. Volume and IsBGM are only carried here for other code to read.
 */
using UnityEngine;

/// <summary>
/// Audio source ext is attached to each GameObject that is created by the AudioService<> to host audio components.
/// </summary>
public class AudioSourceExt : MonoBehaviour
{
    /// <summary>
    /// The defaults are full volume, not BGM, destroyable, and StartedPlayback true. An object
    /// whose AudioSource is not yet playing on its first Update is therefore destroyed, so
    /// StartedPlayback should be false until Play is called.
    /// </summary>
    AudioSourceExt()
    {
        this.Volume = 1.0f;
        this.IsBGM = false;
        this.DoNotDestroy = false;
        this.StartedPlayback = true;
    }
    private AudioSource _audioSource;


    /// <summary>
    /// Determine if the audio started playback.
    /// Don't Destroy won't matter if this is false.
    /// </summary>
    /// <value><c>true</c> if started playback; otherwise, <c>false</c>.</value>
    public bool StartedPlayback { get; set; }
    /// <summary>
    /// Determines if this audio source will be destroyed at the end of playback.
    /// </summary>
    /// <value><c>true</c> if do not destroy; otherwise, <c>false</c>.</value>
    public bool DoNotDestroy { get; set; }
    /// <summary>
    /// Determines if this audiosource gets updated by the MusicManagers fade in out methods.
    /// </summary>
    /// <value><c>true</c> if is BGM; otherwise, <c>false</c>.</value>
    public bool IsBGM { get; set; }
    /// <summary>
    /// Used by the music manager when fading music.
    /// </summary>
    /// <value>The volume.</value>
    public float Volume { get; set; }



    /// <summary>
    /// Create a reference to the audio source.
    /// </summary>
    void Start()
    {
        this._audioSource = this.gameObject.GetComponent<AudioSource>();
    }
    /// <summary>
    /// Verify if the audio source is playing. If not destroy the game object if this is not a perpetuating bgm.
    /// </summary>
    void Update()
    {
        // Any one of these keeps the object alive: a looping source, a missing AudioSource,
        // DoNotDestroy, or StartedPlayback being false.
        if (
            !this.DoNotDestroy &&
            this.StartedPlayback && 
            this._audioSource != null && 
            !this._audioSource.isPlaying && 
            !this._audioSource.loop)
        {
            // destroy me when done.
            GameObject.Destroy(this.gameObject);
        }
    }
}
