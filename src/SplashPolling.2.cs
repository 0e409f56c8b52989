/*
 * Shows a splash loading screen. StartLoading runs a coroutine that appends zero to two dots to
 * the loading text every half second, until EndLoading or a newer StartLoading stops it. Once
 * SetProgressBarOpacity has set m_alpha to 1 or more, Update moves the slider toward the
 * SetProgress target and shows a random localized tip every three seconds.
 */
using UnityEngine;
using UnityExtensions;

public class SplashPolling : MonoBehaviour 
{
	// member variables
	[SerializeField] private UILabel m_loading_text;
	[SerializeField] private UISlider m_progress;
	[SerializeField] private UILabel m_progress_text;
	[SerializeField] private UILabel m_hint;

	private int m_hintLength = 0;
	private float m_hint_time = 0.0f;
	
	private int frame;
	private string m_text;

	private readonly float DELAY = 0.5f;
    private readonly float HINT_DELAY = 3.0f;

	private bool b_animate;
	private float m_targetProgress;

	private float m_alpha;
	private int m_animId;
	
	void Awake()
	{
		m_text = Text.Get("SPLASH_LOADING", TextSubjectVerbAgreement.SINGULAR);
		frame = 0;
	}
	
	public void StartLoading()
	{
		b_animate = true;
		// Each call increments m_animId inside LoadAnimation, so any older loop sees a different
		// id and ends, leaving one animation running.
		this.StartTask(LoadAnimation());
	}
	
	public void SetText(string text)
	{
		m_text = text;
	}
	
	public void EndLoading()
	{
		// The coroutine sees this only after its current half-second wait ends.
		b_animate = false;
	}
	
	public void SetProgressBarOpacity(float alpha)
	{
		this.m_alpha = alpha;
		ChangeAlpha a = m_progress.GetComponent<ChangeAlpha>();
		if(a != null)
			a.m_alpha = alpha;
	}
	
	public void SetProgressText(string _text)
	{
		m_progress_text.text = _text;
	}

	public void SetProgress(float progress)
	{
		// Only the target changes here. Update raises the slider by Time.deltaTime per frame,
		// about one unit per second, and never lowers it, so a target below the current value
		// leaves the bar in place.
		m_targetProgress = progress;
	}
	
	public void ForceProgress(float progress)
	{
		// Sets the slider at once, skipping the gradual rise done in Update.
		m_progress.sliderValue = progress;
	}
	
	void Update()
	{
		if(this.m_alpha >= 1.0f) 
		{
            // progress bar is already drawn
            float nowProgress = m_progress.sliderValue;

            if( nowProgress < m_targetProgress )
            {
                nowProgress += Time.deltaTime;
                m_progress.sliderValue = nowProgress;
            }

            m_hint_time += Time.deltaTime;

            if( m_hint_time > HINT_DELAY )
            {
                SetHint();
                m_hint_time = 0.0f;
            }
		}
	}
	
	System.Collections.IEnumerator LoadAnimation()
	{
		int id = ++m_animId;
		while(b_animate && id == m_animId)
		{
			frame++;
			// frame cycles 0, 1, 2, 0, so the text shows no dots, then ".", then "..".
			if(frame > 2)
				frame = 0;
			
			m_loading_text.text = m_text + new string('.', frame);
			
			yield return new WaitForSeconds(DELAY);
		}
        yield break;
	}

    void SetHint()
    {
        if( m_hintLength == 0 )
        {
            // The tip count is cached, but it is looked up again on each call while it is still 0.
            m_hintLength = Text.SizeByKey("LOADING_TIP_");
        }

        if ( m_hintLength == 0 )
        {
            return;
        }

        int minRandomHint = 1;
        int maxRandomHint = m_hintLength + 1;
        // Integer Random.Range excludes its maximum, hence the + 1: with 5 tips, 01 to 05 are picked.
        // The key is zero-padded, for example LOADING_TIP_04.
        int randomHint = UnityEngine.Random.Range ( minRandomHint, maxRandomHint );

        string hint = Text.Get( string.Format("{0}{1:D2}", "LOADING_TIP_", randomHint), TextSubjectVerbAgreement.SINGULAR);
        if ( string.IsNullOrEmpty (hint) )
        {
            return;
        }

        m_hint.text = hint;
        return;
    }
}
