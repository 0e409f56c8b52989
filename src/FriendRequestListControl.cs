/*
 * Shows incoming friend requests, with one freshly instantiated row per request, and handles each
 * row's accept and reject buttons. Start fits the clip to the screen and builds the rows. The
 * button handlers, subscribed only while enabled, ask for confirmation in a popup. On confirmation
 * they call the player's accept or reject method, report the result, and rebuild the list from the
 * player's current requests.
 */
using UnityExtensions;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;

public class FriendRequestListControl : MonoBehaviour
{
	[SerializeField]
	private GameObject ListPanel;
	[SerializeField]
	private GameObject ListItem;
	
	[SerializeField]
	private UILabel TitleLabel;
	
	private List<SocialPlayer> friendRequests;
	private List<GameObject> friendRequestNodes;
	private readonly Vector3 NODE_OFFSET = new Vector3(0, 140, 0);
	
	private void Start()
	{
		TitleLabel.SetLocalizedText("REQUESTS");
		Vector4 clip = ListPanel.GetComponent<UIPanel>().clipRange;
		// Clip height follows the ratio of real to designed screen height; unlike the friend list,
		// it is not rounded up.
		clip.w = clip.w * (float)EvbeDorUtilities.RootScreenHeight() / (float)EvbeDorUtilities.designedHeight;
		ListPanel.GetComponent<UIPanel>().clipRange = clip;
		ListPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		
		updateFriendRequests();
	}
	
	public void updateFriendRequests()
	{
		friendRequests  = GameUtility.GetGamePlayer().getFriendRequests();

		CreateFriendRequestNodes();
	}
	
	
	void CreateFriendRequestNodes()
	{
		if(friendRequestNodes == null)
		{
			friendRequestNodes = new List<GameObject>();
		}
		
		// Rows are destroyed rather than pooled, so each refresh instantiates one row per request.
		if(friendRequestNodes.Count>0)
		{
			foreach(GameObject dict in friendRequestNodes)
			{
				Destroy(dict);
			}
			friendRequestNodes.Clear();
		}

		int j = 0;
		foreach(SocialPlayer friend in friendRequests)
		{
			GameObject node = Instantiate(ListItem) as GameObject;
			node.transform.parent=ListItem.transform.parent;
			node.name = friend.playerKey;
			node.transform.localPosition=ListItem.transform.localPosition;
			node.transform.localScale = ListItem.transform.localScale;
			// Rows stack 140 units apart going down, so the third request (j = 2) sits 280 below
			// the template.
			node.transform.localPosition += j*-NODE_OFFSET;
			node.SetActive(true);
			node.GetComponent<SocialPlayerListItem>().SetData(friend);
			friendRequestNodes.Add(node);
			j++;
		}
		// The template is hidden after cloning, so with no requests the list shows nothing.
		ListItem.SetActive(false);
	}

	
	private void OnEnable()
	{
		SocialPlayerListItem.AcceptButtonPressed+=AcceptButtonPressed;
		SocialPlayerListItem.RejectButtonPressed+=RejectButtonPressed;
	}
	private void OnDisable()
	{
		SocialPlayerListItem.AcceptButtonPressed-=AcceptButtonPressed;
		SocialPlayerListItem.RejectButtonPressed-=RejectButtonPressed;
	}
	
	private void OnFriendRequestSelected(GameObject objectClicked)
	{
		// Only logs the clicked row's name.
		D.Log("OnFriendRequestSelected");
		D.Log(objectClicked.name);
	}
	
	public void AcceptButtonPressed(params object[] param)
	{
		D.Log("AcceptButtonPressed");
		// The event passes the requesting player as its second argument.
		SocialPlayer friend = (SocialPlayer)param[1];
		D.Log(friend.playerKey);
		
		// The request is accepted only from the confirm button's callback; the cancel button is
		// given no callback.
		Service.Get<PopupService>().ShowGenericSocialPopup(Text.Get("ACCEPT_FRIEND_REQUEST_TITLE"),friend,
			Text.Get("BUTTON_ACCEPT"), (action) =>
		{
			acceptFriendRequest(friend.playerKey);
		}, 
			Text.Get("BUTTON_CANCEL"));
		
	}
	
	public void RejectButtonPressed(params object[] param)
	{
		D.Log("RejectButtonPressed");
		SocialPlayer friend = (SocialPlayer)param[1];
		D.Log(friend.playerKey);
		
		Service.Get<PopupService>().ShowGenericSocialPopup(Text.Get("REJECT_FRIEND_REQUEST_TITLE"),friend,
			Text.Get("BUTTON_REJECT"), (action) =>
		{
			rejectFriendRequest(friend.playerKey);
		}, 
			Text.Get("BUTTON_CANCEL"));
	}
	
	void acceptFriendRequest(string playerKey)
	{
		// When the player has no room for another friend, accepting is refused and an error popup
		// is shown instead.
		if(GameUtility.GetGamePlayer().HasCapacityForNewFriend())
		{
			if(GameUtility.GetGamePlayer().AcceptFriendRequest(playerKey))
			{
				Service.Get<PopupService>().ShowGeneralPopup(Text.Get("FRIEND_REQUEST_ACCEPTED_TITLE"),Text.Get("FRIEND_REQUEST_ACCEPTED_BODY"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null ,string.Empty, null, true);
			}
			else
			{
				Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_ACCEPTING_FRIEND_REQUEST_TITLE"),Text.Get("ERROR_ACCEPTING_FRIEND_REQUEST_BODY"),ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
			}
		}
		else
		{
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_TITLE"),Text.Get("NOT_ENOUGH_FRIEND_CAPACITY_BODY"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
		}
		// The list is rebuilt on every outcome, including failures.
		updateFriendRequests();
	}
	
	/// <summary>
	/// Works like acceptFriendRequest but has no capacity check.
	/// </summary>
	void rejectFriendRequest(string playerKey)
	{
		if(GameUtility.GetGamePlayer().RejectFriendRequest(playerKey))
		{
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("FRIEND_REQUEST_REJECTED_TITLE"),Text.Get("FRIEND_REQUEST_REJECTED_BODY"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, string.Empty, null, true);
		}
		else
		{
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_REJECTING_FRIEND_REQUEST_TITLE"),Text.Get("ERROR_REJECTING_FRIEND_REQUEST_BODY"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
		}
		updateFriendRequests();
	}
	
}
