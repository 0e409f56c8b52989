/*
 * Lists pending friend requests and lets the player accept or reject each one through a
 * confirmation popup. Start scales the clip height to the screen and calls updateFriendRequests,
 * which fetches the requests and rebuilds one row per request in CreateFriendRequestNodes. Accept
 * and reject presses arrive through static events, raised by any SocialPlayerListItem while this
 * control is enabled. The confirmed action calls the player object, reports the outcome in a popup
 * and then rebuilds the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendRequestListControl : MonoBehaviour {

	[SerializeField] private GameObject ListPanel;
	[SerializeField] private GameObject ListItem;
	[SerializeField] private UILabel TitleLabel;


	private List<SocialPlayer> friendRequests;

	/// <summary>
	/// Rows step down 140 per index: the third request (i = 2) sits 280 below the template.
	/// </summary>
	private readonly Vector3 NODE_OFFSET = new Vector3(0, 140, 0);
	private List<GameObject> friendRequestNodes;

	void Start()
	{
		this.TitleLabel.SetLocalizedText("REQUESTS");

		Vector4 clipRange = ListPanel.GetComponent<UIPanel>().clipRange;
		// The clip height is scaled by actual over designed screen height, and here it isn't
		// rounded up.
		clipRange.w *= (float)EvbeDorUtilities.RootScreenHeight() / (float)EvbeDorUtilities.designedHeight;
		ListPanel.GetComponent<UIPanel>().clipRange = clipRange;
		
		ListPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		
		updateFriendRequests();
	}
	
	public void updateFriendRequests(){
		friendRequests = GameUtility.GetGamePlayer().getFriendRequests();
		CreateFriendRequestNodes();
	}

	/// <summary>
	/// Every refresh destroys all old rows and instantiates a fresh one per request without
	/// pooling, so the cost grows with the request count.
	/// </summary>
	void CreateFriendRequestNodes()
	{
		if(friendRequestNodes == null)
			friendRequestNodes = new List<GameObject>();
		
		if(friendRequestNodes.Count > 0)
		{
			foreach(GameObject obj in friendRequestNodes)
				Destroy(obj);
			
			friendRequestNodes.Clear();
		}
		
		int i = 0;
		foreach(SocialPlayer friend in friendRequests)
		{
			GameObject obj = Instantiate(this.ListItem) as GameObject;
			obj.transform.parent = ListItem.transform.parent;
			obj.name = friend.playerKey;
			obj.transform.localPosition = ListItem.transform.localPosition;
			obj.transform.localScale = ListItem.transform.localScale;
			obj.transform.localPosition += i * -NODE_OFFSET;
			
			obj.SetActive(true);
			obj.GetComponent<SocialPlayerListItem>().SetData(friend);
			
			friendRequestNodes.Add(obj);
			i++;
		}
		
		// Hidden after cloning so that only the copies show; with zero requests the list is simply
		// empty.
		ListItem.SetActive (false);
	}	

	void OnEnable(){
		// These events are static and shared by all list items, and unsubscribing on disable stops
		// a hidden control from answering presses.
		SocialPlayerListItem.AcceptButtonPressed += AcceptButtonPressed;
		SocialPlayerListItem.RejectButtonPressed += RejectButtonPressed;
	}
	void OnDisable(){
		SocialPlayerListItem.AcceptButtonPressed -= AcceptButtonPressed;
		SocialPlayerListItem.RejectButtonPressed -= RejectButtonPressed;
	}

	void OnFriendRequestSelected(GameObject objectClicked){
		D.Log ("OnFriendRequestSelected");
		D.Log (objectClicked.name);
	}

	public void AcceptButtonPressed(params object[] param)
	{
		D.Log ("AcceptButtonPressed");
		// Items raise this event with their GameObject first and their SocialPlayer second.
		SocialPlayer p = (SocialPlayer)param [1];
		D.Log (p.playerKey);

        // The confirm delegate captures p and runs acceptFriendRequest only from the accept
        // button; the cancel button passes null.
        Service.Get<PopupService>().ShowGenericSocialPopup(
			Text.Get("ACCEPT_FRIEND_REQUEST_TITLE", TextSubjectVerbAgreement.SINGULAR),
			p,
			Text.Get("BUTTON_ACCEPT", TextSubjectVerbAgreement.SINGULAR),
		delegate{ acceptFriendRequest(p.playerKey); },
			Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
			null);
	}

	public void RejectButtonPressed(params object[] param)
	{
		D.Log ("RejectButtonPressed");
		SocialPlayer p = (SocialPlayer)param [1];
		D.Log (p.playerKey);

        Service.Get<PopupService>().ShowGenericSocialPopup(
			Text.Get("REJECT_FRIEND_REQUEST_TITLE", TextSubjectVerbAgreement.SINGULAR),
			p,
			Text.Get("BUTTON_REJECT", TextSubjectVerbAgreement.SINGULAR),
		    delegate { rejectFriendRequest(p.playerKey); },
			Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
			null);
	}

	void acceptFriendRequest(string playerKey)
	{
		// Capacity is checked first; when it is full, no accept call is made and the capacity
		// error is shown.
		if(GameUtility.GetGamePlayer().HasCapacityForNewFriend()){
			bool success = GameUtility.GetGamePlayer().AcceptFriendRequest(playerKey);
			
			if(success){
				string buttonLabel = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

                Service.Get<PopupService>().ShowGeneralPopup(
					Text.Get("FRIEND_REQUEST_ACCEPTED_TITLE", TextSubjectVerbAgreement.SINGULAR),
					Text.Get("FRIEND_REQUEST_ACCEPTED_BODY", TextSubjectVerbAgreement.SINGULAR),
					ErrorType.OtherErrors,
					buttonLabel,
					null);
			}
			else
			{
                Service.Get<PopupService>().ShowErrorPopup(
					Text.Get("ERROR_ACCEPTING_FRIEND_REQUEST_TITLE", TextSubjectVerbAgreement.SINGULAR),
					Text.Get("ERROR_ACCEPTING_FRIEND_REQUEST_BODY", TextSubjectVerbAgreement.SINGULAR),
					ErrorType.OtherErrors,
					Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					null);
			}
		}
		else{
            Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				null);
		}
		// Runs after every branch, so the list reflects whatever the player object now holds.
		updateFriendRequests ();
	}

	void rejectFriendRequest(string playerKey)
	{
		// Which popup appears depends only on the returned flag, and the list is refreshed either
		// way.
		bool success = GameUtility.GetGamePlayer().RejectFriendRequest(playerKey);

		if(success){
			string buttonLabel = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			
            Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("FRIEND_REQUEST_REJECTED_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("FRIEND_REQUEST_REJECTED_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				buttonLabel,
				null);
		}
		else{
			string buttonLabel = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

            Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("ERROR_REJECTING_FRIEND_REQUEST_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("ERROR_REJECTING_FRIEND_REQUEST_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				buttonLabel,
				null);
		}
		updateFriendRequests ();
	}
}
