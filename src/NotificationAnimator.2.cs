/*
 * Pulses this object's scale in an endless loop that starts whenever it is enabled: each round
 * runs m_pulseCnt scale-up and scale-down pairs in series, then waits m_waitTime seconds. Each
 * step starts an iTween scale and polls m_isPulsing, which iTween clears through onPulseComplete
 * when the tween ends, so the steps never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class NotificationAnimator : MonoBehaviour 
{
	private bool	m_isPulsing			= false;

    [SerializeField]
    public float m_scaleUpTime = 0.2f;
    [SerializeField]
    public float m_scaleDownTime = 0.8f;
	[SerializeField]
	public float m_pulseAmount = 0.4f;
    [SerializeField]
    public int m_pulseCnt = 1;
    [SerializeField]
    public float m_waitTime = 5;
    [SerializeField]
    public iTween.EaseType m_scaleUpEaseType = iTween.EaseType.easeInSine;
    [SerializeField]
    public iTween.EaseType m_scaleDownEaseType = iTween.EaseType.easeOutElastic;


    // Use this for initialization
    void Start () 
	{
		
	}
	
	void OnEnable()
    {
        this.StartTask(mainFlow());
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Called by name from iTween's oncomplete, so renaming it would leave the wait loops below
    /// spinning forever.
    /// </summary>
    void onPulseComplete()
	{
		m_isPulsing = false;
	}

    // ======================================================
    // Collection of tasks
    // ======================================================

    IEnumerator scaleUpFlow()
    {
        iTween.ScaleBy(gameObject, iTween.Hash(
            "easeType", m_scaleUpEaseType,
            "amount", Vector3.one * (1.0f + m_pulseAmount),
            "time", m_scaleUpTime, 
			"oncomplete", "onPulseComplete"
			));
		m_isPulsing = true;

		while(m_isPulsing)
		{
			yield return null;
		}        
	}

    IEnumerator scaleDownFlow()
    {
        // Dividing by the same factor undoes the scale-up: with m_pulseAmount 0.4, a scale of 1
        // goes to 1.4 and back to 1.
        iTween.ScaleBy(gameObject, iTween.Hash(
            "easeType", m_scaleDownEaseType,
            "amount", Vector3.one / (1.0f + m_pulseAmount),
            "time", m_scaleDownTime,
            "oncomplete", "onPulseComplete"
            ));
        m_isPulsing = true;

        while(m_isPulsing)
        {
            yield return null;
        }
    }

    IEnumerator delayFlow()
    {
        float time = 0;

        while(time < m_waitTime)
        {
            time += Time.deltaTime;
            yield return null;
        }
    }
	
	IEnumerator mainFlow()
    {
		while(true)
		{
            // A fresh series is built each round, so m_pulseCnt and the timing fields are read
            // again every cycle.
            SeriesTasks mainTask = new SeriesTasks(this);
            for(int i = 0; i < m_pulseCnt; ++i)
            {
                mainTask.addTask(scaleUpFlow());
                mainTask.addTask(scaleDownFlow());
            }
            mainTask.addTask(delayFlow());

			mainTask.Start();
			yield return mainTask.UntilDone;
		}
    }
}
