/*
 * Drives the research screen. It shows research points with a refill countdown, fills a detail
 * popup for the talent a TalentButton reports, and levels that talent up for gold and points.
 * Awake caches the services, the TalentManager and the player; Start links every child
 * TalentButton back to this panel, and OnEnable reloads talent levels and refreshes points and
 * buttons. m_selectedTalent carries the talent chosen in ShowTalentDescription into
 * OnButtonLevelUpClicked. The countdown runs as a single coroutine that ticks each second and
 * re-reads the points when it ends.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityExtensions;
using EvbeDor;

public class TalentPanel : MonoBehaviour {
	
	[SerializeField]
	private GameObject m_talentLevelUpPanel;
	[SerializeField]
	private GameObject m_levelUpButton;
	[SerializeField]
	private GameObject m_lockTalent;
	[SerializeField]
	private UILabel m_lockedLabel;
	[SerializeField]
	private UILabel m_researchPoints;
	[SerializeField]
	private UILabel m_researchTimer;
	[SerializeField]
	private UILabel m_talentName;
	[SerializeField]
	private UILabel m_talentDescription;
	[SerializeField]
	private UILabel m_talentLevelCurrent;
	[SerializeField]
	private UILabel m_talentLevelFrom;
	[SerializeField]
	private UILabel m_talentLevelTo;
	[SerializeField]
	private UILabel m_talentStatInc;
	[SerializeField]
	private UILabel m_talentStatIncFrom;
	[SerializeField]
	private UILabel m_talentStatIncTo;
	[SerializeField]
	private UILabel m_requiredPoint;
	[SerializeField]
	private UILabel m_talentPrice;
	[SerializeField]
	private UILabel m_talentHelp;
	[SerializeField]
	private UISprite m_talentSprite;
	[SerializeField]
	private Animation m_animation;

	private int m_selectedTalent;
	private HUDService m_service;

	private TalentButton[] talentButtons;

	private TalentManager talentManager;
	private GamePlayer player;

	/// <summary>
	/// Cached by UpdateResearchPoint so that SetResearchTimerLabel can blank the timer once points
	/// are full.
	/// </summary>
	private int currentResearchPoints;
	private int maxResearchPoints;
	/// <summary>
	/// Remaining refill time, reduced by one second on each countdown tick.
	/// </summary>
	private TimeSpan researchPointTimespanCountdown;
	
	/// <summary>
	/// Static hook invoked when the back action leaves this screen.
	/// </summary>
	public static GalnovoAction BACK_TO_MAIN;

	void OnEnable ()
	{
		// Added here and removed in OnDisable, so each enable adds exactly one back handler.
		ADUtilServiceManager.onAndroidBackClicked+=OnAndroidBack;

		GameUtility.GetGamePlayer().RetrieveTalentLevel();
		
		UpdateResearchPoint();
		
		// On the first activation OnEnable runs before Start, so the buttons have not been
		// collected yet; Start refreshes them instead.
		if (talentButtons != null)
			UpdateTalentButtons(); 
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -=OnAndroidBack;

		// This also ends the refill countdown and any pending WaitBeforeUpdating; OnEnable
		// restarts the countdown through UpdateResearchPoint.
		StopAllCoroutines();
	}

	void Awake()
	{
		m_service = EvbeDor.Service.Get<HUDService>();
		// Takes the first TalentManager found in the scene; every talent lookup below goes through
		// it.
		talentManager = FindObjectOfType( typeof(TalentManager) ) as TalentManager;
		player = GameUtility.GetGamePlayer();


	}

	void Start ()
	{
		talentButtons = GetComponentsInChildren<TalentButton>();

		for (int i = 0; i < talentButtons.Length; i++)
		{
			// Gives each button the panel it calls from OnTalentButtonClick.
			talentButtons[i].m_talentPanel = this;
		}

		UpdateTalentButtons();

	}

	
	private void UpdateTalentButtons()
	{
		for (int i = 0; i < talentButtons.Length; i++)
		{
			talentButtons[i].UpdateTalentButton(talentManager);
		}
	}

	public void ShowTalentDescription(int talentID, string spriteName, bool isUnlocked)
	{
		int playerLevel = player.GetTalentLevel(talentID);
		// max is the lower of the player's level and the talent's cap: a player level of 12 with a
		// cap of 10 gives 10, and a player level of 5 gives 5.
		int max = player.level >= talentManager.GetTalent(talentID).TalentMaxLevel ? talentManager.GetTalent(talentID).TalentMaxLevel : player.level;

		m_selectedTalent = talentID;

		m_talentName.SetLocalizedText("TALENT_NAME_" + talentID.ToString());
		m_talentDescription.SetLocalizedText("TALENT_DESC_" + talentID.ToString());
		// Costs are indexed by the current talent level, so entry n is the price of going from
		// level n to n+1; GoldCost and PointCost need an entry at that index.
		m_talentPrice.text = talentManager.GetTalentData(talentID).GoldCost[playerLevel].ToString();
		m_requiredPoint.SetLocalizedText(Text.Get("BM_RES_REQ_PTS") + " " +  talentManager.GetTalentData(talentID).PointCost[playerLevel].ToString());
		m_talentSprite.spriteName = spriteName;

		m_talentLevelCurrent.text = playerLevel.ToString();
		m_talentLevelUpPanel.SetActive(true);
		// The labels read current/max and next/max, for example 3/10 and 4/10.
		m_talentLevelFrom.text = playerLevel.ToString() + "/" + max.ToString() ;
		m_talentLevelFrom.ConstraintSize();
		m_talentLevelTo.text = (playerLevel + 1) + "/" + max.ToString() ;
		m_talentLevelTo.ConstraintSize();
		
		UpdateTalentBoostLabel(talentID);

		// These are set from the unlock state first, and the max-level branch below can override
		// both.
		m_levelUpButton.SetActive(isUnlocked);
		m_lockTalent.SetActive(!isUnlocked);

		if ( isUnlocked )
		{
			m_talentHelp.SetLocalizedText("BM_RES_HELP_RANKUP");
				
			m_talentLevelTo.gameObject.SetActive(playerLevel < max);
			m_talentStatIncTo.gameObject.SetActive(playerLevel < max);
				
			// At the cap, the lock overlay with a max-level message replaces the level-up button,
			// and the next-level labels are hidden.
			if (playerLevel >= max)
			{
				m_levelUpButton.SetActive(false);
				m_lockTalent.SetActive(true);
				m_lockedLabel.SetLocalizedText("BM_RES_LVL_MAX");
			}
		}
		else
		{
			m_lockedLabel.SetLocalizedText("BM_RES_LOCKED");
			// Locked talents show TalentUnlockLevel in the help line.
			m_talentHelp.SetLocalizedText(Text.Get("BM_RES_UNLOCK_LVL") + " " + talentManager.GetTalent(talentID).TalentUnlockLevel.ToString());
		}

	}
	
	/// <summary>
	/// Fills the from and to stat labels with the per-level value times the current and the next
	/// level; an HP talent of 5 at level 2 reads 10% and then 15%.
	/// </summary>
	private void UpdateTalentBoostLabel(int talentID)
	{
		int talentLevel = player.GetTalentLevel(talentID);
		
		m_talentStatInc.SetLocalizedText("BM_RES_LVL_INCREASE");
		// Reduction talents switch the heading to BM_RES_LVL_REDUCE, flat amounts get no percent
		// sign, and unknown types show N/A.
		switch (talentManager.GetTalentType(talentID))
		{
		case TalentManager.TalentType.IncreaseStats:
			// Only the first positive value among HP, AttackPower and Recovery is shown.
			if (talentManager.GetTalent(talentID).HP > 0)
			{
				m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).HP * talentLevel) + "%";
				m_talentStatIncTo.text = (talentManager.GetTalent(talentID).HP * (talentLevel+1)) + "%"; 
			}
			else if (talentManager.GetTalent(talentID).AttackPower > 0)
			{
				m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).AttackPower * talentLevel) + "%";
				m_talentStatIncTo.text = (talentManager.GetTalent(talentID).AttackPower * (talentLevel+1)) + "%";
			}
			else if (talentManager.GetTalent(talentID).Recovery > 0)
			{
				m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).Recovery * talentLevel) + "%";
				m_talentStatIncTo.text = (talentManager.GetTalent(talentID).Recovery * (talentLevel+1)) + "%";
			}
			else
			{
				m_talentStatIncFrom.text = "N/A";
				m_talentStatIncTo.text = "N/A";
			}
			break;
		case TalentManager.TalentType.ExpBoostUnit:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).ExpBoostUnit * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).ExpBoostUnit * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.ExpBoostPlayer:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).ExpBoostPlayer * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).ExpBoostPlayer * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.GoldBoostFlat:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).GoldBoostFlat * talentLevel) + "";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).GoldBoostFlat * (talentLevel+1)) + "";
			break;
		case TalentManager.TalentType.GoldBoostPercent:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).GoldBoostPercent * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).GoldBoostPercent * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.AllyLuckyCatCostReduction:
			m_talentStatInc.SetLocalizedText("BM_RES_LVL_REDUCE");
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).AllyLuckyCatCostReduction * talentLevel) + "";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).AllyLuckyCatCostReduction * (talentLevel+1)) + "";
			break;
		case TalentManager.TalentType.FriendSlotLimit:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).FriendSlotLimit * talentLevel) + "";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).FriendSlotLimit * (talentLevel+1)) + "";
			break;
		case TalentManager.TalentType.PartDropRateIncrease:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).PartDropRateIncrease * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).PartDropRateIncrease * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.BotDropRateIncrease:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).BotDropRateIncrease * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).BotDropRateIncrease * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.EnergyTimerReduction:
			m_talentStatInc.SetLocalizedText("BM_RES_LVL_REDUCE");
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).EnergyRechargeTimerReduction * talentLevel) + "";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).EnergyRechargeTimerReduction * (talentLevel+1)) + "";
			break;
		case TalentManager.TalentType.PassiveHealing:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).HealOverTurn * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).HealOverTurn * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.DamageReduction:
			m_talentStatInc.SetLocalizedText("BM_RES_LVL_REDUCE");
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).LessDamage * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).LessDamage * (talentLevel+1)) + "%";
			break;
		case TalentManager.TalentType.NukeDamageIncrease:
			m_talentStatIncFrom.text = (talentManager.GetTalent(talentID).IncreaseNukeSkillDamage * talentLevel) + "%";
			m_talentStatIncTo.text = (talentManager.GetTalent(talentID).IncreaseNukeSkillDamage * (talentLevel+1)) + "%";
			break;
		default:
			m_talentStatIncFrom.text = "N/A";
			m_talentStatIncTo.text = "N/A";
			break;
		}

	}
	
	public void CloseTalentDescription()
	{
		m_talentLevelUpPanel.SetActive(false);
	}

	public void OnButtonLevelUpClicked()
	{
		int talentLevel = player.GetTalentLevel(m_selectedTalent);

		// Passes the costs for the current level; the selected ID comes from the last
		// ShowTalentDescription call.
		player.LevelUpTalent(m_selectedTalent,
					         talentManager.GetTalentData(m_selectedTalent).GoldCost[talentLevel],
					         talentManager.GetTalentData(m_selectedTalent).PointCost[talentLevel]);

		// Research points are re-read after a one-second wait, while the buttons refresh and the
		// popup closes at once.
		StartCoroutine(WaitBeforeUpdating());
		
		UpdateTalentButtons();
		CloseTalentDescription();
	}
	
	private void OnAndroidBack()
	{
		OnBack();
	}
	
	private void OnBack()
	{
		// With the popup open, back only closes it; with it closed, back leaves the screen, so
		// leaving takes a second press while the popup is showing.
		if (!m_talentLevelUpPanel.activeInHierarchy)
		{
			m_service.ShowSquadFrame(true);

			if(BACK_TO_MAIN != null) BACK_TO_MAIN.InvokeEvent();
			m_animation.TryPlayClip("Transition_Research_back");
			EvbeDor.Service.Get<HUDService>().SetHUDTitle("HUD_TEAM");
		}

		CloseTalentDescription();
	}
	
	private void OnRefillPointPressed()
	{
		EvbeDor.Service.Get<ShopService>().OnShopButtonResearchPoints(Text.Get("BM_RES_TALENT_PTS"));
		
		// Refreshes the point label one second after the shop request.
		StartCoroutine(WaitBeforeUpdating());
	}
	
	private IEnumerator WaitBeforeUpdating()
	{
		yield return new WaitForSeconds(1);
		
		UpdateResearchPoint();
	}
	
	void UpdateResearchPoint()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		if(player == null)
			return;
		
		// HACK: If the game is restarted, the local notification isn't scheduled. So here we force it to re-schedule it by calling
		// this in case the game is restarted when the notification is never scheduled.
		EvbeDor.Service.Get<BH6NotificationService>().ReschedAllLocalNotifications();
		
		maxResearchPoints    = player.GetMaxResearchPoint();
		currentResearchPoints= player.GetResearchPoint();
		m_researchPoints.text = currentResearchPoints.ToString() + "/" + maxResearchPoints.ToString();
				
		// Below the cap, the remaining time is the fill time minus the seconds since the last
		// save: a fill time of 300 with 120 elapsed leaves 180, shown as 3:00.
		if (maxResearchPoints > currentResearchPoints)
		{
			double timeToToggle = EvbeDorUtilities.GetCurrentTime()-player.GetResearchPointLastSaveTime();
			double researchTimeLeft = player.GetResearchPointFillTime()-timeToToggle;
			SetResearchPointCountdownTime(researchTimeLeft);
		}
		else
		{
			m_researchTimer.text = string.Empty;		
		}
	}
	
	private void SetResearchPointCountdownTime(double seconds)
	{	
		// Stopping every coroutine on the panel leaves only the new countdown running, and it also
		// ends any pending WaitBeforeUpdating.
		StopAllCoroutines();
		researchPointTimespanCountdown = TimeSpan.FromSeconds(seconds);
		StartCoroutine(ResearchTimerCountdownCoroutine());		
	}
	
	private IEnumerator ResearchTimerCountdownCoroutine()
	{
		SetResearchTimerLabel();
		while (researchPointTimespanCountdown > TimeSpan.FromSeconds(0)){
			yield return new WaitForSeconds(1);
			researchPointTimespanCountdown -= TimeSpan.FromSeconds(1);
			SetResearchTimerLabel();
		}
		// When the countdown reaches zero the points are re-read, which starts a new countdown if
		// they are still below the cap.
		UpdateResearchPoint();
	}
	
	private void SetResearchTimerLabel()
	{
		if(currentResearchPoints>=maxResearchPoints)
		{
			m_researchTimer.text = string.Empty;
		}
		else
		{
			// Only the Minutes and Seconds parts are printed: 185 seconds shows as 3:05, and whole
			// hours do not appear.
			m_researchTimer.SetLocalizedText(Text.Get("BM_RES_REFILL_TIME")+string.Format("{0:D1}:{1:D2}", researchPointTimespanCountdown.Minutes, researchPointTimespanCountdown.Seconds));
		}
	}
	
}
