/*
 * Moves this object so that, through its own camera, it appears over the object named pointeeName.
 * It converts the target's position to screen space with the target's camera, then back to world
 * space with this object's camera.
 */
using UnityEngine;

public class PointToObjectWithName : MonoBehaviour
{
    public string pointeeName;

    // Use this for initialization
    void Start()
    {
        // Runs once in Start. It does nothing if the named object is missing or has no camera
        // among its parents.
        GameObject gameObj = GameObject.Find(pointeeName);
        if (gameObj == null)
        {
            return;
        }
        Camera camera = gameObj.GetComponentInParent<Camera>();
        if (camera == null)
        {
            return;
        }

        Vector3 screenPos =  camera.WorldToScreenPoint(gameObj.transform.position);
        
        Camera theCamera = GetComponentInParent<Camera>();
        Vector3 newPos = theCamera.ScreenToWorldPoint(screenPos);
        gameObject.transform.position = newPos;
    }
}
