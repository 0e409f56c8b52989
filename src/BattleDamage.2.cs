/*
 * Shows a number on a label that floats upward and fades out, then destroys its own object when
 * the movement tween ends. Start sets the text and starts both tweens, so the fields must be set
 * before the first frame; SetValue afterwards only changes the text.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class BattleDamage : MonoBehaviour 
{
	public float _totalAnimTime;
	public float _fadeOutTime;
	public float _displacement;
	public int _value;

	private UILabel label;
	private bool _randomPlacement;
	private const float _randomOffset = 0.5f;

	public bool RandomPlacement{
		get{ 
			return _randomPlacement;
		} 
		
		set{
			_randomPlacement = value; 
		}
	}

	// Use this for initialization
	void Start () 
	{
		if(RandomPlacement){
			this.transform.Translate(new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0), 0));	
		}
		label = this.GetComponent<UILabel>();
		if(label){
			label.text = _value.ToString();
			
			// The delay makes the fade fill the last _fadeOutTime of the move; with 1.0 total and
			// 0.3 fade, fading starts at 0.7s.
			HOTween.To( label, _fadeOutTime, 
			           new TweenParms()
			           .Prop("color", new Color(1, 1, 1, 0))
			           .Ease( EaseType.EaseInCubic )
			           .Delay(_totalAnimTime - _fadeOutTime)
			           );			
			HOTween.To( transform, _totalAnimTime, 
			           new TweenParms()
			           .Prop("localPosition", new Vector3(transform.localPosition.x, transform.localPosition.y+_displacement, transform.localPosition.z))
			           .Ease( EaseType.Linear )
			           .OnComplete( OnCompleteTween )
			           );
		}
	}

	public void SetValue(int val)
	{
		_value = val;
		if(label){
			label.text = _value.ToString();
		}
	}

	void Update(){
		
	}

	// Invoked when the animation complete
	void OnCompleteTween()
	{
		// Destroy the object
		Destroy( gameObject );
	}
}
