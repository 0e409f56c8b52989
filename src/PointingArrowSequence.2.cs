/*
 * Plays an endlessly restarting HOTween sequence on this object's local position from where it
 * stood at Start, and rebuilds it whenever easing, displacement or elapseTime changes at runtime.
 */
using UnityEngine;
using Holoville.HOTween;

public class PointingArrowSequence : MonoBehaviour
{
	public Vector3		displacement				= new Vector3(0, 100, 0);
	public float		elapseTime					= 0.25f;
	private Vector3		startPosition				= Vector3.zero;

	public EaseType		easing						= EaseType.Linear;
	public float		delay						= 0.0f;
	private EaseType	oldEasing					= EaseType.Linear;
	private float		oldElapseTime				= 0.0f;
	private Vector3		oldDisplacement				= Vector3.zero;

	private Tweener		tweener						= null;
	private Sequence	sequence					= null;

	// Use this for initialization
	void Start () 
	{
		startPosition = transform.localPosition;

		ApplyTween();
	}

	void ApplyTween()
	{
		// Snapping back before the old sequence is killed makes each rebuilt sequence start from
		// the original position.
		transform.localPosition = startPosition;

		if (sequence != null)
			sequence.Kill();

		SequenceParms seqParm = new SequenceParms();
		seqParm.Loops(-1, LoopType.Restart);
		sequence = new Sequence(seqParm);

		// The first tween lasts delay seconds after a delay of the same length and targets the
		// start position, so each loop holds there before moving.
		sequence.Append(HOTween.To(transform, delay,
									new TweenParms()
										.Prop("localPosition", startPosition)
										.Ease(easing)
										.Delay( delay )
										));
		
		//----------delay sec fly----------//
		sequence.Append(HOTween.To( transform, elapseTime,
									new TweenParms()
										.Prop("localPosition", displacement)
										.Ease(easing) ));
		
		sequence.Play();

		oldEasing = easing;
		oldElapseTime = elapseTime;
		oldDisplacement = displacement;
	}

	// Update is called once per frame
	void Update () 
	{
		// delay is not tracked, so changing it alone does not rebuild the sequence.
		if (oldEasing != easing ||
			oldDisplacement != displacement ||
			oldElapseTime != elapseTime)
		{
			ApplyTween();
		}
	}
}
