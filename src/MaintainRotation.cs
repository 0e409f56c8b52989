/*
 * Every frame, points this object's forward axis along m_faceDirection in world space, so its
 * facing stays fixed however its parents rotate.
 */
using UnityEngine;
using UnityExtensions;

public class MaintainRotation : MonoBehaviour 
{
	[SerializeField] Vector3 m_faceDirection;

	void Update () 
	{
		if(enabled)
		{
			transform.forward = m_faceDirection;
		}
	}
}
