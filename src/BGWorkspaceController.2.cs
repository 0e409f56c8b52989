/*
 * Finds the scene's EnvironmentController once and, each frame, calls StartMoving(false) on it
 * whenever it is idle and startMoving is set.
 */
using UnityEngine;

public class BGWorkspaceController : MonoBehaviour {
	
	EnvironmentController bgController;
	public int startNode;
	
	bool startMoving = false;
	// Use this for initialization
	void Start () {
	
		bgController = FindObjectOfType(typeof(EnvironmentController)) as EnvironmentController;
	}
	
	// Update is called once per frame
	void Update () {
		
		if(!bgController.IsMoving() && startMoving)
		{
			bgController.StartMoving(false);
		}

	}
	
	void OnGUI()
	{
		
		float factor;
		// Scales against a 480-pixel-wide layout: a width of 960 gives factor 2, so x is 200 and y
		// is 160.
		factor = (float)Screen.width / 480.0f;
		
		float x = (100.0f * factor);
		float y = (80.0f * factor);
		
	}
}
