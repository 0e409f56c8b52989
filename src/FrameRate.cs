/*
 * Shows the average frame rate of each half-second interval in a UILabel, coloured red below 10,
 * yellow below 24 and green otherwise.
 */
using EvbeDor;
using UnityEngine;

public class FrameRate : MonoBehaviour
{
    [SerializeField] private UILabel m_frameRate;

    private float m_accum;
    private int m_frames;
    private float m_timeLeft;
    private float m_updateInterval = 0.5f;

	private void Start () 
    {
        m_frameRate.text = string.Empty;

        // Places the meter at half of RootScreenWidth and RootScreenHeight in local coordinates.
        transform.localPosition = new Vector3(EvbeDorUtilities.RootScreenWidth() / 2,
            EvbeDorUtilities.RootScreenHeight() / 2,
            0.0f);
	}
	
	private void Update () 
    {
        m_timeLeft -= Time.deltaTime;
        // Adds up each frame's instantaneous rate scaled by timeScale, so the meter reads 0 FPS
        // while timeScale is 0.
        m_accum += Time.timeScale / Time.deltaTime;
        ++m_frames;

        // Interval ended - update GUI text and start new interval
        if (m_timeLeft <= 0.0)
        {
            // This is the average of the per-frame rates. For example, 30 frames of 1/60 s at
            // timeScale 1 sum to 1800, giving 60.00 FPS. m_timeLeft starts at 0, so the first
            // reading covers a single frame.
            float fps = m_accum / m_frames;
            string format = System.String.Format("{0:F2} FPS", fps);
            m_frameRate.text = format;

            if (fps < 10.0f)
            {
                m_frameRate.color = Color.red;
            }
            else if (fps < 24.0f)
            {
                m_frameRate.color = Color.yellow;
            }
            else
            {
                m_frameRate.color = Color.green;
            }

            m_timeLeft = m_updateInterval;
            m_accum = 0.0f;
            m_frames = 0;
        }
    }
}
