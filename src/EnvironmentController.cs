/*
 * Scrolls the battle background from one wave's stage to the next. StartMoving runs the party
 * forward by one stage (the first call of a battle only runs in from the start position), Update
 * moves the background toward that stage at a fixed speed, and IsMoving stays true until it is
 * there. RestorePosition puts it straight at the current stage, for a battle resumed from a save.
 */
using UnityEngine;

public class EnvironmentController : MonoBehaviour
{
	/// <summary>How far the background moves between two stages, in its parent's space.</summary>
	[SerializeField] private Vector3 m_stageOffset = new Vector3(-10f, 0f, 0f);
	/// <summary>Distance covered per second while moving.</summary>
	[SerializeField] private float m_speed = 10f;

	private Vector3 m_startPosition;
	private Vector3 m_target;
	private bool m_moving;
	private bool m_started;

	void Awake()
	{
		m_startPosition = transform.localPosition;
		m_target = m_startPosition;
	}

	public bool IsMoving()
	{
		return m_moving;
	}

	public void StartMoving(bool firstStart)
	{
		if (firstStart || !m_started)
		{
			m_target = m_startPosition;
			m_started = true;
		}
		else
		{
			m_target += m_stageOffset;
		}
		m_moving = true;
	}

	public void RestorePosition()
	{
		m_started = true;
		transform.localPosition = m_target;
		m_moving = false;
	}

	void Update()
	{
		if (!m_moving)
		{
			return;
		}
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, m_target, m_speed * Time.deltaTime);
		if (transform.localPosition == m_target)
		{
			m_moving = false;
		}
	}
}
