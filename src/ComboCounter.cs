/*
 * Shows a chain combo as a popping count plus a bonus percentage label, playing one combo sound
 * per step and turning the spinner. IncrementCounter only raises totalCombo, and the display then
 * catches up one step at a time. TryStartTweening refuses to start while the count-pop sequence is
 * running, and that sequence's completion callback calls it again. ResetCounter should run at the
 * start of a chain: it hides the object and sets the shown combo to 1, so the first increment
 * shows nothing and the second shows 2.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class ComboCounter : MonoBehaviour {
	
	// Ui
	public UILabel countLabel;
	public UILabel bonusLabel;
	/// <summary>
	/// Percentage added for each combo step beyond the first; see the formula in TryStartTweening.
	/// </summary>
	public int _perComboBonus;
	
	public GameObject countPrefab;
	public GameObject pathObject;
	
	private GameObject countObject;
	
	/// <summary>
	/// currentCombo is the number on screen and totalCombo is the number earned; each tween step
	/// moves currentCombo one closer to totalCombo.
	/// </summary>
	private int currentCombo;
	private int totalCombo;
	
	// Tweening
	private Sequence sequence;
	/// <summary>
	/// Kept so the previous bonus-label rise can be killed before a new one starts on the same
	/// transform.
	/// </summary>
	private Sequence percentUpSequence;
	public ComboCounterSpinner spinner;
	public bool debugStartTweening;
	public int tweenDebug;
	/// <summary>
	/// Base percentage, so combo 2 shows bonusStart plus one _perComboBonus.
	/// </summary>
	private int bonusStart = 100;

    // SFX
    private string[] sfxComboCount = {
                                     /* combo1:*/ "SFX_COMBO_1",
                                     /* combo2:*/ "SFX_COMBO_2", 
                                     /* combo3:*/ "SFX_COMBO_3",
                                     /* combo4:*/ "SFX_COMBO_4",
                                     /* combo5:*/ "SFX_COMBO_5",
                                     /* combo6:*/ "SFX_COMBO_6",
                                     /* combo7:*/ "SFX_COMBO_7",
                                     /* combo8:*/ "SFX_COMBO_8",
                                     /* combo9:*/ "SFX_COMBO_9",
                                     /* combo10:*/ "SFX_COMBO_10"
                                      };

	// Use this for initialization
	void Start () {
		// Shrinks the bonus label for Chinese text, to 0.85 for traditional and 0.7 for
		// simplified, applied once to its current scale.
		if(Text.GetCurrentLanguage() == TextLanguage.TRADITIONALCHINESE)
			bonusLabel.transform.localScale = new Vector3(bonusLabel.transform.localScale.x * 0.85f, bonusLabel.transform.localScale.y * 0.85f, 1f);
		
		if(Text.GetCurrentLanguage() == TextLanguage.SIMPLIFIEDCHINESE)
			bonusLabel.transform.localScale = new Vector3(bonusLabel.transform.localScale.x * 0.7f, bonusLabel.transform.localScale.y * 0.7f, 1f);
		
		// Stays hidden until a combo of 2 or more appears; TryStartTweening reactivates it.
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void ResetCounter()
	{
		gameObject.SetActive(false);
		currentCombo = 1;
		totalCombo = 0;
		countLabel.text = currentCombo.ToString();
	}
	
	public void IncrementCounter()
	{
		totalCombo++;
		TryStartTweening();
	}
	
	void OnCompleteTween()
	{
		TryStartTweening();
	}
	
	void TryStartTweening()
	{
		// This gate runs the steps one after another, so several quick increments queue up instead
		// of overlapping.
		if(sequence != null && !sequence.isComplete)
			return;
		
		// Nothing is shown for a single combo, or once the display has caught up.
		if(totalCombo < 2 || currentCombo >= totalCombo)
			return;
		
		if(gameObject == null)
			return;
		
		gameObject.SetActive(true);
		currentCombo++;
		// The sound index is currentCombo - 1, so combo 2 plays the second entry; combos at or
		// past the array length reuse the last entry.
		if(currentCombo < sfxComboCount.Length) {
			EvbeDor.Service.Get <SoundService>().PlayOnUpdate(sfxComboCount[currentCombo - 1]);
		}else {
			EvbeDor.Service.Get <SoundService>().PlayOnUpdate(sfxComboCount[sfxComboCount.Length - 1]);
		}
		
		// Worked example: with _perComboBonus 10, combo 3 gives 100 + 10 * 2 = 120, shown as
		// "120%".
		int currentPercentage = bonusStart + ( _perComboBonus * (currentCombo - 1) );
		
		countLabel.text = currentCombo.ToString();
		float amount = 0.45f;
		
		float countLabelHalfWidth = countLabel.relativeSize.x * countLabel.transform.localScale.x * 0.5f;
		// Centres the count label half its scaled width plus 7.5 units left of the bonus label's
		// position; the width is read before the scale is doubled below.
		countLabel.transform.localPosition = new Vector3(bonusLabel.transform.localPosition.x - (countLabelHalfWidth) - 7.5f, countLabel.transform.localPosition.y, countLabel.transform.localPosition.z);
		
		{
			Vector3 originalScale = countLabel.transform.localScale;
			
			// count label fade into
			Color targetColor = new Color(countLabel.color.r, countLabel.color.g ,countLabel.color.b, 1f);
			// The label doubles in size at once, then the sequence shrinks it back over 0.45s,
			// overshoots to 1.125x in 0.05s and settles in 0.05s, 0.55s in all.
			countLabel.transform.localScale *= 2f;
			countLabel.color = new Color(countLabel.color.r, countLabel.color.g ,countLabel.color.b, 0f);
			HOTween.To(countLabel, amount,new TweenParms().
														Prop("color",new PlugColor(targetColor)). 
			                                            Ease(EaseType.EaseOutSine));
			
			// create a sequence
			sequence = new Sequence(new SequenceParms().OnComplete(OnCompleteTween));
			// Only the OnComplete of this sequence drives the next combo step.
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
			
			
			
			// A new step starts only after the 0.55s sequence ends, so the 0.45s rise has already
			// finished and this reads the resting position, not one partway up.
			Vector3 originalLocalPos = bonusLabel.transform.localPosition;
			Color targetColor2 = new Color(bonusLabel.color.r, bonusLabel.color.g, bonusLabel.color.b, 1f);
			
			// The label drops 30 units and turns invisible, then rises back and fades in.
			bonusLabel.transform.localPosition = bonusLabel.transform.localPosition - new Vector3(0f, 30f, 0f);
			bonusLabel.color = new Color(bonusLabel.color.r, bonusLabel.color.g, bonusLabel.color.b, 0f);
			
			bonusLabel.text = currentPercentage.ToString() + "%";
			
			HOTween.To(bonusLabel, amount,new TweenParms().
			                            Prop("color",new PlugColor(targetColor2)). 
			                            Ease(EaseType.EaseInCubic));
			
			if(percentUpSequence != null)
				percentUpSequence.Kill();
			
			percentUpSequence = new Sequence();
			
			percentUpSequence.Append(HOTween.To(bonusLabel.transform, amount, new TweenParms().
			                           Prop("localPosition", originalLocalPos).Ease(EaseType.EaseInSine)));
			percentUpSequence.Play();
			
            if (spinner)
                spinner.UpdateCounter();
		}
	}
}
