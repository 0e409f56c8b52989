/*
 * Plays an entrance effect each time the popup object is enabled: every UIWidget fades from
 * m_startAlpha up to its own authored alpha while the transform grows past its original size and
 * settles back. Awake records each widget's alpha and the original scale, so later fades and
 * tweens are relative to those values. OnEnable starts popupFlow, which runs the fade and the
 * bounce together. OnDisable stops that task and returns alpha and scale to their starting values,
 * ready for the next enable.
 */
using System.Collections.Generic;
using System.Collections;
using EvbeDor;
using UnityEngine;

public class PopupAnimation : MonoBehaviour 
{
    [SerializeField]
    private float m_startScale = 0.5f;

    [SerializeField]
    private float m_maxScale = 1.1f;

    [SerializeField]
    private float m_startAlpha = 0.0f;

    [SerializeField]
    private float m_changeAlphaTime = 0.3f;

    [SerializeField]
    private float m_enlargeTime = 0.1f;

    [SerializeField]
    private float m_shrinkTime = 0.05f;

    /// <summary>
    /// Maps each widget to the alpha it had in Awake. Alpha factors are multiplied by these values,
    /// so a factor of 1 restores the authored look.
    /// </summary>
    private Dictionary<UIWidget, float> m_widgetDictionary;

    /// <summary>
    /// Set before each iTween scale and cleared by onScaleComplete. scaleUpFlow polls this flag to
    /// know when a tween has ended.
    /// </summary>
    private bool m_isScaling = false;

    private Vector3 m_orginScale;

    private Task m_mainTask;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void Awake()
    {
        m_widgetDictionary = new Dictionary<UIWidget, float>();

        UIWidget[] widgetArray = GetComponentsInChildren<UIWidget>();
        UIWidget thisWidget = GetComponent<UIWidget>();

        if (widgetArray != null && widgetArray.Length > 0)
        {
            foreach (UIWidget widget in widgetArray)
            {
                m_widgetDictionary.Add(widget, widget.alpha);
            }
        }

        if (thisWidget != null)
        {
            m_widgetDictionary[thisWidget] = thisWidget.alpha;
        }

        // Captured before changeScale shrinks the transform, so it holds the full authored size.
        m_orginScale = transform.localScale;

        changeAlpha(m_startAlpha);
        changeScale(m_startScale);
    }

    private void OnEnable()
    {
        m_mainTask = new Task(this, popupFlow(), true);
    }

    private void OnDisable()
    {
        if (m_mainTask != null)
        {
            m_mainTask.Kill();
        }

        // Scale is reset to the original before changeScale, so the start scale applies to the
        // full size rather than to a partly tweened one.
        transform.localScale = m_orginScale;
        changeAlpha(m_startAlpha);
        changeScale(m_startScale);
    }

    private void changeAlpha(float alphaFactor)
    {
        foreach (KeyValuePair<UIWidget, float> pair in m_widgetDictionary)
        {
            pair.Key.alpha = pair.Value * alphaFactor;
        }
    }

    private void changeScale(float scale)
    {
        // Multiplies the current x and y and keeps z, so the change is relative: (2, 2, 1) with
        // 0.5 gives (1, 1, 1).
        transform.localScale = new Vector3(transform.localScale.x * scale, transform.localScale.y * scale, transform.localScale.z);
    }

    private IEnumerator popupFlow()
    {
        ParallelTasks mainTask = new ParallelTasks(this);

        mainTask.addTask(changeAlphaFlow());
        mainTask.addTask(scaleUpFlow());
        mainTask.Start();

        yield return mainTask.UntilDone;
    }

    private IEnumerator changeAlphaFlow()
    {
        float time = 0.0f;
        changeAlpha(m_startAlpha);

        while (time < m_changeAlphaTime)
        {
            // Linear ramp: with m_changeAlphaTime at 0.3, the factor is 0.5 at time 0.15 and each
            // widget sits at half its recorded alpha. The loop can end short of 1, so the call
            // after it sets the exact final alpha.
            changeAlpha(time / m_changeAlphaTime);
            time += Time.deltaTime;

            yield return null;
        }

        changeAlpha(1.0f);

        yield return null;
    }

    private IEnumerator scaleUpFlow()
    {
        // Overshoot target: with m_maxScale at 1.1, an original scale of (1, 1, 1) becomes (1.1,
        // 1.1, 1); z is not enlarged.
        Vector3 targetScale = new Vector3(m_orginScale.x * m_maxScale, m_orginScale.y * m_maxScale, m_orginScale.z);

        transform.localScale = new Vector3(m_orginScale.x * m_startScale, m_orginScale.y * m_startScale, m_orginScale.z);

        m_isScaling = true;
        // iTween calls onScaleComplete on this object when the tween ends, which clears
        // m_isScaling and lets the wait loop below exit.
        iTween.ScaleTo(this.gameObject, iTween.Hash("easeType", iTween.EaseType.linear, "scale", targetScale, "time", m_enlargeTime, "oncomplete", "onScaleComplete"));
        while (m_isScaling == true)
        {
            yield return null;
        }

        m_isScaling = true;
        iTween.ScaleTo(this.gameObject, iTween.Hash("easeType", iTween.EaseType.linear, "scale", m_orginScale, "time", m_shrinkTime, "oncomplete", "onScaleComplete"));
        while (m_isScaling == true)
        {
            yield return null;
        }

        // Snaps to the exact original scale after the shrink tween.
        transform.localScale = m_orginScale;
    }

    private void onScaleComplete()
    {
        m_isScaling = false;
    }
}
