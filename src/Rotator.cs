/*
 * Spins its object about the local Y axis by rotateSpeed degrees per second, independent of frame
 * rate.
 */
using UnityEngine;

public class Rotator : MonoBehaviour 
{
	public float rotateSpeed = 5.0f;
	// Update is called once per frame
	void Update () 
	{
		transform.Rotate(new Vector3(0, rotateSpeed * Time.deltaTime, 0));
	}
}
