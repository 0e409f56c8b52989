/*
 * Scrolls a UITexture's UV window over time when m_isTexture is set; the texture is fetched once
 * in Start, and each Update moves the rect's offset by elapsed time times speed.
 */
using UnityEngine;

public class KinectTextureScrolling : MonoBehaviour {
	public float m_speedX = 0.005f;
	public float m_speedY = 0.005f;
	public bool m_isTexture = false;
	public bool m_moveX = false;
	public bool m_moveY = false;
	public Color m_color = new Color();

	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );

	UITexture m_texture;
	Vector2 m_offset;
	
	private bool m_scroll = false;
	private float passtimeX = 0;
	private float passtimeY = 0;

	// Use this for initialization
	void Start () {
		if (m_isTexture) {
			m_texture = gameObject.GetComponent<UITexture>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (m_isTexture) {
			passtimeX += Time.deltaTime;
			passtimeY += Time.deltaTime;

			m_texture.uvRect = new Rect( 
			                            passtimeX * m_speedX, 
			                            passtimeY * m_speedY, 
			                            1f, 
			                            1f);

			// At the default 0.005 the offset grows 0.005 per second and passes 1 just after 200
			// seconds, when the timer resets to 0; Abs makes negative speeds reset the same way.
			if (Mathf.Abs(passtimeX * m_speedX)> 1.0f) passtimeX = 0;
			if (Mathf.Abs(passtimeY * m_speedY)> 1.0f) passtimeY = 0;
		}
	}
}
