/*
 * Shakes the object's local position with HOTween sequences: a damped vertical bounce on demand,
 * or a diagonal shake requested through the flag that Update polls. Both routines share one
 * sequence field and refuse to start while it is still running, so a shake never records an
 * already displaced position as its rest point.
 */
using UnityEngine;
using Holoville.HOTween;

public class ShakeObject : MonoBehaviour {

	public bool _enableShake = false;
	public float kShakeTime = 0.025f;
	public float kShakeOffset = 0.5f;
	Sequence shakeSequence;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Polled every frame; DoShake clears the flag itself, so one request yields at most one
		// shake.
		if(_enableShake)
			DoShake();
	}
	
	public void DoVertical()
	{
		// Ignored while any shake is running, so a call made during one is dropped rather than
		// queued.
		if(shakeSequence != null && !shakeSequence.isComplete)
		{
			return;
		}
		shakeSequence = new Sequence();
			
		// Every step is relative to the position at the start, and the last step returns to it.
		Vector3 originalPosition = transform.localPosition;
		// The offsets alternate and shrink through -1, +0.75, -0.5 and +0.25 times kShakeOffset;
		// five steps of 0.025 s take 0.125 s.
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(0f, -kShakeOffset, 0f)).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(0f, kShakeOffset * 0.75f, 0f)).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(0f, -kShakeOffset * 0.5f, 0f)).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(0f, kShakeOffset * 0.25f, 0f)).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition).Ease(EaseType.Linear)));
		
		
		shakeSequence.Play();
	}
	
	private void DoShake()
	{
		// Cleared before the busy check, so a request made during a running shake is discarded.
		_enableShake = false;
		if(shakeSequence != null && !shakeSequence.isComplete)
		{
			return;
		}
		// Eight steps of kShakeTime played twice take 8 × 0.025 × 2 = 0.4 s by default.
		shakeSequence = new Sequence(new SequenceParms().Loops(2));
			
		Vector3 originalPosition = transform.localPosition;
		// Four diagonal kicks, each followed by a return to the rest position.
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(-kShakeOffset, -kShakeOffset, 0f)).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(kShakeOffset, kShakeOffset, 0f)).Ease(EaseType.Linear)));

		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(-kShakeOffset,kShakeOffset, 0f)).Ease(EaseType.Linear)));

		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition).Ease(EaseType.Linear)));
		
		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition + new Vector3(kShakeOffset, -kShakeOffset, 0f)).Ease(EaseType.Linear)));

		shakeSequence.Append(HOTween.To(transform, kShakeTime,
			new TweenParms().Prop("localPosition", 
				originalPosition).Ease(EaseType.Linear)));
		
		shakeSequence.Play();
	}
}
