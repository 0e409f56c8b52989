/*
 * Marker for an effect spawned by AnimatorTriggeredParticles that must outlive the animator state
 * that spawned it; the component itself does nothing.
 */
using UnityEngine;

public class DontDestroyOnAnimChangeState : MonoBehaviour
{
}
