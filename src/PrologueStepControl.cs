/*
 * Base prologue step with no main task; its default fade waits one frame and then deactivates the
 * step's object.
 */
using UnityEngine;
using System.Collections;

using EvbeDor;

public class PrologueStepControl : MonoBehaviour
{
	public virtual Task generateMainTask(MonoBehaviour mono)
	{
		return null;
	}

	public virtual Task generateFadeTask(MonoBehaviour mono)
	{
		return new Task(mono, fadeFlow());
	}

	protected IEnumerator fadeFlow()
	{
		yield return null;
		gameObject.SetActive(false);
	}
}
