/*
 * Animates a child UILabelAsNumber whenever a new target number is assigned. The label's IntValue
 * is tweened toward the target over half a second while its scale pulses to double and back.
 * SetValueWithJump also makes the label hop upward and back. The label's original scale and
 * position are captured once and serve as the rest pose for every tween.
 */
using Holoville.HOTween;

public class CountEffect : UnityEngine.MonoBehaviour {

	private UILabelAsNumber _label;
	public float _countRate = 1;
	public string _prefix = string.Empty, _suffix = string.Empty;
	public bool _scaleUpDown = true;

	private int _targetValue;
	/// <summary>
	/// Assigning a value replays the count and scale pulse even when the value is unchanged.
	/// </summary>
	public int Value {
		get {
			return _targetValue;
		}
		set {
			_targetValue = value;
			AddScaleUpTweening ();
		}
	}

	/// <summary>
	/// Write-only property that does the same as setting Value, and also hops the label 40 units
	/// upward and back.
	/// </summary>
	public int SetValueWithJump {
		set {
			_targetValue = value;
			AddScaleUpTweening ();

			AddJumpUpTweening();
		}
	}

	private Sequence sequence;
	private Sequence jumpSequence;
	private Tweener countTweener;
	private UnityEngine.Vector3 originalLocalScale;
	private UnityEngine.Vector3 originalLocalPosition;

	private void Start() {
		_label = GetComponentInChildren<UILabelAsNumber> ();
		
		originalLocalScale = _label.transform.localScale;
		originalLocalPosition = _label.transform.localPosition;
	}

	/// <summary>
	/// Clears only the stored target; no tween runs, so the label keeps showing its last number.
	/// </summary>
	public void Reset(){
		_targetValue = 0;
	}
	
	private void AddScaleUpTweening() {
		// This lazy lookup covers an assignment made before Start runs, so the rest pose is
		// captured here instead.
		if (_label == null) {
			_label = GetComponentInChildren<UILabelAsNumber> ();
			originalLocalScale = _label.transform.localScale;
			originalLocalPosition = _label.transform.localPosition;
		}
		if (_label == null) {
			return;
		}
		
		// The previous tweens are killed first so overlapping count and scale animations don't
		// fight over the same properties.
		if (countTweener != null) {
			countTweener.Kill ();
		}
		countTweener = HOTween.To (_label, 0.5F, new TweenParms ().Prop ("IntValue", new PlugInt (_targetValue)));
		
		if (sequence != null) {
			sequence.Kill ();
		}
		sequence = new Sequence (new SequenceParms ());
		sequence.Append (HOTween.To (_label.transform, 0.25F, new TweenParms ().Prop ("localScale", originalLocalScale * 2)));
		sequence.Append (HOTween.To (_label.transform, 0.25F, new TweenParms ().Prop ("localScale", originalLocalScale)));
		
		sequence.Play ();
		
		_label.transform.localPosition = originalLocalPosition;
	}

	private void AddJumpUpTweening() {
		if (_label == null) {
			_label = GetComponentInChildren<UILabelAsNumber> ();
			originalLocalScale = _label.transform.localScale;
			originalLocalPosition = _label.transform.localPosition;
		}
		
		if (_label == null) {
			return;
		}
		
		if (jumpSequence != null) {
			jumpSequence.Kill ();
		}
		jumpSequence = new Sequence (new SequenceParms ());
		
		jumpSequence.Append (HOTween.To (_label.transform, 0.25F, new TweenParms ().Prop ("localPosition", (originalLocalPosition + new UnityEngine.Vector3(0, 40, 0)))));
		jumpSequence.Append (HOTween.To (_label.transform, 0.25F, new TweenParms ().Prop ("localPosition", originalLocalPosition)));
		
		jumpSequence.Play ();
		
		_label.transform.localScale = originalLocalScale;
	}
}
