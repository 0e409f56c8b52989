/*
 * Chains the serialized prologue steps into one series task. Each step is first activated, then
 * its main task runs, alongside the previous step's fade when that step offers one. The last
 * step's fade is returned as a separate second task, and testFlow starts and awaits the returned
 * tasks in order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EvbeDor;

public class PrologueControl : MonoBehaviour
{
	[SerializeField]
	private PrologueStepControl[] m_prologueSteps;
	
	void Start ()
	{
	
	}

	void Update ()
	{
	
	}

	private IEnumerator enableFlow(GameObject enableObject)
	{
		if(enableObject != null) enableObject.SetActive(true);

		yield return null;
	}

	private IEnumerator testFlow()
	{
		foreach(Task task in generateTasks(this))
		{
			task.Start();
			yield return task.UntilDone;
		}
	}

	/// <summary>
	/// Returns null when m_prologueSteps is empty or the last step gives no fade task, so callers
	/// must handle that case.
	/// </summary>
	public List<Task> generateTasks(MonoBehaviour mono)
	{
		List<Task> prologueTasks = new List<Task>();

		SeriesTasks mainTask = new SeriesTasks(mono);
		Task lastStep = null;
		
		GameObject previousStepObject = null;
		for(int i=0; i<m_prologueSteps.Length; ++i)
		{
			PrologueStepControl currentStep = m_prologueSteps[i];

			mainTask.addTask(enableFlow(currentStep.gameObject));

			// fade out the previous step while the current step runs
			if(previousStepObject != null && 
			   previousStepObject.GetComponent<PrologueStepControl>() != null &&
			   previousStepObject.GetComponent<PrologueStepControl>().generateFadeTask(mono) != null)
			{
				ParallelTasks tasks = new ParallelTasks(mono);
				tasks.addTask(previousStepObject.GetComponent<PrologueStepControl>().generateFadeTask(mono));
				tasks.addTask(currentStep.generateMainTask(mono));
				mainTask.addTask(tasks);
			}
			else
			{
				mainTask.addTask(currentStep.generateMainTask(mono));
			}

			// The final step has no later step to overlap its fade, so its fade becomes the
			// separate second task.
			if(i == m_prologueSteps.Length - 1)
			{
				lastStep = currentStep.generateFadeTask(mono);
			}

			previousStepObject = currentStep.gameObject;
		}

		if(mainTask.taskCnt > 0 && lastStep != null)
		{
			prologueTasks.Add(mainTask);
			prologueTasks.Add(lastStep);
			return prologueTasks;
		}
		return null;
	}
	
}
