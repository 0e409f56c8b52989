/*
 * Builds one row in the helper list shown before a battle. SetData writes the player's name, key,
 * level and last login, plus one stat of their leader picked by the current sort type. It styles
 * the button green with +10 for friends or orange with +5 for others, then lays out the point icon
 * and bonus label. For friends, CheckCoolTime greys and disables the row while less than six hours
 * have passed since lastUsedTime. It also starts Countdown once a second, which shares
 * m_timeSpanCountdown with it, re-enables the row and stops itself at zero.
 */
using System;
using UnityEngine;
using UnityExtensions;
using EvbeDor;


public class AllyNode : MonoBehaviour
{
	/// <summary>
	/// Localization keys whose text is prefixed to the leader's stat value in m_iconText.
	/// </summary>
	private readonly string ATK = "QUEST_PB_SORT_SMALL_ATK";
	private readonly string RARITY = "QUEST_PB_SORT_SMALL_RARE";
	private readonly string HP = "QUEST_PB_SORT_SMALL_HP";
	private readonly string REC = "QUEST_PB_SORT_SMALL_REC";
	private readonly string LVL = "QUEST_PB_SORT_SMALL_LVL";
	/// <summary>
	/// Stat text used when the player has no leader.
	/// </summary>
	private readonly string DEFAULT = string.Empty;
	private Color FRIEND_COLOR
	{
		get
		{
			return new Color(0f, 0.919f, 0.12f);
		}
	}
	private Color STRANGER_COLOR
	{
		get
		{
			return new Color(0.906f, 0.694f, 0.035f);
		}
	}
	private readonly string ORANGE_HL = "btn_xbig_orange_hl";
	private readonly string ORANGE = "btn_xbig_orange";
	private readonly string GREEN_HL = "btn_xbig_green_hl";
	private readonly string GREEN = "btn_xbig_green";

	private void Awake()
	{
		m_icon.alpha = 0f;

		m_lcl_points.SetLocalizedText("QUEST_PB_SOCIAL_PTS");

		// The countdown label stays hidden unless CheckCoolTime finds time left.
		m_countdown.gameObject.SetActive(false);
	}

	public SocialPlayer GetPlayer()
	{
		return m_data;
	}

	/// <summary>
	/// Returns null when the player has no leader, which is the case SetData shows with the add
	/// placeholder.
	/// </summary>
	public Unit GetLeaderUnit()
	{
		return m_data.leaderCard;
	}

