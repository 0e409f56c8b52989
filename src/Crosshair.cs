/*
 * A marker tied to its target's lifetime. Each frame it destroys itself once the target is gone
 * and hides while the target is inactive. It asks its TargetManager to remove it when an enemy
 * target is dead or when the target has no EnemyController.
 */
using UnityEngine;

public class Crosshair : MonoBehaviour {
	
	GameObject _currentTarget;
	TargetManager _parent;
	
	public GameObject CurrentTarget
	{
		get
		{
			return _currentTarget;
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		// Unity's null check is also true for a destroyed target; a crosshair that was never given
		// a target destroys itself on its first Update.
		if(_currentTarget == null)
		{
			Destroy (gameObject);
			return;
		}
		
		if(!_currentTarget.activeSelf)
		{
			gameObject.SetActive(false);
		}
		
		EnemyController ec = _currentTarget.GetComponent<EnemyController>();
		if(ec != null)
		{
			if(ec.IsDead())
				_parent.RemoveFromTargetList(gameObject);
		}
		else
		{
			// Gemは死なない
			_parent.RemoveFromTargetList(gameObject);
		}
	}
	
	public void AttachToTarget(TargetManager parent, GameObject obj, int order)
	{
		_currentTarget = obj;
		_parent = parent;
	}
	
	public void UpdateOrder(int order)
	{
	}
}
