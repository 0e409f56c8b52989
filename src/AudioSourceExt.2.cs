/*
 * Self-cleaning wrapper that destroys its game object once its non-looping AudioSource has
 * finished, unless told to keep it.
 */
using UnityEngine;

public class AudioSourceExt : MonoBehaviour 
{
	private AudioSource _audioSource;

	/// <summary>
	/// Defaults: full volume, not BGM, destroyable, and treated as already playing.
	/// </summary>
	private AudioSourceExt()
	{
        Volume = 1f;
        IsBGM = false;
        DoNotDestroy = false;
        StartedPlayback = true;
	}
	
	public bool StartedPlayback {  get; set; }
	
	public bool DoNotDestroy {  get; set; }
	
	public bool IsBGM {  get; set; }
	
	public float Volume { get; set; }

	// Use this for initialization
	void Start () 
	{
		_audioSource = this.gameObject.GetComponent<AudioSource>();	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Setting StartedPlayback false or DoNotDestroy true holds off destruction.
		if(!DoNotDestroy && StartedPlayback && _audioSource != null && !_audioSource.isPlaying && !_audioSource.loop)
		{
			Destroy(this.gameObject);
		}
	}	
}
