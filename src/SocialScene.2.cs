/*
 * Drives the social menu screen, where a main page slides out to a search, friend list or friend
 * requests page and slides back in. Awake fills the four localized button labels and leaves only
 * the main page active. Start sets the HUD title. When there is no player or player key, Start
 * attaches a BasicGameLoader and shows a polling popup, which either connect callback hides. While
 * the scene is enabled, Android back calls OnBackClicked, and opening a sub-page also adds
 * BackButtonPressed to that event. Every page move first checks IsSliding, so presses during a
 * transition are ignored.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class SocialScene : MonoBehaviour
{
    public GameObject mainPage;
	public GameObject searchPage;
	public GameObject listPage;
	public GameObject requestsPage;
	public GameObject facebookListPage;
	
	public UILabel LabelSearchFriends;
	public UILabel LabelFriendsList;
	public UILabel LabelFriendsRequests;
	public UILabel LabelInbox;
	
	private BasicGameLoader _loader;
	
    private void Awake()
    {
		AnalyticsManager.trackViewCount("SOCIAL_PAGE");
		
		// Each label gets the SINGULAR form of its key, and ConstraintSize is called only after
		// all four texts are assigned.
		LabelSearchFriends.text = Text.Get("BUTTON_SEARCH_FRIENDS", TextSubjectVerbAgreement.SINGULAR);
		LabelFriendsList.text = Text.Get("BUTTON_FRIENDS_LIST", TextSubjectVerbAgreement.SINGULAR);
		LabelFriendsRequests.text = Text.Get("BUTTON_FRIENDS_REQUESTS", TextSubjectVerbAgreement.SINGULAR);
		LabelInbox.text = Text.Get("BUTTON_INBOX", TextSubjectVerbAgreement.SINGULAR);
		
		LabelSearchFriends.ConstraintSize();
		LabelFriendsList.ConstraintSize();
		LabelFriendsRequests.ConstraintSize();
		LabelInbox.ConstraintSize();
		
        // facebookListPage is not touched here, so it keeps whatever active state the scene gave
        // it.
        mainPage.SetActive(true);
        searchPage.SetActive(false);
		listPage.SetActive(false);
		requestsPage.SetActive(false);
		
    }
	
	private void OnEnable()
	{
		// Removing the handler again in OnDisable keeps the static event from calling into a
		// disabled or destroyed scene.
		ADUtilServiceManager.onAndroidBackClicked += OnBackClicked;
	}
	
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnBackClicked;
	}
	
	private void Start()
	{
		Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_SOCIAL", TextSubjectVerbAgreement.SINGULAR));
		
		// The loader runs only when the player object is missing or the player key is null or
		// empty. When offline, the network popup is shown and nothing is loaded.
		if(GameUtility.GetGamePlayer() == null || string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
		{
			if( EvbeDorUtilities.IsNetworkNotAvailable() )
				Service.Get<PopupService>().ShowNetworkUnAvailable(null);
			else
			{
				// The callbacks are subscribed before InitializeGame, so an outcome raised during
				// that call is still received.
				BasicGameLoader.OnConnectSuccess += ConnectSuccess;
				BasicGameLoader.OnConnectFail += ConnectFail;
	
				// The loader is added to this scene's own GameObject, so it lives and dies with
				// the scene.
				_loader = (BasicGameLoader)gameObject.AddComponent(typeof(BasicGameLoader));
				_loader.InitializeGame();
				
				Service.Get<PopupService>().ShowPolling(string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Success and failure both only close the polling popup, and the handlers stay subscribed to
	/// the static loader events.
	/// </summary>
	private void ConnectSuccess()
	{
		Service.Get<PopupService>().HidePolling();
	}
	
	private void ConnectFail()
	{
		Service.Get<PopupService>().HidePolling();
	}
	
	public void SearchButtonPressed()
	{
		// Search is the only sub-page that checks the network before opening.
		if( EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable(null);
			return;
		}
		
		if( mainPage.IsSliding() == true )
            return;
		
        // While a sub-page is shown, Android back also returns to the main page through
        // BackButtonPressed.
        ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;
		
        // The target page is activated before its slide-in starts.
        searchPage.SetActive(true);
        mainPage.DoSlideOut();
        searchPage.DoSlideIn();
	}
	
	public void FriendListButtonPressed()
	{
		D.Log("FriendListButtonPressed");
		
		if( mainPage.IsSliding() == true )
            return;
		
        ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;
		
        listPage.SetActive(true);
        mainPage.DoSlideOut();
        listPage.DoSlideIn();
		
		// The page still slides in first. With no player or zero friends, a popup opens whose OK
		// button slides back to the main page.
		if(GameUtility.GetGamePlayer() == null || GameUtility.GetGamePlayer().getFriends().Count <= 0)
		{
			string btnOK = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup( Text.Get("NO_FRIENDS_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("NO_FRIENDS_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, btnOK, (action) =>
			{
				BackButtonPressed();
			}, string.Empty, null, true, false);
		}
		
		AnalyticsManager.trackViewCount("FRIEND_LIST_PAGE");
	}
	
	public void FriendRequestsButtonPressed()
	{
		D.Log("FriendRequestsButtonPressed");
		
		if( mainPage.IsSliding() == true )
            return;
		
        ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;
		
        requestsPage.SetActive(true);
        mainPage.DoSlideOut();
        requestsPage.DoSlideIn();

		if(GameUtility.GetGamePlayer() == null || GameUtility.GetGamePlayer().getFriendRequests().Count <= 0)
		{
			string btnOK = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup( Text.Get("NO_FRIEND_REQUESTS_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("NO_FRIEND_REQUESTS_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, btnOK, (action) =>
			{
				BackButtonPressed();
			}, string.Empty, null, true, false);
		}	
		
		AnalyticsManager.trackViewCount("FRIEND_REQUEST_PAGE");	
	}
	
	public void BackButtonPressed()
	{
		// A press is ignored while any of the four pages is still moving.
		if( mainPage.IsSliding() == true || searchPage.IsSliding() == true || listPage.IsSliding() == true || requestsPage.IsSliding() == true )
			return;
		
		ADUtilServiceManager.onAndroidBackClicked -= BackButtonPressed;
		
        // All three sub-pages are slid out whichever one was open, and the main page slides back
        // in.
        searchPage.DoSlideOut();
		listPage.DoSlideOut();
        requestsPage.DoSlideOut();
        mainPage.DoSlideIn();
	}
	
	/// <summary>
	/// Returns from the Facebook list to the search page and removes the handler of the same name
	/// from the Android back event.
	/// </summary>
	public void BackButtonFromFaceBookToSearchPressed()
	{
		if( facebookListPage.IsSliding() == true || searchPage.IsSliding() == true )
            return;
		
        ADUtilServiceManager.onAndroidBackClicked -= BackButtonFromFaceBookToSearchPressed;
		
        searchPage.SetActive(true);
        facebookListPage.DoSlideOut();
        searchPage.DoSlideIn();
	}
	
	/// <summary>
	/// Asks for confirmation, and Cancel passes a null callback. On OK, all requests are rejected,
	/// the requests page is deactivated and its back handler removed. FriendRequestsButtonPressed
	/// then adds the handler again, slides the page in and, with zero requests left, shows the
	/// empty-requests popup.
	/// </summary>
	public void RejectAllFriendRequests()
	{
		string btnOK = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup( Text.Get("REJECT_ALL_FRIEND_REQUESTS_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("REJECT_ALL_FRIEND_REQUESTS_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, 
			btnOK, (action) =>
			{
				GameUtility.GetGamePlayer().RejectAllFriendRequests();
				requestsPage.SetActive(false);
				ADUtilServiceManager.onAndroidBackClicked -= BackButtonPressed;
				FriendRequestsButtonPressed();
			}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), null, true, false);
	}
	
	public void SortFriends()
	{
	}
	
	public bool IsMainPageActive()
	{
		// activeSelf reads only the page's own flag and ignores inactive parents.
		return mainPage.activeSelf;
	}
	
	private void OnBackClicked()
	{
		// Parameterless form that matches the Android back event and forwards a null clicked
		// object.
		OnBackClicked(null);
	}

	private void OnBackClicked(GameObject objClicked)
	{
		Service.Get<HUDService>().BackToQuest();
		Service.Get<PopupService>().CloseTopestPopup();
	}
}
