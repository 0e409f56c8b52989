/*
 * Shows the purchase disclaimer. Start sets the translated title, message and OK text, then lays
 * them out from the top down. OK closes the popup and records an analytics event. OnCheckBoxChange
 * enables or greys out the OK button according to a checkbox state.
 */
using UnityEngine;
using EvbeDor;

public class IAPDisclaimerPopupHandler : MonoBehaviour 
{
    [SerializeField]
    GameObject m_button;
	
	[SerializeField]
	GameObject m_checkbox;

	[SerializeField]
	UISprite m_checkBoxCross;

	[SerializeField]
	UILabel m_labelTitle;
	
	[SerializeField]
	UILabel m_labelMessage;
	
	[SerializeField]
	GameObject m_container;

	[SerializeField]
	UISlicedSprite m_frame;

    [SerializeField]
    GameObject m_panel;

	void Start () 
    {
		// The handler is assigned with = rather than +=, which replaces any click handler already
		// on the button.
		UIEventListener.Get(m_button).onClick = OnButtonClick;

        m_labelTitle.text = Text.Get("IAP_DISCLAIMER_TITLE");
        m_labelMessage.text = Text.Get("IAP_DISCLAIMER_ANDROID");     
        m_button.GetComponentInChildren<UILabel>().text = Text.Get("BUTTON_OK");

        float titleHeight;
        float messageHeight;
        float buttonSpace = 94;
        float finalY;

        // Widget bounds are local sizes, so they are multiplied by the label's scale to get the
        // height on screen.
        titleHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelTitle.transform).size.y * m_labelTitle.transform.localScale.y;
        messageHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelMessage.transform).size.y * m_labelMessage.transform.localScale.y;
        // The message is placed 15 units below the title, with z at -1.
        m_labelMessage.transform.localPosition = new Vector3(0, -titleHeight - 15f, -1f);
        // The gap under the message is 94 × 0.75 = 70.5. For example, with a title height of 40
        // and a message height of 200, the message sits at y = -55 and the button at -55 - 200 -
        // 70.5 = -325.5.
        m_button.transform.localPosition = new Vector3(0, m_labelMessage.transform.localPosition.y - messageHeight - buttonSpace * 0.75f, 0);

        finalY = NGUIMath.CalculateRelativeWidgetBounds(m_container.transform).size.y;
        // The frame is measured after everything has moved. It is 600 wide and its height is the
        // container's height plus 50, so a container 400 tall gives a frame 450 tall.
        m_frame.transform.localScale = new Vector3(600, finalY + 50, 1);
	}

   
    void OnCheckBoxChange(bool isChecked)
    {
        D.Log("IAP CHECK BOX: " + isChecked);
	    
		UISlicedSprite buttonFrame = m_button.GetComponentInChildren<UISlicedSprite>();
		UILabel buttonLabel = m_button.GetComponentInChildren<UILabel>();
		BoxCollider buttonCollider = m_button.GetComponent<BoxCollider>();
		
		// A checked box makes the button white and clickable. An unchecked box greys it and turns
		// off its collider, so it stops taking clicks. Any part that is missing is skipped.
		if ( isChecked ) 
		{
			if (buttonFrame != null)
				buttonFrame.color = Color.white;
			if (buttonLabel != null)
				buttonLabel.color = Color.white;
			if (buttonCollider != null)
				buttonCollider.enabled = true;
		}
		else
		{
			if (buttonFrame != null)
				buttonFrame.color = Color.gray;
			if (buttonLabel != null)
				buttonLabel.color = Color.gray;
			if (buttonCollider != null)
				buttonCollider.enabled = false;
		}
    }

    void OnButtonClick(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();

        // The 2 and the event name are passed to the analytics call exactly as written.
        AnalyticsManager.trackFirstTimeUserQuestExperience(2, "iap_disclaimer_dismissed");
    }
}
