/*
 * Blinks the turns label red and white every 0.4 s while it reads 1, and sets it back to white
 * once it shows any other number.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class MobTurnsLeftToAttack : MonoBehaviour {

	UILabel turnsLabel;
	bool isFlashing = false;
	// Use this for initialization
	void Start () {
		turnsLabel = gameObject.GetComponent<UILabel>();
	}
	
	// Update is called once per frame
	void Update () {
		if(turnsLabel != null)
		{
			// The label must always hold a plain integer, since int.Parse runs every frame and
			// throws on anything else.
			int turn = int.Parse (turnsLabel.text);
			
			if(turn == 1)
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
	}
	
	void StartFlashing()
	{
		isFlashing = true;
		
		StartCoroutine("StartFlashingCoroutine");
	}
	
	IEnumerator StartFlashingCoroutine()
	{
		while(isFlashing)
		{
			//Red
			TweenColor turnColor1 = TweenColor.Begin(turnsLabel.gameObject, 0.15f, Color.red);
			yield return new WaitForSeconds(0.2f);
			//White
			TweenColor turnColor2 = TweenColor.Begin(turnsLabel.gameObject, 0.15f, Color.white);
			yield return new WaitForSeconds(0.2f);
			
		}
	}
	
	void OnEnable()
	{
		// Deactivation ends the coroutine, so a label that was flashing starts it again.
		if(isFlashing)
			StartCoroutine("StartFlashingCoroutine");
	}
	
	void StopFlashing()
	{
		isFlashing = false;
		
		// The name must match the string given to StartCoroutine for the stop to find the
		// coroutine.
		StopCoroutine("StartFlashingCoroutine");
		
		TweenColor turnColor2 = TweenColor.Begin(turnsLabel.gameObject, 0.15f, Color.white);
	}
}
