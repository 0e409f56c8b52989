/*
 * Spins the middle and inner rings forever in opposite directions, and gives the outer ring one
 * extra turn each time ComboCounter calls UpdateCounter.
 */
using UnityEngine;
using Holoville.HOTween;

public class ComboCounterSpinner : MonoBehaviour {
	
	// Ui
	public UISprite outerRing;
    public UISprite innerRing;
    public UISprite middleRing;
	
	// Use this for initialization
	void Start () {
        // Relative rotation, looped without end: the middle ring turns -360 degrees every 1.5s and
        // the inner ring +360 every 1.4s.
        HOTween.To(middleRing.transform, 1.5f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, -360f), true).Loops(-1).Ease(EaseType.Linear));

        HOTween.To(innerRing.transform, 1.4f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, 360f), true).Loops(-1).Ease(EaseType.Linear));
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void UpdateCounter()
	{
		Sequence sequence = new Sequence(new SequenceParms());
		// Relative -380 then +20 adds up to one full turn over 0.5s, overshooting by 20 degrees
		// and settling, so the ring ends at its previous angle.
		sequence.Append(HOTween.To(outerRing.transform, 0.425f, new TweenParms().Prop("localRotation", new Vector3(0f,0f,-380f), true).Ease (EaseType.EaseInExpo)));
		sequence.Append(HOTween.To(outerRing.transform, 0.075f, new TweenParms().Prop("localRotation", new Vector3(0f,0f,20f), true).Ease (EaseType.EaseInExpo)));
		sequence.Play();	
	}
}
