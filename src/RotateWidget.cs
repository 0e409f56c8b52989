/*
 * Spins its object while m_start is set. In 3D mode it turns the object around m_rotateAxis each
 * frame; otherwise it sets the local rotation from elapsed time. Start copies m_play, and Reset
 * restores the rotation captured in Awake.
 */
using UnityEngine;


public class RotateWidget : MonoBehaviour 
{
	public bool m_3D = false;	
	public float m_rotateSpeed = 360.0f;
	public Vector3 m_rotateAxis = new Vector3(0, 0, -1);
	public bool m_play = true;	
	
	
	private float m_initialangle;
	private float m_angle;
	private float m_time;
	
	private bool m_start;
	private Quaternion m_initialRotation;
	
	// Use this for initialization
	void Awake ()
	{
		m_angle = 0.0f;
		m_time = 0.0f;
		m_initialRotation = this.transform.localRotation;
	}
	
	// Use this for initialization
	void Start () 
	{
		m_start = m_play;	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_start)
		{ 
			if(m_3D)
			{
				transform.Rotate(m_rotateAxis * Time.deltaTime * m_rotateSpeed);
			}
			else
			{
				float cycle = 360.0f / m_rotateSpeed;
				// The sine takes a constant, so the angle grows linearly: a speed of 360 gives a
				// cycle of 1 and 360 degrees per second, while a speed of 180 gives about 255.
				m_angle = Mathf.Abs(Mathf.Sin(Mathf.PI / cycle / 2) * m_time) * 360.0f;
				this.transform.localRotation = Quaternion.Euler(m_rotateAxis * m_angle);
				m_time += Time.deltaTime;
			}
		}
	}


	public void StartRotation()
	{
		m_start = true;
	}
	
	
	public void Stop()
	{
		m_start = false;
	}
	
	public void Reset()
	{
		m_start = false;
		m_time = 0.0f;
		transform.localRotation = m_initialRotation;
	}
}
