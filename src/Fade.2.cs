/*
 * Runs a full-screen loading overlay. FadeOutCoroutine turns the cameras on, shows a random tip
 * and raises the main overlay alpha to 1. A second, delayed overlay only appears if the fade-in
 * has not begun after DELAY seconds. While the screen is fully covered, Update eases the progress
 * bar toward the value given to SetProgress. FadeInCoroutine lowers both alphas to 0, then turns
 * the cameras off and resets the bar.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class Fade : MonoBehaviour
{
  /*
   Fading Screen
   */
  private const float DELAY = 0.75f;

  [SerializeField]
  ChangeAlpha m_alphaControl;

  [SerializeField]
  ChangeAlpha m_alphaControlDelayed;

  [SerializeField]
  Camera m_camera;

  [SerializeField]
  UISlider m_progress;

  [SerializeField]
  UILabel  m_progressText;

  [SerializeField]
  UILabel m_hint;

  [SerializeField]
	UISpriteAnimation m_animation;

  UICamera m_uiCamera;

  float m_alpha;

  float m_alpha_delay;

  float m_fadeoutspeed = 3.3f;
  float m_fadeinspeed = 5.0f;

  float m_targetProgress;

  int m_hintLength;

  bool bFading;
  
  void Awake()
  {
    m_uiCamera = m_camera.GetComponentInChildren<UICamera>();
    m_uiCamera.enabled = false;
    m_camera.enabled = false;
    m_progress.sliderValue = 0.0f;
    m_alpha = 0.0f;
    m_alphaControl.m_alpha = m_alpha;
    m_alpha_delay = 0.0f;
    m_alphaControlDelayed.m_alpha = m_alpha_delay;
  }

  void Update()
  {
    // The bar only moves while the screen is fully covered. It climbs at 2.0 per second and can
    // pass m_targetProgress by up to one frame's step. The text is clamped at 100. At 60 fps one
    // frame adds about 0.033, shown as 3% more.
    if (m_alpha >= 1.0f)
    {
      float progress = m_progress.sliderValue;
      if (progress < m_targetProgress)
      {
        progress += Time.deltaTime * 2.0f;
        m_progress.sliderValue = progress;
        m_progressText.text = string.Format("{0}%", (int)Mathf.Min(100, progress * 100));
      }
    }
  }

  public IEnumerator FadeInCoroutine()
  {
    bFading = true;
    while (m_alpha > 0.0f)
    {
      m_alpha -= m_fadeinspeed * Time.deltaTime;
      m_alphaControl.m_alpha = m_alpha;
      m_alpha_delay -= m_fadeinspeed * Time.deltaTime;
      m_alphaControlDelayed.m_alpha = m_alpha_delay;
      yield return null;
    }
    m_alpha = 0.0f;
    m_alphaControl.m_alpha = m_alpha;
    m_alpha_delay = 0.0f;
    m_alphaControlDelayed.m_alpha = m_alpha_delay;

    m_camera.enabled = false;
    m_uiCamera.enabled = false;
    m_progress.sliderValue = 0.0f;
    m_progressText.text = "0%";
  }

  public IEnumerator FadeOutCoroutineDelay()
  {
    bFading = false;
    float timestamp = 0f;
    while (timestamp < DELAY)
    {
      timestamp += Time.deltaTime;
      yield return null;
    }
    
    // bFading was set false when this wait began, and FadeInCoroutine sets it true. So if a
    // fade-in started during the wait, the delayed overlay stays hidden. Otherwise it snaps in one
    // step to the main overlay's current alpha.
    if (bFading)
    {
      m_alpha_delay = 0.0f;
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
    m_camera.enabled = true;
    m_uiCamera.enabled = true;
    SetHint();
    this.StartTask(FadeOutCoroutineDelay());

    while (m_alphaControl.m_alpha < 1.0f)
    {
      m_alpha += m_fadeoutspeed * Time.deltaTime;
      m_alphaControl.m_alpha = m_alpha;
      yield return null;
    }
    m_alpha = 1.0f;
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
    if (m_hintLength == 0)
    {
      m_hintLength = Text.SizeByKey("LOADING_TIP_");
    }
    int randNum = 1; //random
    int min = 1;
    int max = m_hintLength;
    // The int overload of Random.Range excludes max, so tips 1 to m_hintLength - 1 are chosen. The
    // key takes a two-digit number: 7 gives LOADING_TIP_07.
    randNum = Random.Range(min, max);

    //  テキスト
    string hint = Text.Get(string.Format("{0}{1:D2}", "LOADING_TIP_", randNum));
    if (string.IsNullOrEmpty(hint))
    {
      return;
    }
    
    m_hint.text = hint;
  }

}
