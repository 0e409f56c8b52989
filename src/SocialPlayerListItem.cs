/*
 * Fills one row of a social list from either an in-game player or a Facebook friend, and turns
 * taps, long presses and the add button into actions. The two SetData overloads record which kind
 * of row it is, and OnClick, HoldTimer and AddFriendButtonPressed branch on that kind. OnPress,
 * OnDrag and HoldTimer share the press and drag fields, so a drag or a long press suppresses the
 * click that would follow. When a Facebook friend has no linked game player yet, the row
 * subscribes to the friend's socialPlayerFetched event and asks for a fetch. A handler that
 * unsubscribes itself then finishes the action. Results leave the row through static events that
 * every row shares.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;
using JsonFx.Json;
using EvbeDor;

public class SocialPlayerListItem : MonoBehaviour {
    /// <summary>
    /// Static, so one subscriber receives presses from every row. ListItemPressed carries the
    /// SocialPlayer of a game-player row.
    /// </summary>
    public static GalnovoAction ListItemPressed;
    /// <summary>
    /// Raised with the FacebookFriend, and only once its socialPlayer is linked.
    /// </summary>
    public static GalnovoAction FBListItemPressed;
    public static GalnovoAction AcceptButtonPressed;
    public static GalnovoAction RejectButtonPressed;
    /// <summary>
    /// Raised after a friend is added or friend capacity is bought, so a listener can refresh the
    /// shown friend count.
    /// </summary>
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

    private SocialPlayer m_SocialPlayer;
    private FacebookFriend m_FacebookPlayer;
    /// <summary>
    /// Stays at its default enumSocialPlayerType0 until a SetData overload succeeds. With that
    /// value, clicks and long presses do nothing.
    /// </summary>
    private enumSocialPlayerType m_SocialPlayerType;

    /// <summary>
    /// enumSocialPlayerTypeI marks a row filled from a SocialPlayer, and enumSocialPlayerTypeII
    /// marks a row filled from a FacebookFriend.
    /// </summary>
    public enum enumSocialPlayerType {
        enumSocialPlayerType0,
        enumSocialPlayerTypeI,
        enumSocialPlayerTypeII
    }

    /// <summary>
    /// Seconds a press must last, without dragging, before HoldTimer treats it as a long press.
    /// </summary>
    private float m_holdTimerThreshold = 0.500f;
    private bool m_pressed = false;
    private bool m_longPressed = false;

    /// <summary>
    /// Compared with the summed absolute drag on both axes. For example, 30 across plus 25 down
    /// gives 55, which counts as a drag.
    /// </summary>
    private float m_holdDragThreshold = 50f;
    private bool m_dragged = false;
    private Vector2 m_dragAmount = Vector2.zero;

    /// <summary>
    /// Chooses which stat SetData writes into lastLoginLabel, so it must be set before SetData is
    /// called.
    /// </summary>
    public SocialPlayerOrderType m_socialPlayerOrderType;

    /// <summary>
    /// A null player leaves the row and its type unchanged.
    /// </summary>
    public void SetData(SocialPlayer player)
    {
        if( player != null ) {
            m_SocialPlayerType = enumSocialPlayerType.enumSocialPlayerTypeI;

            m_SocialPlayer = player;

            nameLabel.text = m_SocialPlayer.getDisplayName();
            levelLabel.text = Text.Get("LV") + " " + m_SocialPlayer.playerLevel;
            SetSortAttribute(m_socialPlayerOrderType);

            avatarTexture.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(m_SocialPlayer.leaderCard);

            // Cleared so that IsFacebookFriend looks the player up again instead of reusing a link
            // left from the row's previous data. A match also fills m_FacebookPlayer for later
            // taps and for adding.
            m_FacebookPlayer = null;
            if (IsFacebookFriend()) {
                if (m_FacebookPlayer != null && m_FBProfileHandler1 != null) {
                    m_FBProfileHandler1.gameObject.SetActive(true);
                    m_FBProfileHandler1.GetComponent<FBProfileHandler>().Init(m_FacebookPlayer, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeCircle);
                }
            }
            else {
                // Hidden for non-Facebook players so a reused row does not keep a previous
                // friend's picture.
                if (m_FBProfileHandler1 != null)
                    m_FBProfileHandler1.gameObject.SetActive(false);
            }
        }
    }

    public void SetData(FacebookFriend facebookFriend)
    {
        if (facebookFriend != null) {
            m_SocialPlayerType = enumSocialPlayerType.enumSocialPlayerTypeII;

            m_FacebookPlayer = facebookFriend;
            // May be null until the friend is matched to a game player below or fetched later.
            m_SocialPlayer = facebookFriend.socialPlayer;
            nameLabel.text = facebookFriend.FbName;

            if (m_FBProfileHandler2 != null) {
                m_FBProfileHandler2.gameObject.SetActive(true);
                m_FBProfileHandler2.GetComponent<FBProfileHandler>().Init(facebookFriend, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeRoundedSquare);
            }

            // With no linked game player, the friend is matched by comparing each player's
            // social_id with the Facebook ID. The match is stored on the friend object so later
            // calls skip the scan. If nothing matches, isFriend stays false.
            bool isFriend = false;
            if (facebookFriend.socialPlayer != null) {
                isFriend = GameUtility.GetGamePlayer().IsFriend(m_FacebookPlayer.socialPlayer.player_key);
            }
            else {
                System.Collections.Generic.List<SocialPlayer> everyone = GameUtility.GetGamePlayer().getEveryone(false);
                foreach (SocialPlayer socialPlayer in everyone) {
                    if (socialPlayer.social_id == facebookFriend.FbID) {
                        facebookFriend.socialPlayer = socialPlayer;
                        isFriend = GameUtility.GetGamePlayer().IsFriend(socialPlayer.player_key);
                        break;
                    }
                }
            }
            // The add button shows only for friends not already in the friend list.
            addButton.gameObject.SetActive(!isFriend);
            addButtonLabel.SetLocalizedText("BUTTON_ADD");
        }
    }

    public SocialPlayer SocialPlayer {
        get { return m_SocialPlayer; }
    }

    public FacebookFriend FacebookPlayer {
        get { return m_FacebookPlayer; }
    }

    public void AcceptButtonPressedButtonAction()
    {
        AcceptButtonPressed.InvokeEvent(this.gameObject, m_SocialPlayer);
    }

    public void RejectButtonPressedButtonAction()
    {
        RejectButtonPressed.InvokeEvent(this.gameObject, m_SocialPlayer);
    }

    /// <summary>
    /// Ignored when the same press has already become a long press or a drag.
    /// </summary>
    public void OnClick() {
        if( !m_longPressed && !m_dragged ) {
            if (m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeI) {
                if (ListItemPressed != null)
                    ListItemPressed.InvokeEvent(m_SocialPlayer);
            }
            else if (m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII) {
                // If FacebookPlayer.socialPlayer hasn't been fetched, fetch info second from server
                if (m_FacebookPlayer.socialPlayer != null) {
                    if (FBListItemPressed != null)
                        FBListItemPressed.InvokeEvent(m_FacebookPlayer);
                }
                else {
                    // The popup waits until the fetch reports back through
                    // OnFBFriendFetchSocialPlayerForPopup.
                    m_FacebookPlayer.socialPlayerFetched += OnFBFriendFetchSocialPlayerForPopup;
                    m_FacebookPlayer.FetchFriendForSocialID();
                }
            }
        }
    }

    /// <summary>
    /// Called on both press and release. A press clears the drag record, and a release sets
    /// m_pressed false so the running HoldTimer leaves its loop.
    /// </summary>
    public void OnPress(bool pressed) {
        if (pressed) {
            m_dragged = false;
            m_longPressed = false;
            m_dragAmount = Vector2.zero;
        }
        m_pressed = pressed;
        if (pressed) {
            this.StartTask(HoldTimer());
        }
    }

    /// <summary>
    /// Polls once per frame while the press lasts, and a drag past the threshold blocks the long
    /// press for the rest of this press. After 0.5 seconds without a drag, it opens the unit detail
    /// for the leader card and ends without the reset below. m_longPressed then stays true until the
    /// next press.
    /// </summary>
    IEnumerator HoldTimer() {
        float startTime = Time.time;
        while (m_pressed) {
            // Check dragging
            if (m_dragAmount.x + m_dragAmount.y >= m_holdDragThreshold) {
                m_dragged = true;
            }

            // Check press and hold
            float timeElapsed = Time.time - startTime;
            if (timeElapsed > m_holdTimerThreshold && !m_dragged) {
                D.Log("m_longPressed = true;");

                m_longPressed = true;

                // Do as show detail
                if (m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeI) {
                    GameUtility.LaunchUnitDetailDisplay(this.SocialPlayer.leaderCard);
                }
                else if (m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII) {
                    // If FacebookPlayer.socialPlayer hasn't been fetched, fetch info second from server
                    if (m_FacebookPlayer.socialPlayer != null) {
                        GameUtility.LaunchUnitDetailDisplay(m_FacebookPlayer.socialPlayer.leaderCard);
                    }
                    else {
                        // The detail view opens later, when the fetch reports back through
                        // OnFBFriendFetchSocialPlayerForUnitDetailDisplay.
                        m_FacebookPlayer.socialPlayerFetched += OnFBFriendFetchSocialPlayerForUnitDetailDisplay;
                        m_FacebookPlayer.FetchFriendForSocialID();
                    }
                }
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }

        m_longPressed = false;
        m_dragAmount = Vector2.zero;
    }

    /// <summary>
    /// Accumulates absolute deltas, so back-and-forth movement still adds up. HoldTimer reads the
    /// total.
    /// </summary>
    public void OnDrag(Vector2 delta) {
        m_dragAmount.x += Mathf.Abs(delta.x);
        m_dragAmount.y += Mathf.Abs(delta.y);
    }

    // FOR VIEW DETAIL SPECIAL CASE
    public void OnFBFriendFetchSocialPlayerForUnitDetailDisplay(object[] param) {
        // Each fetch handler removes itself first, so one fetch result triggers its action only
        // once.
        m_FacebookPlayer.socialPlayerFetched -= OnFBFriendFetchSocialPlayerForUnitDetailDisplay;
        // The fetched player replaces m_SocialPlayer, and its leader card is what the detail view
        // shows.
        m_SocialPlayer = param[0] as SocialPlayer;
        GameUtility.LaunchUnitDetailDisplay(this.SocialPlayer.leaderCard);
    }

    // FOR POPUP SPECIAL CASE
    public void OnFBFriendFetchSocialPlayerForPopup(object[] param) {
        m_FacebookPlayer.socialPlayerFetched -= OnFBFriendFetchSocialPlayerForPopup;

        // SocialPopup
        if (FBListItemPressed != null) {
            FBListItemPressed.InvokeEvent(m_FacebookPlayer);
        }
    }

    // FOR ADD BUTTON SPECIAL CASE
    public void OnFBFriendFetchSocialPlayerForAdd(object[] param) {
        m_FacebookPlayer.socialPlayerFetched -= OnFBFriendFetchSocialPlayerForAdd;
        AddFriend();
    }

    public void ShowAddButton(bool toShow) {
        addButton.gameObject.SetActive(toShow);
    }

    /// <summary>
    /// Game-player rows add the friend directly. Facebook rows first clear the drag state so
    /// OnClick is not suppressed, then take the click path, which opens the friend popup or fetches
    /// the player first.
    /// </summary>
    public void AddFriendButtonPressed() {
        if (m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeI) {
            AddFriend();
        }
        else if (m_SocialPlayerType == enumSocialPlayerType.enumSocialPlayerTypeII) {
            m_dragged = false;
            m_dragAmount = Vector2.zero;
            OnClick();
        }
    }

    /// <summary>
    /// A purchase only raises the capacity and does not add the friend; listeners just refresh the
    /// counter.
    /// </summary>
    private void OnPurchaseSuccess(object[] param) {
        if (UpdateFriendCounter != null) {
            UpdateFriendCounter.InvokeEvent();
        }
    }

    /// <summary>
    /// When the friend count has reached the cap, for example 50 of 50, the shop's capacity offer
    /// opens instead. Otherwise the player added is m_FacebookPlayer.socialPlayer when linked, else
    /// m_SocialPlayer. On success, the counter event fires, a confirmation shows and the add button
    /// hides; on failure, an error popup shows.
    /// </summary>
    public void AddFriend() {
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();
        if (gamePlayer.GetFriendCount() >= gamePlayer.GetTotalFriendCapacityCap()) {
            Service.Get<ShopService>().ShopButtonIncreaseFriendCapacity(Text.Get("POSB_FRIEND_CAP_ADD_TITLE"), ShopActivityLocation.Social, new GalnovoAction(OnPurchaseSuccess));
        }
        else {
            if (GameUtility.GetGamePlayer().AddFriend((m_FacebookPlayer != null && m_FacebookPlayer.socialPlayer != null) ? m_FacebookPlayer.socialPlayer : m_SocialPlayer)) {
                if (UpdateFriendCounter != null) {
                    UpdateFriendCounter.InvokeEvent();
                }

                Service.Get<PopupService>().ShowGeneralPopup(Text.Get("FRIEND_ADDED_TITLE"), Text.Get("FRIEND_ADDED_BODY"),
                    ErrorType.OtherErrors, Text.Get("OK"), null, string.Empty, null, true);

                addButton.gameObject.SetActive(false);
            }
            else {
                Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_ADDING_FRIEND_TITLE"), Text.Get("ERROR_ADDING_FRIEND_BODY"),
                    ErrorType.OtherErrors, Text.Get("OK"), null);
            }
        }
    }

    /// <summary>
    /// Returns true at once when a Facebook friend is already attached. Otherwise a non-null
    /// social_id is looked up in FacebookHelper.fbFriends, and a hit is cached in m_FacebookPlayer
    /// as a side effect.
    /// </summary>
    public bool IsFacebookFriend() {
        if (m_FacebookPlayer != null) {
            return true;
        }

        if (m_SocialPlayer.social_id == null) {
            return false;
        }

        if (FacebookHelper.fbFriends.ContainsKey(m_SocialPlayer.social_id)) {
            m_FacebookPlayer = FacebookHelper.fbFriends[m_SocialPlayer.social_id];
            return true;
        }
        else {
            return false;
        }
    }

    #region Sort
    public void ShowFriendLastLogin() {
        lastLoginLabel.text = GameUtility.ConvertLongToDateText(m_SocialPlayer.lastLoginTime, login_time: true);
    }

    public void ShowFriendLeaderCardElement() {
        lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_RARE") + " " + m_SocialPlayer.leaderCard.getMetaUnit().RarityTier;
    }

    public void ShowFriendLeaderCardRarity() {
        lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_RARE") + " " + m_SocialPlayer.leaderCard.getMetaUnit().RarityTier;
    }

    public void ShowFriendLeaderCardHP() {
        lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_HP") + " " + m_SocialPlayer.leaderCard.GetTotalHP();
    }

    public void ShowFriendLeaderCardATK() {
        lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_ATK") + " " + m_SocialPlayer.leaderCard.GetTotalAttack();
    }

    public void ShowFriendLeaderCardREC() {
        lastLoginLabel.text = Text.Get("QUEST_PB_SORT_SMALL_REC") + " " + m_SocialPlayer.leaderCard.GetTotalRecovery();
    }

    /// <summary>
    /// Writes one stat of the player or its leader card into lastLoginLabel. An order type not
    /// listed here leaves the label's text as it was.
    /// </summary>
    public void SetSortAttribute(SocialPlayerOrderType sortType) {
        switch (sortType) {
        case SocialPlayerOrderType.LAST_LOGIN:
            ShowFriendLastLogin();
            break;
        case SocialPlayerOrderType.ELEMENT:
            ShowFriendLeaderCardElement();
            break;
        case SocialPlayerOrderType.RARITY:
            ShowFriendLeaderCardRarity();
            break;
        case SocialPlayerOrderType.HP:
            ShowFriendLeaderCardHP();
            break;
        case SocialPlayerOrderType.ATK:
            ShowFriendLeaderCardATK();
            break;
        case SocialPlayerOrderType.RECOVERY:
            ShowFriendLeaderCardREC();
            break;
        }
    }
    #endregion
}
