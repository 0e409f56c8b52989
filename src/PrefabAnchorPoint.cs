/*
 * Serialized x, y and scale values, exposed as a Vector3 position (z is 0) and scale (z is 1).
 */
using UnityEngine;

public class PrefabAnchorPoint : MonoBehaviour {
    public float x;
    public float y;
    public float scaleX;
    public float scaleY;

    public Vector3 Scale { get { return new Vector3(scaleX, scaleY, 1); } }
    public Vector3 Position { get { return new Vector3(x, y, 0); } }
}
