/*
 * Fills one row of a pre-battle list of other players with their name, key, level and last login
 * time. It also shows a button styled green with "+10" for friends or orange with "+5" for others,
 * and the leader card's portrait with one stat picked by the current sort type. SetData is the
 * entry point and stores the player that GetPlayer and GetLeaderUnit later return. For friends,
 * CheckCoolTime greys the row and disables its button components while a six-hour cooldown is
 * running. It then starts a once-a-second Countdown that restores everything when the time runs
 * out, and both methods share m_timeSpanCountdown.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;
using System;

public class AllyNode : MonoBehaviour
{
    [SerializeField]
    private UILabel m_name;

    [SerializeField]
    private UILabel m_id;

    [SerializeField]
    private UILabel m_level;

    [SerializeField]
    private UILabel m_points;

    [SerializeField]
    private UITexture m_portrait;

    [SerializeField]
    private UITexture m_frame;

    [SerializeField]
    private UITexture m_pointIcon;

    [SerializeField]
    private UILabel m_login;

    [SerializeField]
    private UILabel m_countdown;

    [SerializeField]
    private UILabel m_button_label;

    [SerializeField]
    private UILabel m_button_bonus;

    [SerializeField]
    private UISprite m_button_background;

    [SerializeField]
    private UIImageButton m_image_button;

    [SerializeField]
    private UISprite m_icon;

    [SerializeField]
    private UILabel m_iconText;

    [SerializeField]
    private UILabel m_lcl_points;

    /// <summary>
    /// Set by SetData; until then GetLeaderUnit throws a NullReferenceException because it
    /// dereferences this field.
    /// </summary>
    private SocialPlayer m_data;

    /// <summary>
    /// Remaining cooldown: CheckCoolTime sets it from the clock, and each Countdown call lowers it
    /// by one second.
    /// </summary>
    private TimeSpan m_timeSpanCountdown;

    /// <summary>
    /// Localization keys passed to Text.Get in SetData, where the looked-up label is joined
    /// directly to the leader's stat value.
    /// </summary>
    private readonly string ATK = "QUEST_PB_SORT_SMALL_ATK";
    private readonly string RARITY = "QUEST_PB_SORT_SMALL_RARE";
    private readonly string HP = "QUEST_PB_SORT_SMALL_HP";
    private readonly string REC = "QUEST_PB_SORT_SMALL_REC";
    private readonly string LVL = "QUEST_PB_SORT_SMALL_LVL";
    /// <summary>
    /// Stat text used when the player has no leader card.
    /// </summary>
    private readonly string DEFAULT = string.Empty;

    // Sprites
    private readonly string ORANGE_HL = "btn_xbig_orange_hl";
    private readonly string ORANGE = "btn_xbig_orange";

    private readonly string GREEN_HL = "btn_xbig_green_hl";
    private readonly string GREEN = "btn_xbig_green";

    /// <summary>
    /// Each read builds a new Color value.
    /// </summary>
    private Color FRIEND_COLOR { get { return new Color(0.0f, 0.919f, 0.12f); } } //#00EA1FFF
    private Color STRANGER_COLOR { get { return new Color(0.906f, 0.694f, 0.035f); } } //#E7B109FF

    /// <summary>
    /// The countdown label stays hidden until CheckCoolTime finds a running cooldown.
    /// </summary>
    void Awake()
    {
        m_icon.alpha = 0;
        m_lcl_points.SetLocalizedText("QUEST_PB_SOCIAL_PTS");
        m_countdown.gameObject.SetActive(false);
    }

    public SocialPlayer GetPlayer()
    {
        return m_data;
    }

    /// <summary>
    /// Returns null for a player without a leader card.
    /// </summary>
    public Unit GetLeaderUnit()
    {
        return m_data.leaderCard;
    }

    /// <summary>
    /// Fills every widget from data; the sort type chooses which leader stat appears beside the
    /// portrait.
    /// </summary>
    public void SetData(SocialPlayer data, PreBattleHandler.SortType type)
    {
        m_data = data;
        
        m_name.text = data.getDisplayName();
        m_id.text = data.playerKey;
        m_level.text = data.playerLevel.ToString();
        m_points.text = "+10";

        // Last login is converted to text by GameUtility and followed by a localized suffix.
        m_login.SetLocalizedText(GameUtility.ConvertLongToDateText(m_data.lastLoginTime, true) + " " + Text.Get("QUEST_PB_TIME_SUFFIX"));

        // The friend check runs twice: here it picks sprites, label, color and bonus text, and
        // further down it decides whether the cooldown applies.
        if(GameUtility.GetGamePlayer().IsFriend(data.player_key))
        {
            m_button_background.spriteName = GREEN;
            m_image_button.normalSprite = GREEN;
            m_image_button.hoverSprite = GREEN_HL;
            m_image_button.pressedSprite = GREEN_HL;

            m_button_label.SetLocalizedText("QUEST_PB_FRIEND");
            m_button_label.color = FRIEND_COLOR;

            m_button_bonus.text = "+10";
        }
        else
        {
            m_button_background.spriteName = ORANGE;
            m_image_button.normalSprite = ORANGE;
            m_image_button.hoverSprite = ORANGE_HL;
            m_image_button.pressedSprite = ORANGE_HL;

            m_button_label.SetLocalizedText("QUEST_PB_USER");
            m_button_label.color = STRANGER_COLOR;

            m_button_bonus.text = "+5";
        }

        // Each case puts a localized label in front of one leader stat; with no default case, a
        // sort type not listed keeps whatever icon text the row had before.
        if(data.leaderCard != null)
        {
            m_portrait.mainTexture = data.leaderCard.GetIconThumbnailTexture();
            switch (type)
            {
                case PreBattleHandler.SortType.Attack:
                    m_iconText.text = Text.Get(ATK) + data.leaderCard.GetTotalAttack();
                    break;
                case PreBattleHandler.SortType.Attribute:
                    m_iconText.text = Text.Get(RARITY) + data.leaderCard.getMetaUnit().RarityTier;
                    break;
                case PreBattleHandler.SortType.AttributeAtk:
                    m_iconText.text = Text.Get(ATK) + data.leaderCard.GetTotalAttack();
                    break;
                case PreBattleHandler.SortType.HP:
                    m_iconText.text = Text.Get(HP) + data.leaderCard.GetTotalHP();
                    break;
                case PreBattleHandler.SortType.Rarity:
                    m_iconText.text = Text.Get(RARITY) + data.leader.getMetaUnit().RarityTier;
                    break;
                case PreBattleHandler.SortType.Recovery:
                    m_iconText.text = Text.Get(REC) + data.leader.GetTotalRecovery();
                    break;
                case PreBattleHandler.SortType.Level:
                    m_iconText.text = Text.Get(LVL) + data.leader.level;
                    break;

            }
        }
        else
        {
            // Without a leader, a placeholder thumbnail is loaded from Resources and the stat text
            // is cleared.
            m_portrait.mainTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
            m_iconText.text = DEFAULT;
        }

        // Widths are widget bounds multiplied by local scale, so both pieces are measured in the
        // parent's units.
        float width_points = NGUIMath.CalculateRelativeWidgetBounds(m_pointIcon.transform).size.x * m_pointIcon.transform.localScale.x;
        float width_bonus = NGUIMath.CalculateRelativeWidgetBounds(m_button_bonus.transform).size.x * m_button_bonus.transform.localScale.x;
        // Centers the icon-plus-bonus group with a 10-unit gap: with an icon 20 wide and a bonus
        // 30 wide the total is 60, the icon goes to x=30 and the bonus to 30-20-10=0.
        float total_width = width_points + width_bonus + 10;

        m_pointIcon.transform.localPosition = new Vector3(total_width * 0.5f, m_pointIcon.transform.localPosition.y, m_pointIcon.transform.localPosition.z);
        m_button_bonus.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x - width_points - 10, m_button_bonus.transform.localPosition.y, m_button_bonus.transform.localPosition.z);
            
        // Only friends are subject to the cooldown; for everyone else the bonus widgets are put
        // back at y=0.
        if( GameUtility.GetGamePlayer().IsFriend(data.player_key))
        {
            CheckCoolTime(data.lastUsedTime);
        }
        else
        {
            // Resets the position of the button if the timer is altered
            m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, 0, m_pointIcon.transform.localPosition.z);
            m_button_bonus.transform.localPosition = new Vector3(m_button_bonus.transform.localPosition.x, 0, m_button_bonus.transform.localPosition.z);
        }
    }

    /// <summary>
    /// lastUsedTime is compared with DateTime.Now.Ticks, so it must be in local-time ticks of 100
    /// ns. If the row was used 4h30m ago, the remaining time is 1h30m and the label shows
    /// "01:30:00". Once six hours or more have passed, the value is zero or negative and only the y
    /// reset runs.
    /// </summary>
    void CheckCoolTime(long lastUsedTime)
    {
        long lastUsedDelta = DateTime.Now.Ticks - lastUsedTime;
        TimeSpan usedDelta = new TimeSpan(lastUsedDelta);
        TimeSpan coolTime = new TimeSpan(6,0,0);

        m_timeSpanCountdown = coolTime - usedDelta;

        if (m_timeSpanCountdown.TotalSeconds > 0)
        {
            m_portrait.color = Color.grey;
            m_button_background.color = Color.grey;
            // These are looked up on this GameObject, separately from the serialized
            // m_image_button field, and each is skipped if it is absent.
            UIButtonMessage message = GetComponent<UIButtonMessage>();
            if(message)
            {
                message.enabled = false;
            }

            UIImageButton uib = GetComponent<UIImageButton>();
            if(uib)
            {
                uib.enabled = false;
            }

            m_countdown.gameObject.SetActive(true);
            // Only the Hours, Minutes and Seconds parts are formatted; any Days part is not shown.
            m_countdown.text = string.Format("{0:00}:{1:00}:{2:00}", m_timeSpanCountdown.Hours, m_timeSpanCountdown.Minutes, m_timeSpanCountdown.Seconds);

            // The first call comes after one second, then one call every second until Countdown
            // cancels itself.
            InvokeRepeating("Countdown", 1, 1);
        }
        else
        {
            // Resets the position of the button if the timer is altered
            m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, 0, m_pointIcon.transform.localPosition.z);
            m_button_bonus.transform.localPosition = new Vector3(m_button_bonus.transform.localPosition.x, 0, m_button_bonus.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Instead of rereading the clock, it subtracts one second from the stored span on each call.
    /// At zero or below it undoes CheckCoolTime's greying and disabling, moves the bonus widgets
    /// back to y=0, hides the label and stops its own repeat.
    /// </summary>
    void Countdown()
    {
        TimeSpan ts = TimeSpan.FromSeconds(1);
        m_timeSpanCountdown = m_timeSpanCountdown.Subtract(ts);
        m_countdown.text = string.Format("{0:00}:{1:00}:{2:00}", m_timeSpanCountdown.Hours, m_timeSpanCountdown.Minutes, m_timeSpanCountdown.Seconds);

        if (m_timeSpanCountdown.TotalSeconds <= 0)
        {
            m_portrait.color = Color.white;
            m_button_background.color = Color.white;
            UIButtonMessage message = GetComponent<UIButtonMessage>();
            if (message)
            {
                message.enabled = true;
            }

            UIImageButton uib = GetComponent<UIImageButton>();
            if(uib)
            {
                uib.enabled = true;
            }

            m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, 0, m_pointIcon.transform.localPosition.z);
            m_button_bonus.transform.localPosition = new Vector3(m_button_bonus.transform.localPosition.x, 0, m_button_bonus.transform.localPosition.z);
            m_countdown.gameObject.SetActive(false);

            CancelInvoke("Countdown");
        }
    }
}
