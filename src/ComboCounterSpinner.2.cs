/*
 * Animates three ring sprites around a combo counter: on Start the middle and inner rings spin
 * endlessly in opposite directions, and each UpdateCounter call gives the outer ring one quick
 * extra turn.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Plugins;


public class ComboCounterSpinner : MonoBehaviour {
	
	public UISprite outerRing;
	public UISprite innerRing;
	public UISprite middleRing;

// Use this for initialization
	void Start () {
		HOTween.To(middleRing.transform, 1.5f, new TweenParms().Prop("localRotation", new Vector3(0, 0, -360.0f), true).Loops(-1).Ease(EaseType.Linear));
		HOTween.To(innerRing.transform, 1.4f, new TweenParms().Prop("localRotation", new Vector3(0, 0, +360.0f), true).Loops(-1).Ease(EaseType.Linear));
	}
	
	public void UpdateCounter() {
		Sequence sq = new Sequence(new SequenceParms());
		// Relative turns of -380 and then +20 degrees net one full turn with a small overshoot,
		// over 0.5 seconds.
		sq.Append(HOTween.To(outerRing.transform, 0.425f, new TweenParms().Prop("localRotation", new Vector3(0, 0, -380.0f), true).Ease(EaseType.EaseInExpo)));
		sq.Append(HOTween.To(outerRing.transform, 0.075f, new TweenParms().Prop("localRotation", new Vector3(0, 0, +20.0f), true).Ease(EaseType.EaseInExpo)));
		sq.Play();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
