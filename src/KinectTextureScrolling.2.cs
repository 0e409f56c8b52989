/*
 * Scrolls a UITexture's UV rectangle over time when m_isTexture is set. On each axis the offset is
 * elapsed time multiplied by m_speedX or m_speedY, so the speeds are in UV units per second.
 */
using UnityEngine;
public class KinectTextureScrolling : MonoBehaviour
{
	public bool m_isTexture = false;
	public Vector2     uvAnimationRate = new Vector2( 1.0f, 0.0f );

	UITexture m_texture;
	
	Vector2     m_offset;
	
	public bool m_moveX;
	public bool m_moveY;
	public float m_speedX = 0.005f;
	public float m_speedY = 0.005f;
	public Color m_color = default(Color);
	
	//boolean flags
	bool m_scroll;
	
	float passtimeX;
	float passtimeY;
	void Start()
	{
		if( m_isTexture){
			m_texture = this.gameObject.GetComponent<UITexture>();
		}
	}
	void Update()
	{
		if( m_isTexture ) {
			Rect uvRect = m_texture.uvRect;
			float xvalue = uvRect.x;
			float yvalue = uvRect.y;
			
			passtimeX += Time.deltaTime;
			passtimeY += Time.deltaTime;
			
			m_texture.uvRect = new Rect(passtimeX*m_speedX, passtimeY*m_speedY, 1.0f, 1.0f);
			
			// Each timer restarts once its offset passes one full UV span. At 0.005 per second
			// that takes just over 200 seconds, and the reset value shows from the next frame.
			if(Mathf.Abs(passtimeX*m_speedX) > 1.0f)
			{
				passtimeX = 0;
			}
			if(Mathf.Abs(passtimeY*m_speedY) > 1.0f)
			{
				passtimeY = 0;
			}
		}
	}
}
