/*
 * Shows a scrollable list of Facebook friends taken from FacebookHelper.fbFriends and rebuilds it
 * whenever SocialPlayerListItem raises one of its three events. Start scales the panel's clip
 * height to the screen, creates the row pool and then calls updateFriends. updateFriends copies
 * the friends into a list, resets the drag panel and has CreateFriendNodes rebuild the rows.
 * CreateFriendNodes first returns the old rows to NodePool, then lays out one row per friend below
 * the hidden ListItem template. The amount label shows the player's friend count against their
 * friend capacity.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtensions;
using EvbeDor;

public class FacebookFriendListControl : MonoBehaviour
{
    [SerializeField] GameObject ListPanel;
    [SerializeField] GameObject ListItem;
    [SerializeField] UILabel TitleLabel;
    [SerializeField] UILabel AmountLabel;

    List<FacebookFriend> friends = new List<FacebookFriend>();
    Dictionary<int, GameObject> friendNodes;
    Queue<GameObject> NodePool;
    /// <summary>
    /// Each row sits this far below the previous one: row i is moved by i × -140 on y from the
    /// template position, so row 3 lands 420 units lower.
    /// </summary>
    readonly Vector3 NODE_OFFSET = new Vector3(0, 140f, 0);
    CustomBoundsUIDraggablePanel dragPanel;

    /// <summary>
    /// Set to friends.Count by updateUIDraggablePanel and used by CreateFriendNodes as the most
    /// rows to build.
    /// </summary>
    int createdNodes = 0;

    // Use this for initialization
    void Start()
    {
        TitleLabel.SetLocalizedText("ADD_FACEBOOK_FRIENDS");

        dragPanel = ListPanel.GetComponent<CustomBoundsUIDraggablePanel>();

        Vector4 vec = ListPanel.GetComponent<UIPanel>().clipRange;
        // Clip height is stretched by the ratio of actual to designed screen height, then rounded
        // up: 600 at a 1.2 ratio becomes 720.
        vec.w *= (float)EvbeDorUtilities.RootScreenHeight() / EvbeDorUtilities.designedHeight;
        vec.w = Mathf.Ceil(vec.w);
        ListPanel.GetComponent<UIPanel>().clipRange = vec;

        dragPanel.ResetPosition();
        
        // The pool has to exist before updateFriends runs, because getNode reads it.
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

    void Update()
    {
    }

    public void updateUIDraggablePanel()
    {
        Vector4 panelvec = ListPanel.GetComponent<UIPanel>().clipRange;

        Bounds nodeBounds = NGUIMath.CalculateRelativeWidgetBounds(ListItem.transform,
                                                                   ListItem.transform);

        // Only this assignment has an effect, and it gives CreateFriendNodes its row limit.
        createdNodes = friends.Count;
    }

    public void updateFriends()
    {
        friends.Clear();

        foreach (KeyValuePair<string, FacebookFriend> p in FacebookHelper.fbFriends)
        {
            friends.Add(p.Value);
        }

        updateUIDraggablePanel();

        dragPanel.ResetPosition();
        CreateFriendNodes();

        AmountLabel.text = Text.Get("FRIEND_LIST") + " " + GameUtility.GetGamePlayer().getFriends().Count + "/" + GameUtility.GetGamePlayer().GetTotalFriendCapacityCap();
    }

    void CreateFriendNodes()
    {
        if (friendNodes == null) friendNodes = new Dictionary<int, GameObject>();

        // Old rows are hidden and queued for getNode to reuse, so a rebuild does not clone the
        // template again for each row.
        if (friendNodes.Count > 0)
        {
            foreach (KeyValuePair<int, GameObject> node in friendNodes)
            {
                node.Value.SetActive(false);
                NodePool.Enqueue(node.Value);
            }

            friendNodes.Clear();
        }

        updateUIDraggablePanel();

        int i = 0;
        foreach (FacebookFriend friend in friends)
        {            
            GameObject node = getNode(friend);
            // getNode has already reset the row to the template position, so this offset is always
            // counted from the template.
            node.transform.localPosition += i * -NODE_OFFSET;
            friendNodes.Add(i, node);

            // Because createdNodes equals the friend count, this stops after the last friend. With
            // no friends the loop never runs.
            if (++i >= createdNodes)
                break;
        }

        // The template stays hidden. Clones made from it are switched on in getNode.
        ListItem.SetActive(false);
    }

    GameObject getNode(FacebookFriend friend)
    {
        // A pooled row is reused if there is one. Otherwise the template is cloned.
        GameObject node = NodePool.Count > 0 ? NodePool.Dequeue() : Instantiate(ListItem) as GameObject;

        node.transform.parent = ListItem.transform.parent;
        node.name = friend.FbName;
        node.transform.localPosition = ListItem.transform.localPosition;
        node.transform.localScale = ListItem.transform.localScale;
        node.SetActive(true);
        node.GetComponent<SocialPlayerListItem>().SetData(friend);

        return node;
    }

    /// <summary>
    /// Works like getNode for a SocialPlayer, naming the row by playerKey, but fills a row the
    /// caller already has instead of taking one from the pool.
    /// </summary>
    void updateNode(GameObject node, SocialPlayer friend)
    {
        node.transform.parent = ListItem.transform.parent;
        node.name = friend.playerKey;
        node.transform.localPosition = ListItem.transform.localPosition;
        node.transform.localScale = ListItem.transform.localScale;
        node.SetActive(true);
        node.GetComponent<SocialPlayerListItem>().SetData(friend);
    }

    void OnFacebookFriendSelected(params object[] param)
    {
        // The first event argument must be a FacebookFriend, or the cast throws.
        FacebookFriend fbFriend = (FacebookFriend)param[0];
        // The list is rebuilt whatever action the popup reports when it closes.
        Service.Get<PopupService>().ShowFacebookFriendDetailsPopup(fbFriend, (action) =>
        {
            updateFriends();
        });
    }

    void UpdateFriendCounter(params object[] param)
    {
        AmountLabel.text = Text.Get("FRIEND_LIST") + " " + GameUtility.GetGamePlayer().getFriends().Count + "/" + GameUtility.GetGamePlayer().GetTotalFriendCapacityCap();
    }

    void UpdateFacebookFriendList(params object[] param)
    {
        updateFriends();
    }
}
