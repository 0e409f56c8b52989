/*
 * Prologue step whose main task lasts until a callback clears its running flag, and whose fade
 * first waits m_delay seconds.
 */
using System.Collections;

using UnityEngine;

using EvbeDor;

public class PrologueAnimationControl : PrologueStepControl
{
	private bool m_animationRunning = false;

	[SerializeField]
	private float m_delay = 0.0f;
	
	public override Task generateMainTask(MonoBehaviour mono)
	{
		return new Task(mono, mainFlow());
	}

	public override Task generateFadeTask(MonoBehaviour mono)
	{
		return new Task(mono, fadeFlow());
	}

	private IEnumerator mainFlow()
	{
		m_animationRunning = true;
		while(m_animationRunning)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Waits m_delay seconds, then deactivates the object.
	/// </summary>
	private IEnumerator fadeFlow()
	{
		float time = 0;
		while(time<m_delay)
		{
			time += Time.deltaTime;
			yield return null;
		}
		
		gameObject.SetActive(false);
	}

	private void onAnimationDone()
	{
		m_animationRunning = false;
	}
}
