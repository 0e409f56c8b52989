/*
 * Picks a random gem type, plays a "Sheen" animation on every child tile of that type, and waits
 * until none of those tiles is still in that state. It then pauses and repeats with a different
 * type, forever. Everything runs in one coroutine started from Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityExtensions;

public class GemSheenControl : MonoBehaviour
{
	[SerializeField] int m_minTineInterval = 1;
	[SerializeField] int m_maxTimeInterval = 3;

	// Use this for initialization
	void Start ()
	{
		this.StartTask (mainFlow ());
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	IEnumerator mainFlow ()
	{
		Tile.TileType tileType = generateRandomTileType ();
		// The integer Range overload excludes its upper bound, so a min of 1 and a max of 3 give
		// 1, 2 or 3 whole seconds.
		float waitTime = UnityEngine.Random.Range (m_minTineInterval, m_maxTimeInterval + 1);
		yield return new WaitForSeconds (waitTime);

		while (true) {
			int tileCnt = 0;
			foreach (Tile t in this.GetComponentsInChildren<Tile>()) {
				if (t._tileType == tileType) {
					t.GetComponent<Animator> ().Play ("Sheen");
					tileCnt++;
				}
			}
			// These frames give the animators time to enter the Sheen state before polling starts.
			yield return null;

			if (tileCnt > 0) {
				yield return null;
				bool isSheenRunning = true;
				while (isSheenRunning) {
					isSheenRunning = false;
					foreach (Tile t in this.GetComponentsInChildren<Tile>()) {
						if (t._tileType == tileType) {
							if (t.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("Sheen")) {
								isSheenRunning = true;
								break;
							}
						}
					}
					yield return null;
				}
			}

			tileType = generateRandomTileType (tileType);
			
			if (tileCnt > 0) {
				waitTime = UnityEngine.Random.Range (m_minTineInterval, m_maxTimeInterval + 1);
				yield return new WaitForSeconds (waitTime);
			} else {
				yield return null;
			}
		}
	}

	Tile.TileType generateRandomTileType (Tile.TileType exclusiveType = Tile.TileType.kHyper)
	{
		// Draws a value from 0 to 5; if it equals the excluded value, it moves on to the next one
		// and wraps 5 to 0, so excluding 2 turns a draw of 2 into 3.
		int type = UnityEngine.Random.Range (0, 6);
		if (type == (int)exclusiveType) {
			type = ++type % 6;
		}
		return (Tile.TileType)type;
	}
}
