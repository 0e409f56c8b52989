/*
 * Holds the squad's portrait placeholder objects; Start and Update do nothing.
 */
using UnityEngine;

public class PlayerSquad : MonoBehaviour
{
    public GameObject[] _portraitPlaceHolder;
	
	void Start ()
	{       
	}
			
	void Update ()
	{		
	}
}
