/*
 * Blocker object reached through Instance; it hides itself in Start and is switched on and off by
 * its methods.
 */
using UnityEngine;

public class OrbBlocker : MonoBehaviour 
{
	public GameObject asset;
	
	private static OrbBlocker _instance = null;
	
	public static OrbBlocker Instance 
	{
		get 
		{ 
			// Falls back to finding the object named white_sprite. GameObject.Find skips inactive
			// objects, so this only succeeds before Start hides it, and by then Start has set
			// _instance.
			if (_instance == null) 
			{
				GameObject blockerObject = GameObject.Find("white_sprite");
				if(blockerObject != null)
				{
					_instance = blockerObject.GetComponent<OrbBlocker>();
				}
				if(_instance == null)
				{
					D.Log("Instance not found");	
				}
				
			}
			
			return _instance;
		}
		
	}
	
	
	// Use this for initialization
	void Start () 
	{
		_instance = this;
		
		gameObject.SetActive(false);
	}
	
	public void EnableBlocker()
	{
		gameObject.SetActive(true);
	}
	
	public void DisableBlocker()
	{
		gameObject.SetActive(false);
	}
	
	public void SetBlockerActive(bool isActive)
	{
		gameObject.SetActive(isActive);
	}
}
