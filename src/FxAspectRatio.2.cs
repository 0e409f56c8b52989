/*
 * On wake, sets every child particle system's start size to the first one's size. That size is
 * scaled by m_Iphone5Ratio when IsHigherScreen is true, or by m_IpadRatio when IsWiderScreen is
 * true. The second check runs last, so it wins if both are true.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// エフェクトのAspectRatioを変更するため
/// </summary>
public class FxAspectRatio : MonoBehaviour 
{
  [SerializeField]
  private float m_Iphone5Ratio;
  [SerializeField]
  private float m_IpadRatio;
   
  private void Awake()
  {
    List<ParticleSystem> particles = transform.GetComponentsInChildren<ParticleSystem>().ToList();
    if(particles.Count < 1)
    {
      return;
    }
    float startSize = particles[0].startSize;
    //Iphone5を対応
    if(EvbeDor.EvbeDorUtilities.IsHigherScreen())
    {
      startSize = particles[0].startSize * m_Iphone5Ratio;
    }
    
    //Ipadを対応
    if(EvbeDor.EvbeDorUtilities.IsWiderScreen())
    {
      startSize = particles[0].startSize *m_IpadRatio;
    }
    
    for(int i = 0; i < particles.Count; i++)
    {
      particles[i].startSize = startSize;
    }
  }
}
