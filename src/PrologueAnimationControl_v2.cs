/*
 * Awake sets a flag that RunAnimationTask polls at each end of frame until OnAnimationEnd clears
 * it; holding a press sets the global Time.timeScale to 8, and releasing it restores 1.
 */
using UnityEngine;
using System.Collections;

public class PrologueAnimationControl_v2 : MonoBehaviour
{
	private bool m_animationRunning = false;
	
	void Awake()
	{
		m_animationRunning = true;
	}

	public IEnumerator RunAnimationTask()
	{
		while(m_animationRunning)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	private void OnAnimationEnd()
	{
		m_animationRunning = false;
	}

	private void OnPress(bool pressed)
	{
		D.Log(("Pressing: "+pressed));
		if(pressed)
		{
			Time.timeScale = 8;
		}
		else
		{
			Time.timeScale = 1;
		}

	}
}
