/*
 * Shows a message popup with a title, an optional button and an optional pointer arrow, and sizes
 * its frame to the text. Init sets the labels and stacks the message and button under the title by
 * their measured heights. It then scales the frame to the container plus a margin. The button runs
 * the given callback, or closes the topmost popup when there is none.
 */
using UnityEngine;

public class BaymaxPopupHandler : MonoBehaviour
{
	[SerializeField] GameObject m_button;
	[SerializeField] UILabel m_labelTitle;
	[SerializeField] UILabel m_labelMessage;
	[SerializeField] GameObject m_container;
	[SerializeField] UISlicedSprite m_frame;
	[SerializeField] GameObject m_panel;
	[SerializeField] GameObject m_arrow;

	GalnovoAction m_buttonCallback = null;
	
	void Awake()
	{
		UIEventListener.Get(m_button).onClick = OnButtonClick;
	}
	
	public void Init(string title, string message, string buttonText, GalnovoAction buttonCallback, HUDHandler.HUDTabs tab)
	{
		m_labelTitle.text = title;
		m_labelMessage.text = message;

		m_buttonCallback = buttonCallback;

		// A null or empty button text hides the button and also drops its height from the layout.
		if(string.IsNullOrEmpty(buttonText))
		{
			m_button.SetActive(false);
		}
		else
		{
			m_button.SetActive(true);
			m_button.GetComponentInChildren<UILabel>().text = buttonText;
		}

		// Each height is the label's bounds multiplied by its local scale, because the bounds are
		// measured relative to the label itself.
		float titleHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelTitle.transform).size.y * m_labelTitle.transform.localScale.y;
		float messageHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelMessage.transform).size.y * m_labelMessage.transform.localScale.y;
		float buttonHeight = m_button.activeSelf ? 94 : 0;

		m_labelMessage.transform.localPosition = new Vector3(0, -titleHeight - 15.0f, -1);
		m_button.transform.localPosition = new Vector3(0, m_labelMessage.transform.localPosition.y - messageHeight - buttonHeight*0.75f, 0);

		float containerHeight = NGUIMath.CalculateRelativeWidgetBounds(m_container.transform).size.y;

		m_frame.transform.localScale = new Vector3(600, containerHeight + 50.0f, 1);

		// The arrow is optional, and only the team and build tabs show it.
		if(m_arrow != null)
		{
			if(tab == HUDHandler.HUDTabs.TeamTab)
			{
				m_arrow.SetActive(true);
				m_arrow.transform.localPosition = new Vector3(-155, -240, -10);
			}
			else if(tab == HUDHandler.HUDTabs.BuildTab)
			{
				m_arrow.SetActive(true);
				m_arrow.transform.localPosition = new Vector3(50, -240, -10);
			}
			else
			{
				m_arrow.SetActive(false);
			}
		}
	}
	
	private void OnButtonClick(GameObject param)
	{
		if( m_buttonCallback == null ) {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		} else {
			m_buttonCallback.InvokeEvent();
		}
	}
}
