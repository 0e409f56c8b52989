/*
 * Sets the UI root's manual height to screen height divided by the child camera's orthographic
 * size, rounded, and keeps old height over new in AROffset.
 */
using UnityEngine;

[RequireComponent (typeof(UIRoot))]
public class PuzzleAspectRatio : MonoBehaviour
{
	public float AROffset { get; set; }
	
	void Awake()
	{
		var cam = GetComponentInChildren<Camera>();
		var uiRoot = gameObject.GetComponent<UIRoot>();
		
		if(cam && uiRoot)
		{
			var screenHeight = EvbeDor.EvbeDorUtilities.RootScreenHeight();
			var size = screenHeight/ cam.orthographicSize;
			
			AROffset = uiRoot.manualHeight/Mathf.Round(size);
			
			uiRoot.manualHeight = (int)Mathf.Round(size);
		}
	}
}
