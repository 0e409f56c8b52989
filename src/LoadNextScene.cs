/*
 * Calls OnTransitionSceneFinished once, on the first frame GameStatus.LoadingScene is false; the
 * flag stops repeats on later frames.
 */
using UnityEngine;

public class LoadNextScene : MonoBehaviour {
	
	private bool isNextSceneLoad = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if ( !isNextSceneLoad && !GameStatus.LoadingScene )
		{
			EvbeDor.Service.Get<SceneService>().OnTransitionSceneFinished();
			isNextSceneLoad = true;
		}
	}
}
