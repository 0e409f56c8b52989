/*
 * At start it looks up and keeps the scene object named ADUtilServiceManager; the per-frame update
 * does nothing.
 */
using UnityEngine;

public class BackButtonEmulator : MonoBehaviour {
	private GameObject ADUtilObject;
	
	// Use this for initialization
	void Start () {
		ADUtilObject = GameObject.Find("ADUtilServiceManager");
	}
	
	// Update is called once per frame
	void Update () {
	}
}
