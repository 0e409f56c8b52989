/*
 * Runs the social menu: Awake localizes the button labels and leaves only the main page active,
 * and Start sets the HUD title and, when there is no player or player key, either shows the
 * offline popup or adds a BasicGameLoader and shows a polling popup until it reports success or
 * failure. Each menu button slides the main page out and one sub page in, then registers
 * BackButtonPressed on the Android back event. BackButtonPressed removes that registration and
 * slides every sub page out and the main page back in. A separate back handler, held between
 * OnEnable and OnDisable, sends the player back to the quest screen.
 */
using System;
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
    public GameObject redemptionPage;
    public UILabel LabelSearchFriends = null;
    public UILabel LabelFriendsList = null;
    public UILabel LabelFriendsRequests = null;
    public UILabel LabelInbox = null;
    public UILabel LabelRedemption = null;

    /// <summary>
    /// Set only when Start has to connect; the loader is added as a component on this GameObject.
    /// </summary>
    private BasicGameLoader _loader = null;

    void Awake()
    {
        AnalyticsManager.trackViewCount("SOCIAL_PAGE");

        // Text is assigned before the ConstraintSize calls below, so they run on the translated
        // strings.
        LabelSearchFriends.text = Text.Get("BUTTON_SOCIAL_SEARCH_FRIENDS");
        LabelFriendsList.text = Text.Get("BUTTON_SOCIAL_FRIENDS_LIST");
        LabelFriendsRequests.text = Text.Get("BUTTON_SOCIAL_FRIENDS_REQUESTS");
        LabelInbox.text = Text.Get("BUTTON_SOCIAL_NEWS_AND_REWARDS");
        LabelRedemption.text = Text.Get("BUTTON_SOCIAL_CODE_REDEMPTION");

        LabelSearchFriends.ConstraintSize();
        LabelFriendsList.ConstraintSize();
        LabelFriendsRequests.ConstraintSize();
        LabelInbox.ConstraintSize();
        LabelRedemption.ConstraintSize();

        // Only the main page starts active; facebookListPage is left in whatever state the scene
        // gives it.
        mainPage.SetActive(true);
        searchPage.SetActive(false);
        listPage.SetActive(false);
        requestsPage.SetActive(false);
        redemptionPage.SetActive(false);
    }

    void OnEnable()
    {
        // Paired with OnDisable, so OnBackClicked stays registered only while this object is
        // enabled and is not added twice when it is enabled again.
        ADUtilServiceManager.onAndroidBackClicked += OnBackClicked;
    }

    void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnBackClicked;
    }

    // Use this for initialization
    void Start()
    {
        Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_SOCIAL"));

        // A connection is needed when there is no game player or the player key is null or empty;
        // otherwise Start does nothing more.
        if (GameUtility.GetGamePlayer() == null ||
            string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
        {
            if (EvbeDorUtilities.IsNetworkNotAvailable())
            {
                Service.Get<PopupService>().ShowNetworkUnAvailable();
            }
            else
            {
                // Wait for loading ...
                BasicGameLoader.OnConnectSuccess += ConnectSuccess;
                BasicGameLoader.OnConnectFail += ConnectFail;
                // Both result handlers are subscribed before InitializeGame runs, so a result
                // raised during initialization still hides the polling popup.
                _loader = (BasicGameLoader)gameObject.AddComponent(typeof(BasicGameLoader));
                _loader.InitializeGame();

                // show polling
                Service.Get<PopupService>().ShowPolling();
            }
        }
    }

    /// <summary>
    /// Success and failure both do nothing more than close the polling popup.
    /// </summary>
    void ConnectSuccess()
    {
        Service.Get<PopupService>().HidePolling();
    }

    void ConnectFail()
    {
        Service.Get<PopupService>().HidePolling();
    }

    /// <summary>
    /// Search and code redemption check the network first and stop at the offline popup; the friend
    /// list and friend request buttons make no such check.
    /// </summary>
    public void SearchButtonPressed()
    {
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable();
        }
        else
        {
            // A press while the main page is still sliding is ignored, so two page transitions
            // never run at once.
            if (mainPage.IsSliding())
            {
                return;
            }

            // Lets the Android back button return to the main page; BackButtonPressed removes this
            // registration when it runs.
            ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;

            // The page is activated before its slide-in so the tween plays on a visible object.
            searchPage.SetActive(true);
            mainPage.DoSlideOut(0.0f);
            searchPage.DoSlideIn(0.25f);
        }
    }

    public void CodeRedemptionButtonPressed()
    {
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable();
        }
        else
        {
            if (mainPage.IsSliding())
            {
                return;
            }

            ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;

            redemptionPage.SetActive(true);
            mainPage.DoSlideOut(0.0f);
            redemptionPage.DoSlideIn(0.25f);
        }
    }

    public void FriendListButtonPressed()
    {
        D.Log("FriendListButtonPressed");

        if (mainPage.IsSliding())
        {
            return;
        }

        ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;

        listPage.SetActive(true);
        mainPage.DoSlideOut(0.0f);
        listPage.DoSlideIn(0.25f);

        // The page opens even when it is empty; with no friends a popup appears, and its OK button
        // calls BackButtonPressed to return to the main page.
        if (GameUtility.GetGamePlayer() == null || GameUtility.GetGamePlayer().getFriends().Count <= 0)
        {
            PopupService popupService = Service.Get<PopupService>();
            string btnText = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("NO_FRIENDS_TITLE"),
                    Text.Get("NO_FRIENDS_BODY"),
                    ErrorType.OtherErrors, btnText,
                    delegate(object[] action)
                    {
                        BackButtonPressed();
                    },
                    string.Empty, null, true, false);
        }

        // The view is counted even when the empty popup was shown.
        AnalyticsManager.trackViewCount("FRIEND_LIST_PAGE");
    }

    public void FriendRequestsButtonPressed()
    {
        D.Log("FriendRequestsButtonPressed");

        if (mainPage.IsSliding())
        {
            return;
        }

        ADUtilServiceManager.onAndroidBackClicked += BackButtonPressed;

        requestsPage.SetActive(true);
        mainPage.DoSlideOut(0.0f);
        requestsPage.DoSlideIn(0.25f);

        // Same empty case as the friend list: with no pending requests the popup's OK button leads
        // back to the main page.
        if (GameUtility.GetGamePlayer() == null || GameUtility.GetGamePlayer().getFriendRequests().Count <= 0)
        {
            PopupService popupService = Service.Get<PopupService>();
            string btnText = Text.Get("BUTTON_OK");
            popupService.ShowGeneralPopup(Text.Get("NO_FRIEND_REQUESTS_TITLE"),
                    Text.Get("NO_FRIEND_REQUESTS_BODY"),
                    ErrorType.OtherErrors, btnText,
                    delegate(object[] action)
                    {
                        BackButtonPressed();
                    },
                    string.Empty, null, true, false);
        }

        AnalyticsManager.trackViewCount("FRIEND_REQUEST_PAGE");
    }

    /// <summary>
    /// Leaves any sub page for the main page. It is ignored while any of the five checked pages is
    /// sliding. It then slides out all four sub pages and the Facebook list, whichever one is open.
    /// </summary>
    public void BackButtonPressed()
    {
        if (mainPage.IsSliding() || searchPage.IsSliding() || listPage.IsSliding() ||
            requestsPage.IsSliding() || redemptionPage.IsSliding())
        {
            return;
        }

        // Removes one of the registrations added by the open handlers.
        ADUtilServiceManager.onAndroidBackClicked -= BackButtonPressed;

        searchPage.DoSlideOut(0.0f);
        listPage.DoSlideOut(0.0f);
        requestsPage.DoSlideOut(0.0f);
        redemptionPage.DoSlideOut(0.0f);
        facebookListPage.DoSlideOut(0.0f);
        mainPage.DoSlideIn(0.25f);
    }

    // This is for when you back out from Facebook Friend search page
    public void BackButtonFromFaceBookToSearchPressed()
    {
        // Returns from the Facebook list to the search page rather than to the main page. It
        // removes only this method from the Android back event; BackButtonPressed, registered when
        // search was opened, stays subscribed.
        if (facebookListPage.IsSliding() || searchPage.IsSliding())
        {
            return;
        }

        ADUtilServiceManager.onAndroidBackClicked -= BackButtonFromFaceBookToSearchPressed;

        searchPage.SetActive(true);
        facebookListPage.DoSlideOut(0.0f);
        searchPage.DoSlideIn(0.25f);
    }

    /// <summary>
    /// Asks for confirmation first. OK rejects every request and reopens the page; Cancel passes a
    /// null callback.
    /// </summary>
    public void RejectAllFriendRequests()
    {
        PopupService popupService = Service.Get<PopupService>();
        string btnText = Text.Get("BUTTON_OK");
        popupService.ShowGeneralPopup(Text.Get("REJECT_ALL_FRIEND_REQUESTS_TITLE"),
                Text.Get("REJECT_ALL_FRIEND_REQUESTS_BODY"),
                ErrorType.OtherErrors, btnText,
                delegate(object[] action)
                {
                    GameUtility.GetGamePlayer().RejectAllFriendRequests();

                    // Update the page
                    requestsPage.SetActive(false);
                    ADUtilServiceManager.onAndroidBackClicked -= BackButtonPressed;
                    // requestsPage was deactivated just above, so this runs the whole open path
                    // again and shows the empty popup if no requests remain.
                    FriendRequestsButtonPressed();
                }, Text.Get("BUTTON_CANCEL"), null, true, false);
    }

    public void SortFriends()
    {
    }

    /// <summary>
    /// True when IsSlideIn reports the main page as slid in.
    /// </summary>
    public bool IsMainPageActive()
    {
        return mainPage.IsSlideIn();
    }

    // From Android Back Button
    void OnBackClicked()
    {
        // The Android back event takes no argument, so this overload forwards to the
        // button-message overload with null.
        OnBackClicked(null);
    }

    /* button message */
    void OnBackClicked(GameObject objClicked)
    {
        // Both paths ignore objClicked: they send the HUD back to the quest screen and close the
        // topmost popup.
        Service.Get<HUDService>().BackToQuest();
        Service.Get<PopupService>().CloseTopestPopup();
    }
    /* button message */
}
