/*
 * Spins the object about its Y axis at rotateSpeed degrees per second.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
	public float rotateSpeed = 5.0f;

	void Update () {
		transform.Rotate(new Vector3(0f, rotateSpeed * Time.deltaTime, 0f));
	}
}
