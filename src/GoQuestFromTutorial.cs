/*
 * After the animation-done callback, it enters the quest scene, waits half a second, then closes
 * the topmost popup.
 */
using UnityEngine;
using System.Collections;

public class GoQuestFromTutorial : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	void Update() {

	}
	
	void onAnimationDone() {
		StartCoroutine(GoQuest());
	}
	
	IEnumerator GoQuest() {
		EvbeDor.Service.Get<SceneService>().EnterQuestScene();
		
		yield return new WaitForSeconds(0.5f);
		
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
	}
}
