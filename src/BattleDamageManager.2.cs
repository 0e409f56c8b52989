/*
 * Holds damage-label objects in a queue and activates them oldest first, at most one per frame,
 * spaced by at least the configured interval since the last activation.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class BattleDamageManager : MonoBehaviour 
{
	float timeSinceLastShownLabel;
	List<GameObject> damageLabelQueue = new List<GameObject>();
	// Use this for initialization
	void Start () 
	{
	}

	// Update is called once per frame
	void Update () 
	{
		if( damageLabelQueue.Count > 0 )
		{
			float timeElapsed = Time.time;
			
			// The last-shown time starts at zero, so the first label waits only until game time
			// exceeds the interval.
			if(timeElapsed - timeSinceLastShownLabel > PuzzleConstants.Instance.damageLabelInterval)
			{
				timeSinceLastShownLabel = Time.time;

				damageLabelQueue[0].SetActive(true);
				damageLabelQueue.RemoveAt(0);
			}
		}
	}
	
	public void AddDamageLabelToQueue( GameObject damageLabel )
	{
		damageLabelQueue.Add(damageLabel);
	}
}
