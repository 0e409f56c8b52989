/*
 * Drops a gem to its board slot after a regeneration: the task returned by generateTask speeds the
 * gem up like a falling object and lands it exactly on the target, and IsDropping is true while it
 * runs so that a gem is never given two drops at once.
 */
using System.Collections;
using UnityEngine;

public class GemMovement : MonoBehaviour
{
	/// <summary>Speed gained per second, in world units.</summary>
	public float acceleration = 40f;

	private bool m_dropping;

	public bool IsDropping
	{
		get { return m_dropping; }
	}

	public IEnumerator generateTask(Vector3 target)
	{
		m_dropping = true;
		float speed = 0f;
		while (transform.position != target)
		{
			speed += acceleration * Time.deltaTime;
			transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
			yield return null;
		}
		m_dropping = false;
	}
}
