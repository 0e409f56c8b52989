/*
 * A prologue step whose main task waits until onAnimationDone clears the running flag. Its fade
 * task waits m_delay seconds, then deactivates the object.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;

public class PrologueAnimationControl : PrologueStepControl
{
	bool m_animationRunning = false;

	[SerializeField] float m_delay = 0;
	
	public override Task generateMainTask(MonoBehaviour mono){
		return new Task(mono, mainFlow());
	}
	
	public override Task generateFadeTask(MonoBehaviour mono){		
		return new Task(mono, fadeFlow());
	}

	IEnumerator mainFlow(){
		// The flag is set when the task starts, so each run waits for a new onAnimationDone call.
		m_animationRunning = true;
		while (m_animationRunning)
			yield return null;
	}
	
	IEnumerator fadeFlow(){
		float time = 0;
		while (time < m_delay){
			time += Time.deltaTime;
			yield return null;
		}		
		gameObject.SetActive(false);
	}

	void onAnimationDone(){
		m_animationRunning = false;
	}
}
