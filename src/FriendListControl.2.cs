/*
 * Shows the player's friends in a scrolling list that keeps only a small set of row objects alive
 * instead of one per friend. Start sizes the clip area and calls updateFriends, which fetches the
 * list, sizes the drag bounds and row count in updateUIDraggablePanel, and builds rows in
 * CreateFriendNodes. Each frame, Update works out which friends are in view from the panel's
 * offset and rebinds any row whose name no longer matches the friend at that index. friendNodes
 * maps slot index to row, and NodePool holds deactivated rows for getNode to reuse.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FriendListControl : MonoBehaviour {

	[SerializeField] private GameObject ListPanel;
	[SerializeField] private GameObject ListItem;
	[SerializeField] private UILabel TitleLabel;
	[SerializeField] private UILabel SortLabel;
	[SerializeField] private UILabel AmountLabel;

	private List<SocialPlayer> friends;

	/// <summary>
	/// Row spacing: rows step down 155 per index, so row 3 sits 465 below the template.
	/// </summary>
	private readonly Vector3 NODE_OFFSET = new Vector3(0, 155, 0);
	/// <summary>
	/// Keys run from 0 to createdNodes-1, and Update addresses a row as friend index modulo
	/// createdNodes.
	/// </summary>
	private Dictionary<int, GameObject> friendNodes;
	private Queue<GameObject> NodePool;

	SocialPlayerOrderType sortType;

	CustomBoundsUIDraggablePanel dragPanel;

	/// <summary>
	/// Number of rows kept alive, set by updateUIDraggablePanel and never more than the friend
	/// count.
	/// </summary>
	private int createdNodes;
	/// <summary>
	/// Starting y of the panel, the reference Update measures scrolling from.
	/// </summary>
	private float top;

	void Start()
	{
		this.TitleLabel.SetLocalizedText("FRIENDS");

		dragPanel = ListPanel.GetComponent<CustomBoundsUIDraggablePanel>();

		top = ListPanel.transform.localPosition.y;
		
		Vector4 clipRange = ListPanel.GetComponent<UIPanel>().clipRange;
		// The clip height is stretched by actual over designed screen height, e.g. 800 at a ratio
		// of 1.2 becomes 960, then rounded up.
		clipRange.w *= (float)EvbeDorUtilities.RootScreenHeight() / (float)EvbeDorUtilities.designedHeight;
		clipRange.w = Mathf.Ceil(clipRange.w);
		ListPanel.GetComponent<UIPanel>().clipRange = clipRange;
		dragPanel.ResetPosition();
		// The pool must exist before updateFriends, because CreateFriendNodes and getNode both use
		// it.
		NodePool = new Queue<GameObject>();
		updateFriends();
	}

	void OnEnable(){
		SocialPlayerListItem.ListItemPressed += OnFriendSelected;
	}
	void OnDisable(){
		SocialPlayerListItem.ListItemPressed -= OnFriendSelected;
	}

	void Update(){
		if(friends != null)
		{
			// A full rebuild happens only when the count differs from the player's current friend
			// list.
			if(friends.Count != GameUtility.GetGamePlayer().getFriends().Count){
				updateFriends();
			}
			float currentY = dragPanel.transform.localPosition.y;
			// For example, scrolled 620 above top gives floor(620/155) - 1 = 3, so with 8 rows
			// indices 3 through 10 are checked, and index 9 reuses slot 1.
			int index = Mathf.FloorToInt((currentY - top) / NODE_OFFSET.y) - 1;
			for(int x = index; x < index + createdNodes; x++)
			{
				// Indices outside the list are skipped; with zero rows the loop never runs, so the
				// modulo never divides by zero.
				if(x >=0 && x < friends.Count){
					GameObject curNode = friendNodes[x % createdNodes];
					SocialPlayer curSP = friends[x];
					// A row's name holds the key of the friend it shows, so a match means the row
					// is already placed.
					if(curNode.name.Equals(curSP.playerKey) == false)
					{
						updateNode(curNode, curSP);
						// updateNode has reset the position to the template's, so this adds the
						// full offset for index x.
						curNode.transform.localPosition += x * -NODE_OFFSET;
						friendNodes[x % createdNodes] = curNode;
					}
				}
			}
		}
	}

	public void updateUIDraggablePanel(){

		Vector4 clipRange = ListPanel.GetComponent<UIPanel>().clipRange;
        Bounds itemBounds = NGUIMath.CalculateRelativeWidgetBounds(this.ListItem.transform, this.ListItem.transform, true);

		int friendscount = friends.Count;
        // The bounds cover every friend, not just the live rows: 10 friends add 9*155 = 1395 to
        // the height and move the center down 697.5.
        this.dragPanel.BoundsSize = itemBounds.size + (friendscount - 1) * (NODE_OFFSET * 1.0f);
        this.dragPanel.BoundsCenter = itemBounds.center + (friendscount - 1) * (-NODE_OFFSET / 2.0f);
		
		if(dragPanel.scale.x > 0){
			// If neither scale component is positive, createdNodes keeps its previous value.
			createdNodes = Mathf.CeilToInt(clipRange.z / NODE_OFFSET.x) + 2;
		}else if(dragPanel.scale.y > 0){
			// Vertical case: the rows that fill the clip height plus two, e.g. 800/155 rounds up
			// to 6, giving 8.
			createdNodes = Mathf.CeilToInt(clipRange.w / NODE_OFFSET.y) + 2;
		}
		createdNodes = createdNodes > friendscount ? friendscount : createdNodes;
	}

	public void updateFriends(){
        this.friends = GameUtility.GetGamePlayer().getFriends();
        this.updateUIDraggablePanel();
        this.dragPanel.ResetPosition();

        this.CreateFriendNodes();

        // Shows the count over the capacity cap, e.g. 12/50.
        this.AmountLabel.text = Text.Get("FRIEND_LIST", TextSubjectVerbAgreement.SINGULAR) + " " + this.friends.Count.ToString()
			+ "/" + GameUtility.GetGamePlayer().GetTotalFriendCapacityCap().ToString();

		if(SocialPlayerListItem.UpdateFacebookFriendList != null)
			SocialPlayerListItem.UpdateFacebookFriendList.InvokeEvent();
	}

	public void Sort(){

		// Steps to the next order; once the numeric value reaches 6 it wraps back to LAST_LOGIN.
		sortType = (SocialPlayerOrderType)((int)sortType + 1);
		if((int)sortType >= 6){
			sortType = SocialPlayerOrderType.LAST_LOGIN;
		}
		CreateFriendNodes();
	}

	void CreateFriendNodes()
    {
		if(friendNodes == null)
			friendNodes = new Dictionary<int, GameObject>();

		// All current rows go back to the pool, deactivated, before the rebuild takes rows from it
		// again.
		if(friendNodes.Count > 0)
		{
			foreach(KeyValuePair<int,GameObject> obj in friendNodes)
			{
				obj.Value.SetActive(false);
				NodePool.Enqueue(obj.Value);
			}
			friendNodes.Clear();
		}
        this.updateUIDraggablePanel();

        switch (this.sortType)
        {
            case SocialPlayerOrderType.LAST_LOGIN:
                // Sorts the friends list in place, so Update's index lookups follow the new order.
                this.friends.Sort(new SortSocialPlayerByLastLogin());
                this.SortLabel.SetLocalizedText("SORT_BY_LAST_LOGIN");
                break;
            case SocialPlayerOrderType.ELEMENT:
                this.friends.Sort(new SortSocialPlayerByElement());
                this.SortLabel.SetLocalizedText("SORT_BY_ELEMENT");
                break;
            case SocialPlayerOrderType.RARITY:
                this.friends.Sort(new SortSocialPlayerByRarity());
                this.SortLabel.SetLocalizedText("SORT_BY_RARITY");
                break;
            case SocialPlayerOrderType.HP:
                this.friends.Sort(new SortSocialPlayerByHP());
                this.SortLabel.SetLocalizedText("SORT_BY_HP");
                break;
            case SocialPlayerOrderType.ATK:
                this.friends.Sort(new SortSocialPlayerByAtk());
                this.SortLabel.SetLocalizedText("SORT_BY_ATTACK");
                break;
            case SocialPlayerOrderType.RECOVERY:
                this.friends.Sort(new SortSocialPlayerByRecovery());
                this.SortLabel.SetLocalizedText("SORT_BY_RECOVERY");
                break;
        }

        int i = 0;
        foreach (SocialPlayer sp in this.friends)
		{
			GameObject obj = getNode(sp);

			obj.transform.localPosition += i * -NODE_OFFSET;
			friendNodes.Add(i, obj);

			obj.GetComponent<SocialPlayerListItem>().SetSortAttribute(this.sortType);
			
			i++;

			// Only the first createdNodes friends get rows here; Update binds later friends as
			// they scroll into view.
			if(i >= createdNodes)
				break;
		}

		// The template only serves as a source for copies and stays hidden.
		ListItem.SetActive (false);
	}

	GameObject getNode(SocialPlayer friend)
	{
		GameObject obj = NodePool.Count > 0 ? NodePool.Dequeue() : Instantiate(this.ListItem) as GameObject;
		obj.transform.parent = ListItem.transform.parent;
		obj.name = friend.playerKey;
		obj.transform.localPosition = ListItem.transform.localPosition;
		obj.transform.localScale = ListItem.transform.localScale;
		
		obj.SetActive(true);
		obj.GetComponent<SocialPlayerListItem>().SetData(friend);
		
		return obj;
	}

	void updateNode(GameObject node, SocialPlayer friend)
	{
		node.transform.parent = ListItem.transform.parent;
		node.name = friend.playerKey;
		node.transform.localPosition = ListItem.transform.localPosition;
		node.transform.localScale = ListItem.transform.localScale;
		
		node.SetActive(true);

		SocialPlayerListItem socialPlayerListItem = node.GetComponent<SocialPlayerListItem>();
		if(socialPlayerListItem)
		{
			// This is set before SetData, which passes this field to SetSortAttribute, so the row
			// shows the current sort value.
			socialPlayerListItem.m_socialPlayerOrderType = this.sortType;
		}
		node.GetComponent<SocialPlayerListItem>().SetData(friend);
	}

	void OnFriendSelected(params object[] param)
	{
		// ListItemPressed passes the SocialPlayer first, and closing the details popup rebuilds
		// the list.
		SocialPlayer sp = (SocialPlayer)param [0];
        Service.Get<PopupService>().ShowFriendDetailsPopup(sp, delegate(object[] args) {
        updateFriends();
    }, false);
	}
}
