/*
 * Shows or hides an overlay that blocks the board, along with any linked blockers, either darkened
 * with its stored colour or fully transparent. A timed mode pauses gem input through the puzzle,
 * keeps the overlay up for a set number of seconds in a coroutine, then resumes input and hides
 * it. Start registers this component as the shared instance and hides the overlay at launch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleBlocker : MonoBehaviour
{
	private static PuzzleBlocker _instance;

	//Other GameObjects that should also be active when the blocker is active.
	public GameObject[] additionalBlockers;
	public Color originalColor;
	
	PuzzleMain puzzle;
	
	public static PuzzleBlocker Instance
	{
	    get
	    {
	        if (_instance == null)
			{
	            // Only this lazy lookup copies the sprite's colour into originalColor; once Start
	            // has set the instance, the value set on the component is used.
	            _instance = GameObject.Find("blocker").GetComponent<PuzzleBlocker>();
	            if (_instance == null)
				{ D.Log("Instance not found"); }
				else
				{
					SpriteRenderer spr = _instance.GetComponent<SpriteRenderer>();
					if(spr)
						_instance.originalColor = spr.color;
				}
	        }
	        return _instance;
	    }
	}
	
	void Start()
	{
		_instance = this;
		puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
		
		DisableBlocker();
	}
	
	public void EnableBlocker()
	{
		SetBlockerActive(true, true);
	}
	
	public void DisableBlocker()
	{
		SetBlockerActive(false);
	}
	
	public void SetBlockerActive(bool isActive)
	{
		SetBlockerActive(isActive, true);
	}
	
	public void SetBlockerActive(bool isActive, bool darkenBoard)
	{
		gameObject.SetActive(isActive);
		
		SpriteRenderer spr = GetComponent<SpriteRenderer>();
		if(spr)
		{
			if(darkenBoard)
				spr.color = originalColor;
			else
				spr.color = new Color(0,0,0,0);
		}
		
		foreach (GameObject blocker in additionalBlockers)
		{
			if(blocker)
				blocker.SetActive(isActive);
		}
	}

	public void SetBlockerActiveForTime(float blockerActiveTime)
	{
		SetBlockerActive(true, true);
		
		puzzle.SetGemState(false);
		StartCoroutine(TimedBlockerActive(blockerActiveTime));
	}
	
	private IEnumerator TimedBlockerActive(float elapse)
	{
		yield return new WaitForSeconds(elapse);
		
		puzzle.SetGemState(true);	
		SetBlockerActive(false, true);
	}
}
