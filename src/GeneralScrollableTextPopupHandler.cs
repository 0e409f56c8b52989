/*
 * A notice with a title, scrolling text and one button. Init fills the labels, scrolls to the
 * start and sizes the content's collider to the text. The button and back key only invoke the
 * callback, so closing the popup is left to that callback.
 */
using System;
using UnityEngine;
using UnityExtensions;

//==============================================================================
// GENERAL SCROLLABLE TEXT POPUP
//==============================================================================
public class GeneralScrollableTextPopupHandler : MonoBehaviour
{
	[SerializeField] private UILabel m_titleLabel;
	[SerializeField] private UILabel m_scrollableTextLabel;
	[SerializeField] private UILabel m_buttonLabel;

	[SerializeField] private GameObject m_scrollPanel;
	[SerializeField] private GameObject m_scrollPanelContent;
	
	private GalnovoAction m_callback;
	
	//==============================================================================
	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
    }
	
	//==============================================================================
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
    }
	
	//==============================================================================
	public void Init(string title, string message, string buttonLabel, GalnovoAction callback)
    {
        this.m_titleLabel.text = title.ToUpper();
		this.m_titleLabel.ConstraintSize();
		
		this.m_scrollableTextLabel.text = message;

		this.m_buttonLabel.text = buttonLabel.ToUpper();
		this.m_buttonLabel.ConstraintSize();
		
		// Resetting the draggable panel before measuring puts the scroll view at its start for the
		// new text.
		this.m_scrollPanel.GetComponentInChildren<UIDraggablePanel>().ResetPosition();
		Vector3 labelBounds = NGUIMath.CalculateRelativeWidgetBounds(this.m_scrollPanelContent.transform).size;
		// The collider covers the whole content so it can be dragged anywhere on the text. Its
		// centre sits at half width and minus half height, for content that extends right and down
		// from its origin, and z -5 puts it in front. E.g. content 400 by 900 gives centre (200,
		// -450, -5).
		this.m_scrollPanelContent.GetComponent<BoxCollider>().size = labelBounds;
		this.m_scrollPanelContent.GetComponent<BoxCollider>().center = new Vector3(labelBounds.x * 0.5f, labelBounds.y * -0.5f, -5);
		
		this.m_callback = callback;
	}
	
	//==============================================================================
	private void OnAndroidBackButton()
	{
		// Back passes null because the parameter is not used.
		this.OnButtonClicked(null);
	}
	
	//==============================================================================
	private void OnButtonClicked(GameObject param)
	{
		if (this.m_callback != null)
		{
			this.m_callback.InvokeEvent();
		}
	}
}
