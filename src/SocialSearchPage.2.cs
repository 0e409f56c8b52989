/*
 * Drives the page for finding a friend by player key. Start fills in the labels and hooks the
 * input's submit and deselect events, which uppercase the typed key and enable the search button.
 * SearchButtonPressed shows a popup and stops if the key is the player's own or the field is
 * empty. Otherwise it shows a polling popup, asks ServerService for the player and disables the
 * button until SearchFriendByPlayerKeyResponse arrives. A player that is found is offered in a
 * social popup whose Add button calls AddFriend, which checks existing friendship and capacity
 * before adding.
 */
using UnityEngine;

using EvbeDor;
using GalnovoGUI;
using JsonFx.Json;
using UnityExtensions;

/**
 * @brief Handles input and events for adding a new friend using friend key
 */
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

	// Use this for initialization
	void Start () {
		titleLabel.SetLocalizedText ("SEARCH_FRIENDS");

		if (GameUtility.GetGamePlayer() != null) 
		{
			yourIdLabel.text = Text.Get("YOUR_ID", TextSubjectVerbAgreement.SINGULAR);
			playerKeyLabel.text = GameUtility.GetGamePlayer().game_user_id;
		}
		
		// Reached when the key label is still empty, for example when the player's game_user_id is
		// empty. The unused "your id" row is blanked, and the search field and button are moved up
		// 80 units to close the gap.
		if (string.IsNullOrEmpty(playerKeyLabel.text))
		{
			yourIdLabel.text = string.Empty;
			searchField.transform.localPosition = searchField.transform.localPosition + 
				new Vector3(0f, 80f);
			searchButton.transform.localPosition = searchButton.transform.localPosition + 
				new Vector3(0f, 80f);
		}
		
		// The Facebook button stays visible only when there is a player and that player's social
		// type is Facebook.
		if (GameUtility.GetGamePlayer() == null || GameUtility.GetGamePlayer().social_type != EvbeDor.TYPE_SOCIAL.FACEBOOK)
		{
			facebookButton.gameObject.SetActive(false);
		}
		
		searchIdLabel.text = Text.Get("SEARCH_ID", TextSubjectVerbAgreement.SINGULAR);
		searchField.onSubmit += onSubmit;
		searchField.onSelected += onSelected;
		
		// The button starts disabled and is enabled only by onSubmit, onSelected or a search
		// response, so a search normally runs on uppercased text.
		searchButton.isEnabled = false;
		if (gameObject.GetComponentInChildren<GeneralPopupOrganizer>())
		{
			gameObject.GetComponentInChildren<GeneralPopupOrganizer>().Organize();
		}
	}

    void OnDisable()
    {
        // Clearing the field and disabling the button here means the page reopens with an empty
        // field and search turned off.
        searchField.text = string.Empty;
        searchButton.isEnabled = false;
    }

	public void SearchButtonPressed()
	{
		// The own-key check runs before the blank check, and it is an exact, case-sensitive match
		// against game_user_id.
		if (searchField.text.Equals(GameUtility.GetGamePlayer().game_user_id))
		{
			searchField.text = string.Empty;
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("ERROR_SEARCH_OWN_NAME_HEADER", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("ERROR_SEARCH_OWN_NAME_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				new GalnovoAction((action) => {
					EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
				}),
				string.Empty,
				null,
				false,
				false);
		}
		else if (searchField.text.Length == 0)
		{
			searchField.text = string.Empty;
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("ERROR_SEARCH_FIELD_BLANK_HEADER", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("ERROR_SEARCH_FIELD_BLANK_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				new GalnovoAction((action) => {
					EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
				}),
				string.Empty,
				null,
				false,
				false);
		}
		else
		{
			D.Log("startSearch for " + searchField.text);
			
			// Without a network only a notice is shown. The button is still disabled below, so the
			// field must be submitted or deselected again before another search.
			if (!EvbeDorUtilities.IsNetworkNotAvailable())
			{
				EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
				// SearchFriendByPlayerKeyResponse is registered as the callback and reads the
				// HttpResponse from param[0].
				Service.Get<ServerService>().SearchFriendByPlayerKey(
					searchField.text, 
					0, 
					new GalnovoAction(SearchFriendByPlayerKeyResponse));
			}
			else
			{
				EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable(null);
			}
			
			searchButton.isEnabled = false;
		}
	}
	
	public void AddFacebookButtonPressed()
	{
		D.Log("FriendListButtonPressed");
		// Returns while the search page reports it is slid out, so a repeated press neither
		// subscribes the back handler again nor restarts the slides.
		if(socialScene.searchPage.IsSlideOut())
			return;
		ADUtilServiceManager.onAndroidBackClicked += new System.Action(socialScene.BackButtonFromFaceBookToSearchPressed);
		
		socialScene.facebookListPage.SetActive(true);
		socialScene.searchPage.DoSlideOut(0f);
		socialScene.facebookListPage.DoSlideIn(0.25f);
	}
	
	private bool isValidKey(string text)
	{
		if (text.Length < 0)
		{
			return false;
		}
		return true;
	}
	
	private void onSubmit(string searchText)
	{
		searchField.text = searchText.ToUpper();
		searchButton.isEnabled = isValidKey(searchField.text);
	}
	
	private void onSelected(bool selected)
	{
		if (!selected)
		{
			searchField.text = searchField.text.ToUpper();
			searchButton.isEnabled = isValidKey(searchField.text);
		}
	}
	
	/// <summary>
	/// The polling popup is hidden and search is re-enabled before the result is examined, so both
	/// happen on success and failure alike.
	/// </summary>
	public void SearchFriendByPlayerKeyResponse(object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		searchButton.isEnabled = true;
		
		HttpResponse response = param[0] as HttpResponse;
		
		// success becomes true only when the request succeeded, the body is non-empty and it
		// deserializes to a non-null SocialPlayer. Every other path falls through to the single
		// "unable to find player" error below.
		bool success = false;
		if (response.IsSuccess())
		{
			D.Log("SearchFriendByPlayerKeyResponse success");
			D.Log(response.GetDecodedResponse());
			
			string stringResponse = response.GetDecodedResponse();
			if (!string.IsNullOrEmpty(stringResponse))
			{
				SocialPlayer p = JsonReader.Deserialize<SocialPlayer>(stringResponse);
				if (p != null)
				{
					success = true;
					
					// The Add callback captures p, so AddFriend receives the player from this
					// response.
					Service.Get<PopupService>().ShowGenericSocialPopup(
						Text.Get("ADD_AS_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR),
						p,
						Text.Get("BUTTON_ADD", TextSubjectVerbAgreement.SINGULAR),
						new GalnovoAction( (action) => { AddFriend(p); } ),
						Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR));
				}
			}
		}
		
		if (!success)
		{
			D.Log("SearchFriendByPlayerKeyResponse failed");
			Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("UNABLE_TO_FIND_PLAYER_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("UNABLE_TO_FIND_PLAYER_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR));
		}
	}
	
	public void AddFriend(SocialPlayer p)
	{
		// The field is cleared and search is disabled before any outcome popup, so the page resets
		// whichever branch runs.
		searchField.text = string.Empty;
		searchButton.isEnabled = false;
			
		// An existing friend is reported before capacity is checked, so a full friend list still
		// shows the "already a friend" message for that player.
		if (GameUtility.GetGamePlayer().IsFriend(p.playerKey))
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("FRIEND_EXISTS_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("FRIEND_EXISTS_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR));
		}
		else if (GameUtility.GetGamePlayer().HasCapacityForNewFriend())
		{
			// The player's AddFriend result chooses between the success popup and the error popup.
			if (GameUtility.GetGamePlayer().AddFriend(p))
			{
				Service.Get<PopupService>().ShowGeneralPopup(
						Text.Get("FRIEND_ADDED_TITLE", TextSubjectVerbAgreement.SINGULAR),
						Text.Get("FRIEND_ADDED_BODY", TextSubjectVerbAgreement.SINGULAR),
						ErrorType.OtherErrors,
						Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR));
			}
			else
			{
				Service.Get<PopupService>().ShowErrorPopup(
						Text.Get("ERROR_ADDING_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR),
						Text.Get("ERROR_ADDING_FRIEND_BODY", TextSubjectVerbAgreement.SINGULAR),
						ErrorType.OtherErrors,
						Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR));
			}
		}
		else
		{
			Service.Get<PopupService>().ShowErrorPopup(
					Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_TITLE", TextSubjectVerbAgreement.SINGULAR),
					Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_BODY", TextSubjectVerbAgreement.SINGULAR),
					ErrorType.OtherErrors,
					Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR));
		}
	}
	
}
