/*
 * Keeps the crosshair objects that mark enemy targets and answers which enemy is targeted.
 * SetAsNextTarget toggles: picking the marked enemy clears all crosshairs, and picking another
 * enemy replaces them with one new crosshair parented to that enemy. Lookups read each crosshair's
 * Crosshair.CurrentTarget, so every entry must carry that component.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetManager : MonoBehaviour
{
	public GameObject _assetForCrosshair;
	private List<GameObject> _crossHairs = new List<GameObject>();

	public int TargetCount {
		get {
			return _crossHairs.Count;
		}
	}

	// Use this for initialization
	void Start() {
		
	}
	
	// Update is called once per frame
	void Update() {
	}

	public void ResetTargets() {
		foreach (GameObject l in _crossHairs) {
			Destroy(l);
		}
		
		_crossHairs.Clear();
	}

	public void SetAsNextTarget (GameObject target) {
		EnemyController ec = target.GetComponent<EnemyController>();
		// Only objects with an EnemyController can be targeted; anything else is ignored.
		if (ec == null) return;

		if (IsObjectATarget(target)) {
			ResetTargets();
			return;
		}

		// Clearing here leaves at most one crosshair after this call, so the order number passed
		// to AttachToTarget below is always 1.
		if (_crossHairs.Count > 0) ResetTargets();

		GameObject crossHair = Instantiate(_assetForCrosshair, target.transform.position, transform.rotation) as GameObject;
		// Parenting makes the crosshair follow the enemy; its position is then moved to the
		// enemy's center.
		crossHair.transform.parent = target.transform;
		crossHair.transform.position = ec.GetEnemyCenterWorld();
		crossHair.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
		
		_crossHairs.Add(crossHair);

		crossHair.GetComponent<Crosshair>().AttachToTarget(this, target, _crossHairs.Count);
	}

	public void RemoveFromTargetList (GameObject obj) {
		_crossHairs.Remove(obj);

		// Orders restart at 1, so removing the first of three crosshairs renumbers the other two
		// as 1 and 2.
		int counter = 1;
		// Re order the targets.
		foreach (GameObject o in _crossHairs) {
			o.GetComponent<Crosshair>().UpdateOrder(counter);
			counter++;
		}
	}

	public GameObject GetNextTarget () {
		GameObject result = null;

		// The second check also catches a crosshair that was destroyed elsewhere but is still
		// listed.
		if (_crossHairs.Count > 0 && _crossHairs[0]) {
			result = _crossHairs[0].GetComponent<Crosshair>().CurrentTarget;
		}

		return result;
	}

	public GameObject GetTargetWithOffset (int index) {
		GameObject result = null;
		
		if (_crossHairs.Count > 0 && index < _crossHairs.Count && _crossHairs[index]) {
			result = _crossHairs[index].GetComponent<Crosshair>().CurrentTarget;
		}
		
		return result;
	}

	GameObject IsObjectExistInTargets (GameObject obj) {
		GameObject match = null;
		// The loop does not stop early, so if several crosshairs match, the last one is returned.
		foreach (GameObject cross in _crossHairs) {
			if (obj == cross.GetComponent<Crosshair>().CurrentTarget)
				match = cross;
		}

		return match;
	}

	bool IsObjectATarget (GameObject obj) {
		foreach (GameObject cross in _crossHairs) {
			if (obj == cross.GetComponent<Crosshair>().CurrentTarget) {
				return true;
			}
		}

		return false;
	}
}
