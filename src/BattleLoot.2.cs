/*
 * Shows one dropped loot icon, chosen by reward type, and animates it. Awake hides all three
 * icons. SetLoot picks one, shows it and plays an entry pop, after which Update randomly replays
 * its sprite animation and shakes it. MoveLootToObject flies this object along a curve and passes
 * the finishing tween event to the supplied callback.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

public class BattleLoot : MonoBehaviour
{
	public delegate void OnMoveLootFinished (TweenEvent data);
	
	public UISpriteAnimation goldObject;
	public UISpriteAnimation darumaObject;
	public UISpriteAnimation materialObject;
	public UInt32 unitIdThatDropped;
	private OnMoveLootFinished onMoveFinished;
	/// <summary>
	/// Both timers return to zero each time they pass 2 seconds, whether or not the random roll
	/// fires.
	/// </summary>
	private double timeElapsed = 0.0d;
	private double timeElapsedShake = 0.0d;
	private GameObject activeLoot;

	public MMasterLoot Loot {
		get;
		set;
	}

	void Awake ()
	{
		goldObject.gameObject.SetActive(false);
		darumaObject.gameObject.SetActive(false);
		materialObject.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Nothing runs until SetLoot has chosen an icon; reward types other than 2, 3 and 4 leave
		// it null.
		if (activeLoot == null) {
			return;
		}
		timeElapsed += Time.deltaTime;
		timeElapsedShake += Time.deltaTime;

		System.Random randomGen = new System.Random(DateTime.Now.Millisecond);
		if(activeLoot.GetComponent<UISpriteAnimation>() != null && !activeLoot.GetComponent<UISpriteAnimation>().isPlaying && timeElapsed > 2.0d)
		{
			// Next(0, 101) yields 0 to 100, so 0 to 25 is 26 of 101 outcomes, about a 26% chance
			// to replay a finished animation.
			int randomNum = randomGen.Next(0, 101);
			if(randomNum <= 25) {
				activeLoot.GetComponent<UISpriteAnimation>().Reset();
			}
			timeElapsed = 0.0d;		
		}	
		if (timeElapsedShake > 2.0d) {
			int randomNum = randomGen.Next (0, 101);
			if (randomNum <= 25) {    
				// For the gold icon all three flags are false, so no tween runs; the other icons
				// shake.
				if (activeLoot.name == "goldAnimation") {
					LootAnimate (activeLoot, false, false, false);
				} else {
					LootAnimate (activeLoot, false, true, false);
				}
			}
			timeElapsedShake= 0.0d;
		}
	}

	public void SetLoot (MMasterLoot loot)
	{
		Loot = loot;
		// Gold gets the scale and pop tweens only; material and daruma icons also shake.
		switch (Loot.RewardType) {
		case 2:
			activeLoot = materialObject.gameObject;
			activeLoot.SetActive (true);
			LootAnimate (activeLoot, true, true, true);
			break;
		case 3:
			activeLoot = darumaObject.gameObject;
			activeLoot.SetActive (true);
			LootAnimate (activeLoot, true, true, true);
			break;
		case 4:
			activeLoot = goldObject.gameObject;
			goldObject.gameObject.SetActive (true);
			LootAnimate (goldObject.gameObject, true, false, true);
			break;
		case 5: //SKIP
		default:
			break;
		}
	}

	public void SetDarumaIcon (int rarity)
	{

		string[] icons = {
			"daruma_red", 
			"daruma_bronze",
			"daruma_silver",
			"daruma_gold",
			"daruma_rainbow"
		};
		// Rarity 1 maps to the first name; values outside 1 to 5 leave the sprites unchanged.
		int id = rarity - 1;
		if (rarity < 1 || rarity > icons.Length) {
			return;
		}
		
		// Passing true includes inactive children, so sprites hidden at the time are renamed too.
		UISprite[] sprites = darumaObject.gameObject.GetComponentsInChildren<UISprite> (true);
		foreach (UISprite sprite in sprites) 
		{
			sprite.spriteName = icons [id];
		}
	}

	public void MoveLootToObject (GameObject destinationObject, OnMoveLootFinished onMoveLootFinished)
	{
		onMoveFinished = onMoveLootFinished;

		var lootPos = destinationObject.transform.position;
		// The target's root needs a child named Camera; the target's screen position under that
		// camera is mapped back into world space through the main camera.
		var nguiCam = destinationObject.transform.root.FindChild("Camera");
		
		var screenPoint = nguiCam.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(lootPos);
		var finalDestination = UnityEngine.Camera.main.ScreenToWorldPoint(screenPoint);
		finalDestination.z = transform.position.z;
		var distance = finalDestination - transform.position;
		
		// From x=0 to x=8, the midpoint x of 4 is pushed to 6 by a quarter of the span, bowing the
		// curve toward the destination.
		var intermediatePoint = transform.position  + distance / 2f;
		intermediatePoint.x += (finalDestination.x - transform.position.x ) / 4f;
		
		Vector3[] path = { transform.position, intermediatePoint, finalDestination};

		TweenParms parms = new TweenParms().Prop("position", new PlugVector3Path(path, EaseType.EaseInCubic, false, PathType.Curved))
			.OnComplete(OnCompleteMove, this);
		HOTween.To(transform, 0.75f, parms);
	}

	void OnCompleteMove (TweenEvent data)
	{
		onMoveFinished.Invoke (data);
	}


	private void LootAnimate(GameObject gameObject, bool scale, bool shake, bool pop) 
	{
		if (scale) {
			Sequence scaleToPosition = new Sequence ();
			// Scale doubles and returns over 0.5s; both targets are taken from the scale at the
			// time of the call.
			scaleToPosition.Append (HOTween.To (gameObject.transform, 0.25f, new TweenParms ().Prop ("localScale", gameObject.transform.localScale * 2f)));
			scaleToPosition.Append (HOTween.To (gameObject.transform, 0.25f, new TweenParms ().Prop ("localScale", gameObject.transform.localScale)));
			scaleToPosition.Play ();
		}
		if (shake) {
			Sequence shakeToPosition = new Sequence ();
			shakeToPosition.Append (HOTween.To (gameObject.transform, 0.025f, new TweenParms ().Prop ("localRotation", Quaternion.Euler (0f, 0f, 15f))));
			shakeToPosition.Append (HOTween.To (gameObject.transform, 0.025f, new TweenParms ().Prop ("localRotation", Quaternion.Euler (0f, 0f, 0f))));
			shakeToPosition.Append (HOTween.To (gameObject.transform, 0.025f, new TweenParms ().Prop ("localRotation", Quaternion.Euler (0f, 0f, -15f))));
			shakeToPosition.Append (HOTween.To (gameObject.transform, 0.025f, new TweenParms ().Prop ("localRotation", Quaternion.Euler (0f, 0f, 0f))));
			// Each loop is four 0.025s steps, so five loops rock the icon 15 degrees each way for
			// 0.5s.
			shakeToPosition.loops = 5;
			shakeToPosition.Play ();
		}
		if (pop) {
			Sequence moveToPosition = new Sequence ();
			// Rises 40 local units and drops back over 0.5s.
			moveToPosition.Append (HOTween.To (gameObject.transform, 0.25f, new TweenParms ().Prop ("localPosition", gameObject.transform.localPosition + new Vector3 (0, 40, 0))));
			moveToPosition.Append (HOTween.To (gameObject.transform, 0.25f, new TweenParms ().Prop ("localPosition", gameObject.transform.localPosition)));
			moveToPosition.Play ();
		}

	}
}
