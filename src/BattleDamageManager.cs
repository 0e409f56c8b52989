/*
 * Reveals queued damage labels one at a time, activating the oldest once more than
 * damageLabelInterval seconds have passed since the last reveal.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleDamageManager : MonoBehaviour {
	/// <summary>
	/// Holds the Time.time of the last reveal. Starting at 0 lets the first label appear as soon as
	/// Time.time exceeds the interval.
	/// </summary>
	private float timeSinceLastShownLabel = 0;
	
	private List<GameObject> damageLabelQueue = new List<GameObject>();

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (damageLabelQueue.Count > 0) {
			float timeNow = Time.time;
			
			if (timeNow - timeSinceLastShownLabel > PuzzleConstants.Instance.damageLabelInterval) {
				timeSinceLastShownLabel = Time.time;
				
				damageLabelQueue[0].SetActive(true);
				damageLabelQueue.RemoveAt(0);
			}
		}
	}
	
	public void AddDamageLabelToQueue(GameObject damageLabel) {
		// Korean text drops the label's effect style before the label is queued.
		if (Text.GetCurrentLanguage() == TextLanguage.KOREAN) {
			damageLabel.GetComponent<UILabel>().effectStyle = UILabel.Effect.None;
		}
		
		damageLabelQueue.Add(damageLabel);
	}
}
