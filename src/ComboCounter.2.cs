/*
 * Shows a combo count and its bonus percentage, catching the display up one step at a time.
 * IncrementCounter raises totalCombo, and TryStartTweening advances currentCombo by one only when
 * the previous count animation has finished. The sequence's completion callback calls
 * TryStartTweening again, so hits that arrive mid-animation are shown one after another. Each step
 * plays a combo sound, pops the count in, raises the bonus label into place and spins the optional
 * spinner.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class ComboCounter : MonoBehaviour {
	public UILabel	countLabel;
	public UILabel	bonusLabel;
	public int		_perComboBonus;
	/// <summary>
	/// Bonus shown at combo 1; each further combo adds _perComboBonus, so with 10 per combo the
	/// third combo shows 120%.
	/// </summary>
	private int		bonusStart = 100;
	public GameObject	countPrefab;
	public  GameObject	pathObject;
	
	private GameObject	countObject;
	private int			currentCombo;
	private int			totalCombo;
	
	private Sequence sequence;
	private Sequence percentUpSequence;
	
	private string[]		sfxComboCount = new string[] {
		"SFX_COMBO_1",
		"SFX_COMBO_2",
		"SFX_COMBO_3",
		"SFX_COMBO_4",
		"SFX_COMBO_5",
		"SFX_COMBO_6",
		"SFX_COMBO_7",
		"SFX_COMBO_8",
		"SFX_COMBO_9",
		"SFX_COMBO_10",
	};
	
	public ComboCounterSpinner spinner;
	
	public bool		debugStartTweening;
	public int		tweenDebug;

	void Start() {
		gameObject.SetActive(false);
	}

	void Update () {
	}
	
	/// <summary>
	/// Hides the counter and restarts it at 1 with no hits counted.
	/// </summary>
	public void ResetCounter() {
		gameObject.SetActive(false);
		currentCombo = 1;
		totalCombo = 0;
		countLabel.text = currentCombo.ToString();
	}
	
	public void IncrementCounter() {
		totalCombo++;
		TryStartTweening();
	}
	
	private void OnCompleteTween() {
		TryStartTweening();
	}
	
	private void TryStartTweening() {
		// A running count sequence calls back here when it completes, so the next step is left to
		// it.
		if (sequence != null && !sequence.isComplete) {
			return;
		}
		
		// Nothing shows before two hits, and nothing happens once the display has caught up with
		// the total.
		if ((totalCombo < 2) || (currentCombo >= totalCombo)) {
			return;
		}
		
		if (this.gameObject == null) {
			return;
		}
		
		gameObject.SetActive(true);
		
		currentCombo++;
		// Combo n plays the clip at index n-1, so combos 2 to 9 get their own clip and combo 10 or
		// higher repeats the last one.
		if (currentCombo < sfxComboCount.Length) {
			EvbeDor.Service.Get<SoundService>().PlayOnUpdate(sfxComboCount[currentCombo-1]);
		}
		else {
			EvbeDor.Service.Get<SoundService>().PlayOnUpdate(sfxComboCount[sfxComboCount.Length - 1]);
		}
		
		int targetBonus = bonusStart + (_perComboBonus * (currentCombo - 1));
		
		countLabel.text = currentCombo.ToString();
		float tweenTiming = 0.45f;
		
		float bonusCounterOffset = (countLabel.relativeSize.x * countLabel.transform.localScale.x) * 0.5f;
		// Right-aligns the count to the bonus label: half the count's scaled width plus 7.5 units
		// to its left.
		countLabel.transform.localPosition = new Vector3(bonusLabel.transform.localPosition.x - bonusCounterOffset - 7.5f, countLabel.transform.localPosition.y, countLabel.transform.localPosition.z);
		
		// tweening combo counter ui
		Vector3 node_1 = countLabel.transform.localScale;
		Color countEndColor = new Color(countLabel.color.r, countLabel.color.g, countLabel.color.b, 1.0f);
		// The count starts at double size and transparent, then fades in while the sequence
		// shrinks it back, overshoots by 12.5% and settles.
		countLabel.transform.localScale = countLabel.transform.localScale * 2.0f;
		countLabel.color = new Color(countLabel.color.r, countLabel.color.g, countLabel.color.b, 0.0f);
		HOTween.To(countLabel, tweenTiming, new TweenParms().Prop("color", new PlugColor(countEndColor)).Ease(EaseType.EaseOutSine));
		
		// create a sequence to combine the tweening together;
		sequence = new Sequence(new SequenceParms().OnComplete(this.OnCompleteTween));
		sequence.Append(HOTween.To(countLabel.transform, tweenTiming, new TweenParms().Prop("localScale", node_1).Ease(EaseType.EaseInExpo)));
		sequence.Append(HOTween.To(countLabel.transform, 0.05f, new TweenParms().Prop("localScale", node_1 * 1.125f).Ease(EaseType.EaseInExpo)));
		sequence.Append(HOTween.To(countLabel.transform, 0.05f, new TweenParms().Prop("localScale", node_1).Ease(EaseType.EaseOutExpo)));
		sequence.Play();
		
		// bonus counter
		Vector3 endPosition = bonusLabel.transform.localPosition;
		Color bonusEndColor = new Color(bonusLabel.color.r, bonusLabel.color.g, bonusLabel.color.b, 1.0f);		
		// The bonus label starts 30 units below its resting spot; the previous rise is killed so
		// that two tweens never drive it at once.
		bonusLabel.transform.localPosition = bonusLabel.transform.localPosition - new Vector3(0, 30, 0);
		bonusLabel.color = new Color(bonusLabel.color.r, bonusLabel.color.g, bonusLabel.color.b, 0.0f);
		bonusLabel.text = targetBonus.ToString() + "%";
		HOTween.To(bonusLabel, tweenTiming, new TweenParms().Prop("color", new PlugColor(bonusEndColor)).Ease(EaseType.EaseInCubic));
		
		if (percentUpSequence != null) {
			percentUpSequence.Kill();
		}
		
		percentUpSequence = new Sequence();
		percentUpSequence.Append(HOTween.To(bonusLabel.transform, tweenTiming, new TweenParms().Prop("localPosition", endPosition).Ease(EaseType.EaseInSine)));
		percentUpSequence.Play();
		
		if (spinner) {
			spinner.UpdateCounter();
		}
	}
}
