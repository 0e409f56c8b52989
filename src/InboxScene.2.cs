using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InboxScene : MonoBehaviour 
{
    // Inbox Objects
    public GameObject m_main;
    public GameObject m_details;

    // Buttons and back button functionality
    public GameObject m_backButton;

    // Scroll Panel
    public GameObject m_scrollPanel;

    // Labels
    public UILabel m_titleLabel;

#region Initialization
    // On enable register for inbox object events
    private void OnEnable()
    {
        // Subscribe to inbox events
        InboxObjectScript.OnInboxDetailButtonClicked += OnDetailButtonClicked;
        // Every += here has a matching -= in OnDisable; without it the static events would keep
        // calling into a destroyed scene.
        InboxDetails.OnInboxDetailCloseButtonClicked += OnDetailCloseButtonClicked;
        InboxDetails.OnInboxDetailClaimRewardsButtonClicked += OnDetailClaimRewardsButtonClicked;
        // Android back while the list is shown closes the inbox; the detail view adds its own
        // handler on top of this one.
        ADUtilServiceManager.onAndroidBackClicked += OnInboxBackButtonClicked;
    }
    
    // On disable unregister for inbox object events
    private void OnDisable()
    {
        // Unsubscribe to inbox events
        InboxObjectScript.OnInboxDetailButtonClicked -= OnDetailButtonClicked;
        InboxDetails.OnInboxDetailCloseButtonClicked -= OnDetailCloseButtonClicked;
        InboxDetails.OnInboxDetailClaimRewardsButtonClicked -= OnDetailClaimRewardsButtonClicked;
        ADUtilServiceManager.onAndroidBackClicked -= OnInboxBackButtonClicked;
    }

    
    /// Awake
    ///
    /// Initialize inbox objects while game is loading
    private void Awake()
    {
        // Track Inbox page viewing
        AnalyticsManager.trackViewCount("INBOX_PAGE");
    }

    
    // Use this for initialization
    // Queuing of Inbox objects here to load additional
    // assets after scene is already loaded
	private void Start() 
    {        
        // Add back button functionality
        UIEventListener.Get(m_backButton.gameObject).onClick += OnInboxBackButtonClicked;

        // Localize title
        m_titleLabel.SetLocalizedText("HUD_INBOX");

        // Initial View
        m_main.SetActive(true);
        // Details start hidden so only the list receives input until an item is opened.
        m_details.SetActive(false);

        // Run detail queue
        StartCoroutine(PopulateScrollPanel());
	}
#endregion
	
#region Lifecycle
    // Update inbox when application is paused/quit/destroyed
    private void OnApplicationPause(bool paused)
    {
        // Only the pause transition syncs; resuming (paused == false) does nothing.
        if(paused)
        {
            D.Log("DEBUG_INBOX: updating server...");
            EvbeDor.Service.Get<InboxService>().UpdateServerInboxData();
        }
    }

    
    // Update inbox when application is paused/quit/destroyed
    private void OnApplicationQuit()
    {
        // Quit and destroy can both fire on exit, so the server update may run twice;
        // UpdateServerInboxData must tolerate repeats.
        D.Log("DEBUG_INBOX: updating server...");
        EvbeDor.Service.Get<InboxService>().UpdateServerInboxData();
    }

    // Update inbox when application is paused/quit/destroyed
    private void OnDestroy()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnDetailCloseButtonClicked;
        D.Log("DEBUG_INBOX: updating server...");
        EvbeDor.Service.Get<InboxService>().UpdateServerInboxData();
    }	
#endregion

