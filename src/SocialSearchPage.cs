/*
 * Runs the friend search page: it shows the player's own ID, takes a friend ID, sends it to the
 * server and offers to add the player found. Typed text is upper-cased when submitted or
 * deselected, and these are the only points where the search button gets enabled.
 * SearchButtonPressed rejects the player's own ID and a blank field, then shows a polling overlay
 * and sends the request. SearchFriendByPlayerKeyResponse hides the overlay, parses the reply and
 * opens an add popup whose button calls AddFriend. A second button slides this page out and the
 * Facebook friend list in.
 */
using System;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

public class SocialSearchPage : MonoBehaviour
{
	public SocialScene socialScene;

	public UILabel titleLabel;
	public UILabel yourIdLabel;
	public UILabel playerKeyLabel;
	public UILabel searchIdLabel;
	public UIInput searchField;
	public UIButton searchButton;
	public UIButton facebookButton;
	public GameObject outerFrame;

    void Start() {
        titleLabel.SetLocalizedText("SEARCH_FRIENDS");

		if (GameUtility.GetGamePlayer() != null)
        {
            yourIdLabel.text = Text.Get("YOUR_ID");
			playerKeyLabel.text = GameUtility.GetGamePlayer().game_user_id;
		}

		// With no ID to show, the ID caption is blanked and the search field and button move up 80
		// units to fill the gap.
		if(string.IsNullOrEmpty(playerKeyLabel.text))
		{
			yourIdLabel.text = string.Empty;
			searchField.transform.localPosition += new Vector3(0f, 80f);
			searchButton.transform.localPosition += new Vector3(0f, 80f);
		}

		// Toggle facebook control
		facebookButton.gameObject.SetActive(GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().social_type == TYPE_SOCIAL.FACEBOOK);

		searchIdLabel.text = Text.Get("ENTER_FRIEND_ID");
	
		searchField.onSubmit += onSubmit;
		searchField.onSelected += onSelected;
        // Stays disabled until onSubmit or onSelected checks the text.
        searchButton.isEnabled = false;

        // The frame is 500 tall instead of 390 only when the Facebook button is showing.
        if (outerFrame != null) {
            if (!facebookButton.gameObject.activeSelf) {
                outerFrame.transform.localScale = new Vector3(600, 390, 1);
            }
            else {
                outerFrame.transform.localScale = new Vector3(600, 500, 1);
            }
        }
	}

    /// <summary>
    /// Clears the query and disables the button so the page reopens empty.
    /// </summary>
    void OnDisable()
    {
        if (searchField != null) {
            searchField.text = string.Empty;
        }

        if (searchButton != null) {
            searchButton.isEnabled = false;
        }
    }

	public void SearchButtonPressed(){
		// The own-ID check runs before the blank check. Each empties the field and shows a popup
		// whose OK closes the top popup, without contacting the server.
		if (searchField.text.Equals(GameUtility.GetGamePlayer().game_user_id)) {
			searchField.text = string.Empty;
			string buttonTextOK = Text.Get("BUTTON_OK");
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("ERROR_SEARCH_OWN_NAME_HEADER"), Text.Get("ERROR_SEARCH_OWN_NAME_BODY"),
                    ErrorType.OtherErrors, buttonTextOK, (action) => {
					Service.Get<PopupService>().CloseTopestPopup();
				}, string.Empty, null, false);
			return;
		}

