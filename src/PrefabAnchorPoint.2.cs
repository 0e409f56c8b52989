/*
 * Holds a serialized anchor offset and scale, exposed as Vector3 values with z set to 0 for
 * position and 1 for scale.
 */
using UnityEngine;

public class PrefabAnchorPoint : MonoBehaviour
{
	public float x;
	public float y;
	public float scaleX;
	public float scaleY;

	public Vector3 Scale{
		get{
			return new Vector3(scaleX, scaleY, 1.0f);
		}
	}

	public Vector3 Position{
		get{
			return new Vector3(x, y, 0.0f);
		}
	}
}