#region GUI
    // GUI Functions
    ////////////////////////////////////////////////
    ////// Main Inbox Functions       //////////////
    ////////////////////////////////////////////////
    
    /// PopulateScrollPanel
    ///
    /// Creates a new InboxObject instance that populates the
    /// scroll view with available inboxes.
    private IEnumerator PopulateScrollPanel()
    {
        // Wait until next frame to ensure proper localization
        yield return new WaitForEndOfFrame();
        
        // Get grid wrapper
        Transform grid = m_scrollPanel.transform.Find("Grid");
        
        // Items are built in the order this list returns; the grid's Reposition decides the final
        // layout.
        var inboxObjectList = EvbeDor.Service.Get<InboxService>().GetAllInboxObject();

        // Generate children items in grid
        for(int index = 0; index < inboxObjectList.Count; ++index)
        {
            var inboxObject = inboxObjectList[index];

            // Instantiate child item
            var inboxItem = NGUITools.AddChild(grid.gameObject, Resources.Load("Inbox/InboxObject") as GameObject);
            // Add inbox object data
            inboxItem.GetComponent<InboxObjectScript>().m_inboxObject = inboxObject;
            // Data must be assigned before Refresh, or the item would draw with an empty message.
            inboxItem.GetComponent<InboxObjectScript>().Refresh();
        }

        // After generation, update grid
        grid.gameObject.GetComponent<UIGrid>().Reposition();
        // Resets scrolling after the new children change the panel's content size.
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
    }
    
    /// BackButton
    ///
    /// When back button function assigned, all changes
    /// will revert back to home page.
    public void OnInboxBackButtonClicked() { OnInboxBackButtonClicked(null); }
    /// <summary>
    /// Both the UI button and Android back land here; param is ignored, so null is fine.
    /// </summary>
    public void OnInboxBackButtonClicked(GameObject param)
    {
        D.Log("DEBUG_INBOX: Back Button has been pressed");

        // Close inbox and go to social
        EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
        EvbeDor.Service.Get<PopupService>().ShowSocialPopup();
    }

    private void OnDetailButtonClicked(object[] param)
    {
        // Receive object data
        var unitMessage = (bool)param[0];
        // param layout is fixed: [0] is bool unit-message flag, [1] is int id; other types throw
        // InvalidCastException.
        var id = (int)param[1];
        
        // Close grid and open detail view
        m_main.SetActive(false);
        m_details.SetActive(true);
        // Android back now fires only this newest handler; OnDetailCloseButtonClicked and a claim
        // remove it again.
        ADUtilServiceManager.onAndroidBackClicked += OnDetailCloseButtonClicked;

        // Get data for this instance of the inbox object
        var inbox_object = EvbeDor.Service.Get<InboxService>().GetInboxObject(unitMessage, id);

        // If the lookup fails, the detail view stays open showing whatever it held before.
        if(null == inbox_object)
        {
            return;
        }
        
        //// Inject data into the detail view
        m_details.GetComponent<InboxDetails>().m_inboxObject = inbox_object; 
        m_details.GetComponent<InboxDetails>().Refresh();
    }

    private void OnDetailCloseButtonClicked() { OnDetailCloseButtonClicked(null); }
    /// <summary>
    /// Removing a handler that was never added is a no-op, so closing twice is harmless.
    /// </summary>
    private void OnDetailCloseButtonClicked(object[] param)
    {
        // Return to main scene after closing details
        ADUtilServiceManager.onAndroidBackClicked -= OnDetailCloseButtonClicked;
        m_main.SetActive(true);
        m_details.SetActive(false);
    }

    private void OnDetailClaimRewardsButtonClicked(object[] param)
    {
        // Receive param info
        var messageType = (bool)param[0];
        // Same param layout as the detail click: [0] unit flag, [1] message id.
        var id = (int)param[1];
        
        // Do nothing if it is a unit message
        if(messageType)
        {
            // Unit messages stay in the inbox and the detail view stays open.
            return;
        }
        else
        {
            // Return to main scene
            ADUtilServiceManager.onAndroidBackClicked -= OnDetailCloseButtonClicked;
            m_details.SetActive(false);
            m_main.SetActive(true);
            m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
            
            // Remove object from Inbox and Grid - if empty show Screen Home
            StartCoroutine("RefreshScrollPanel", id);
        }
    }

    private IEnumerator RefreshScrollPanel(int id)
    {
        // Destroy is deferred to the end of the frame, so the child is still counted until after
        // the yield below.
        Transform grid = m_scrollPanel.transform.Find("Grid");
        
        // Search grid children for particular message id
        foreach (Transform child in grid)
        {               
            // Delete item
            if(id == child.gameObject.GetComponent<InboxObjectScript>().m_inboxObject.MessageID)
            {
                // Remove from scroll view
                Destroy(child.gameObject);

                // Remove from InboxService
                EvbeDor.Service.Get<InboxService>().RemoveInboxObjectByMessageID(false, id);
                
                // Only the first match is removed; duplicate IDs would leave extra items.
                break;
            }      
        }
        
        // Wait until next frame
        yield return new WaitForEndOfFrame();

        // If inbox is empty, return to home screen
        if (EvbeDor.Service.Get<InboxService>().IsInboxEmpty())
        {
            // Show Popup - No Mail
            var popupService = EvbeDor.Service.Get<PopupService>();
            var buttonText = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("POPUP_INBOX_NO_MAIL_TITLE"),
                                          Text.Get("POPUP_INBOX_NO_MAIL_MESSAGE"),
                                          ErrorType.OtherErrors, 
                                          buttonText,
                                          (action) => {
                                              // Return to home screen
                                              EvbeDor.Service.Get<PopupService>().CloseAllPopups();
                                              EvbeDor.Service.Get<PopupService>().ShowSocialPopup();
                                          });
            
            // The grid is still repositioned after the popup is shown.
            yield return null;
        }
        
        // Update grid
        grid.gameObject.GetComponent<UIGrid>().Reposition();
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
        
        yield return null;
    }	
#endregion
}