	public void SetData(SocialPlayer data, PreBattleHandler.SortType type)
	{
		float pointsWidth;
		float bonusWidth;
		float totalWidth;
		m_data = data;
		m_name.text = data.getDisplayName();
		m_id.text = data.playerKey;
		m_level.text = data.playerLevel.ToString();
		m_points.text = "+10";
		// French puts the suffix before the date text; other languages put it after.
		if (Text.GetCurrentLanguage() == TextLanguage.FRENCH)
		{
			m_login.SetLocalizedText(Text.Get("QUEST_PB_TIME_SUFFIX", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.ConvertLongToDateText(data.lastLoginTime, true));
		}
		else
		{
			m_login.SetLocalizedText(GameUtility.ConvertLongToDateText(data.lastLoginTime, true) + " " + Text.Get("QUEST_PB_TIME_SUFFIX", TextSubjectVerbAgreement.SINGULAR));
		}
		// Friendship decides the button sprites, label text, label color and bonus text, and it is
		// checked again further down for the cooldown.
		if (GameUtility.GetGamePlayer().IsFriend(data.player_key))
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
		// Without a leader, the row shows the placeholder thumbnail and an empty stat text.
		if (data.leaderCard != null)
		{
			m_portrait.mainTexture = data.leaderCard.GetIconThumbnailTexture();
			PreBattleHandler.SortType sortType = type;
			// Attack shows total attack just like AttributeAtk; a sort type matched by neither
			// branch leaves m_iconText as it was.
			if (sortType != PreBattleHandler.SortType.Attack)
			{
				switch (sortType)
				{
				case PreBattleHandler.SortType.Attribute:
					m_iconText.text = Text.Get(RARITY, TextSubjectVerbAgreement.SINGULAR) + data.leaderCard.getMetaUnit().RarityTier;
					break;
				case PreBattleHandler.SortType.AttributeAtk:
					m_iconText.text = Text.Get(ATK, TextSubjectVerbAgreement.SINGULAR) + data.leaderCard.GetTotalAttack();
					break;
				case PreBattleHandler.SortType.HP:
					m_iconText.text = Text.Get(HP, TextSubjectVerbAgreement.SINGULAR) + data.leaderCard.GetTotalHP();
					break;
				case PreBattleHandler.SortType.Rarity:
					m_iconText.text = Text.Get(RARITY, TextSubjectVerbAgreement.SINGULAR) + data.leader.getMetaUnit().RarityTier;
					break;
				case PreBattleHandler.SortType.Recovery:
					m_iconText.text = Text.Get(REC, TextSubjectVerbAgreement.SINGULAR) + data.leader.GetTotalRecovery();
					break;
				case PreBattleHandler.SortType.Level:
					m_iconText.text = Text.Get(LVL, TextSubjectVerbAgreement.SINGULAR) + data.leader.level;
					break;
				}
			}
			else
			{
				m_iconText.text = Text.Get(ATK, TextSubjectVerbAgreement.SINGULAR) + data.leaderCard.GetTotalAttack();
			}
		}
		else
		{
			m_portrait.mainTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
			m_iconText.text = DEFAULT;
		}
		// Centers the point icon and bonus label as a pair: pointsWidth and bonusWidth are their scaled widths,
		// and totalWidth is the pair's width plus a 10-unit gap. With widths 20 and 30, totalWidth is 60, the
		// icon goes to x 30 and the bonus to 30 - 20 - 10 = 0.
		pointsWidth = NGUIMath.CalculateRelativeWidgetBounds(m_pointIcon.transform).size.x * m_pointIcon.transform.localScale.x;
		bonusWidth = NGUIMath.CalculateRelativeWidgetBounds(m_button_bonus.transform).size.x * m_button_bonus.transform.localScale.x;
		totalWidth = pointsWidth + bonusWidth + 10f;
		m_pointIcon.transform.localPosition = new Vector3(totalWidth * 0.5f, m_pointIcon.transform.localPosition.y, m_pointIcon.transform.localPosition.z);
		m_button_bonus.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x - pointsWidth - 10f, m_button_bonus.transform.localPosition.y, m_button_bonus.transform.localPosition.z);
		// Only a friend still in cooldown keeps the authored y of the icon and bonus label; every
		// other path sets their y to 0.
		if (GameUtility.GetGamePlayer().IsFriend(data.player_key))
		{
			CheckCoolTime(data.lastUsedTime);
		}
		else
		{
			m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, 0f, m_pointIcon.transform.localPosition.z);
			m_button_bonus.transform.localPosition = new Vector3(m_button_bonus.transform.localPosition.x, 0f, m_button_bonus.transform.localPosition.z);
		}
	}

	/// <summary>
	/// lastUsedTime is compared with DateTime.Now.Ticks, so it must be local time in 100-nanosecond
	/// ticks. The remaining time is six hours minus the elapsed time: a use two hours ago leaves
	/// 04:00:00, and a use over six hours ago gives a negative span and takes the else branch.
	/// </summary>
	private void CheckCoolTime(long lastUsedTime)
	{
		long ticks = DateTime.Now.Ticks - lastUsedTime;
		TimeSpan elapsed = new TimeSpan(ticks);
		TimeSpan coolTime = new TimeSpan(6, 0, 0);
		m_timeSpanCountdown = coolTime - elapsed;
		if (m_timeSpanCountdown.TotalSeconds > 0.0)
		{
			m_portrait.color = Color.grey;
			m_button_background.color = Color.grey;
			// Both button components are disabled so the row can't be picked while cooling down;
			// either one may be absent.
			UIButtonMessage buttonMessage = GetComponent<UIButtonMessage>();
			if (buttonMessage)
			{
				buttonMessage.enabled = false;
			}
			UIImageButton imageButton = GetComponent<UIImageButton>();
			if (imageButton)
			{
				imageButton.enabled = false;
			}
			m_countdown.gameObject.SetActive(true);
			m_countdown.text = string.Format("{0:00}:{1:00}:{2:00}", m_timeSpanCountdown.Hours, m_timeSpanCountdown.Minutes, m_timeSpanCountdown.Seconds);
			// Countdown runs first after one second and then every second until it cancels itself.
			InvokeRepeating("Countdown", 1f, 1f);
		}
		else
		{
			m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, 0f, m_pointIcon.transform.localPosition.z);
			m_button_bonus.transform.localPosition = new Vector3(m_button_bonus.transform.localPosition.x, 0f, m_button_bonus.transform.localPosition.z);
		}
	}

	private void Countdown()
	{
		// Subtracts a fixed second per call rather than reading the clock again, so it relies on
		// the one-second InvokeRepeating interval.
		TimeSpan oneSecond = TimeSpan.FromSeconds(1.0);
		m_timeSpanCountdown = m_timeSpanCountdown.Subtract(oneSecond);
		m_countdown.text = string.Format("{0:00}:{1:00}:{2:00}", m_timeSpanCountdown.Hours, m_timeSpanCountdown.Minutes, m_timeSpanCountdown.Seconds);
		// At zero the row undoes everything CheckCoolTime did: white tint, enabled buttons, y of
		// 0, hidden label and no further calls.
		if (m_timeSpanCountdown.TotalSeconds <= 0.0)
		{
			m_portrait.color = Color.white;
			m_button_background.color = Color.white;
			UIButtonMessage buttonMessage = GetComponent<UIButtonMessage>();
			if (buttonMessage)
			{
				buttonMessage.enabled = true;
			}
			UIImageButton imageButton = GetComponent<UIImageButton>();
			if (imageButton)
			{
				imageButton.enabled = true;
			}
			m_pointIcon.transform.localPosition = new Vector3(m_pointIcon.transform.localPosition.x, 0f, m_pointIcon.transform.localPosition.z);
			m_button_bonus.transform.localPosition = new Vector3(m_button_bonus.transform.localPosition.x, 0f, m_button_bonus.transform.localPosition.z);
			m_countdown.gameObject.SetActive(false);
			CancelInvoke("Countdown");
		}
	}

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
	/// The player from the last SetData call, read by GetPlayer and GetLeaderUnit.
	/// </summary>
	private SocialPlayer m_data;

	private TimeSpan m_timeSpanCountdown;
}
