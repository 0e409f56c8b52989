/*
 * Extension methods that forward slide requests to every GUIMenuSlide under a GameObject, and read
 * slide state from the first one found. DoSlideIn also activates the object, while DoSlideOut
 * leaves it active.
 */
using UnityEngine;

/// <summary>
/// GameObjectの拡張
/// </summary>
public static class GUIMenuSlideExtension
{
  public static void DoSlideIn(this GameObject go, float delay = 0.0f)
  {
    GUIMenuSlide[] slides = go.GetComponentsInChildren<GUIMenuSlide>();
    // GetComponentsInChildren skips inactive objects by default. So on an inactive object this
    // branch usually runs and only activates it, and GUIMenuSlide.Start then applies its own start
    // slide.
    if (slides == null || slides.Length <= 0) 
    {
      if(!go.activeSelf) 
      {
        go.SetActive(true);
      }
      return;
    }

    for (int i = 0; i < slides.Length; ++i)
    {
      slides[i].DoSlideIn(delay);
    }
    
    if(!go.activeSelf) 
    {
      go.SetActive(true);
    }
  }
  
  public static void DoSlideOut(this GameObject go, float delay = 0.0f)
  {
    GUIMenuSlide[] slides = go.GetComponentsInChildren<GUIMenuSlide>();
    if (slides == null || slides.Length <= 0) 
    {
      return;
    }
    
    for (int i = 0; i < slides.Length; ++i)
    {
      slides[i].DoSlideOut(delay);
    }
  }

  public static bool IsSlideIn(this GameObject go)
  {
    GUIMenuSlide slide = go.GetComponentInChildren<GUIMenuSlide>();
    if (slide == null)
    {
      return false; 
    }
                 
    return (slide.m_slideState ==  GUIMenuSlide.SlideType.SLIDE_IN);
  }

  public static bool IsSlideOut(this GameObject go)
  {
      GUIMenuSlide slide = go.GetComponentInChildren<GUIMenuSlide>();
      if (slide == null)
      {
          return false; 
      }
                 
      return (slide.m_slideState ==  GUIMenuSlide.SlideType.SLIDE_OUT);
  }

  public static bool IsSliding(this GameObject go)
  {
    GUIMenuSlide slide = go.GetComponentInChildren<GUIMenuSlide>();
    if (slide == null)
    {
      return false; 
    }
    
    return slide.IsSliding();
  }
}
