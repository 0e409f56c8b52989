/*
 * Waits a random 0 to 1.5 seconds after the object starts and then plays its attached AudioSource,
 * so copies started together begin at different moments.
 */
using System;
using System.Collections;
using UnityEngine;
using SevenZip.Compression.LZMA;
using EvbeDor;

//-------------------------------------------------------------------------------------------
public class AudioOffset : MonoBehaviour {
	//---------------------------------------------------------------------------------------
	IEnumerator Start(){
		UnityEngine.Random.seed = System.DateTime.Now.Millisecond;
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 1.5f));
		
		audio.Play();
	}
}
