/*
 * Plays a list of prologue steps in order; Start shows only the first one. generateTasks builds a
 * series task: for each step, it activates the step and runs its main task, overlapped with the
 * previous step's fade when there is one. It returns that series and the last step's fade task, or
 * null when there are no steps. testFlow runs the returned tasks one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

public class PrologueControl : MonoBehaviour
{
	[SerializeField] PrologueStepControl[] m_prologueSteps;

	void Start () {
		for (int i = 0; i < m_prologueSteps.Length; i++)
		{
			PrologueStepControl prologueStep = m_prologueSteps[i];
			prologueStep.gameObject.SetActive(i == 0);
		}
	}

	void Update () {		
	}
	
	IEnumerator enableFlow(GameObject enableObject){
		if (enableObject != null) 
			enableObject.SetActive(true);
		// The yield makes activation a task of its own in the series, so each step is switched on
		// just before its main task starts.
		yield return null;
	}
	
	IEnumerator testFlow(){
		foreach(Task task in generateTasks(this)){
			task.Start();
			yield return task.UntilDone;
		}
	}

	public List<Task> generateTasks(MonoBehaviour mono){
		List<Task> tasks = new List<Task>();
		SeriesTasks prologueTask = new SeriesTasks(mono);
		Task lastSceneEndTask = null;
		GameObject lastScene = null;
		
		for (int i = 0; i < m_prologueSteps.Length; i++)
		{
			PrologueStepControl prologueStep = m_prologueSteps[i];
			prologueTask.addTask(enableFlow(prologueStep.gameObject));
			
			// The previous step fades while this step's main task plays, so two steps never wait
			// on each other in sequence.
			if (lastScene != null
			    && lastScene.GetComponent<PrologueStepControl>() != null
			    && lastScene.GetComponent<PrologueStepControl>().generateFadeTask(mono) != null){
				ParallelTasks p = new ParallelTasks(mono);
				p.addTask(lastScene.GetComponent<PrologueStepControl>().generateFadeTask(mono));
				p.addTask(prologueStep.generateMainTask(mono));
				prologueTask.addTask(p);
			}
			else{
				prologueTask.addTask(prologueStep.generateMainTask(mono));				
			}
			
			// The last step has no following step to overlap with, so its fade is kept to run on
			// its own after the series.
			if (i == m_prologueSteps.Length - 1){
				lastSceneEndTask = prologueStep.generateFadeTask(mono);
			}
			
			lastScene = prologueStep.gameObject;
		}
		
		// With at least one step this holds for the step classes shown, since each adds an enable
		// task and returns a fade task.
		if (prologueTask.taskCnt > 0 && lastSceneEndTask != null){
			tasks.Add(prologueTask);
			tasks.Add(lastSceneEndTask);
			return tasks;
		}
		
		return null;
	}
}
