/*
 * On Start, hides every active object tagged PowerUpCounter. When it sits on the same object as a
 * TutorialController, it adds a copy of itself to the BattleManager's object, and that copy's own
 * Start repeats the hiding pass.
 */
using UnityEngine;

public class DisablePowerUpCounter : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		GameObject[] charCounters = GameObject.FindGameObjectsWithTag("PowerUpCounter");
		
		foreach(GameObject charCounter in charCounters)
		{
			charCounter.SetActive(false);
		}
		
		if(gameObject.GetComponent<TutorialController>())
		{
			BattleManager battleManager = (BattleManager)GameObject.FindObjectOfType(typeof(BattleManager));
		
			if(battleManager)
			{
				battleManager.gameObject.AddComponent<DisablePowerUpCounter>();
			}
		}
	}
}
