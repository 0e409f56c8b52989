/// <summary>
/// On start, deactivates every currently active object tagged PowerUpCounter.
/// </summary>
public class DisablePowerUpCounter : UnityEngine.MonoBehaviour {

	private void Start() {
		UnityEngine.GameObject[] objs = UnityEngine.GameObject.FindGameObjectsWithTag("PowerUpCounter");

		foreach(var obj in objs) {
			obj.SetActive(false);
		}
	}
}
