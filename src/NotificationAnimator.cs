/*
 * Makes the object pulse. It scales up by a factor of 1 + m_pulseAmount, then back down by the
 * same factor, repeats that m_pulseCnt times, waits m_waitTime seconds and starts over. Each scale
 * step starts an iTween animation and then polls m_isPulsing, which the iTween oncomplete message
 * clears. Because of that, the steps run strictly one after another inside a SeriesTasks chain.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using Debug = D;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityExtensions;

/// <summary>
/// Notification animator.
/// This make the object looks like its inflating then deflating indefinitely.
/// </summary>
public class NotificationAnimator : MonoBehaviour
{
    [SerializeField]
    public float m_scaleUpTime = 0.2f;

    [SerializeField]
    public float m_scaleDownTime = 0.8f;

    [SerializeField]
    public float m_pulseAmount = 0.4f;

    [SerializeField]
    public int m_pulseCnt = 1;

    [SerializeField]
    public float m_waitTime = 5f;

    [SerializeField]
    public iTween.EaseType m_scaleUpEaseType = iTween.EaseType.easeInSine;

    [SerializeField]
    public iTween.EaseType m_scaleDownEaseType = iTween.EaseType.easeOutElastic;

    /// <summary>
    /// Set true after each iTween call and cleared by onPulseComplete; the scale flows wait on it,
    /// so only one scale tween is awaited at a time.
    /// </summary>
    private bool m_isPulsing = false;

    // Use this for initialization
    void Start()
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
    /// iTween calls this by name through its oncomplete message, so renaming it leaves both scale
    /// flows waiting forever.
    /// </summary>
    void onPulseComplete()
    {
        m_isPulsing = false;
    }

    IEnumerator scaleUpFlow()
    {
        iTween.ScaleBy(gameObject,
                       iTween.Hash("easeType", m_scaleUpEaseType,
                                   "amount", Vector3.one * (1 + m_pulseAmount),
                                   "time", m_scaleUpTime,
                                   "oncomplete", "onPulseComplete"));

        m_isPulsing = true;

        while (m_isPulsing)
        {

            yield return null;
        }
    }

    IEnumerator scaleDownFlow()
    {
        // Dividing by the same factor undoes the scale-up: with m_pulseAmount 0.4 the object grows
        // to 1.4 times its size and then returns to 1.
        iTween.ScaleBy(gameObject,
                       iTween.Hash("easeType", m_scaleDownEaseType,
                                   "amount", Vector3.one / (1 + m_pulseAmount),
                                   "time", m_scaleDownTime,
                                   "oncomplete", "onPulseComplete"));

        m_isPulsing = true;

        while (m_isPulsing)
        {
            yield return null;
        }
    }

    IEnumerator delayFlow()
    {
        float time = 0f;
        // Adds up frame time each frame; with m_waitTime 0 or less the loop exits at once.
        while (time < m_waitTime)
        {
            time += Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator mainFlow()
    {
        while (true)
        {
            // A new chain is built each round, so a changed m_pulseCnt takes effect on the next
            // round; an m_pulseCnt of 0 leaves only the delay.
            SeriesTasks mainTask = new SeriesTasks(this);


            for (int i = 0; i < m_pulseCnt; i++)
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
