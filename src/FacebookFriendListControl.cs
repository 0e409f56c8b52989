/*
 * Shows the player's Facebook friends as a vertical list of nodes cloned from a template item.
 * Start scales the list panel's clip height to the screen and builds the list. updateFriends
 * copies the friends from FacebookHelper, and CreateFriendNodes then recycles the old nodes
 * through a pool and places one node per friend. While enabled, the control listens to static
 * SocialPlayerListItem events to open a friend's details popup, refresh the friend counter or
 * rebuild the list.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class FacebookFriendListControl : MonoBehaviour
{
	[SerializeField] private GameObject ListPanel;
	[SerializeField] private GameObject ListItem;
	[SerializeField] private UILabel TitleLabel;
	[SerializeField] private UILabel AmountLabel;
	
	private List<FacebookFriend> friends = new List<FacebookFriend>();
	
	// stores all the validated friend nodes
	private Dictionary<int, GameObject> friendNodes;
	
	// stores all the temp nodes that used for bounds calculation
	private Queue<GameObject> NodePool;
	
	/// <summary>
	/// Vertical spacing between list nodes, applied once per index below the template.
	/// </summary>
	private readonly Vector3 NODE_OFFSET = new Vector3(0,140f,0);
	
	private CustomBoundsUIDraggablePanel dragPanel;
	
	private int createdNodes = 0;
	
	// Use this for initialization
	void Start ()
	{
		TitleLabel.SetLocalizedText("ADD_FACEBOOK_FRIENDS");
		
		// need to recalculate the panel's clip bounds first.
		dragPanel = ListPanel.GetComponent<CustomBoundsUIDraggablePanel>();
		
		Vector4 clipRange = ListPanel.GetComponent<UIPanel>().clipRange;
		
		// The clip height is scaled by the actual root height over the designed height, then
		// rounded up. For example, a height of 400 on a screen 1.5 times the design height becomes
		// 600.
		clipRange.w *= (float)EvbeDorUtilities.RootScreenHeight() / EvbeDorUtilities.designedHeight;
		
		clipRange.w = Mathf.Ceil( clipRange.w );
		ListPanel.GetComponent<UIPanel>().clipRange = clipRange;
		
		dragPanel.ResetPosition();
		
		// The pool must exist before updateFriends runs, because CreateFriendNodes and getNode use
		// it.
		NodePool = new Queue<GameObject>();
		updateFriends();
	}
	
	void OnEnable()
    {
		SocialPlayerListItem.FBListItemPressed += OnFacebookFriendSelected;
		SocialPlayerListItem.UpdateFriendCounter += UpdateFriendCounter;
		SocialPlayerListItem.UpdateFacebookFriendList += UpdateFacebookFriendList;
		
    }
	
	void OnDisable()
    {
		SocialPlayerListItem.FBListItemPressed -= OnFacebookFriendSelected;
		SocialPlayerListItem.UpdateFriendCounter -= UpdateFriendCounter;
		SocialPlayerListItem.UpdateFacebookFriendList -= UpdateFacebookFriendList;
    }
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public void updateUIDraggablePanel()
	{
		Vector4 clipRange = ListPanel.GetComponent<UIPanel>().clipRange;
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds( ListItem.transform, ListItem.transform, true);
		// The node limit equals the friend count, so CreateFriendNodes places a node for every
		// friend.
		createdNodes = friends.Count;
	}
	
	public void updateFriends()
	{
		friends.Clear();
		// List order follows the enumeration order of FacebookHelper.fbFriends.
		foreach ( KeyValuePair<string, FacebookFriend> kvp in FacebookHelper.fbFriends ) {
			friends.Add( kvp.Value );
		}
		
		//make sure to recreate the node list since friend size has been changed.
		updateUIDraggablePanel();
		
		dragPanel.ResetPosition();
		CreateFriendNodes();
		
		AmountLabel.text = Text.Get("FRIEND_LIST", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.GetGamePlayer().getFriends().Count + "/" + GameUtility.GetGamePlayer().GetTotalFriendCapacityCap();
	}
	
	private void CreateFriendNodes() {
		if ( null == friendNodes) {
			friendNodes = new Dictionary<int, GameObject>();
		}
		
		// Old nodes are hidden and queued for reuse rather than destroyed; getNode takes from this
		// queue before cloning a new node.
		if ( friendNodes.Count > 0 ) {
			foreach ( KeyValuePair<int, GameObject> kvp in friendNodes ) {
				kvp.Value.SetActive(false);
				NodePool.Enqueue( kvp.Value );
			}
			friendNodes.Clear();
		}
		
		
		//update created nodes because the bounds may be changed.
		updateUIDraggablePanel();
		
		int i = 0;
		
		foreach ( FacebookFriend value in friends ) {
			GameObject node = getNode( value );
			
			// getNode resets each node to the template position, then node i moves 140 units down
			// per index. The first node sits on the template and the third sits 280 below it.
			node.transform.localPosition += i * -NODE_OFFSET;
			friendNodes.Add( i++, node );
			
			// only create visible nodes.
			if ( i >= createdNodes ) {
				break;
			}
		}
		// The template is hidden after the clones are placed; later clones made from it are
		// activated by getNode.
		ListItem.SetActive(false);
	}
	
	private GameObject getNode( FacebookFriend friend ) {
		// Reuses a pooled node when one is available. Either way, the node takes the template's
		// parent, position and scale before it gets the friend's data.
		GameObject tempChatBox = NodePool.Count > 0 ? NodePool.Dequeue() : Instantiate(ListItem) as GameObject;
		tempChatBox.transform.parent = ListItem.transform.parent;
		tempChatBox.name = friend.FbName;
		tempChatBox.transform.localPosition = ListItem.transform.localPosition;
		tempChatBox.transform.localScale = ListItem.transform.localScale;
		
		tempChatBox.SetActive(true);
		tempChatBox.GetComponent< SocialPlayerListItem >().SetData( friend ); 
		return tempChatBox;
	}
	
	private void updateNode( GameObject node, SocialPlayer friend ) {
		node.transform.parent = ListItem.transform.parent;
		node.name = friend.playerKey;
		node.transform.localPosition = ListItem.transform.localPosition;
		node.transform.localScale = ListItem.transform.localScale;
		
		node.SetActive(true);
		node.GetComponent< SocialPlayerListItem >().SetData( friend ); 
	}
	
	/// <summary>
	/// Raises the facebook friend selected event.
	/// </summary>
	/// <param name="param">Parameter.</param>
	private void OnFacebookFriendSelected( object[] param ) {
		// The first event argument is cast to FacebookFriend; closing the details popup rebuilds
		// the whole list.
		FacebookFriend friend = (FacebookFriend) param[0];
		
		Service.Get<PopupService>().ShowFacebookFriendDetailsPopup( friend, delegate (object[] action) {
			updateFriends();
		},  false );
	}
	
	/// <summary>
	/// Same counter text as in updateFriends: the player's current friend count over the friend
	/// capacity cap.
	/// </summary>
	private void UpdateFriendCounter( object[] param ) {
		AmountLabel.text = Text.Get("FRIEND_LIST", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.GetGamePlayer().getFriends().Count + "/" + GameUtility.GetGamePlayer().GetTotalFriendCapacityCap();
	}
	
	private void UpdateFacebookFriendList( object[] param ) {
		updateFriends();
	}
}
