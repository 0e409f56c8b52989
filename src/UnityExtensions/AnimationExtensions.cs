/*
 * Extension methods on Unity's Animation that set playback time, speed or wrap mode on its states,
 * then play a named clip or the default one. Each does nothing when the Animation is null. The two
 * ToEnd methods run their work as an EvbeDor.Task and return its UntilDone coroutine, so a caller
 * can yield on it until the animation stops playing.
 */
using UnityEngine;
using System.Collections;

namespace UnityExtensions
{
    public static class AnimationExtensions
    {
        public static void Reverse(this Animation animation, string name = "")
        {
            if (animation != null)
            {
                // Every state is set to its end with speed -1, so the clip plays backwards from
                // its last frame.
                foreach (AnimationState state in animation)
                {
                    state.time = state.length;
                    state.speed = -1.0f;
                }
                // An empty name plays the default clip instead.
                if (name != string.Empty)
                {
                    animation.Play(name);
                }
                else
                {
                    animation.Play();
                }
            }
        }

        public static void PlayWithSpeedup(this Animation animation, float speedMul, string name = "")
        {
            if (animation != null)
            {
                foreach (AnimationState state in animation)
                {
                    // Speed is applied to every state even while playing, so a running animation
                    // speeds up without restarting.
                    state.speed = 1.0f * speedMul;
                }

                if (animation.isPlaying)
                    return;

                if (name != string.Empty)
                {
                    animation.Play(name);
                }
                else
                {
                    animation.Play();
                }
            }
        }
        
        public static void Reset(this Animation animation)
        {
            if (animation != null)
            {
                foreach (AnimationState state in animation)
                {
                    // Rewinds and restores normal speed without stopping or playing.
                    state.time = 0;
                    state.speed = 1.0f;
                }
            }
        }

        public static void JumpToEnd(this Animation animation)
        {
            if (animation != null)
            {
                foreach (AnimationState state in animation)
                {
                    // Only the time moves to the end; speed and playing state are unchanged.
                    state.time = state.length;
                }
            }
        }

        public static void TryPlayClip(this Animation animation, string clipName)
        {
            if (animation != null)
            {
                if (clipName != string.Empty)
                {
                    AnimationState state = animation[clipName];
                    // An unknown clip name is skipped silently.
                    if (state != null)
                    {
                        animation.Play(clipName);
                    }
                }
                else
                {
                    animation.Play();
                }
            }
        }

        public static void Loop(this Animation animation, string clipName = "")
        {
            if (animation != null)
            {
                if (clipName != string.Empty)
                {
                    AnimationState state = animation[clipName];
                    if (state != null)
                    {
                        // Looping is set on that clip's state only; with no name it is set on the
                        // default clip itself.
                        state.wrapMode = WrapMode.Loop;
                        animation.Play(clipName);
                    }
                }
                else
                {
                    animation.clip.wrapMode = WrapMode.Loop;
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// monoClass is passed to EvbeDor.Task.Create along with the coroutine; yielding on the
        /// returned value waits until PlayTillEnd finishes.
        /// </summary>
        public static Coroutine PlayAnimationToEnd(this Animation animation, string clipName = "", bool startNow = false, MonoBehaviour monoClass = null)
        {
            return EvbeDor.Task.Create(monoClass, PlayTillEnd(animation, clipName, startNow), true).UntilDone;
        }

        private static IEnumerator PlayTillEnd(Animation animation, string clipName = "", bool starNow = false)
        {
            // activeSelf checks only this object's own flag, not whether its parents are active.
            if (animation == null || !animation.gameObject.activeSelf)
            {
                yield break;
            }
            // Without startNow nothing is played; the coroutine only waits for whatever is already
            // playing.
            if (starNow)
            {
                if (clipName != string.Empty)
                {
                    AnimationState animState = animation[clipName];
                    if (animState != null)
                    {
                        animation.Play(clipName);
                    }
                    else
                    {
                        // A missing clip ends the coroutine at once rather than waiting.
                        yield break;
                    }
                }
                else
                {
                    animation.Play();
                }
            }

            // The null check also ends the wait if the Animation is destroyed, since destroyed
            // Unity objects compare equal to null.
            while (animation != null && animation.isPlaying)
            {
                yield return null;
            }
        }

        public static Coroutine PlaySpeedUpAnimationToEnd(this Animation animation, string clipName = "", bool startNow = false, float speedUp =1.0f, MonoBehaviour monoClass = null)
        {
            return EvbeDor.Task.Create(monoClass, PlaySpeedupTillEnd(animation, clipName, startNow, speedUp), true).UntilDone;
        }

        private static IEnumerator PlaySpeedupTillEnd(Animation animation, string clipName = "", bool starNow = false,  float speedUp = 1.0f)
        {
            if (animation == null || !animation.gameObject.activeSelf)
            {
                yield break;
            }
            if (starNow)
            {
                if (clipName != string.Empty)
                {
                    AnimationState animState = animation[clipName];
                    if (animState != null)
                    {
                        // With a name, only that clip's speed changes; with no name, every state
                        // gets the speed before the default clip plays.
                        animState.speed = 1.0f * speedUp;
                        animation.Play(clipName);
                    }
                    else
                    {
                        yield break;
                    }
                }
                else
                {
                    foreach (AnimationState animState in animation)
                    {
                        animState.speed = 1.0f * speedUp;
                    }
                    animation.Play();
                }
            }

            while (animation != null && animation.isPlaying)
            {
                yield return null;
            }
        }
    }
}
