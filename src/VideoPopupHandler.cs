/*
 * Holds a serialized texture and audio source and calls PlayVideo once on Start, where PlayVideo
 * has an empty body.
 */
using UnityEngine;

using EvbeDor;

public class VideoPopupHandler : MonoBehaviour
{
    [SerializeField]
    private GUITexture   tex;
    [SerializeField]
    private AudioSource  audio;

    void Awake()
    {
        
    }

	void Start()
    {
		PlayVideo();
    }

	public void PlayVideo()
	{
	}
}