		if (0 == searchField.text.Length) {
			searchField.text = string.Empty;
			string buttonTextOK = Text.Get("BUTTON_OK");
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("ERROR_SEARCH_FIELD_BLANK_HEADER"),
				Text.Get("ERROR_SEARCH_FIELD_BLANK_BODY"), 
                ErrorType.OtherErrors, buttonTextOK, (action) => {
					Service.Get<PopupService>().CloseTopestPopup();
				}, string.Empty, null, false);
			return;
		}

        D.Log("startSearch for " + searchField.text);
        // The overlay stays until SearchFriendByPlayerKeyResponse hides it; when offline, only the
        // network notice shows. In both cases the button is disabled, and only a reply or new
        // input enables it again.
        if (!EvbeDorUtilities.IsNetworkNotAvailable()) {
            Service.Get<PopupService>().ShowPolling();
            Service.Get<ServerService>().SearchFriendByPlayerKey(searchField.text, 0, SearchFriendByPlayerKeyResponse);
        } else {
            Service.Get<PopupService>().ShowNetworkUnAvailable();
        }
        searchButton.isEnabled = false;
    }

	public void AddFacebookButtonPressed()
	{
        D.Log("FriendListButtonPressed");
		
		// Prevent user to press when is sliding
		if( socialScene.searchPage.IsSlideOut())
		{
			return;
		}

        // Registered so the Android back button returns from the Facebook list to this page.
        ADUtilServiceManager.onAndroidBackClicked += this.socialScene.BackButtonFromFaceBookToSearchPressed;
		
		// Panel1 -> fadeout, Panel2 -> fadein
		socialScene.facebookListPage.SetActive(true);
		// The list page is activated before its slide-in starts. The search page slides out at
		// once, and the list follows after 0.25 seconds.
		socialScene.searchPage.DoSlideOut(0f);
        socialScene.facebookListPage.DoSlideIn(.25f);
    }

	private bool isValidKey( string text )
	{
		if( text.Length < 0)
		{
            return false;
        }
		return true;
	}

	/// <summary>
	/// Upper-cases the query before the button state is set, so "ab12cd" becomes "AB12CD".
	/// </summary>
	private void onSubmit(String searchText){
		searchField.text = searchText.ToUpper();
		searchButton.isEnabled = isValidKey(searchField.text);
	}
	
	private void onSelected(bool selected) {
		if (!selected) {
			searchField.text = searchField.text.ToUpper();
			searchButton.isEnabled = isValidKey(searchField.text);
        }
	}
	
	/// <summary>
	/// Hides the overlay and re-enables the button whatever the outcome. Success needs an HTTP
	/// success, a non-empty body and a non-null SocialPlayer from JsonReader. Any other case ends
	/// in a single "unable to find" error popup.
	/// </summary>
	public void SearchFriendByPlayerKeyResponse(object[] param) {
        Service.Get<PopupService>().HidePolling();
        searchButton.isEnabled = true;

		HttpResponse httpResponse = param[0] as HttpResponse;
		bool isSuccess = false;
		// Sanity check
		if (httpResponse.IsSuccess())
		{
            D.Log("SearchFriendByPlayerKeyResponse success");
            D.Log(httpResponse.GetDecodedResponse());
			string responseString = httpResponse.GetDecodedResponse();
			if (!string.IsNullOrEmpty(responseString)) {
				SocialPlayer socialPlayer = JsonReader.Deserialize<SocialPlayer>(responseString);
				if (socialPlayer != null) {
					isSuccess = true;
					// The lambda captures the found player, so the popup's add button passes it to
					// AddFriend.
					Service.Get<PopupService>().ShowGenericSocialPopup(Text.Get("ADD_AS_FRIEND_TITLE"), socialPlayer, Text.Get("BUTTON_ADD"), (action) => {
						AddFriend(socialPlayer);
					}, Text.Get("BUTTON_CANCEL"), null);
				}
			}
		}
		if (!isSuccess) {
			D.Log("SearchFriendByPlayerKeyResponse failed");
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("UNABLE_TO_FIND_PLAYER_TITLE"), Text.Get("UNABLE_TO_FIND_PLAYER_BODY"),
                ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
		}
	}

	/// <summary>
	/// Resets the search input, then shows exactly one result popup: already a friend, added, add
	/// failed, or no capacity left. Unlike the list row, a full friend list gets an error here
	/// rather than a shop offer.
	/// </summary>
	public void AddFriend( SocialPlayer p )
	{
		searchField.text = string.Empty;
		searchButton.isEnabled = false;

		if (GameUtility.GetGamePlayer().IsFriend(p.playerKey)) {
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("FRIEND_EXISTS_TITLE"), Text.Get("FRIEND_EXISTS_BODY"),
                ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, string.Empty, null, true);
		}
		else if (GameUtility.GetGamePlayer().HasCapacityForNewFriend()) {
			if (GameUtility.GetGamePlayer().AddFriend(p)) {
				Service.Get<PopupService>().ShowGeneralPopup(Text.Get("FRIEND_ADDED_TITLE"), Text.Get("FRIEND_ADDED_BODY"),
                    ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, string.Empty, null, true);
			} else {
				Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_ADDING_FRIEND_TITLE"), Text.Get("ERROR_ADDING_FRIEND_BODY"),
                    ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
			}
		}
		else {
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_TITLE"), Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_BODY"),
                    ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
		}
	}
}
