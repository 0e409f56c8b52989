/*
 * Tracks enemy explosion objects so callers can ask whether all of them have finished. An
 * explosion counts as finished once its GameObject is destroyed, because Unity's null comparison
 * then reports it as null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeParticlesManager : MonoBehaviour {
	
	private List<GameObject> enemyParticleExplosion = new List<GameObject>();
	
	// Use this for initialization
	void Start () {
		
		
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// True when the list is empty or every entry has been destroyed; entries are not pruned here.
	/// </summary>
	public bool IsEnemyExplosionsDone (){
		
		bool allDone = true;
		foreach (GameObject p in enemyParticleExplosion) {
			if (p!=null) {
				allDone = false;
				break;
			}
		}
		
		return allDone;
	}
	
	public void AddToEnemyExplosions (GameObject ps){
		
		if (enemyParticleExplosion.Contains(ps))
			return;
		
		enemyParticleExplosion.Add(ps);
		
	}
	
	public void RemoveFromEnemyExplosions (GameObject ps){
		
		if (!enemyParticleExplosion.Contains(ps))
			return;
		
		enemyParticleExplosion.Remove(ps);
		
	}
	
}
