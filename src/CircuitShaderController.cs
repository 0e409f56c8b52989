/*
 * Sweeps the "_Mask" texture offset of this object's UITexture from -0.5 to just past 0.5 at speed
 * units per second. It then pauses for delay seconds and repeats.
 */
using UnityEngine;

/// <summary>
/// Circuit shader controller.
/// </summary>
public class CircuitShaderController : MonoBehaviour
{	
	/// <summary>
	/// The speed.
	/// </summary>
	public float speed = 1f;
	/// <summary>
	/// The delay.
	/// </summary>
	public float delay = 3f;
	
	private float position;
	private float time;
	
	private UITexture m_texture;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		m_texture = gameObject.GetComponent<UITexture>();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		if( time < delay )
		{
			time += Time.deltaTime;
			
			// During the pause, the offset is not written, so the mask holds its last position.
			// With speed 1, one sweep takes about a second.
			position = -0.5f;
		}
		else
		{
			position += speed * Time.deltaTime;
			
			m_texture.material.SetTextureOffset("_Mask", new Vector2(position, 0f) );
			
			if( position > 0.5f )
			{
				time = 0f;
			}
		}
	}
}
