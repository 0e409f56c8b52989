/*
 * Shows an FPS label refreshed every half second, averaging timeScale/deltaTime over the frames
 * since the last refresh, and colors it red below 10, yellow below 24 and green otherwise.
 */
using UnityEngine;

public class FrameRate : MonoBehaviour {

	[SerializeField]
	UILabel		m_frameRate;

	float	m_accum   = 0; 
	int		m_frames  = 0;
	float	m_timeLeft = 0; //更新用の時間
	float	m_updateInterval = 0.5f;

	void Start () {

		//=== 初期化をします ===
		m_frameRate.text = string.Empty;
		
		//Frame Rate Objectの配置をします。
		transform.localPosition = new Vector3 (EvbeDor.EvbeDorUtilities.RootScreenWidth() / 2, EvbeDor.EvbeDorUtilities.RootScreenHeight() / 2, 0);
	}

	void Update (){
		m_timeLeft -= Time.deltaTime; 
		// At 60 frames per second with timeScale 1, each frame adds 60, so the average reads 60.00
		// FPS.
		m_accum    += Time.timeScale / Time.deltaTime; 
		++m_frames;

		//=== 割合の表示をします ===
		// 更新インターバルの間隔で表示を更新する
		if(m_timeLeft <= 0.0) {
			float fps = m_accum/m_frames; 

			string label = string.Format("{0:F2} FPS",fps); 
			m_frameRate.text = label;

			if (fps < 10)
				m_frameRate.color = Color.red;
			else if (fps < 24)
				m_frameRate.color = Color.yellow;
			else
				m_frameRate.color = Color.green;

			m_timeLeft = m_updateInterval; 
			m_accum	= 0.0F; 
			m_frames = 0;
		}
	}
}
