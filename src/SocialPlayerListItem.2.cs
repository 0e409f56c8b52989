/*
 * Drives one row in the social lists, bound either to a game player or to a Facebook friend, and
 * turns touches into clicks, long presses and button actions. SetData fills the labels and records
 * which kind of row this is. OnPress starts HoldTimer, OnDrag adds up movement, and OnClick reacts
 * only when the press was neither long nor dragged. Results leave through static GalnovoAction
 * events shared by every row, which the list controllers subscribe to. A Facebook row without a
 * linked game player fetches it first and continues in a callback that unsubscribes itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SocialPlayerListItem : MonoBehaviour 
{
    /// <summary>
    /// Static, so a single subscription hears presses from every row.
    /// </summary>
    public static GalnovoAction ListItemPressed;
    public static GalnovoAction FBListItemPressed;
    public static GalnovoAction AcceptButtonPressed;
    public static GalnovoAction RejectButtonPressed;
    public static GalnovoAction UpdateFriendCounter;
    public static GalnovoAction UpdateFacebookFriendList;

    [SerializeField] private UILabel nameLabel;
    [SerializeField] private UILabel levelLabel;
    [SerializeField] private UILabel lastLoginLabel;
    [SerializeField] private UITexture avatarTexture;
    [SerializeField] private UIButton rejectButton;
    [SerializeField] private UIButton acceptButton;
    [SerializeField] private UIButton addButton;
    [SerializeField] private UILabel addButtonLabel;
    [SerializeField] private FBProfileHandler m_FBProfileHandler1;
    [SerializeField] private FBProfileHandler m_FBProfileHandler2;

    private SocialPlayer m_SocialPlayer = null;
    private FacebookFriend m_FacebookPlayer = null;

    /// <summary>
    /// Type0 until SetData is called; SetData(SocialPlayer) makes a TypeI row and
    /// SetData(FacebookFriend) a TypeII row.
    /// </summary>
    private SocialPlayerListItem.enumSocialPlayerType m_SocialPlayerType = enumSocialPlayerType.enumSocialPlayerType0;
    private bool m_pressed = false;
    private bool m_longPressed = false;
    private bool m_dragged = false;

    /// <summary>
    /// Public so that list controls can set it before SetData, which shows the matching sort value.
    /// </summary>
    public SocialPlayerOrderType m_socialPlayerOrderType = SocialPlayerOrderType.LAST_LOGIN;
    /// <summary>
    /// Seconds a press must be held before it counts as long, measured with Time.time.
    /// </summary>
    private float m_holdTimerThreshold = 0.5f;
    /// <summary>
    /// Limit for the summed absolute drag on both axes: totals of 30 horizontally and 25 vertically
    /// reach 55 and count as a drag.
    /// </summary>
    private float m_holdDragThreshold = 50.0f;
    private Vector2 m_dragAmount = Vector2.zero;

    public void SetData(SocialPlayer player) 
    {
        if (player != null)
        {
            this.m_SocialPlayerType = SocialPlayerListItem.enumSocialPlayerType.enumSocialPlayerTypeI;
            this.m_SocialPlayer = player;
            this.nameLabel.text = this.m_SocialPlayer.getDisplayName();
            this.levelLabel.text = Text.Get("LV", TextSubjectVerbAgreement.SINGULAR) + " " + this.m_SocialPlayer.playerLevel;
            this.SetSortAttribute(this.m_socialPlayerOrderType);
            this.avatarTexture.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(m_SocialPlayer.leaderCard);
            // Cleared so that IsFacebookFriend looks up the social id in FacebookHelper.fbFriends
            // rather than reusing the link of a previous binding; any match is cached back here.
            this.m_FacebookPlayer = null;

            if (this.IsFacebookFriend() == true)
            {
               	// This is non-null only if the lookup just cached a match.
               	if (this.m_FacebookPlayer != null && this.m_FBProfileHandler1 != null)
                {
                	this.m_FBProfileHandler1.gameObject.SetActive(true);
                	this.m_FBProfileHandler1.GetComponent<FBProfileHandler>().Init(this.m_FacebookPlayer, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeCircle);
                }
            }
            else
            {
                // Rows get rebound to other players, so the handler is hidden explicitly for a
                // non-Facebook friend.
                if (this.m_FBProfileHandler1 != null)
                {
                	this.m_FBProfileHandler1.gameObject.SetActive(false);
                }
            }
        }
    }

    public void SetData(FacebookFriend facebookFriend) 
    {
        if (facebookFriend != null)
        {
            this.m_SocialPlayerType = SocialPlayerListItem.enumSocialPlayerType.enumSocialPlayerTypeII;
            this.m_FacebookPlayer = facebookFriend;
            this.m_SocialPlayer = facebookFriend.socialPlayer;

            this.nameLabel.text = facebookFriend.FbName;

            if (this.m_FBProfileHandler2 != null)
            {
            	this.m_FBProfileHandler2.gameObject.SetActive(true);
            	this.m_FBProfileHandler2.GetComponent<FBProfileHandler>().Init(facebookFriend, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeRoundedSquare);
            }

            bool isFriend = false;
            if (facebookFriend.socialPlayer != null)
            {
                isFriend = GameUtility.GetGamePlayer().IsFriend(this.m_FacebookPlayer.socialPlayer.player_key);
            }
            else
            {
                // With no linked game player, everyone is scanned for a matching social id; the
                // first match is linked onto the FacebookFriend itself and checked for friendship,
                // and with no match the row stays a non-friend.
                List<SocialPlayer> everyone = GameUtility.GetGamePlayer().getEveryone(false);
                foreach (SocialPlayer player in everyone)
                {
                    if (player.social_id == facebookFriend.FbID)
                    {
                        facebookFriend.socialPlayer = player;
                        isFriend = GameUtility.GetGamePlayer().IsFriend(player.player_key);
                        break;
                    }
                }
            }

            // The add button shows for anyone who isn't already a friend, including unmatched
            // Facebook friends.
            if (!isFriend)
            {
                addButton.gameObject.SetActive(true);
            }
            else
            {
                addButton.gameObject.SetActive(false);
            }
            this.addButtonLabel.SetLocalizedText("BUTTON_ADD");
        }
    }

    public SocialPlayer SocialPlayer
    {
        get { return m_SocialPlayer; }
    }

    public FacebookFriend FacebookPlayer
    {
        get { return m_FacebookPlayer; }
    }

    public void AcceptButtonPressedButtonAction()
    {
        // Raised with the row's GameObject and then its player; FriendRequestListControl reads the
        // player from index 1.
        AcceptButtonPressed.InvokeEvent(this.gameObject, this.m_SocialPlayer);
    }

    public void RejectButtonPressedButtonAction()
    {
        RejectButtonPressed.InvokeEvent(this.gameObject, this.m_SocialPlayer);
    }

    public void OnClick()
    {
        // Long pressed or dragged is not detected as a clicked event
        if (this.m_longPressed == false && this.m_dragged == false)
        {
            // TypeI rows report their SocialPlayer, and TypeII rows report their FacebookFriend,
            // fetching its game player first if it is missing.
            if (this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeI)
            {
                if (ListItemPressed != null)
                    ListItemPressed.InvokeEvent(m_SocialPlayer);
            }
            else if (this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII)
            {
                if (this.m_FacebookPlayer.socialPlayer != null)
                {
                    if (FBListItemPressed != null)
                        FBListItemPressed.InvokeEvent(this.m_FacebookPlayer);
                }
                else
                {
                    // The handler is subscribed before the fetch so it is attached whenever
                    // socialPlayerFetched fires, and it removes itself once called.
                    this.m_FacebookPlayer.socialPlayerFetched += OnFBFriendFetchSocialPlayerForPopup;
                    this.m_FacebookPlayer.FetchFriendForSocialID();   
                }
            }
        }
    }

    public void OnPress(bool pressed)
    {
        // Reset the drag status.
        if (pressed == true)
        {
            // A new press clears the flags of the previous press, including a long press that
            // HoldTimer left set.
            this.m_dragged = false;
            this.m_longPressed = false;
            this.m_dragAmount = Vector2.zero;
        }

        this.m_pressed = pressed;
        // Starts a new timer on every press.
        if (pressed == true)
        {
            this.StartTask(this.HoldTimer());
        }
    }

    private IEnumerator HoldTimer()
    {
        float startTime = Time.time;
        while(this.m_pressed == true)
        {
            // The drag is judged on the running totals from OnDrag and checked once per frame
            // while the press is held.
            if (this.m_dragAmount.x + this.m_dragAmount.y >= this.m_holdDragThreshold)
            {
                this.m_dragged = true;
            }

            float timeElapsed = Time.time - startTime;
            // Once the drag threshold is crossed, holding past 0.5 s no longer triggers the long
            // press.
            if (timeElapsed > this.m_holdTimerThreshold && this.m_dragged == false)
            {
                D.Log("m_longPressed = true;");
                this.m_longPressed = true;
                // A long press opens the detail view for the player's leader card, fetching a
                // Facebook friend's player first if it isn't linked.
                if (this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeI)
                {
                    GameUtility.LaunchUnitDetailDisplay(this.SocialPlayer.leaderCard, null, true, true);
                }
                else if (this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII)
                {
                    if (this.m_FacebookPlayer.socialPlayer != null)
                    {
                        GameUtility.LaunchUnitDetailDisplay(this.m_FacebookPlayer.socialPlayer.leaderCard, null, true, true);
                    }
                    else
                    {
                        this.m_FacebookPlayer.socialPlayerFetched += OnFBFriendFetchSocialPlayerForUnitDetailDisplay;
                        this.m_FacebookPlayer.FetchFriendForSocialID();                        
                    }
                }

                // The coroutine stops without resetting m_longPressed, so the OnClick after
                // release still ignores this press. The reset happens on the next press.
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }

        // Reached on release before the hold time ran out; clears the state for the next press.
        this.m_longPressed = false;
        this.m_dragAmount = Vector2.zero;
    }

    public void OnDrag(Vector2 delta)
    {
        // Absolute values make back-and-forth movement still add up, e.g. +20 then -20 adds 40.
        this.m_dragAmount.x += Mathf.Abs(delta.x);
        this.m_dragAmount.y += Mathf.Abs(delta.y);
    }

    public void OnFBFriendFetchSocialPlayerForUnitDetailDisplay(params object[] param)
    {
        this.m_FacebookPlayer.socialPlayerFetched -= OnFBFriendFetchSocialPlayerForUnitDetailDisplay;
        // The fetched player arrives as the first argument and is stored before its leader card is
        // read.
        this.m_SocialPlayer = param[0] as SocialPlayer;
        GameUtility.LaunchUnitDetailDisplay(this.SocialPlayer.leaderCard, null, true, true);
    }

    public void OnFBFriendFetchSocialPlayerForPopup(params object[] param)
    {
        this.m_FacebookPlayer.socialPlayerFetched -= OnFBFriendFetchSocialPlayerForPopup;
        if (FBListItemPressed != null)
            FBListItemPressed.InvokeEvent(this.m_FacebookPlayer);
    }

    public void OnFBFriendFetchSocialPlayerForAdd(params object[] param)
    {
        // Unsubscribes itself, then adds the fetched player through AddFriend.
        this.m_FacebookPlayer.socialPlayerFetched -= OnFBFriendFetchSocialPlayerForAdd;
        this.AddFriend();
    }

    public void ShowAddButton(bool toShow)
    {
        this.addButton.gameObject.SetActive(toShow);
    }

    public void AddFriendButtonPressed()
    {
        // TypeI adds at once. TypeII clears the drag state and goes through OnClick, so it raises
        // FBListItemPressed (after a fetch if unlinked) instead of adding here.
        if (this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeI)
        {
            this.AddFriend();
        }
        else if (this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII)
        {
            this.m_dragged = false;
            this.m_dragAmount = Vector2.zero;
            this.OnClick();
        }
    }

    /// <summary>
    /// Shop callback after a capacity purchase, so listeners can refresh their friend counters.
    /// </summary>
    void OnPurchaseSuccess(object[] param)
    {
        if (UpdateFriendCounter != null)
            UpdateFriendCounter.InvokeEvent();
    }

    /// <summary>
    /// Adds the friend.
    /// </summary>
    public void AddFriend()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        // At or over the cap, e.g. 50 of 50, the shop opens to sell more capacity and nothing is
        // added.
        if (player.GetFriendCount() >= player.GetTotalFriendCapacityCap())
        {
            Service.Get<ShopService>().ShopButtonIncreaseFriendCapacity(Text.Get("POSB_FRIEND_CAP_ADD_TITLE", TextSubjectVerbAgreement.SINGULAR),
                new GalnovoAction(OnPurchaseSuccess), null, null);
            return;
        }

        // TypeII rows add the Facebook friend's linked game player, and TypeI rows add the bound
        // one.
        bool success = GameUtility.GetGamePlayer().AddFriend(this.m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII ? this.m_FacebookPlayer.socialPlayer : this.m_SocialPlayer);
        if (success)
        {
            if (UpdateFriendCounter != null)
                UpdateFriendCounter.InvokeEvent();

            string buttonLabel = Text.Get("OK", TextSubjectVerbAgreement.SINGULAR);
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("FRIEND_ADDED_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("FRIEND_ADDED_BODY", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors,
                    buttonLabel,
                    null);
            // Hidden on success; it only returns when SetData runs again or ShowAddButton is
            // called.
            this.addButton.gameObject.SetActive(false);
        }
        else
        {
            string buttonLabel = Text.Get("OK", TextSubjectVerbAgreement.SINGULAR);
            Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_ADDING_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("ERROR_ADDING_FRIEND_BODY", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors,
                    buttonLabel,
                    null);
        }
    }

    /// <summary>
    /// Returns true at once when a Facebook friend is already bound. Otherwise it looks up the
    /// player's social id and caches any match in m_FacebookPlayer, so the call has a side effect.
    /// A null social id means the player isn't a Facebook friend, and m_SocialPlayer must be set
    /// whenever no Facebook friend is cached.
    /// </summary>
    public bool IsFacebookFriend()
    {
        if (m_FacebookPlayer != null)
        {
            return true;
        }
        else if (m_SocialPlayer.social_id == null)
        {
            return false;
        }
        else if (FacebookHelper.fbFriends.ContainsKey(m_SocialPlayer.social_id))
        {
            m_FacebookPlayer = FacebookHelper.fbFriends[m_SocialPlayer.social_id];
            return true;
        }
        return false;
    }

    public void ShowFriendLastLogin()
    {
        // Every sort attribute writes to lastLoginLabel, so its text depends on the current sort.
        this.lastLoginLabel.text = GameUtility.ConvertLongToDateText(this.m_SocialPlayer.lastLoginTime, true);
    }

    public void ShowFriendLeaderCardElement()
    {
        this.lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_RARE", TextSubjectVerbAgreement.SINGULAR) + " " + this.m_SocialPlayer.leaderCard.getMetaUnit().RarityTier;
    }

    public void ShowFriendLeaderCardRarity()
    {
        this.lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_RARE", TextSubjectVerbAgreement.SINGULAR) + " " + this.m_SocialPlayer.leaderCard.getMetaUnit().RarityTier;
    }

    public void ShowFriendLeaderCardHP()
    {
        this.lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_HP", TextSubjectVerbAgreement.SINGULAR) + " " + this.m_SocialPlayer.leaderCard.GetTotalHP().ToString();
    }

    public void ShowFriendLeaderCardATK()
    {
        this.lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_ATK", TextSubjectVerbAgreement.SINGULAR) + " " + this.m_SocialPlayer.leaderCard.GetTotalAttack().ToString();
    }

    public void ShowFriendLeaderCardREC()
    {
        this.lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_REC", TextSubjectVerbAgreement.SINGULAR) + " " + this.m_SocialPlayer.leaderCard.GetTotalRecovery().ToString();
    }

    /// <summary>
    /// An order type outside these six leaves the label text unchanged.
    /// </summary>
    public void SetSortAttribute(SocialPlayerOrderType sortType)
    {
        switch (sortType)
        {
            case SocialPlayerOrderType.LAST_LOGIN:
                this.ShowFriendLastLogin();
                break;
            case SocialPlayerOrderType.ELEMENT:
                this.ShowFriendLeaderCardElement();
                break;
            case SocialPlayerOrderType.RARITY:
                this.ShowFriendLeaderCardRarity();
                break;
            case SocialPlayerOrderType.HP:
                this.ShowFriendLeaderCardHP();
                break;
            case SocialPlayerOrderType.ATK:
                this.ShowFriendLeaderCardATK();
                break;
            case SocialPlayerOrderType.RECOVERY:
                this.ShowFriendLeaderCardREC();
                break;
             
        }
    }

    public enum enumSocialPlayerType
    {
        enumSocialPlayerType0,
        enumSocialPlayerTypeI,
        enumSocialPlayerTypeII
    }
}
