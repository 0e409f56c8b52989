/*
 * Makes each assigned camera render only the layer this object is on.
 */
using UnityEngine;

public class UnitEvolveSetCamera : MonoBehaviour 
{
	[SerializeField]
	private Camera[] m_camera;

	public static GalnovoAction ON_END;

	void Start()
	{
		foreach( var cam in m_camera )
		{
			cam.cullingMask = 1 << gameObject.layer;
		}
	}

	void End()
	{
		
	}
}
