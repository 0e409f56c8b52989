/*
 * Shows one mailbox list row with its title, remaining time and a read or unread icon taken from
 * its InboxObject. Refresh needs m_inboxObject set and returns early without it. Clicking the
 * detail button marks an unread message read and updates the HUD unread count. It then raises the
 * static OnInboxDetailButtonClicked with the broadcast flag and message ID so a listener can open
 * the details.
 */
using UnityEngine;
using EvbeDor;

public class InboxObjectScript : MonoBehaviour 
{	
	public InboxObject m_inboxObject;
	
	public GameObject m_detailButton;
	
	public UILabel m_titleLabel;
	public UILabel m_timeLabel;
	public UILabel m_detailButtonLabel;
	
	public UISprite m_icon;
	
	public static GalnovoAction OnInboxDetailButtonClicked;
	
	// Use this for initialization
	void Start () 
	{
		UIEventListener.Get(m_detailButton.gameObject).onClick += OnButtonClicked;
		m_detailButtonLabel.text = Text.Get("BUTTON_DETAIL").ToUpper();
		UnityExtensions.GeneralExtensions.ConstraintSize(m_detailButtonLabel);
	}

	public void Refresh()
	{
		if(m_inboxObject == null)
		{
			return;
		}
		
		m_titleLabel.text = m_inboxObject.Title;
		// Resets the title scale to 45 before ConstraintSize on every refresh, so shrinking always
		// starts from the same base size.
		m_titleLabel.transform.localScale = new Vector3(45.0f, 45.0f, 0.0f);
		UnityExtensions.GeneralExtensions.ConstraintSize(m_titleLabel);
		
		m_timeLabel.text = m_inboxObject.GetTimeLeftString();
		
		if(m_inboxObject.IsRead())
		{
			m_icon.spriteName = "icon_mail_read";
		}
		else
		{
			m_icon.spriteName = "icon_mail_unread";
		}
    }
	
	public void OnButtonClicked(GameObject param)
	{
		D.Log("DEBUG_INBOX: Detail button has been clicked");
		
		// Only the first click on an unread message changes state and the unread count.
		if(!m_inboxObject.IsRead())
		{
			m_inboxObject.SetIsRead();
			m_icon.spriteName = "icon_mail_read";

			Service.Get<HUDService>().UpdateUnreadInboxCount();
		}
		
		OnInboxDetailButtonClicked.InvokeEvent(m_inboxObject.IsBroadcast, m_inboxObject.MessageID);
	}
}
