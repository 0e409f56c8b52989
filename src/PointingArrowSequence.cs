/*
 * Drives a looping HOTween sequence on the object's localPosition. The first tween goes toward the
 * start position, with its duration and its delay both set to delay. The second goes to
 * displacement over elapseTime, and the sequence restarts forever. Update rebuilds the sequence
 * whenever easing, displacement or elapseTime changes, so edits show while running.
 */
using UnityEngine;
using Debug = D;
using Holoville.HOTween;
using Holoville.HOTween.Core;
public class PointingArrowSequence : MonoBehaviour
{
    /// <summary>
    /// Used as the target localPosition of the second tween, not added to the start position.
    /// </summary>
    public Vector3 displacement = new Vector3(0,100,0);
    public float elapseTime = 0.25f;
    // ok to change this.
    public EaseType easing = EaseType.Linear;
    public float delay = 0;

    private Vector3 startPosition;
    /// <summary>
    /// Copies of the last applied settings, compared every frame in Update to detect changes.
    /// </summary>
    private EaseType oldEasing;
    private float oldElapseTime;

    private Vector3 oldDisplacement;

    private Tweener tweener = null;
    private Sequence sequence = null;

    // Use this for initialization
    void Start()
    {
        startPosition = transform.localPosition;
        ApplyTween();
    }

    void ApplyTween()
    {
        transform.localPosition = startPosition;  
        
        if (sequence != null)
        {
            // The old looping sequence is killed before a new one is built; otherwise both would
            // drive localPosition at once.
            sequence.Kill();
        }
        // A loop count of -1 repeats without end; Restart jumps back to the first tween each time.
        sequence = new Sequence(new SequenceParms().Loops(-1, LoopType.Restart));
        sequence.Append(
            HOTween.To(transform,
                       delay,
                       new TweenParms()
                       .Prop("localPosition", startPosition)
                       .Ease(easing)
                       .Delay(delay)));
        sequence.Append(
            HOTween.To(transform,
                       elapseTime,
                       new TweenParms()
                       .Prop("localPosition", displacement)
                       .Ease(easing)));

        sequence.Play();
        oldEasing = easing;
        oldElapseTime = elapseTime;
        oldDisplacement = displacement;
    }
    
    // Update is called once per frame
    void Update()
    {
        if (oldEasing != easing || oldDisplacement != displacement || oldElapseTime != elapseTime)
        {
            ApplyTween();
        }
    }
}
