/*
 * A floating damage number. On Start it shows _value, drifts up by _displacement over
 * _totalAnimTime, fades its colour during the last _fadeOutTime, and destroys its GameObject when
 * the rise ends.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class BattleDamage : MonoBehaviour {
	public float _totalAnimTime = 1.98f;
	public float _fadeOutTime = 0.2f;
	public float _displacement = 30.95f; 
	public int _value;
	
	private UILabel label;
	private bool _randomPlacement = false;
	
	private const float _randomOffset = 0.5f;
	
	#region Properties
	public bool RandomPlacement
	{
		get { return _randomPlacement; }
		set { _randomPlacement = value; }
	}
	#endregion
	

	// Use this for initialization
	void Start () {
		if ( RandomPlacement ) {
			// Optional jitter along its own axes: x within ±0.5, and y only downward, within -0.5
			// to 0.
			transform.Translate ( UnityEngine.Random.Range(-_randomOffset, _randomOffset), UnityEngine.Random.Range(-_randomOffset, 0f), 0f );
		}
		
		label = GetComponent<UILabel>();
		
		if (label) {
			// With the default values the fade tween is delayed to start at 1.98 - 0.2 = 1.78 s,
			// so it ends together with the rise at 1.98 s.
			label.text = _value.ToString();

			//Hide
			HOTween.To(label, _fadeOutTime, 	new TweenParms().Prop ( "color", new Color(1f, 1f, 1f, 0f) ).Ease ( EaseType.EaseInCubic ).Delay ( _totalAnimTime - _fadeOutTime ) );
		
			//Display
			HOTween.To(transform, _totalAnimTime,	new TweenParms().Prop ( "localPosition", new Vector3(transform.localPosition.x, transform.localPosition.y + _displacement, transform.localPosition.z) ).Ease ( EaseType.Linear ).OnComplete(OnCompleteTween) );
		}
	}
	
	/// <summary>
	/// Before Start the label has not been fetched yet, so the value is only stored and Start
	/// writes it. After Start the label text updates directly.
	/// </summary>
	public void SetValue(int val) {
		_value = val;
		
		if (label) {
			label.text = _value.ToString();
		}
	}
	
	
	// Update is called once per frame
	void Update () {
		
	}
	
	private void OnCompleteTween()
    {
		Destroy(this.gameObject);
    }
}
