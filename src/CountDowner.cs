/*
 * Runs a seconds countdown, shown as a shrinking fill gauge and a whole-second label that pops
 * each time the second changes, while the outer ring spins constantly. StartCountDown shows the
 * whole hierarchy and fixes the end time. Update polls Time.time each frame and calls EndCountDown
 * at zero, which hides every child but keeps this object active.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class CountDowner : MonoBehaviour {
		
	private bool countingDown;
	public UIFilledSprite filledSprite;
	public UILabel countLabel;
	public UISprite outerRing;
	/// <summary>
	/// Length of the countdown in seconds; also the divisor for the fill amount.
	/// </summary>
	public float startTime = 5f;
	
	private float countDownStartTime;
	private float endTime;
	private int secondsLeft;
	/// <summary>
	/// Last second shown; the label animates only when secondsLeft differs from it.
	/// </summary>
	private int oldSecondsLeft;
	
	// Tweening
	private Sequence sequence;
	
	// Use this for initialization
	void Start () {
		HOTween.To (outerRing.transform, 1.4f, new TweenParms().Prop("localRotation", new Vector3(0f,0f,360f), true).Loops(-1).Ease (EaseType.Linear));	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!countingDown)
			return;
		
		// Rounds up, so with startTime 5 a remaining 4.2s shows 5 and 0.3s shows 1; the count ends
		// once the remaining time reaches 0 or less.
		secondsLeft = Mathf.CeilToInt(endTime - Time.time);
		if(secondsLeft <= 0)
		{
			EndCountDown();
			return;
		}

        // 残り時間の率
        float a = (endTime - Time.time) / startTime;
		// Worked example: 2.5s left of 5 gives a fill of 0.5.
		filledSprite.fillAmount = a;
		
		if(countingDown && oldSecondsLeft != secondsLeft)
		{
			// Animate tween here: 
			
			oldSecondsLeft = secondsLeft;
			countLabel.text = secondsLeft.ToString();
			float amount = 0.45f;
			
			float countLabelHalfWidth = countLabel.relativeSize.x * countLabel.transform.localScale.x * 0.5f;
			
		{
				Vector3 originalScale = countLabel.transform.localScale;
				
				// count label fade into
				Color targetColor = new Color(countLabel.color.r, countLabel.color.g ,countLabel.color.b, 1f);
				// The same 0.55s pop as the combo counter: doubled in size, shrunk back, a 1.125x
				// overshoot, then settled.
				countLabel.transform.localScale *= 2f;
				countLabel.color = new Color(countLabel.color.r, countLabel.color.g ,countLabel.color.b, 0f);
				HOTween.To(countLabel, amount,new TweenParms().
				                            Prop("color",new PlugColor(targetColor)). 
				                            Ease(EaseType.EaseOutSine));
				
				// create a sequence
				sequence = new Sequence(new SequenceParms());
				sequence.Append(HOTween.To(countLabel.transform, amount, new TweenParms().
				                           Prop("localScale", originalScale).
				                           Ease(EaseType.EaseInExpo)));
				sequence.Append(HOTween.To(countLabel.transform, 0.05f, new TweenParms().
				                           Prop("localScale", originalScale * 1.125f).
				                           Ease(EaseType.EaseInExpo)));
				sequence.Append(HOTween.To(countLabel.transform, 0.05f, new TweenParms().
				                           Prop("localScale", originalScale).
				                           Ease(EaseType.EaseOutExpo)));
				sequence.Play();
			}
		}
	}
	
	private void EndCountDown()
	{
		countingDown = false;
		
		// The true flag includes inactive children; the object holding this CountDowner is
		// skipped, so this component stays active.
		foreach(Transform child in GetComponentsInChildren<Transform>(true))
		{
			if(child.gameObject.GetComponent<CountDowner>())
				continue;
			
			child.gameObject.SetActive(false);
		}
	}
	
	public void StartCountDown()
	{
		countingDown = true;
		countDownStartTime = Time.time;
		endTime = countDownStartTime + startTime;
		secondsLeft = Mathf.CeilToInt(startTime);
		
		foreach(Transform child in GetComponentsInChildren<Transform>(true))
		{
			// Includes this object and inactive descendants, which undoes EndCountDown.
			child.gameObject.SetActive(true);
		}
	}
}
