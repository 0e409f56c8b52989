/*
 * Fills the story detail panel for one chapter and lets the player claim that chapter's rewards
 * once. Refresh reads the story record for m_chapter, sets the title and body, and picks one of
 * two scroll layouts by whether the story has rewards. It also starts LoadRewardsContainer to
 * rebuild the reward grid a frame later and ResetScrollCollider to fit the drag collider to the
 * final content. The claim handler checks the story and the player's claimed flag before
 * ClaimStoryReward credits the player, while close and the Android back key only raise the static
 * close event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

public class StoryDetails : MonoBehaviour 
{
	/// <summary>
	/// Formatted with d4 into text keys, so chapter 7 reads CHAPTER_TITLE_0007; Refresh parses it
	/// as a uint, so a negative chapter throws there.
	/// </summary>
	public int m_chapter = 0;
	/// <summary>
	/// Set only in Refresh; the reward coroutine and the claim handler both read it, so Refresh
	/// must run before the claim button is used.
	/// </summary>
	private MStory m_storyMeta;

	public GameObject m_closeButton;
	public GameObject m_claimButton;
	public UILabel m_chapterLabel;
	public UILabel m_storyLabel;
	public UILabel m_rewardLabel;
	public UILabel m_rewardClaimedLabel;
	[SerializeField] private UILabel m_claimButtonLabel;

	public GameObject m_rewardContainer;
	public GameObject m_rewardContainerGrid;

	public BoxCollider m_collider;
	public GameObject m_scrollContentContainer;
	public GameObject m_scrollPanel;
	public GameObject m_scrollPanelBackground;
	public GameObject m_scrollBarBGObject;
	public GameObject m_background;


	// This is invoked when the Details panel is closed
	public static GalnovoAction OnStoryDetailCloseButtonClicked;
	public static GalnovoAction OnStoryDetailClaimRewardsButtonClicked;

	/// <summary>
	/// Paired with OnDisable so only an enabled panel reacts to the Android back key.
	/// </summary>
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	void Start ()
	{
		// Start runs once per object, so these handlers are added once even when the panel is
		// refreshed many times.
		UIEventListener.Get (m_closeButton).onClick += OnCloseDetailsButtonClicked;
		UIEventListener.Get (m_claimButton).onClick += OnClaimRewardsButtonClicked;

		m_claimButtonLabel.text = Text.Get ("BUTTON_CLAIM").ToUpper();
		m_rewardClaimedLabel.text = Text.Get ("INBOX_DETAIL_REWARD_CLAIMED");
	}

	IEnumerator LoadRewardsContainer()
	{
		// Destroy only removes objects at the end of the frame, so the wait below lets the old
		// items disappear before the grid is filled and repositioned.
		foreach ( Transform child in m_rewardContainerGrid.transform ) {
			GameObject.Destroy( child.gameObject ) ;
		}

		yield return new WaitForEndOfFrame();

		// Keys are matched without case; currency values are one integer, while unit and evo_mat
		// values are id:quantity, so unit 12:3 shows three of unit 12. Unknown keys add nothing,
		// and a malformed value throws and ends the coroutine before the claim state below is set.
		List<KeyValuePair<string, string>> RewardList = m_storyMeta.GetRewardList();
		foreach( KeyValuePair<string, string> pair in RewardList )
		{
			if (pair.Key.Equals("coins", System.StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.Coins, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("diamonds", System.StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.PremiumCurrency, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("unit", System.StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(':');
				int unitID = int.Parse (ss [0]);
				int quantity = int.Parse (ss [1]);

				AddRewardItem(BundleItemType.Units, quantity, unitID);
			}
			else if (pair.Key.Equals("social_currency", System.StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.SocialCurrency, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("energy", System.StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.Energy, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("hero_power", System.StringComparison.OrdinalIgnoreCase))
			{
				AddRewardItem(BundleItemType.HeroPower, int.Parse(pair.Value), 0);
			}
			else if (pair.Key.Equals("evo_mat", System.StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(':');
				int evoMatID = int.Parse (ss [0]);
				int quantity = int.Parse (ss [1]);

				AddRewardItem(BundleItemType.EvolutionMaterial, quantity, evoMatID);
			}
		}

		m_rewardContainerGrid.GetComponent<UIGrid>().Reposition();

		// Applied again after the wait, so the button matches the player's claimed flag once the
		// grid is shown.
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

	void AddRewardItem(BundleItemType type, int quantity, int key)
	{
		// The prefab is loaded from Resources on every call; key carries the unit or material id
		// and is 0 for plain currencies.
		GameObject itemObject = NGUITools.AddChild(m_rewardContainerGrid, Resources.Load("Shop/BundleItem") as GameObject);
		BundleItem bundleItem = itemObject.GetComponent<BundleItem>();
		bundleItem.Init(type, quantity, key);
	}

	public void Init(int chapter)
	{
		m_chapter = chapter;
		Refresh();
	}

	// Getting story info here...
	public void Refresh()
	{
		m_storyMeta = EvbeDor.Service.Get<QuestService>().GetStory( uint.Parse( m_chapter.ToString() ) );

		// Content returns to the origin so the positions computed below start from y 0.
		m_scrollContentContainer.gameObject.transform.localPosition = new Vector3 (0, 0, 0);

		// Running y of the next block, moving downward as each block's height is subtracted.
		float VerticalPos = 0f;

		m_chapterLabel.text = Text.Get("CHAPTER_TITLE_" + m_chapter.ToString("d4"));
		m_chapterLabel.transform.localScale = new Vector3(53f,53f,1f);
		m_chapterLabel.ConstraintSize();

		if (m_storyMeta.HasRewards())
		{
			// NGUI clipRange is centre x, centre y, width, height: here the 470 tall view spans y
			// 5 to -465, while the 540 tall view below spans 0 to -540; the background and
			// scrollbar track follow the same two heights.
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f,-230f,560f,470f);
			m_scrollPanel.transform.localPosition = new Vector3(0f, 245f, -2f);
			m_scrollPanelBackground.transform.localScale = new Vector3(560f, 470f, 1f);
			m_scrollPanelBackground.transform.localPosition = new Vector3(0, 15f, 0f);
			m_scrollBarBGObject.transform.localScale = new Vector3(15f, 450f, 1f);
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268f, 240f, -2f);
		}
		else
		{
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f,-270f,560f,540f);
			m_scrollPanel.transform.localPosition = new Vector3(0f, 250f, -2f);
			m_scrollPanelBackground.transform.localScale = new Vector3(560f, 540f, 1f);
			m_scrollPanelBackground.transform.localPosition = new Vector3(0, -20f, 0f);
			m_scrollBarBGObject.transform.localScale = new Vector3(15f, 520f, 1f);
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268f, 240f, -2f);
		}


		m_background.transform.localScale = new Vector3(600f, 655f, 1f);
		// Shifts the scrollbar by half the gap between the actual root height and the designed
		// height, so 1136 against 960 moves it up 88.
		m_scrollBarBGObject.transform.parent.localPosition += new Vector3(0, (EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0f);

		//enters text
		m_storyLabel.text = Text.Get ("CHAPTER_BODY_" + m_chapter.ToString("d4"));
		m_storyLabel.gameObject.transform.localPosition = new Vector3(m_storyLabel.gameObject.transform.localPosition.x, VerticalPos, -1f);

		// to get widget size, need to tweak parent container size
		Bounds storyLabelBounds = NGUIMath.CalculateRelativeWidgetBounds(m_storyLabel.gameObject.transform.parent.gameObject.transform);
		float storyLabelSize = storyLabelBounds.size.y + 30f;
		VerticalPos -= storyLabelSize;


		if (m_storyMeta.HasRewards())
		{
			m_rewardContainer.SetActive (true);
			m_rewardContainer.transform.localPosition = new Vector3 (0f, VerticalPos, -10f);
			// The grid is filled a frame later by the coroutine, which also re-applies the claimed
			// state.
			StartCoroutine (LoadRewardsContainer());

			Bounds rewardContainerBounds = NGUIMath.CalculateRelativeWidgetBounds(m_rewardContainer.gameObject.transform);
			float rewardContainerSize = rewardContainerBounds.size.y;
			VerticalPos -= (rewardContainerSize);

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
			m_rewardContainer.SetActive (false);
			m_rewardClaimedLabel.gameObject.SetActive(false);
			m_claimButton.SetActive(false);
		}

		m_scrollContentContainer.GetComponentInParent<UIDraggablePanel>().ResetPosition();

		// Trigger resetting scrollPanel collider bounds here...
		m_scrollPanel.GetComponent<ClippingPanelExtender>().ExtendClippingPanel();
		// Started by name; it waits for the end of the frame so the collider is sized from the
		// finished layout.
		StartCoroutine ("ResetScrollCollider");
	}

	IEnumerator ResetScrollCollider()
	{
		yield return new WaitForEndOfFrame();
		
		Bounds scrollContentContainerBounds = NGUIMath.CalculateRelativeWidgetBounds(m_scrollContentContainer.gameObject.transform);
		float scrollContentContainerHeight = scrollContentContainerBounds.size.y;
		// Height matches the content and the centre sits at minus half of it, so content 800 tall
		// gives a collider spanning y 0 to -800.
		m_collider.size = new Vector3 (m_collider.size.x, (scrollContentContainerHeight), 0f);
		m_collider.center = new Vector3 (-10f, (scrollContentContainerHeight * -0.5f), m_collider.center.z);
	}

	private void OnAndroidBackButton()
	{
		OnCloseDetailsButtonClicked(null);
	}


	private void OnCloseDetailsButtonClicked (GameObject param)
	{
		D.Log("DEBUG_STORY: Close Details Button has been pressed");
		// With no subscriber nothing closes, because the panel never hides itself.
		if (OnStoryDetailCloseButtonClicked != null)
		{
			OnStoryDetailCloseButtonClicked.InvokeEvent();
		}
	}

	private void OnClaimRewardsButtonClicked (GameObject param)
	{
		D.Log("DEBUG_STORY: Claim Rewards Button has been pressed");
		// Each guard case shows a failure popup whose OK closes the topmost popup; only a story
		// with rewards not yet claimed reaches the claim.
		if(!m_storyMeta.HasRewards())
		{
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_TITLE"),
				Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_MESSAGE_NO_REWARD"),
				ErrorType.OtherErrors,
				Text.Get ("BUTTON_OK"), (arg) => {EvbeDor.Service.Get<PopupService>().CloseTopestPopup();});
		}
		else if(GameUtility.GetGamePlayer().HasClaimedMissionLogReward(m_chapter))
		{
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_TITLE"),
				Text.Get("POPUP_MISSION_LOG_CLAIM_FAILURE_MESSAGE_CLAIMED"),
				ErrorType.OtherErrors,
				Text.Get ("BUTTON_OK"), (arg) => {EvbeDor.Service.Get<PopupService>().CloseTopestPopup();});
		}
		else
		{
			// Credits come first so the HUD refresh shows the new totals, then the button is
			// swapped for the claimed label.
			ClaimStoryReward ();
			EvbeDor.Service.Get<HUDService>().RefreshHUD();

			m_claimButton.SetActive(false);
			m_rewardClaimedLabel.gameObject.SetActive(true);
			GameUtility.GetGamePlayer().SetMissionLogClaimed(m_chapter);
		}
	}

	private void ClaimStoryReward()
	{
		GameUtility.GetGamePlayer().SetMissionLogClaimed(m_chapter);

		List<KeyValuePair<string, string>> RewardList = m_storyMeta.GetRewardList();
		// i advances for every pair, so slot i matches the i-th list entry; a key without a branch
		// below leaves its slot null.
		CustomReward[] rewards = new CustomReward[RewardList.Count];
		
		var player = GameUtility.GetGamePlayer ();
		int i = 0;
		foreach (var pair in RewardList)
		{
			if (pair.Key.Equals("diamonds", System.StringComparison.OrdinalIgnoreCase))
			{
				// Diamonds are credited as free premium currency and reported to analytics with
				// the same amount.
				player.AddPremiumCurrency(int.Parse(pair.Value), global::EvbeDor.Player.PremiumCurrencyType.PremiumCurrencyTypeFree);

				AnalyticsManager.trackResourceEarning (
					EvbeDor.Analytics.TrackingConstants.EARN_EVENT.MISSION_LOG,
					EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY,
					EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.FREE,
					int.Parse (pair.Value),
					false,
					int.Parse (pair.Value));
				
				rewards[i] = new CustomReward(
					BundleItemType.PremiumCurrency, int.Parse(pair.Value));
			}
			else if (pair.Key.Equals("hero_power", System.StringComparison.OrdinalIgnoreCase))
			{
				player.AddHeroPower(int.Parse(pair.Value));
				
				rewards[i] = new CustomReward(
					BundleItemType.HeroPower, int.Parse(pair.Value));
			}
			else if (pair.Key.Equals("coins", System.StringComparison.OrdinalIgnoreCase))
			{
				// Coins are parsed as a uint here, so a negative value throws.
				player.AddCoins(uint.Parse(pair.Value), true);
				
				AnalyticsManager.trackResourceEarning (
					EvbeDor.Analytics.TrackingConstants.EARN_EVENT.MISSION_LOG,
					EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD,
					EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
					int.Parse (pair.Value),
					false,
					int.Parse (pair.Value));

				rewards[i] = new CustomReward(
					BundleItemType.Coins, int.Parse(pair.Value));
			}
			else if (pair.Key.Equals("social_currency", System.StringComparison.OrdinalIgnoreCase))
			{
				player.AddSocialCurrency(int.Parse(pair.Value));
				
				AnalyticsManager.trackResourceEarning (
					EvbeDor.Analytics.TrackingConstants.EARN_EVENT.MISSION_LOG,
					EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS,
					EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
					int.Parse (pair.Value),
					false,
					int.Parse (pair.Value));

				rewards[i] = new CustomReward(
					BundleItemType.SocialCurrency, int.Parse(pair.Value));
			}
			else if (pair.Key.Equals("energy", System.StringComparison.OrdinalIgnoreCase))
			{
				player.AddEnergy(int.Parse(pair.Value));
				
				rewards[i] = new CustomReward(
					BundleItemType.Energy, int.Parse(pair.Value));
			}
			else if (pair.Key.Equals("unit", System.StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(':');
				uint unitID = uint.Parse (ss [0]);
				int quantity = int.Parse (ss [1]);
				
				// The unit is marked as possessed, then added once per copy, so 12:3 calls AddUnit
				// three times with 12.
				player.SetPlayerUnitKnowledge( unitID, UnitKnowledgeType.Possess, true);
				
				for( int j=0; j < quantity; j++ )
				{
					player.AddUnit( unitID );
				}
				
				rewards[i] = new CustomReward(
					BundleItemType.Units, quantity, new Unit(unitID));
			}
			else if (pair.Key.Equals("evo_mat", System.StringComparison.OrdinalIgnoreCase))
			{
				string[] ss = pair.Value.Split(':');
				uint evoMatID = uint.Parse (ss [0]);
				int quantity = int.Parse (ss [1]);
				
				player.AddEvolutionItem( evoMatID, quantity );
				
				rewards[i] = new CustomReward(
					BundleItemType.EvolutionMaterial, quantity, new EvolutionItem(evoMatID));
			}
			
			i++;
		}
		
		player.IsDirty = true;
		
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopupReward(
			Text.Get("POPUP_REWARD_TITLE"),
			Text.Get("POPUP_REWARD_DESC"),
			rewards,
			Text.Get ("BUTTON_OK"),null);
	}
}
