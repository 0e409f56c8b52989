using UnityEngine;

public class PointToObjectWithName : MonoBehaviour {

    public string pointeeName;
	// Use this for initialization
	void Start () {
        GameObject pointee = GameObject.Find(pointeeName);
        if (pointee == null) return;
        // The pointee's camera is found on its parents, so the pointee must sit under a camera.
        Camera pointeeSceneCamera = pointee.GetComponentInParent<Camera>();
        if (pointeeSceneCamera == null) return;
        
        // Determine the pointee's location relative to the pointee's scene camera.
        Vector3 screenPos = pointeeSceneCamera.WorldToScreenPoint(pointee.transform.position);

        // Determine the pointer's camera
        Camera pointerSceneCamera = GetComponentInParent<Camera>();
        // Converts through screen space so that the pointer, under a different camera, appears
        // over the pointee. The screen z, a depth, is carried across.
        Vector3 pointerScenePos = pointerSceneCamera.ScreenToWorldPoint(screenPos);

        gameObject.transform.position = pointerScenePos;
	}
}
