/**
 * ChangeAlpha.cs
 * 
 * To change child widgets aa alpha.
 * To use this script, instead of execute as each ui widget has color's alpha value.
 */

using UnityEngine;

/// <summary>
/// Change alpha.
/// </summary>
public class ChangeAlpha : MonoBehaviour
{	
    /// <summary>
    /// Filled once in Init. GetComponentsInChildren also returns this object's own widget, and
    /// widgets added later are missed until Init runs again.
    /// </summary>
    UIWidget[] m_widgets;
	UIWidget m_widget;
	
	/// <summary>
	/// The alpha.
	/// </summary>
	public float m_alpha = 1.0f;
    /// <summary>
    /// The change children.
    /// </summary>
    public bool  m_changeChildren = true;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        m_widget = gameObject.GetComponent<UIWidget>();
        m_widgets = gameObject.GetComponentsInChildren<UIWidget>();
		
		// Applied immediately so the alpha shows before the first Update.
		Active();
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
		Active();
    }
	
	/// <summary>
	/// Active this instance.
	/// </summary>
	private void Active()
	{
		// Init can be called from outside while disabled; this keeps such a call from applying
		// alpha.
		if( !enabled ) return;
		
        // Only the alpha is replaced; red, green and blue are kept. The value is written every
        // frame, so it overrides alpha set anywhere else.
        if (m_changeChildren == true && m_widgets != null)
        {
            foreach (UIWidget widget in m_widgets)
            {
                widget.color = new Color( widget.color.r, widget.color.g, widget.color.b, m_alpha );
            }
        }
        else if (m_widget != null)
        {
            m_widget.color = new Color( m_widget.color.r, m_widget.color.g, m_widget.color.b, m_alpha );
        }
	}
}
