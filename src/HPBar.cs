/*
 * Drives the player's HP bar from PlayerController each frame. The fill slides left by the
 * fraction of HP lost and a lag bar trails it. The "current / max" label is rewritten with its
 * left edge fixed. Below 40% HP the label and the flasher blink red until HP rises again. Start
 * must run first, because every move is measured from the scale and positions it captures.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityExtensions;//Text長さ調整用
using System.Collections.Generic;

public class HPBar : MonoBehaviour
{
	PlayerController player;
	float originalWidth;
	
	/// <summary>
	/// Starts at 1.1 so the first Update, whose ratio is at most 1, always differs and draws the
	/// bar.
	/// </summary>
	float oldWidthRatio = 1.1f;
	UILabel label;
	
	Vector3 originalPosition;
	
	bool isFlashing = false;
	public GameObject flasher;
	public GameObject lagBar;

	Vector3 originalLabelPosition;

	Sequence glowSequence;
	Sequence hpDepleteSeq;
	Tweener tweener;
	Tweener lagBarTweener;
	
	Sequence hpRefreshSeq;
	
	// Use this for initialization

	void Start ()
	{
		player = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		label = transform.parent.gameObject.GetComponentInChildren<UILabel>();
		originalWidth = gameObject.transform.localScale.x;
		originalPosition = gameObject.transform.localPosition;

		// Stores the label's left edge, its centre minus half its width, so new text can be
		// re-centred without moving that edge.
		originalLabelPosition = label.transform.localPosition - new Vector3(label.GetLabelWidth () / 2, 0, 0);

		hpRefreshSeq = new Sequence();
	}
	
	
	// Update is called once per frame
	void Update ()
	{
		//Calculate the new percentage
		float widthRatio = 1.0f - player.GetHPPercentage();

		// The ratio is the fraction lost: at 70% HP it is 0.3, and the bar shifts left by 0.3 ×
		// originalWidth. Full HP gives 0, which is raised to 0.01.
		if(widthRatio <= 0.0f)
			widthRatio = 0.01f;	// width cannot be 0 otherwise flipped
		
		if(oldWidthRatio == widthRatio)
		{
			return;
		}
		
		Vector3 moveAmount = new Vector3(widthRatio * originalWidth, 0f, 0f);
		
		// An unfinished earlier animation is killed, so two sequences never move the bar at once.
		if (hpDepleteSeq != null && !hpDepleteSeq.isComplete) {
			hpDepleteSeq.Kill ();
		}
		hpDepleteSeq = new Sequence(new SequenceParms());
		hpDepleteSeq.Append(HOTween.To(gameObject.transform, 0.5f, new TweenParms().Prop("localPosition",originalPosition - moveAmount).Ease(EaseType.EaseOutExpo)));
		// The sequence plays its tweens in turn. When HP fell, the lag bar follows the fill over 2
		// s after the fill's 0.5 s move; when HP rose, it snaps at once.
		if(oldWidthRatio < widthRatio)
			hpDepleteSeq.Append(HOTween.To (lagBar.transform, 2f, new TweenParms().Prop("localPosition",originalPosition - moveAmount).Ease(EaseType.Linear)));
		else
			hpDepleteSeq.Append(HOTween.To (lagBar.transform, 0f, new TweenParms().Prop("localPosition",originalPosition - moveAmount).Ease(EaseType.Linear)));
		hpDepleteSeq.Play ();
		
		
		oldWidthRatio = widthRatio;
		
		RefreshHPTexts();
		
		if(player.GetHPPercentage() <= 0.4f)
		{
			if(isFlashing == false)
				StartFlashing();
		}
		else
		{
			if(isFlashing == true)
				StopFlashing();
		}
	}
	
	
	public void RefreshHPTexts(bool withTween = false)
	{
		if(label)
		{
			//Refresh HP Count
			string displayText = "";
			
			//Refresh HP Numbers
			int currentHP = player.GetCurrentHP();
			displayText =  currentHP.ToString() +" / "+ player.GetMaxHP().ToString();
			
			//Update HP Numbers
			label.text = displayText;

			// Adds half the new width back to the stored left edge, so text of any length starts
			// at the same x.
			label.transform.localPosition = originalLabelPosition + new Vector3(label.GetLabelWidth () / 2, 0, 0);
		}
		
		//Tween HP label to let user see better
		if(withTween)
			TweenHPLabel();
	}
	
	void StartFlashing()
	{
		isFlashing = true;
		
		StartCoroutine("FlashingCoroutine");
	}
	
	void StopFlashing()
	{
		isFlashing = false;
		
		// Stopping by name works only because the coroutine was started with the same string.
		StopCoroutine("FlashingCoroutine");
		
		TweenColor.Begin(label.gameObject, 0.15f, Color.white);
		TweenAlpha.Begin(flasher, 0.15f, 0.0f);
	}
	
	IEnumerator FlashingCoroutine()
	{
		while(isFlashing)
		{
			//Red
			TweenColor.Begin(label.gameObject, 0.15f, Color.red);
			TweenAlpha.Begin(flasher, 0.15f, 1.0f);
			yield return new WaitForSeconds(0.2f);
			//White
			TweenColor.Begin(label.gameObject, 0.15f, Color.white);
			TweenAlpha.Begin(flasher, 0.15f, 0.0f);
			yield return new WaitForSeconds(0.2f);

		}
	}
	
	void TweenHPLabel()
	{
		// A new pulse starts only after the previous one finishes, so repeated calls don't stack.
		// It grows to 1.25× and returns to the scale the label had at the time of the call.
		if(hpRefreshSeq.isEmpty || hpRefreshSeq.isComplete)
		{
			hpRefreshSeq = new Sequence();
			hpRefreshSeq.Append(HOTween.To(label.transform, 0.2f, new TweenParms().Prop("localScale", label.transform.localScale * 1.25f)));
			hpRefreshSeq.Append(HOTween.To(label.transform, 0.2f, new TweenParms().Prop("localScale", label.transform.localScale)));
			hpRefreshSeq.Play();
		}
	}
}
