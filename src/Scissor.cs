/*
 * Restricts a camera to a sub-rectangle of the screen while keeping the full-screen projection, so
 * the region crops the view instead of squeezing it. The rectangle's height is refreshed from the
 * parent's aspect offset before every render.
 */
using UnityEngine;
using System;

public class Scissor : MonoBehaviour
{
	
	public Rect scissorRect = new Rect(0f, 0f, 2f, 0.57f);

	static public void SetScissorRect (Camera cam, Rect r)
	{
		// Clamp into the 0..1 viewport: x = -0.2 with width 1 becomes x 0, width 0.8, and the
		// default width of 2 is cut to 1 - x.
		if (r.x < 0) {
			r.width += r.x;
			r.x = 0;
		}
		
		if (r.y < 0) {
			r.height += r.y;
			r.y = 0;
		}
		
		r.width = Mathf.Min(1 - r.x, r.width);
		r.height = Mathf.Min(1 - r.y, r.height);

		cam.rect = new Rect(0f, 0f, 1f, 1f);
		cam.ResetProjectionMatrix();
		Matrix4x4 m1 = cam.projectionMatrix;
		
        cam.rect = r;
		
		Matrix4x4 m2 = Matrix4x4.TRS(new Vector3(r.x, r.y, 0), 
                    Quaternion.identity, 
                    new Vector3(r.width, r.height, 1));
		
		Matrix4x4 m3 = Matrix4x4.TRS(new Vector3(1.0f/r.width-1, 1.0f/r.height-1, 0), 
					Quaternion.identity, 
					new Vector3(1.0f/r.width, 1.0f/r.height, 1));

		Matrix4x4 m4 = Matrix4x4.TRS(new Vector3(-r.x*2.0f/r.width, 
					-r.y*2.0f/r.height, 0), 
					Quaternion.identity, Vector3.one);

		cam.projectionMatrix = m4 * m3 * m1;
	}

	void OnPreRender() 
	{
		float AROffset = transform.parent.GetComponent<PuzzleAspectRatio>().AROffset;
		scissorRect.height =  AROffset * 0.56f;	//Convert to coordinates between (0,1)
		SetScissorRect(camera, scissorRect);
	}

}
