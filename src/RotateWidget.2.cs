/*
 * Spins its transform while m_start is set. In 3D mode it turns by m_rotateSpeed degrees per
 * second about m_rotateAxis. Otherwise it sets an absolute angle computed from elapsed time. Reset
 * stops the spin and restores the rotation captured in Awake.
 */
using UnityEngine;

public class RotateWidget : MonoBehaviour {
	
	public bool m_play = true;
	public Vector3 m_rotateAxis = new Vector3(0, 0, -1);
	public float m_rotateSpeed = 360.0f; //deg/s
	public bool m_3D = false;
	float m_initialangle;
	float m_angle;
	float m_time;
	bool m_start;
	Quaternion m_initialRotation;

	void Awake() {
		m_angle = 0.0f;
		m_time = 0.0f;
		// Captured in Awake so Reset can return to the starting pose.
		m_initialRotation = transform.localRotation;
	}
	
	// Use this for initialization
	void Start () 
	{
		
		m_start = m_play;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_start == true) {
			if ( m_3D ) {
				this.transform.Rotate( m_rotateAxis * Time.deltaTime * m_rotateSpeed );
			}
			else {
				// With speed 360, angleAccel is 1 and the sine of π/2 is 1, so the angle is 360 ×
				// time: one full turn per second.
				float angleAccel = 360.0f / m_rotateSpeed;
				m_angle = Mathf.Abs(Mathf.Sin (Mathf.PI / angleAccel / 2.0f) * (m_time))* 360.0f;
				transform.localRotation = Quaternion.Euler(m_rotateAxis * m_angle);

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
		// Zeroing time means the non-3D angle restarts from 0 when rotation resumes.
		m_time = 0;
		transform.localRotation = m_initialRotation;
	}
}
