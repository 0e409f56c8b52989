/*
 * Shows the Android IAP disclaimer with one OK button. Start localizes the texts, then stacks the
 * message and button under the title using measured heights and sizes the frame to fit. OK closes
 * the popup and logs a first-time-user analytics step.
 */
using UnityEngine;
using UnityExtensions;

public class IAPDisclaimerPopupHandler : MonoBehaviour
{
	public IAPDisclaimerPopupHandler()
	{
	}

	#region Editor parameters
	[SerializeField] private GameObject m_button;
	[SerializeField] private UILabel m_labelTitle;
	[SerializeField] private UILabel m_labelMessage;
	[SerializeField] private GameObject m_container;
	[SerializeField] private UISlicedSprite m_frame;
	[SerializeField] private GameObject m_panel;
	#endregion

	private void Start()
	{
		// Uses = rather than +=, so this replaces any click handler already on the button.
		UIEventListener.Get(m_button).onClick = OnButtonClick;

		m_labelTitle.text = Text.Get("IAP_DISCLAIMER_TITLE");
		m_labelMessage.text = Text.Get("IAP_DISCLAIMER_ANDROID");
		m_button.GetComponentInChildren<UILabel>().text = Text.Get("BUTTON_OK");

		var titleHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelTitle.transform).size.y * m_labelTitle.transform.localScale.y;
		var messageHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelMessage.transform).size.y * m_labelMessage.transform.localScale.y;
		// hardcode button height
		var buttonHeight = 94;

		// The message goes 15 units below the title's scaled height; a title 40 tall puts it at y
		// = -55.
		m_labelMessage.transform.localPosition = new Vector3(0, -titleHeight - 15, -1);
		// The button goes under the message's bottom edge by three quarters of the fixed 94
		// height: a message at -55 and 200 tall gives -255 - 70.5 = -325.5.
		m_button.transform.localPosition = new Vector3(0, m_labelMessage.transform.localPosition.y - messageHeight - buttonHeight*0.75f, 0);

		// The container is measured after the moves above, so the frame, 600 wide, is 50 taller
		// than the laid-out content.
		var containerHeight = NGUIMath.CalculateRelativeWidgetBounds(m_container.transform).size.y;
		m_frame.transform.localScale = new Vector3(600, containerHeight + 50, 1);
	}

	private void OnButtonClick(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		AnalyticsManager.trackFirstTimeUserQuestExperience(2, "iap_disclaimer_dismissed");
	}
}
