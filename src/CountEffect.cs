/*
 * Animates a child number label toward a target value. Setting Value starts a 0.5s count tween on
 * the label's IntValue and a scale pop; SetValueWithJump also bounces the label 40 units up. Each
 * call first kills the previous tween of the same kind, so a new value counts on from whatever the
 * label shows at that moment.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class CountEffect : MonoBehaviour {

    public float _countRate = 1.0F;
	public string _prefix = string.Empty;
	public string _suffix = string.Empty;
	public bool _scaleUpDown = true;

	/// <summary>
	/// Looked up later, when Value is set, if it was set before Start ran.
	/// </summary>
	private UILabelAsNumber _label;
	private int _targetValue;

	// Tweening
	private Sequence sequence;
	private Sequence jumpSequence;
	private Tweener countTweener;
	private Vector3 originalLocalScale;
	private Vector3 originalLocalPosition;

	public int Value { set { _targetValue = value; AddScaleUpTweening(); } get { return _targetValue; } }
	public int SetValueWithJump { set { _targetValue = value; AddScaleUpTweening(); AddJumpUpTweening();} }

	void Start()
	{
		// Keeps the last UILabelAsNumber found among the children, inactive ones included.
		foreach (UILabelAsNumber numberLabel in GetComponentsInChildren<UILabelAsNumber>(true))
		{
			_label = numberLabel;
		}

		if(null != _label)
		{
            // The base scale is fixed at 45 rather than read from the label, so the pop goes to 90
            // and back.
            originalLocalScale = new Vector3(45f, 45f, 45f);
			originalLocalPosition = _label.transform.localPosition;
		}
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// Clears only the target; the label keeps its text until Value is set again.
		_targetValue = 0;
        originalLocalScale = new Vector3(45f, 45f, 45f);
	}
	
	/// <summary>
	/// Adds the scale up tweening.
	/// </summary>
	private void AddScaleUpTweening()
	{
		if(_label == null)
		{
			UILabelAsNumber[] numberLabels = GetComponentsInChildren<UILabelAsNumber>(true);
			if(numberLabels == null)
			{
				return;
			}

			foreach(UILabelAsNumber numberLabel in numberLabels)
			{
				_label = numberLabel;
			}

			if(_label == null)
			{
				return;
			}

			originalLocalScale = new Vector3(45f, 45f, 45f);
			originalLocalPosition = _label.transform.localPosition;
		}

		if(countTweener != null)
		{
			countTweener.Kill();
		}

		TweenParms countParms = new TweenParms();
		if(countParms != null)
		{     
			// Counts the label's IntValue from its current value to the target over 0.5s.
			countParms.Prop("IntValue", new PlugInt(_targetValue));
			countTweener = HOTween.To(_label, 0.5f, countParms);
		}

		if(sequence != null)
		{
			sequence.Kill();
		}

		sequence = new Sequence(new SequenceParms());
		if(sequence != null)
        {
			TweenParms upParms = new TweenParms();
			if(upParms != null)
			{
				upParms.Prop("localScale", originalLocalScale * 2f);
				sequence.Append(HOTween.To(_label.transform, 0.25f, upParms));
			}

			TweenParms downParms = new TweenParms();
			if(downParms != null)
			{
				downParms.Prop("localScale", originalLocalScale);
				sequence.Append(HOTween.To(_label.transform, 0.25f, downParms));
			}
		}
		
		// Snaps to the base scale before playing, so a pop cut off midway does not restart from an
		// enlarged size.
		_label.transform.localScale = originalLocalScale;       
        sequence.Play();
	}

	private void AddJumpUpTweening()
	{
		if(_label == null)
		{
			UILabelAsNumber[] numberLabels = GetComponentsInChildren<UILabelAsNumber>(true);
			if(numberLabels == null)
			{
				return;
			}
			
			foreach(UILabelAsNumber numberLabel in numberLabels)
			{
				_label = numberLabel;
			}
			
			if(_label == null)
			{
				return;
			}
			
			originalLocalPosition = _label.transform.localPosition;
		}

		if(jumpSequence != null)
		{
			jumpSequence.Kill();
		}

		jumpSequence = new Sequence(new SequenceParms());
		if(jumpSequence != null)
		{
			TweenParms upParms = new TweenParms();
			if(upParms != null)
			{
				upParms.Prop("localPosition", originalLocalPosition + new Vector3(0, 40, 0));
				jumpSequence.Append(HOTween.To(_label.transform, 0.25f, upParms));
			}

			TweenParms downParms = new TweenParms();
			if(downParms != null)
			{
				downParms.Prop("localPosition", originalLocalPosition);
				jumpSequence.Append(HOTween.To(_label.transform, 0.25f, downParms));
			}
		}

		// Snapping back to the stored position keeps interrupted jumps from moving the label's
		// resting place upward.
		_label.transform.localPosition = originalLocalPosition;
		jumpSequence.Play();
	}
}
