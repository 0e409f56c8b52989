/*
 * Gives every child particle system the start size of the first one. That size is scaled by
 * m_Iphone5Ratio when EvbeDorUtilities reports a higher screen, or by m_IpadRatio when it
 * reports a wider one. The wider check runs last, so it wins if both hold. With no particle
 * systems it returns at once.
 */
using System.Linq;
using EvbeDor;
using UnityEngine;

public class FxAspectRatio : MonoBehaviour
{

	[SerializeField] float m_Iphone5Ratio;
    [SerializeField] float m_IpadRatio;
    void Awake()
    {
        var particles = transform.GetComponentsInChildren < ParticleSystem>().ToList();

        if (particles.Count < 1)
            return ;

        var nonscaledsize = particles[0].startSize;

        if (EvbeDorUtilities.IsHigherScreen())
            nonscaledsize = particles[0].startSize * m_Iphone5Ratio;
        if (EvbeDorUtilities.IsWiderScreen())
            nonscaledsize = particles[0].startSize * m_IpadRatio;

        for (int i = 0; i < particles.Count; ++i)
        { 
            particles[i].startSize = nonscaledsize;
        }
    }
}
