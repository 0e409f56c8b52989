/*
 * Plays the attached audio after a random 0 to 1.5 second delay, reseeded from the clock.
 */
using UnityEngine;
using System.Collections;

public class AudioOffset : MonoBehaviour 
{
	IEnumerator Start ()
	{
		UnityEngine.Random.seed = System.DateTime.Now.Millisecond;
		float timeOffset = UnityEngine.Random.Range(0f , 1.5f); 
		yield return  new WaitForSeconds(timeOffset);
		audio.Play();
	}
}
