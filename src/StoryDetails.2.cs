/*
 * Shows one story chapter's title, body text and any rewards in a scrollable panel, and lets the
 * player claim those rewards once. Refresh is the entry point: it loads the chapter's MStory,
 * sizes the panel for either the rewards or the no-rewards layout, and stacks the body and the
 * reward block downward from y = 0. It then starts coroutines that rebuild the reward grid and fit
 * the scroll collider after the frame ends. Claiming grants each reward to the GamePlayer, marks
 * the chapter claimed and shows a reward popup. The close button and the Android back button both
 * raise a static close event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using EvbeDor;
using UnityExtensions;

public class StoryDetails : MonoBehaviour {

	/// <summary>
	/// The owner sets this chapter number before calling Refresh. It selects both the MStory and
	/// the text keys.
	/// </summary>
	public int m_chapter;

	private MStory m_storyMeta;

	public GameObject m_closeButton;
	public GameObject m_claimButton;

	public UILabel m_chapterLabel;
	public UILabel m_storyLabel;
	public UILabel m_rewardLabel;
	public UILabel m_rewardClaimedLabel;

	[SerializeField] 
	private UILabel m_claimButtonLabel;
	public GameObject m_rewardContainer;
	public GameObject m_rewardContainerGrid;

	public BoxCollider m_collider;
	public GameObject m_scrollContentContainer;
	public GameObject m_scrollPanel;
	public GameObject m_scrollPanelBackground;
	public GameObject m_scrollBarBGObject;
	public GameObject m_background;

	/// <summary>
	/// These events are static, so every instance of this panel shares one subscriber list.
	/// </summary>
	public static GalnovoAction OnStoryDetailCloseButtonClicked;
	public static GalnovoAction OnStoryDetailClaimRewardsButtonClicked;

	void OnEnable()
	{
		// The handler is subscribed only while the panel is enabled and is removed in OnDisable,
		// so a hidden panel does not react to the back button.
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	// Use this for initialization
	void Start () {
		UIEventListener.Get(m_closeButton).onClick += OnCloseDetailsButtonClicked;
		UIEventListener.Get(m_claimButton).onClick += OnClaimRewardsButtonClicked;

		m_claimButtonLabel.text = Text.Get("BUTTON_CLAIM", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_rewardClaimedLabel.text = Text.Get("INBOX_DETAIL_REWARD_CLAIMED", TextSubjectVerbAgreement.SINGULAR);
	}

	IEnumerator LoadRewardsContainer()
	{
		//destroy before
		foreach(Transform child in m_rewardContainerGrid.transform)
			Destroy(child.gameObject);

		// wait for destroy to finish			
		yield return new WaitForEndOfFrame();
		
		// Destroy takes effect only at the end of the frame, which is why the wait above comes
		// before new items are added. Without it, the grid's Reposition would still count the old
		// children.
		List<KeyValuePair<string, string>> rewardList = m_storyMeta.GetRewardList();
		//Add new objects
		foreach (KeyValuePair<string, string> pair in rewardList)
		{
			Texture tex = null;
			
			// Keys are matched case-insensitively. The currency-like kinds carry a plain integer
			// amount, and any key other than the seven handled here adds no item.
			if (pair.Key.Equals("coins", StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.Coins, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("diamonds", StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.PremiumCurrency, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("unit", StringComparison.OrdinalIgnoreCase))
			{
				// Unit and evo_mat values have the form "id:quantity". For example, "1203:2" gives
				// ID 1203 and quantity 2. A value with no colon throws when ss[1] is read.
				string[] ss = pair.Value.Split(new char[]{':'});

				int unitID = int.Parse (ss [0]);
				int quantity = int.Parse(ss[1]);
				AddRewardItem(BundleItemType.Units, quantity, unitID);
			}
			else if (pair.Key.Equals("social_currency", StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.SocialCurrency, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("energy", StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.Energy, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("hero_power", StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.HeroPower, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("evo_mat", StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(new char[]{':'});
				int evoMatID = int.Parse(ss[0]);
				int quantity = int.Parse(ss[1]);
				AddRewardItem(BundleItemType.EvolutionMaterial, quantity, evoMatID);
			}
		}
		m_rewardContainerGrid.GetComponent<UIGrid>().Reposition();

		if (GameUtility.GetGamePlayer().HasClaimedMissionLogReward(m_chapter))
		{
			m_rewardClaimedLabel.gameObject.SetActive(true);
			m_claimButton.SetActive(false);
		}
		else
		{
			m_rewardClaimedLabel.gameObject.SetActive(false);
			m_claimButton.SetActive(true);
		}
	}
	void AddRewardItem(BundleItemType type, int quantity, int key) {
		//Bundle item for rewards
		GameObject buyItem = NGUITools.AddChild(m_rewardContainerGrid, Resources.Load("Shop/BundleItem") as GameObject);
		// key is the unit or evolution material ID, and 0 for the currency-like rewards.
		buyItem.GetComponent<BundleItem>().Init(type, quantity, key);
	}

	public void Refresh()
	{
		// m_chapter must be zero or more, because it reaches GetStory through uint.Parse of its
		// text, which throws on a negative value.
		m_storyMeta = Service.Get<QuestService>().GetStory(uint.Parse(m_chapter.ToString()));
		m_scrollContentContainer.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
		float yPos = 0.0f;
		
		// Text keys pad the chapter number to four digits, so chapter 7 reads CHAPTER_TITLE_0007.
		m_chapterLabel.text = Text.Get("CHAPTER_TITLE_" + m_chapter.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
		m_chapterLabel.transform.localScale = new Vector3(53f, 53f, 1f);
		m_chapterLabel.ConstraintSize();
		
		// With rewards, the clip area is 470 high and centered at -230, which leaves room for the
		// reward block. Without rewards it grows to 540 high, centered at -270. The backgrounds
		// and the scroll bar track are sized to match each case.
		if (m_storyMeta.HasRewards())
		{
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0, -230, 560, 470);
			m_scrollPanel.transform.localPosition = new Vector3(0, 245, -2);
			m_scrollPanelBackground.transform.localScale = new Vector3(560, 470, 1);
			m_scrollPanelBackground.transform.localPosition = new Vector3(0, 15, 0);
			m_scrollBarBGObject.transform.localScale = new Vector3(15, 450, 1);
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268, 240, -2);
		}
		else
		{
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0, -270, 560, 540);
			m_scrollPanel.transform.localPosition = new Vector3(0, 250, -2);
			m_scrollPanelBackground.transform.localScale = new Vector3(560, 540, 1);
			m_scrollPanelBackground.transform.localPosition = new Vector3(0, -20, 0);
			m_scrollBarBGObject.transform.localScale = new Vector3(15, 520, 1);
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268, 240, -2);
		}

		m_background.transform.localScale = new Vector3(600, 655, 1);
		// Moves the scroll bar by half the gap between the actual root height and the designed
		// height. For example, a height of 1200 against a designed 960 moves it up by 120.
		m_scrollBarBGObject.transform.parent.localPosition += new Vector3(0, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
		
		
		m_storyLabel.text = Text.Get("CHAPTER_BODY_" + m_chapter.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
		m_storyLabel.gameObject.transform.localPosition = new Vector3(m_storyLabel.gameObject.transform.localPosition.x, yPos, -1f);
		// The body text sits at y = 0. yPos then drops by the height of the label parent's bounds
		// plus a 30 unit gap, and the reward block is placed at that position.
		yPos -= NGUIMath.CalculateRelativeWidgetBounds(m_storyLabel.gameObject.transform.parent.gameObject.transform).size.y + 30;
		
		if (m_storyMeta.HasRewards())
		{
			m_rewardContainer.SetActive(true);
			m_rewardContainer.transform.localPosition = new Vector3(0, yPos, -10);
			// The coroutine runs only up to its first yield here. The bounds measured on the next
			// line therefore still include the previous chapter's items and none of the new ones.
			StartCoroutine(LoadRewardsContainer());
			yPos -= NGUIMath.CalculateRelativeWidgetBounds(m_rewardContainer.gameObject.transform).size.y;
			
			if (GameUtility.GetGamePlayer().HasClaimedMissionLogReward(m_chapter))
			{
				m_rewardClaimedLabel.gameObject.SetActive(true);
				m_claimButton.SetActive(false);
			}
			else
			{
				m_rewardClaimedLabel.gameObject.SetActive(false);
				m_claimButton.SetActive(true);
			}
		}
		else
		{
			m_rewardContainer.SetActive(false);
			m_rewardClaimedLabel.gameObject.SetActive(false);
			m_claimButton.SetActive(false);
		}

		// Reset content's position to adjust
		m_scrollContentContainer.GetComponentInParent<UIDraggablePanel>().ResetPosition();
		m_scrollPanel.GetComponent<ClippingPanelExtender>().ExtendClippingPanel();
		// The coroutine is started by its name as a string, so renaming ResetScrollCollider breaks
		// this call without a compile error.
		StartCoroutine("ResetScrollCollider");
	}

	IEnumerator ResetScrollCollider()
	{
		// Waits for the end of the frame so the content's widget bounds include the text and items
		// laid out during this frame.
		yield return new WaitForEndOfFrame();
		float scrollContentContainerHeight = NGUIMath.CalculateRelativeWidgetBounds(m_scrollContentContainer.gameObject.transform).size.y;
		m_collider.size = new Vector3(m_collider.size.x, scrollContentContainerHeight, 0f);
		// Content grows downward from y = 0, so centering the collider at minus half the height
		// makes it span the content from top to bottom. For a height of 800, the center is at
		// -400.
		m_collider.center = new Vector3(-10f, scrollContentContainerHeight * -0.5f, m_collider.center.z);
	}

	void OnAndroidBackButton()
	{
		OnCloseDetailsButtonClicked(null);
	}
	
	private void OnCloseDetailsButtonClicked(GameObject param = null)
	{
		D.Log("DEBUG_STORY: Close Details Button has been pressed");
		// The panel does not hide itself. Subscribers to the static event decide what closing
		// does.
		OnStoryDetailCloseButtonClicked.InvokeEvent();
	}

	private void OnClaimRewardsButtonClicked(GameObject param = null)
	{
		D.Log("DEBUG_STORY: Claim Rewards Button has been pressed");
		// There are three outcomes: the rewards are granted and the chapter is marked claimed, a
		// popup appears for an already claimed chapter, or a popup appears for a chapter with no
		// rewards.
		if (m_storyMeta.HasRewards())
		{
			//claim reward
			if (!GameUtility.GetGamePlayer().HasClaimedMissionLogReward(m_chapter))
			{
				// ClaimStoryReward also marks the chapter claimed, so the call below sets the same
				// flag again. The HUD is refreshed immediately so the new totals show.
				ClaimStoryReward();
				Service.Get<HUDService>().RefreshHUD();
				m_claimButton.SetActive(false);
				m_rewardClaimedLabel.gameObject.SetActive(true);

				GameUtility.GetGamePlayer().SetMissionLogClaimed(m_chapter);
			}
			else
			{
				PopupService ps = Service.Get<PopupService>();
				ps.ShowGeneralPopup(Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
				                    Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_MESSAGE_CLAIMED", TextSubjectVerbAgreement.SINGULAR),
				                    ErrorType.OtherErrors,
				                    Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
									new GalnovoAction(delegate(object[] v) {
										Service.Get<PopupService>().CloseTopestPopup(false);
									}),
				                   	string.Empty, null);
			}
		}
		else
		{
			PopupService ps = Service.Get<PopupService>();
			ps.ShowGeneralPopup(Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
			                    Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_MESSAGE_NO_REWARD", TextSubjectVerbAgreement.SINGULAR),
			                    ErrorType.OtherErrors,
			                    Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
								new GalnovoAction(delegate(object[] v) {
									Service.Get<PopupService>().CloseTopestPopup(false);
								}),
			                    string.Empty, null);
		}
	}
	
	private void ClaimStoryReward()
	{
		// The chapter is marked claimed before any reward is granted. A parse failure later in the
		// loop therefore leaves the chapter claimed with only the earlier rewards granted.
		GameUtility.GetGamePlayer().SetMissionLogClaimed(m_chapter);
		List<KeyValuePair<string, string>> rewardList = m_storyMeta.GetRewardList();
		// The array holds one entry per reward pair. i advances for every pair, so each
		// CustomReward sits at the same index as its pair in the list.
		CustomReward[] rewards = new CustomReward[rewardList.Count];
		int i = 0;
		GamePlayer player = GameUtility.GetGamePlayer();
		foreach (KeyValuePair<string, string> pair in rewardList)
		{
			if (pair.Key.Equals("diamonds", StringComparison.OrdinalIgnoreCase))
			{
				player.AddPremiumCurrency(int.Parse(pair.Value));
				// Analytics are recorded only for diamonds, coins and social currency.
				AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.MISSION_LOG, EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, int.Parse(pair.Value));
				rewards[i] = new CustomReward(1 , int.Parse(pair.Value),null);
			}
			else if (pair.Key.Equals("hero_power", StringComparison.OrdinalIgnoreCase))
			{
				player.AddHeroPower(int.Parse(pair.Value));
				rewards[i] = new CustomReward(5 , int.Parse(pair.Value),null);
			}
			else if (pair.Key.Equals("coins", StringComparison.OrdinalIgnoreCase))
			{
				// Coins are parsed as uint for AddCoins but as int for analytics and for the
				// popup.
				player.AddCoins(uint.Parse(pair.Value), true);
				AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.MISSION_LOG, EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD, int.Parse(pair.Value));
				rewards[i] = new CustomReward(3 , int.Parse(pair.Value),null);
			}
			else if (pair.Key.Equals("social_currency", StringComparison.OrdinalIgnoreCase))
			{
				player.AddSocialCurrency(int.Parse(pair.Value));

				AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.MISSION_LOG, EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, int.Parse(pair.Value));
				rewards[i] = new CustomReward(2 , int.Parse(pair.Value),null);
			}
			else if (pair.Key.Equals("energy", StringComparison.OrdinalIgnoreCase))
			{
				player.AddEnergy(int.Parse(pair.Value));
				rewards[i] = new CustomReward(4 , int.Parse(pair.Value),null);
			}
			else if (pair.Key.Equals("unit", StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(new char[]{':'});
				uint unitID = uint.Parse(ss[0]);
				int quantity = int.Parse(ss[1]);

				// Unit knowledge is set to Possess once, and then AddUnit runs once per copy. A
				// quantity of 3 adds three separate units.
				player.SetPlayerUnitKnowledge(unitID, UnitKnowledgeType.Possess, true);
				for (int j=0; j<quantity; j++)
				{
					player.AddUnit(unitID,true);
				}
				rewards[i] = new CustomReward(6 , quantity,new Unit(unitID));
			}
			else if (pair.Key.Equals("evo_mat", StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(new char[]{':'});
				uint evoMatID = uint.Parse(ss[0]);
				int quantity = int.Parse(ss[1]);
				
				player.AddEvolutionItem(evoMatID, quantity, true);
				rewards[i] = new CustomReward(7 , quantity,new EvolutionItem(evoMatID));
			}
			++i;
		}
		player.IsDirty = true;
		Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR),
		                                                     Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
		                                                     rewards,
		                                                     Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR)
		                                                     ,null
		                                                     );
	}
}
