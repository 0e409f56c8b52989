/*
 * Shows a splash logo for _splashDuration seconds, fades it out over _fadeDuration, then destroys
 * its own object. On destroy it may log a first-time analytics event, and it unloads unused
 * assets.
 */
using UnityEngine;


//
// Splash screen handler
//
public class galnovoSplashHandler : UnityEngine.MonoBehaviour
{
	public UITexture _SplashBG;
	public float _splashDuration;
	private float _splashTimer;
	
	public float _fadeDuration;
	private float _fadeTimer;	
	bool fade;
	// Use this for initialization
void Start ()
	{
		_splashTimer = _splashDuration;
		_fadeTimer = _fadeDuration;
		_SplashBG.mainTexture = Resources.Load<Texture>("Textures/Splash/galnovo_logo");
	}

    // Update is called once per frame
    void Update()
	{
		_splashTimer -= Time.deltaTime;
		if( _splashTimer <= 0.0f)
		{
			if(_fadeDuration > 0.0f)
			{	
				if(!fade)
				{
					TweenAlpha.Begin(gameObject, _fadeDuration, 0.0f);
					fade = true;
				}

				_fadeTimer -= Time.deltaTime;
					
				// The fade ends when the timer runs out or the alpha reaches zero, whichever comes
				// first; a fade duration of 0 or less skips the fade.
				if(_fadeTimer <= 0.0f || _SplashBG.alpha <= 0.0f)
				{
					Destroy(gameObject,0.1f);
				}
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}
	void OnDestroy()
	{
		// Logged only when there is no player yet or the tutorial is unfinished.
		if(GameUtility.GetGamePlayer() == null || !EvbeDor.Service.Get<TutorialService>().TutorialComplete)
			AnalyticsManager.trackFirstTimeUserQuestExperience(1, "loading_page");
		Resources.UnloadUnusedAssets();

	}
}
