/*
 * Forwards drag input on this object to the static OnDragPressed and OnDragEnded events, raising
 * the end event only on a release that follows a drag.
 */
using UnityEngine;
using UnityExtensions;

public class UnitSquadFrameDrag : MonoBehaviour
{
	private bool wasDragging;
	
	public static GalnovoAction OnDragPressed;
	public static GalnovoAction OnDragEnded;
	
	void OnPress(bool pressed)
	{
		if(!pressed && wasDragging)
		{
			wasDragging = false;
			
			OnDragEnded.InvokeEvent();
		}
	}
	
	void OnDrag(Vector2 delta)
	{
		wasDragging = true;
			
		OnDragPressed.InvokeEvent(delta);
	}
}
