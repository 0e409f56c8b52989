/*
 * The lock shown on an encrypted gem. When the lock breaks, the board swaps an empty cell in and
 * StartExplodeAnimation plays the break on the old gem, which removes itself afterwards; destroyed
 * is set from that moment so the lock is broken only once.
 */
using UnityEngine;

public class EncryptGemDisplayController : MonoBehaviour
{
	/// <summary>Effect played where the lock breaks; may be left empty.</summary>
	[SerializeField] private GameObject m_explodeEffect;
	/// <summary>Seconds the gem stays for the break before it is removed.</summary>
	[SerializeField] private float m_explodeDuration = 0.5f;

	public bool destroyed;

	public void StartExplodeAnimation()
	{
		if (destroyed)
		{
			return;
		}
		destroyed = true;
		if (m_explodeEffect != null)
		{
			Instantiate(m_explodeEffect, transform.position, transform.rotation);
		}
		Destroy(gameObject, m_explodeDuration);
	}
}
