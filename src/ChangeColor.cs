/**
 * ChangeColor.cs
 * 
 * To change child widgets as the color we want.
 * To use this script, instead of execute as each ui widget has color.
 */

using UnityEngine;

/// <summary>
/// Change color.
/// </summary>
public class ChangeColor : MonoBehaviour
{	
    /// <summary>
    /// Filled in Awake and includes this object's own widget; widgets added later are not tinted.
    /// </summary>
    UIWidget[] m_widgets;
	/// <summary>
	/// The red.
	/// </summary>
	public float m_r = 255f;
	/// <summary>
	/// The green.
	/// </summary>
	public float m_g = 255f;
	/// <summary>
	/// The blue.
	/// </summary>
	public float m_b = 255f;
	/// <summary>
	/// The alpha.
	/// </summary>
	public float m_a = 1f;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
        m_widgets = gameObject.GetComponentsInChildren<UIWidget>();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
    {
        foreach (UIWidget widget in m_widgets)
        {
			// The color channels use a 0–255 scale and are divided here, while m_a is already 0–1.
			// For example, m_r = 128 gives 0.502. The whole color is overwritten every frame.
			widget.color = new Color( m_r / 255f, m_g / 255f, m_b / 255f, m_a );
        }
    }
}
