using UnityEngine;
using EvbeDor;

/// <summary>
/// Calls the transition-finished handler once, on the first frame after scene loading stops.
/// </summary>
public class LoadNextScene : MonoBehaviour {
    private bool isNextSceneLoad = false;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
        if(!isNextSceneLoad && !GameStatus.LoadingScene)
        {
            Service.Get<SceneService>().OnTransitionSceneFinished();
            isNextSceneLoad = true;
        }
	}
}
