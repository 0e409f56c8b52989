/*
 * Drives a scrolling friends list that shows every friend while keeping only a few row objects
 * alive. Start fits the clip area to the screen and calls updateFriends, which loads the player's
 * friends, sizes the drag bounds and, through CreateFriendNodes, sorts the list and lays out the
 * first rows. Each frame, Update works out which friend indices are in view. It rebinds and moves
 * any reused row whose name no longer matches its friend. Sort cycles the order and rebuilds, and
 * selecting a row opens a details popup whose callback reloads everything.
 */
using System;
using UnityExtensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;

public class FriendListControl : MonoBehaviour
{
	[SerializeField]
	private GameObject ListPanel;
	[SerializeField]
	private GameObject ListItem;
	
	[SerializeField]
	private UILabel TitleLabel;
	[SerializeField]
	private UILabel SortLabel;
	[SerializeField]
	private UILabel AmountLabel;

	private List<SocialPlayer> friends;
	/// <summary>
	/// Maps a slot number (friend index modulo createdNodes) to the row object currently in that
	/// slot.
	/// </summary>
	private Dictionary<int, GameObject> friendNodes;
	/// <summary>
	/// Deactivated rows kept for reuse by getNode instead of being instantiated again.
	/// </summary>
	private Queue<GameObject> NodePool;
	/// <summary>
	/// Vertical spacing between rows; a row sits at the template position plus its index times the
	/// negated offset, so rows run downward.
	/// </summary>
	private readonly Vector3 NODE_OFFSET = new Vector3(0, 155, 0);
	private SocialPlayerOrderType sortType;
	private CustomBoundsUIDraggablePanel dragPanel;
	/// <summary>
	/// Rows in use: the visible row count plus two, never more than the friend count.
	/// </summary>
	private int createdNodes;
	/// <summary>
	/// The panel's starting local y, from which the scroll distance is measured.
	/// </summary>
	private float top;
	
	private void Start()
	{
		// Chinese text is drawn at 80% of each label's scale, with the title raised 10 units and
		// the sort label 5, while the amount label only shrinks.
		if (Text.GetCurrentLanguage() == TextLanguage.SIMPLIFIEDCHINESE ||
			Text.GetCurrentLanguage() == TextLanguage.TRADITIONALCHINESE)
		{
			Vector3 titleScale = TitleLabel.transform.localScale;
			Vector3 sortScale = SortLabel.transform.localScale;
			Vector3 amountScale = AmountLabel.transform.localScale;
			float offset = 0.8f;
			
			TitleLabel.transform.localScale = new Vector3(titleScale.x * offset, titleScale.y * offset, 1);
			SortLabel.transform.localScale = new Vector3(sortScale.x * offset, sortScale.y * offset, 1);
			AmountLabel.transform.localScale = new Vector3(amountScale.x * offset, amountScale.y * offset, 1);
			
			TitleLabel.transform.localPosition += new Vector3(0, 10, 0);
			SortLabel.transform.localPosition += new Vector3(0, 5, 0);
		}
		
		TitleLabel.SetLocalizedText("SOCIAL");		
		dragPanel = ListPanel.GetComponent<CustomBoundsUIDraggablePanel>();
		top = ListPanel.transform.localPosition.y;
		
		Vector4 clip = ListPanel.GetComponent<UIPanel>().clipRange;
		// Clip height is stretched by the ratio of the root screen height to the designed height
		// and rounded up, so the visible area follows the screen; it must be set before
		// updateFriends works out how many rows fit.
		clip.w = clip.w * (float)EvbeDorUtilities.RootScreenHeight() / (float)EvbeDorUtilities.designedHeight;
		clip.w = Mathf.Ceil(clip.w);
		ListPanel.GetComponent<UIPanel>().clipRange = clip;
		dragPanel.ResetPosition();

		NodePool = new Queue<GameObject>();
		updateFriends();
	}
	
