/*
 * Follows one target set through AttachToTarget. It destroys itself when the target is gone and
 * deactivates itself when the target is inactive. It asks the owning TargetManager to remove it
 * when the target has no EnemyController or is dead.
 */
using Holoville.HOTween;

public class Crosshair : UnityEngine.MonoBehaviour {
	private UnityEngine.GameObject _currentTarget;
	public UnityEngine.GameObject CurrentTarget {
		get { return _currentTarget; }
	}
	private TargetManager _parent;

	private void Start() {
	}

	private void Update() {
		if (_currentTarget == null) {
			Destroy(this.gameObject);
			return;
		}

		if(!_currentTarget.activeSelf) {
			this.gameObject.SetActive(false);
		}

		EnemyController enemyControl = _currentTarget.GetComponent<EnemyController>();

		if(enemyControl != null) {
			if(enemyControl.IsDead()) {
				_parent.RemoveFromTargetList(this.gameObject);
			}
		} else {
			_parent.RemoveFromTargetList(this.gameObject);
		}
	}


	/// <summary>
	/// Must run before the first Update that finds a live target, because removal goes through
	/// _parent.
	/// </summary>
	public void AttachToTarget(TargetManager parent, UnityEngine.GameObject obj, int order) {
		this._currentTarget = obj;
		this._parent = parent;
	}

	public void UpdateOrder(int order) {
	}
}
