using System;
using EvbeDor;
using UnityExtensions;
using UnityEngine;

// Details button for each inbox object.
public class InboxObjectScript : MonoBehaviour 
{
	// References.
	public InboxObject		m_inboxObject = null;
	public GameObject		m_detailButton = null;
	public UILabel			m_titleLabel = null;
	public UILabel			m_timeLabel = null;
	public UILabel			m_detailButtonLabel = null;
    public UISprite         m_icon = null;

    // Delegates.
    public static GalnovoAction	OnInboxDetailButtonClicked;
	
	// Use this for initialization
	void Start () 
	{
		// Add delegates to buttons.
		UIEventListener.Get(m_detailButton.gameObject).onClick += OnButtonClicked;

		// Localization
        m_detailButtonLabel.text = Text.Get("BUTTON_DETAIL", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_detailButtonLabel.ConstraintSize();
    }
	
	// Refresh details.
	public void Refresh()
	{
        // A row without data is left showing whatever it last displayed.
        if(m_inboxObject == null)
        {
            return;
        }

		m_titleLabel.text = m_inboxObject.Title;
        // The scale is reset before sizing, so the label constraint starts from the same size each
        // time.
        m_titleLabel.transform.localScale = new Vector3(45f, 45f, 0f);
		m_titleLabel.ConstraintSize();

        // Refresh object time left in seconds string.
        m_timeLabel.text = m_inboxObject.GetTimeLeftString();
		
		
		// Greyscale the icon if mail has been read.
        if (m_inboxObject.IsRead() == true)
        {
            m_icon.color = Color.gray;
        }
        else
        {
            m_icon.color = Color.white;
        }		
	}

    public void OnButtonClicked(GameObject param)
    {
        D.Log("DEBUG_INBOX: Detail button has been clicked");

        // Set read condition.
        if (m_inboxObject.IsRead() == false)
        {
            // The read state and the HUD count are updated only on the first open of an unread
            // message.
            m_inboxObject.SetIsRead();
            m_icon.color = Color.gray;

            // Update the unread inbox count on the HUD.
            Service.Get<HUDService>().UpdateUnreadInboxCount();
        }

        // Send signal to pop up detail menu.
        OnInboxDetailButtonClicked.InvokeEvent(m_inboxObject.IsBroadcast, m_inboxObject.MessageID);
    }
}