	private void OnEnable()
	{
		// The static row-press event is subscribed only while enabled, so a disabled list opens no
		// popups.
		SocialPlayerListItem.ListItemPressed+=OnFriendSelected;
	}
	private void OnDisable()
	{
		SocialPlayerListItem.ListItemPressed-=OnFriendSelected;
	}
	
	private void Update()
	{
		if(friends!=null)
		{
			// Only a change in count causes a rebuild; a same-size change to the friend list is
			// not detected here.
			if( friends.Count != GameUtility.GetGamePlayer().getFriends().Count)
			{
				updateFriends();
			}
			float y = dragPanel.transform.localPosition.y;
			// The first index bound is one above the topmost visible row; e.g. scrolled 400 units,
			// floor(400/155)=2 minus 1 gives 1, so with 7 rows indices 1 to 7 are checked and
			// index 7 lands in slot 0.
			int i = Mathf.FloorToInt((y-top)/NODE_OFFSET.y)-1;
			for(int j=i; j<i+createdNodes; ++j)
			{
				if(j < 0 || j >= friends.Count)
				{
					continue;
				}
				
				GameObject node  = friendNodes[j%createdNodes];
				SocialPlayer friend = friends[j];
				
				// A row is named after the friend key it shows, so a matching name means the slot
				// is already bound and placed.
				if(node.name.Equals(friend.playerKey))
				{
					continue;
				}
				
				updateNode(node, friend);
				
				// updateNode put the row back at the template position, so this adds the offset
				// for index j.
				node.transform.localPosition += j*-NODE_OFFSET;
				friendNodes[j%createdNodes]=node;
			}
		}
	}
	
	public void updateUIDraggablePanel()
	{
		Vector4 clip = ListPanel.GetComponent<UIPanel>().clipRange;
		
		Bounds widgetBounds = NGUIMath.CalculateRelativeWidgetBounds(ListItem.transform, ListItem.transform , true);
		
		int numRows = friends.Count;
		// Bounds cover one row plus (n-1) spacings, centred half that span below the template; 5
		// friends give the row height plus 620, centred 310 lower.
		dragPanel.BoundsSize = widgetBounds.size + (numRows - 1) * NODE_OFFSET*1.0f;
		dragPanel.BoundsCenter = widgetBounds.center + (numRows - 1) *  (-NODE_OFFSET / 2.0f);
		
		if(dragPanel.scale.x>0)
		{
			createdNodes = Mathf.CeilToInt(clip.z/NODE_OFFSET.x)+2;
		}
		else if(dragPanel.scale.y > 0)
		{
			// One spare row at each edge beyond those filling the clip; a 700-unit clip gives
			// ceil(700/155)+2 = 7.
			createdNodes = Mathf.CeilToInt(clip.w/NODE_OFFSET.y)+2;
		}
		createdNodes = createdNodes<numRows?createdNodes:numRows;		
	}
	
	public void updateFriends()
	{
		friends  = GameUtility.GetGamePlayer().getFriends();
		updateUIDraggablePanel();
		// Scroll returns to the top because the bounds were just recomputed.
		dragPanel.ResetPosition();
		
		CreateFriendNodes();
		
		AmountLabel.text = Text.Get("FRIEND_LIST") + 
			" " + 
			friends.Count + 
			"/" + 
			GameUtility.GetGamePlayer().GetTotalFriendCapacityCap();

		// Listeners are notified of the refresh only when at least one is subscribed.
		if(SocialPlayerListItem.UpdateFacebookFriendList!=null)
		{
			DelegateExtensions.InvokeEvent(SocialPlayerListItem.UpdateFacebookFriendList);
		}
	}
	
	public void Sort()
	{
		// Steps to the next order and wraps back to LAST_LOGIN once MAX is reached.
		sortType++;
		if(sortType >= SocialPlayerOrderType.MAX)
			sortType = SocialPlayerOrderType.LAST_LOGIN;
		CreateFriendNodes();
	}
	
