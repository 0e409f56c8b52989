using UnityEngine;

/// <summary>
/// <para>
/// temporary work around to test back button
/// </para>
/// </summary>
public class BackButtonEmulator : MonoBehaviour 
{
	private GameObject ADUtilObject;

	// Use this for initialization
	void Start () 
	{
		// Looked up once at start; null when no object of that name exists.
		ADUtilObject = GameObject.Find("ADUtilServiceManager");
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
