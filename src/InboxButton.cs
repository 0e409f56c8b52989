/*
 * Shows the unread-mail badge on the inbox button and decides what a press on it does. Start asks
 * InboxService for inbox data and redraws the badge at once and again when the data arrives. A
 * press shows a network notice, a no-mail popup, or the inbox popup, depending on network state
 * and whether the inbox is empty.
 */
using EvbeDor;
using UnityEngine;

// Reading service.
public class InboxButton : MonoBehaviour 
{
	// Inbox button has been pressed
	public GameObject 		m_inboxButton = null;

	// Unread mail count.
	public GameObject		m_inboxIndicatorObject = null;

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}
	
	// Use this for initialization
	void Start() 
	{
        // The click handler is added in Start, so it is added once per Start.
        UIEventListener.Get(m_inboxButton.gameObject).onClick += OnInboxButtonClicked;

		// Request inbox info from the server
		InboxService inboxService = Service.Get< InboxService >();
		// The callback redraws the badge when the server answers. The call right after it shows
		// whatever count is already cached.
		inboxService.GetInboxData( (action) =>
		{
			RefreshInboxCountLabel();
		} );
		
		// Refresh inbox label
		RefreshInboxCountLabel();
	}

	// Refresh unread mail count.
	void RefreshInboxCountLabel()
	{
		int mailCount = Service.Get<InboxService>().GetUnreadInboxCount();
		if(m_inboxIndicatorObject != null)
		{
			if(mailCount > 0)
			{
				m_inboxIndicatorObject.SetActive(true);
				// Iterating a transform visits only direct children, so the count label must be an
				// immediate child named exactly "Label".
				foreach(Transform t in m_inboxIndicatorObject.transform)
				{
					if(t.name == "Label")
					{
						t.gameObject.GetComponent< UILabel >().text = mailCount.ToString();
						break;
					}
				}
			}
			else
			{
				m_inboxIndicatorObject.SetActive(false);
			}

			D.Log(string.Format("Refreshing inbox count label with {0} unread mail!", mailCount));
		}
	}
	
	// Invokes open inbox
	void OnInboxButtonClicked (GameObject param)
	{
		D.Log("DEBUG_QUEST: Inbox Button has been pressed");

        // The network check comes first, so an offline player never reaches the empty-inbox check.
        if(EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable();
        }
        else
        {
            // An empty inbox shows an OK popup whose button closes only that popup, and the inbox
            // popup is not opened.
            if(Service.Get<InboxService>().IsInboxEmpty())
            {
                string closeBtnTxt = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
                PopupService popup = Service.Get<PopupService>();
                popup.ShowGeneralPopup(Text.Get("POPUP_INBOX_NO_MAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("POPUP_INBOX_NO_MAIL_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors, closeBtnTxt,
                    new GalnovoAction((action) =>
                    {
                        Service.Get<PopupService>().CloseTopestPopup(false);
                    }),
                    string.Empty, null, false, false);
                return;
            }

            // The current top popup is closed before the inbox popup opens, so they do not stack.
            Service.Get<PopupService>().CloseTopestPopup(false);
            Service.Get<PopupService>().ShowInboxPopup();
        }
	}
}
