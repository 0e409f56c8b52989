/*
 * Shows a logo loaded from Resources and counts down the splash time each frame. When the time
 * runs out it starts an alpha fade on the logo and its background and destroys itself once the
 * fade time runs out or the logo is fully transparent. With no fade time it destroys itself at
 * once. On destruction it may log a first-time-user analytics step, then unloads unused assets.
 */
using UnityEngine;
using EvbeDor;

public class galnovoSplashHandler : MonoBehaviour {

    public UITexture _Splash;
    public UITexture _SplashBG;

    public float _splashDuration;
    private float _splashTimer;

    public float _fadeDuration;
    float _fadeTimer;
    bool fade = false;

	// Use this for initialization
	void Start () {
        _splashTimer = _splashDuration;
        _fadeTimer = _fadeDuration;

        _Splash.mainTexture = Resources.Load<Texture>("Textures/Splash/galnovo_logo");
    }
	
	// Update is called once per frame
	void Update () 
    {
        _splashTimer -= UnityEngine.Time.deltaTime;

        // Example: with a splash duration of 2 and a fade duration of 0.5, the fade starts after
        // about 2 s and destruction is queued at about 2.5 s, with a 0.1 s delay.
        if (_splashTimer <= 0)
        {
            if (_fadeDuration > 0)
            {
                // The flag makes the tweens start only once, although this branch runs every frame
                // after the splash ends.
                if (!fade)
                {
                    TweenAlpha.Begin(_Splash.gameObject, _fadeDuration, 0);
                    TweenAlpha.Begin(_SplashBG.gameObject, _fadeDuration, 0);
                    fade = true;
                }

                _fadeTimer -= Time.deltaTime;

                if (_fadeTimer <= 0 || _Splash.alpha <= 0)
                {
                    Destroy(gameObject, 0.1f);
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
		TutorialService tutorialService = Service.Get<TutorialService>();
		// The step is logged when there is no player yet, or when the tutorial service exists and
		// the tutorial is not complete.
		if (GameUtility.GetGamePlayer() == null || (tutorialService != null && !tutorialService.TutorialComplete))
		{
         	AnalyticsManager.trackFirstTimeUserQuestExperience(1, "loading_page");
		}
		
		Resources.UnloadUnusedAssets();
    }
}
