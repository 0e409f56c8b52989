/*
 * Runs the inbox popup. Init fills a scrolling grid with one prefab per message from InboxService.
 * Static events from the list items and the detail panel switch between the list view (m_main) and
 * the detail view (m_details). Claiming a reward, or closing a claimed message, deletes the grid
 * row and the service entry with that message ID; if none are left, a notice popup leads back to
 * the social popup. When the app pauses or quits, or the scene is destroyed, InboxService is asked
 * to update the server's inbox data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class InboxScene : MonoBehaviour
{
	public GameObject m_main;
	public GameObject m_details;
	public GameObject m_backButton;
	
	public GameObject m_scrollPanel;
	public UILabel m_titleLabel;

	/// <summary>
	/// Set to true only by OpenDetails. While true, closing the details closes the top popup
	/// instead of returning to the list.
	/// </summary>
	private bool m_news_link = false;
	//-------------------Monobehaviour messages after this ----------------------------------------------------------------
	private void OnEnable()
	{
		// These are static events. Each one is removed again in OnDisable, so handlers fire only
		// while this object is enabled.
		InboxObjectScript.OnInboxDetailButtonClicked += OnDetailButtonClicked;
		InboxDetails.OnInboxDetailCloseButtonClicked += OnDetailCloseButtonClicked;
		InboxDetails.OnInboxDetailClaimRewardsButtonClicked += OnDetailClaimRewardsButtonClicked;
		ADUtilServiceManager.onAndroidBackClicked += OnInboxBackButtonClicked;
	}

	private void OnDisable()
	{
		InboxObjectScript.OnInboxDetailButtonClicked -= OnDetailButtonClicked;
		InboxDetails.OnInboxDetailCloseButtonClicked -= OnDetailCloseButtonClicked;
		InboxDetails.OnInboxDetailClaimRewardsButtonClicked -= OnDetailClaimRewardsButtonClicked;
		ADUtilServiceManager.onAndroidBackClicked -= OnInboxBackButtonClicked;
	}
	
	private void Awake()
	{
		AnalyticsManager.trackViewCount("INBOX_PAGE");
	}
	
	private void Start()
	{
		
	}
	
	public void Init()
	{
		// Each call adds another click handler to the back button and starts another fill of the
		// grid.
		UIEventListener.Get(m_backButton.gameObject).onClick += OnInboxBackButtonClicked;

		m_titleLabel.SetLocalizedText("HUD_INBOX");

		m_main.SetActive(true);
		m_details.SetActive(false);

		StartCoroutine(PopulateScrollPanel());
	}
	
	private void OnApplicationPause(bool paused)
	{
		// Only the pausing transition sends data; resuming does nothing.
		if(paused)
		{
			D.Log("DEBUG_INBOX: updating server...");
			if(null != Service.Get<InboxService>())
				Service.Get<InboxService>().UpdateServerInboxData();
		}
	}
	
	void OnApplicationQuit()
	{
		D.Log("DEBUG_INBOX: updating server...");
		if(null != Service.Get<InboxService>())
			Service.Get<InboxService>().UpdateServerInboxData();
	}
	
	void OnDestroy()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnDetailCloseButtonClicked;
		D.Log("DEBUG_INBOX: updating server...");
		if(null != Service.Get<InboxService>())
			Service.Get<InboxService>().UpdateServerInboxData();
	}
	//------------------------- All Hooked Events below -------------------------------------------------------
	IEnumerator PopulateScrollPanel()
	{
		// Rows are added only after the end of the current frame, so Init returns before any item
		// exists.
		yield return new WaitForEndOfFrame();
		
		Transform grid = m_scrollPanel.transform.Find("Grid");
		List<InboxObject> inbox_object_list = Service.Get<InboxService>().GetAllInboxObject();
		
		int index = 0;
		while(index < inbox_object_list.Count)
		{
			InboxObject inbox_object = inbox_object_list[index];
			GameObject inbox_item = NGUITools.AddChild(grid.gameObject, Resources.Load("Inbox/InboxObject") as GameObject);
			// The message is assigned before Refresh is called on the new row.
			inbox_item.GetComponent<InboxObjectScript>().m_inboxObject = inbox_object;
			inbox_item.GetComponent<InboxObjectScript>().Refresh();
			
			index++;
		}
		
		// Lays out the new rows, then moves the scroll panel back to its start.
		grid.gameObject.GetComponent<UIGrid>().Reposition();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	public void OpenDetails(InboxObject inbox_object)
	{
		m_main.SetActive(false);
		m_details.SetActive(true);
		// Opening details this way also sets m_news_link, which changes how the close handler
		// below behaves.
		ADUtilServiceManager.onAndroidBackClicked += OnDetailCloseButtonClicked;
		
		m_details.GetComponent<InboxDetails>().m_inboxObject = inbox_object;
		m_details.GetComponent<InboxDetails>().Refresh();
		
		m_news_link = true;
	}
	
	public void OnInboxBackButtonClicked()
	{
		// This parameterless overload serves the Android back event, and the GameObject overload
		// serves the NGUI click listener. Both close the top popup and show the social popup.
		OnInboxBackButtonClicked(null);
	}
	
	public void OnInboxBackButtonClicked(GameObject param)
	{
		D.Log("DEBUG_INBOX: Back Button has been pressed");
		Service.Get<PopupService>().CloseTopestPopup();
		Service.Get<PopupService>().ShowSocialPopup();
	}
	
	private void OnDetailButtonClicked(object[] param)
	{
		// param must be [bool is_broadcast, int message_id]; other types throw InvalidCastException.
		bool is_broadcast = (bool)param[0];
		int message_id = (int)param[1];
		
		m_news_link = false;
		m_main.SetActive(false);
		m_details.SetActive(true);
		// The Android back button now closes the details. This handler is removed when the details
		// close, a claim returns to the list or the scene is destroyed.
		ADUtilServiceManager.onAndroidBackClicked += OnDetailCloseButtonClicked;
		
		InboxObject inbox_object = Service.Get<InboxService>().GetInboxObject(is_broadcast, message_id);
		if(inbox_object == null)
			return ;
		m_details.GetComponent<InboxDetails>().m_inboxObject = inbox_object;
		m_details.GetComponent<InboxDetails>().Refresh();
	}
	
	private void OnDetailCloseButtonClicked()
	{
		OnDetailCloseButtonClicked(null);
	}
	
	private void OnDetailCloseButtonClicked(object[] param)
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnDetailCloseButtonClicked;
		if(m_news_link)
		{
			Service.Get<PopupService>().CloseTopestPopup();
		}
		else
		{
			m_main.SetActive(true);
			m_details.SetActive(false);
		}
		
		// A close with no data, such as from the Android back button, stops here. For example,
		// [true, 7] means message 7 was claimed, and its row is removed.
		if(param == null || param.Length <= 0)
			return ;
		
		bool is_message_claimed = false;
		if(param[0] is bool)
			is_message_claimed = (bool)param[0];
		
		if(is_message_claimed)
		{
			try
			{
				// A non-int second element is caught and logged. A missing second element is not
				// caught here.
				int connect_message_id = (int)param[1];
				m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
				// Starting the coroutine by name passes the id as its single argument.
				StartCoroutine("RefreshScrollPanel", connect_message_id);
			}
			catch(System.InvalidCastException e)
			{
				D.Error(e);
			}
		}
	}
	
	private void OnDetailClaimRewardsButtonClicked(object[] param)
	{
		bool is_broadcast = (bool)param[0];
		int id = (int)param[1];
		
		// Broadcast messages are ignored, and the view stays on the details. For example, [false, 7]
		// returns to the list and removes message 7.
		if(is_broadcast)
			return ;
		
		m_details.SetActive(false);
		m_main.SetActive(true);
		ADUtilServiceManager.onAndroidBackClicked -= OnDetailCloseButtonClicked;
		
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		
		StartCoroutine("RefreshScrollPanel", id);
	}
	
	private IEnumerator RefreshScrollPanel(int id)
	{
		Transform grid = m_scrollPanel.transform.Find("Grid");
		// Only the first row whose message ID matches is destroyed, together with its service
		// entry. If no row matches, nothing is removed.
		foreach(Transform child in grid)
		{
			if(child.gameObject.GetComponent<InboxObjectScript>().m_inboxObject.MessageID == id)
			{
				Destroy(child.gameObject);
				Service.Get<InboxService>().RemoveInboxObjectByMessageID(false, id);
				break;
			}
		}
		
		// Destroy takes effect after the current frame. Waiting here keeps the removed row out of
		// the Reposition call below.
		yield return new WaitForEndOfFrame();
		
		if(Service.Get<InboxService>().IsInboxEmpty())
		{
			PopupService popup_service = Service.Get<PopupService>();
			string button_message = Text.Get("BUTTON_OK");
			 
			// The OK callback closes every popup and reopens the social popup.
			popup_service.ShowGeneralPopup(	Text.Get("POPUP_INBOX_NO_MAIL_TITLE"), 
												Text.Get("POPUP_INBOX_NO_MAIL_MESSAGE"), 
												ErrorType.OtherErrors,
												button_message,
												( action ) =>
												{
													Service.Get<PopupService>().CloseAllPopups();
													Service.Get<PopupService>().ShowSocialPopup();
													
												});	
			
			// This only waits one frame; the grid is still repositioned afterwards.
			yield return null;
		}
		
		grid.gameObject.GetComponent<UIGrid>().Reposition();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		
		yield return null;
	}
}
