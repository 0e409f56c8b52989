/*
 * Shows and hides a loading overlay. FadeOutCoroutine asks LoadingUnitDisplay for a random unit
 * and waits until it is displayed. It then enables both cameras, sets a hint and raises alpha to
 * 1. FadeInCoroutine lowers alpha to 0, disables the cameras and resets the bar, the text and the
 * unit. Callers feed SetProgress, and Update eases the slider toward that target only while the
 * overlay is fully opaque.
 */
using System;
using System.Collections;
using EvbeDor;
using UnityEngine;

public class Fade : MonoBehaviour
{
	[SerializeField] private ChangeAlpha m_alphaControl;
    [SerializeField] private ChangeAlpha m_alphaControlDelayed;
    [SerializeField] private Camera m_camera;
    [SerializeField] private UISlider m_progress;
	[SerializeField] private UILabel m_progressText;
	[SerializeField] private UILabel m_hint;
	[SerializeField] private UISpriteAnimation m_animation;
	[SerializeField] private LoadingUnitDisplay m_unitDisplay;
	
	UICamera m_uiCamera;
	private float m_alpha;
    private float m_alpha_delay;
    private float m_targetProgress;
	private int m_hintLength;
	
	float m_fadeoutspeed = 3.3f;
	float m_fadeinspeed = 5f;
	private bool bFading;
	private bool bSetHint;

	readonly float DELAY = 0.75f;
	
	void Awake ()
	{
		m_uiCamera = m_camera.GetComponentInChildren<UICamera>();
		m_uiCamera.enabled = false;
		m_camera.enabled = false;

		m_progress.sliderValue = 0f;
		m_alpha = 0f;
		m_alphaControl.m_alpha = m_alpha;
	    m_alpha_delay = 0f;
	    m_alphaControlDelayed.m_alpha = m_alpha_delay;
	}
	
	void Update ()
	{
	    if (m_alpha >= 1f)
	    {
	        var progress = m_progress.sliderValue;
	        if (progress < m_targetProgress)
	        {
	            // The bar gains two per second, so going from 0 to 0.5 takes a quarter second; it
	            // can pass the target by one frame's step, and the text is floored and capped at
	            // 100.
	            progress += (Time.deltaTime * 2);
	            m_progress.sliderValue = progress;
	            m_progressText.text = string.Format("{0}%", (int) Mathf.Min(100f, progress*100));
	        }
	    }
	}

    public IEnumerator FadeInCoroutine()
	{

		bSetHint = false;
        bFading = true;
        while (m_alpha > 0)
        {
            // At 5 per second an opaque overlay clears in 0.2 s, while fading up at 3.3 per second
            // takes about 0.3 s.
            m_alpha -= m_fadeinspeed * Time.deltaTime;
            m_alphaControl.m_alpha = m_alpha;
            m_alpha_delay -= m_fadeinspeed * Time.deltaTime;
            m_alphaControlDelayed.m_alpha = m_alpha_delay;
            yield return null;
        }
		m_alpha = 0f;
		m_alphaControl.m_alpha = m_alpha;
        m_alpha_delay = 0f;
        m_alphaControlDelayed.m_alpha = m_alpha_delay;
        m_camera.enabled = false;
		m_uiCamera.enabled = false;

        m_progress.sliderValue = 0f;
		
		m_progressText.text = "0%";
		m_unitDisplay.ShowUnit(false);
		m_unitDisplay.DestroyUnit();
		m_unitDisplay.isUnitDisplayed = false;
	}

    /// <summary>
    /// Waits DELAY seconds; if FadeInCoroutine has started in the meantime it has set bFading, and
    /// the delayed alpha is zeroed instead of being copied from m_alpha.
    /// </summary>
    public IEnumerator FadeOutCoroutineDelay()
    {
        bFading = false;
        float timestamp = 0.0f;
        while (timestamp < DELAY)
        {
            timestamp += Time.deltaTime;
            yield return null;
        }
        if (bFading)
        {
            m_alpha_delay = 0f;
        }
        else
        {
            m_alpha_delay = m_alpha;
        }
        m_alphaControlDelayed.m_alpha = m_alpha_delay;
        bFading = true; 
    }
	
	public IEnumerator FadeOutCoroutine()
	{
		m_unitDisplay.DisplayRandomUnit(4);
		
		while (!m_unitDisplay.isUnitDisplayed)
		{
			yield return null;
		}
		
		m_camera.enabled = true;
		m_uiCamera.enabled = true;

		SetHint();
        UnityExtensions.CoroutineExtensions.StartTask(this, FadeOutCoroutineDelay());
        while (m_alphaControl.m_alpha < 1)
        {
            m_alpha += m_fadeoutspeed*Time.deltaTime;
            m_alphaControl.m_alpha = m_alpha;
            yield return null;
        }
        
		m_alpha = 1f;
		m_alphaControl.m_alpha = m_alpha;
	}

	public void SetProgress(float progress)
	{
	    m_targetProgress = progress;
	}

    public void ForceProgress(float progress)
    {
        m_progress.sliderValue = progress;
    }
	
	private void SetHint()
	{
		// One hint per fade cycle; FadeInCoroutine clears the flag.
		if (bSetHint)
			return;
		
		bSetHint = true;
		
		if (m_hintLength == 0)
		{
			m_hintLength = Text.SizeByKey ("LOADING_TIP_");
		}
		
		if (m_hintLength == 0)
			return;
		
		int startIndex = 1;
        int endIndex = m_hintLength;
        // Random.Range with ints excludes the upper bound, so with 10 tips it picks 1 to 9, and D2
        // pads 7 to LOADING_TIP_07.
        int randomNumber = UnityEngine.Random.Range(startIndex, endIndex);
        string hint = Text.Get (string.Format ("{0}{1:D2}", "LOADING_TIP_", randomNumber), 
		                        TextSubjectVerbAgreement.SINGULAR);
		
		if (string.IsNullOrEmpty (hint))
			return;
		
		m_hint.text = hint;
	}
}