	void CreateFriendNodes()
	{
		if(friendNodes == null)
		{
			friendNodes = new Dictionary<int, GameObject>();
		}
		
		// Current rows return to the pool deactivated, so the rebuild reuses them rather than
		// instantiating new ones.
		if(friendNodes.Count>0)
		{
			foreach(KeyValuePair<int, GameObject>dict in friendNodes)
			{
				dict.Value.SetActive(false);
				NodePool.Enqueue(dict.Value);
			}
			friendNodes.Clear();
		}
		
		updateUIDraggablePanel();
		switch(sortType)
		{
			case SocialPlayerOrderType.LAST_LOGIN:
				friends.Sort(new SortSocialPlayerByLastLogin());
				SortLabel.SetLocalizedText("SORT_BY_LAST_LOGIN");
				break;
			case SocialPlayerOrderType.ELEMENT:
				friends.Sort(new SortSocialPlayerByElement());
				SortLabel.SetLocalizedText("SORT_BY_ELEMENT");
				break;
			case SocialPlayerOrderType.RARITY:
				friends.Sort(new SortSocialPlayerByRarity());
				SortLabel.SetLocalizedText("SORT_BY_RARITY");
				break;
			case SocialPlayerOrderType.HP:
				friends.Sort(new SortSocialPlayerByHP());
				SortLabel.SetLocalizedText("SORT_BY_HP");
				break;
			case SocialPlayerOrderType.ATK:
				friends.Sort(new SortSocialPlayerByAtk());
				SortLabel.SetLocalizedText("SORT_BY_ATTACK");
				break;
			case SocialPlayerOrderType.RECOVERY:
				friends.Sort(new SortSocialPlayerByRecovery());
				SortLabel.SetLocalizedText("SORT_BY_RECOVERY");
				break;
		}
		
		// Only the first createdNodes friends get rows here, at indices 0 upward; Update rebinds
		// slots as the list scrolls.
		int j = 0;
		foreach(SocialPlayer friend in friends)
		{
			GameObject node = getNode(friend);
			node.transform.localPosition += j*-NODE_OFFSET;
			friendNodes.Add(j,node);
			node.GetComponent<SocialPlayerListItem>().SetSortAttribute(sortType);
			j++;
			if(j>=createdNodes)break;
		}
		// The template stays hidden; each clone is activated in getNode.
		ListItem.SetActive(false);
	}
	
	/// <summary>
	/// Returns a row reset to the template's parent, position and scale and bound to the friend;
	/// callers add the row offset themselves.
	/// </summary>
	private GameObject getNode(SocialPlayer friend)
	{
		GameObject node;
		if(NodePool.Count>0)
		{
			node = NodePool.Dequeue ();
		}
		else
		{
			node = Instantiate(ListItem) as GameObject;
		}
		node.transform.parent=ListItem.transform.parent;
		node.name = friend.playerKey;
		node.transform.localPosition=ListItem.transform.localPosition;
		node.transform.localScale = ListItem.transform.localScale;
		node.SetActive(true);
		node.GetComponent<SocialPlayerListItem>().SetData(friend);
		return node;
	}
	
	/// <summary>
	/// Rebinds an existing row the same way as getNode, and also passes the current sort order so
	/// the row shows the matching stat.
	/// </summary>
	private void updateNode(GameObject node, SocialPlayer friend)
	{
		node.transform.parent=ListItem.transform.parent;
		node.name = friend.playerKey;
		node.transform.localPosition=ListItem.transform.localPosition;
		node.transform.localScale = ListItem.transform.localScale;
		node.SetActive(true);
		SocialPlayerListItem socialPlayerListItem = node.GetComponent<SocialPlayerListItem>();

		if(socialPlayerListItem)
		{
			socialPlayerListItem.m_socialPlayerOrderType = sortType;
		}

		node.GetComponent<SocialPlayerListItem>().SetData(friend);
	}
	
	private void OnFriendSelected(params object[] param)
	{
		SocialPlayer friend = (SocialPlayer)param[0];
		// Whatever the popup returns, its callback reloads the whole list and the count label.
		Service.Get<PopupService>().ShowFriendDetailsPopup(friend, (action) =>
		{
			updateFriends();
		}, false);
	}
}
