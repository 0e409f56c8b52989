/*
 * Drives the splash loading screen: a loading caption animated with one to three dots, a progress
 * bar that climbs toward a target, and loading tips that change every few seconds. StartLoading
 * and EndLoading start and stop the dot coroutine, which reads the caption set in Awake or
 * SetText. Update advances the bar and rotates tips only after SetProgressBarOpacity has set an
 * alpha of 1 or more. A cancel button, hidden at start, calls a delegate that a caller can assign.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class SplashPolling : MonoBehaviour {
	[SerializeField] private UILabel m_loading_text;
	[SerializeField] private UISlider m_progress;
	[SerializeField] private UILabel m_progress_text;
    [SerializeField] private UILabel m_hint;
    [SerializeField] private UISprite m_hint_backing;
    public GameObject cancelButton;

    private readonly float DELAY = 0.5f; // every 0.5 second
    private readonly float HINT_DELAY = 6.0f; // every 6 seconds

    private int m_hintLength;
    private float m_hint_time = 0f;
	private int frame;
	private string  m_text ;
	private bool    b_animate;
	private float   m_targetProgress;
	private float   m_alpha;
	private int     m_animId;

	private void Awake()
	{
		m_text = Text.Get("SPLASH_LOADING");
		m_loading_text.text = m_text;
		
		float width = m_loading_text.GetLabelWidth();
		// Shifts the label left by half its width; a width of 200 gives an x of -100.
		m_loading_text.transform.localPosition = new Vector3(-width/2, m_loading_text.transform.localPosition.y, m_loading_text.transform.localPosition.z);
		
		frame = 0;

		// Hint backing
        m_hint_backing.alpha = 0.0f;

        //hide cancel button
        cancelButton.SetActive(false);
	}
	
	public void StartLoading()
	{
		b_animate = true;
		this.StartTask(LoadAnimation());
	}
	
	public void SetText( string text )
	{
		m_text = text;
		m_loading_text.text = m_text;
		
		float width = m_loading_text.GetLabelWidth();
		m_loading_text.transform.localPosition = new Vector3(-width/2, m_loading_text.transform.localPosition.y, m_loading_text.transform.localPosition.z);
	}
	
	public void EndLoading()
	{
		b_animate = false;
	}

	public void SetProgressBarOpacity( float alpha )
    {
        m_alpha = alpha;
        ChangeAlpha changeAlpha = m_progress.GetComponent<ChangeAlpha>();
        if (changeAlpha != null) {
            changeAlpha.m_alpha = alpha;
        }
    }

    public void SetProgressText(string _text)
    {
        m_progress_text.text = _text;
    }
	
    public void SetProgress( float progress ) 
    { 
		// Only stores the target; Update moves the bar toward it.
		m_targetProgress = progress;
    }

	public void ForceProgress( float progress )
	{
        // Sets the bar at once, which is the only way to move it down.
        m_progress.sliderValue = progress;
    }

    void Update()
    {
        if (m_alpha >= 1.0f)
        {
            float value = m_progress.sliderValue;
            // The bar rises one full length per second and may pass the target by one frame's
            // step. It never moves down here.
            if (value < m_targetProgress)
            {
                value += Time.deltaTime;
                m_progress.sliderValue = value;
            }

			// Tip time counts only while the bar is fully opaque, and a new tip shows once more
			// than 6 seconds have passed.
			m_hint_time += Time.deltaTime;
			if(m_hint_time > HINT_DELAY)
            {
				SetHint();
            	m_hint_time = 0f;
            }
        }
    }
	
	IEnumerator LoadAnimation()
	{
		int id = ++m_animId;
		while( b_animate && id == m_animId ) {
			// Cycles 1, 2, 3, 1, giving one, two or three dots every half second. After
			// EndLoading, the last text stays.
			frame++;
			if( frame > 3 )
				frame = 1;
			
			m_loading_text.text = m_text + new string('.',frame);

			yield return new WaitForSeconds(DELAY);
		}
	}
	
	private void SetHint()
	{
		// The tip count is read once and cached. With zero tips, no hint is ever shown.
		if( m_hintLength == 0 )
			m_hintLength = Text.SizeByKey("LOADING_TIP_");

		if( m_hintLength == 0 )
			return;
		
        int start = 1;
        int end = m_hintLength + 1;
        int id = Random.Range(start, end);

        // The id is padded to two digits, so 7 gives LOADING_TIP_07.
        string hint = Text.Get(string.Format("{0}{1:D2}","LOADING_TIP_",id));
        if (string.IsNullOrEmpty(hint))
            return;

        m_hint_backing.alpha = 1.0f;
        m_hint.text = hint;

		// Backing
		float height = m_hint.GetLabelHeight();
		// The backing is sized to the label plus 40 units on each axis.
		m_hint_backing.transform.localScale = new Vector3(
			m_hint.relativeSize.x * m_hint.transform.localScale.x + 40,
			m_hint.relativeSize.y * m_hint.transform.localScale.y + 40,
			m_hint_backing.transform.localScale.z
		);
    }

    public delegate void canceldownload();
    public canceldownload canceldownloaddelegate;

    public void onCancel()
    {
        if (canceldownloaddelegate != null)
        {
            canceldownloaddelegate();
        }
        Debug.LogWarning("");
    }
}
