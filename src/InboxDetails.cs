/*
 * Drives the mailbox detail panel for the message held in m_inboxObject. Refresh lays out the
 * title, optional banner, message, link button and reward grid from top to bottom. It picks one of
 * four fixed panel geometries depending on whether a reward and a banner exist, then stretches
 * them by the screen's extra height. A claim click first fetches the server time, then routes by
 * message type to skipping the tutorial, linking Facebook, or the reward checks in
 * ClaimInboxRewards. Those checks may ask the server to claim gems before ClaimInboxRewardsSuccess
 * grants the rewards, and close and claim outcomes go out through the two static actions.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using JsonFx.Json;
using EvbeDor;

public class InboxDetails : MonoBehaviour
{
	/// <summary>
	/// Must be assigned before Refresh or a claim click, since those paths read it without a null
	/// check.
	/// </summary>
	public InboxObject m_inboxObject;

	public GameObject m_closeButton;
	public GameObject m_claimButton;
	public GameObject m_linkButton;

	public UITexture m_bannerTexture;
	public UILabel m_titleLabel;
	public UILabel m_messageLabel;
	public UILabel m_rewardClaimedLabel;
	
	[SerializeField]
	private UILabel m_linkButtonLabel;
	
	[SerializeField]
	private UILabel m_claimButtonLabel;
	
	public GameObject m_rewardContainer;
	public GameObject m_rewardContainerGrid;

    public GameObject m_frame;
	public BoxCollider m_collider;
    public GameObject m_scrollContentContainer;
	public GameObject m_scrollPanel;
	public GameObject m_scrollPanelBackground;
	public GameObject m_scrollBarObject;
	public GameObject m_scrollBarBGObject;
	
	/// <summary>
	/// Static, so every instance shares one set of subscribers. The close action is raised after a
	/// null check, while the claim action is handed to InboxObject.ClaimRewards.
	/// </summary>
	public static GalnovoAction OnInboxDetailCloseButtonClicked;
	public static GalnovoAction OnInboxDetailClaimRewardsButtonClicked;

	/// <summary>
	/// Holds the text of the latest Facebook login outcome, which is only written to the log.
	/// </summary>
	private string lastResponse = string.Empty; 
	/// <summary>
	/// Set to true once FB.Init reports completion.
	/// </summary>
	private bool isInit = false;
	private float? m_colliderBaseWidth;
	private float? m_linkColliderBaseZ;
	
	private void OnEnable()
	{
	}
  
	private void OnDisable()
	{

	}

	private void Awake()
	{
	}

	// Use this for initialization
	void Start () 
	{
		// Close and link handlers are bound once here; the claim handler is rebound in Refresh
		// because its label and visibility change per message.
		UIEventListener.Get(m_closeButton).onClick += OnCloseDetailsButtonClicked;
		UIEventListener.Get(m_linkButton).onClick += OnLinkButtonClicked;

		m_linkButtonLabel.text = Text.Get("BUTTON_LINK").ToUpper();
		m_rewardClaimedLabel.text = Text.Get("INBOX_DETAIL_REWARD_CLAIMED");
	}
	
	/// <summary>
	/// Clears the old reward items and rebuilds one BundleItem per gift. Gift type strings are
	/// matched ordinally and case-sensitively, so a type outside this list adds nothing. Only unit
	/// and evo_material gifts pass their key through; all others pass 0.
	/// </summary>
	private IEnumerator LoadRewardsContainer()
	{
		List<InboxGiftObject> rewardList = m_inboxObject.Gift;

		foreach (Transform child in m_rewardContainerGrid.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		// Destroy only takes effect at the end of the frame, so waiting here keeps the old
		// children out of the grid when the new items are laid out.
		yield return new WaitForEndOfFrame();
		
		foreach (InboxGiftObject gift in rewardList)
		{
			if(gift.type.Equals("gold", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.Coins, gift.quantity, 0);
			}
			else if(gift.type.Equals("premium_currency", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.PremiumCurrency, gift.quantity, 0);
			}
			else if(gift.type.Equals("unit", StringComparison.Ordinal))
			{
				int unitID = gift.key;
				int quantity = gift.quantity;
				this.AddRewardItem(BundleItemType.Units, quantity, unitID);
			}
			else if(gift.type.Equals("social_currency", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.SocialCurrency, gift.quantity, 0);
			}
			else if(gift.type.Equals("energy", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.Energy, gift.quantity, 0);
			}
			else if(gift.type.Equals("hero_power", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.HeroPower, gift.quantity, 0);
			}
			else if(gift.type.Equals("evo_material", StringComparison.Ordinal))
			{
				int evoMatID = gift.key;
				int quantity = gift.quantity;
				this.AddRewardItem(BundleItemType.EvolutionMaterial, quantity, evoMatID);
			}
			else if(gift.type.Equals("social_gacha_ticket", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.SocialGachaTicket, gift.quantity, 0);
			}
			else if (gift.type.Equals("premium_gacha_ticket", StringComparison.Ordinal))
			{
				this.AddRewardItem(BundleItemType.PremiumGachaTicket, gift.quantity, 0);
			}
		}
		// Runs once after every item is added, so the grid lays out the final set in a single
		// pass.
		m_rewardContainerGrid.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// Loads the prefab from Resources on every call and parents the new instance under the grid
	/// before initialising it.
	/// </summary>
	private void AddRewardItem( BundleItemType type, int quantity, int key )
	{
		GameObject added = NGUITools.AddChild(m_rewardContainerGrid, 
															  Resources.Load("Shop/BundleItem") as GameObject);	
		added.GetComponent<BundleItem>().Init(type, quantity, key);
	}

	/// <summary>
	/// currentPosY is a cursor that starts at 0 in scroll-content space and moves downward as each
	/// element is placed. Each element is followed by a 20-unit gap.
	/// </summary>
	public void Refresh()
	{
		// Resets the scroll offset before the clip range changes, so the layout below starts from
		// the top.
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		float currentPosY = 0.0f;
		
		m_titleLabel.text = m_inboxObject.Title.ToUpper();
		UnityExtensions.GeneralExtensions.ConstraintSize(m_titleLabel);

		if(m_inboxObject.HasBanner())
		{
			m_bannerTexture.gameObject.SetActive(true);
			string bannerName = m_inboxObject.GetBannerName();
			Service.Get<BannerAssetService>().SetBannerTexture(m_bannerTexture,
			                                         bannerName, 
			                                         "inbox", 
			                                         bannerName);
		}
		else
		{
			m_bannerTexture.gameObject.SetActive(false);
		}

		//Both reward and banner exist
		if(m_inboxObject.GotReward && m_inboxObject.HasBanner())
		{
			// Exactly one of the four mutually exclusive branches runs. The clip range is (centre
			// x, centre y, width, height); with both a banner and a reward, the visible area is
			// 540 by 270 centred 130 below the panel origin, against 540 by 540 when neither
			// exists.
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4 ( 0.0f, -130.0f, 540.0f, 270.0f);
			m_scrollPanel.transform.localPosition = new Vector3( 0.0f, 35.0f, -2.0f );
			m_scrollPanelBackground.transform.localScale = new Vector3( 560.0f, 270.0f, 1.0f );
			m_scrollPanelBackground.transform.localPosition = new Vector3( 0.0f, -95.0f, -1.0f );
			m_scrollBarBGObject.transform.localScale = new Vector3( 15.0f, 260.0f, 1.0f );	
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3( 268.0f, 35.0f, -15.0f);
		}

		//Reward exist, banner doesn't exist
		if(m_inboxObject.GotReward && !m_inboxObject.HasBanner())
		{
			// With a reward but no banner, the panel takes the top area as well, growing to 470
			// high.
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4 ( 0.0f, -230.0f, 560.0f, 470.0f);
			m_scrollPanel.transform.localPosition = new Vector3( 0.0f, 245.0f, -2.0f );
			m_scrollPanelBackground.transform.localScale = new Vector3( 560.0f, 470.0f, 1.0f );
			m_scrollPanelBackground.transform.localPosition = new Vector3( 0.0f, 15.0f, 0.0f );
			m_scrollBarBGObject.transform.localScale = new Vector3( 15.0f, 450.0f, 1.0f );		
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3( 268.0f, 240.0f, -2.0f);
		}

		//Reward doesn't exist, banner exist
		if(!m_inboxObject.GotReward && m_inboxObject.HasBanner())
		{
			// With a banner but no reward, the panel stays below the banner and is 350 high.
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4 ( 0.0f, -170.0f, 540.0f, 350.0f);
			m_scrollPanel.transform.localPosition = new Vector3( 0.0f, 40.0f, -2.0f );
			m_scrollPanelBackground.transform.localScale = new Vector3( 560.0f, 350.0f, 1.0f );
			m_scrollPanelBackground.transform.localPosition = new Vector3( 0.0f, -130.0f, 0.0f );
			m_scrollBarBGObject.transform.localScale = new Vector3( 15.0f, 330.0f, 1.0f );		
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3( 268.0f, 35.0f, -15.0f);
        }

		//Both doesn't exist
		if(!m_inboxObject.GotReward && !m_inboxObject.HasBanner())
		{
			// With neither a banner nor a reward, the panel uses the tallest layout.
			m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4 ( 0.0f, -260.0f, 540.0f, 540.0f);
			m_scrollPanel.transform.localPosition = new Vector3( 0.0f, 240.0f, -2.0f );
			m_scrollPanelBackground.transform.localScale = new Vector3( 560.0f, 540.0f, 1.0f );
			m_scrollPanelBackground.transform.localPosition = new Vector3( 0.0f, -20.0f, 0.0f );
			m_scrollBarBGObject.transform.localScale = new Vector3( 15.0f, 520.0f, 1.0f );		
			m_scrollBarBGObject.transform.parent.localPosition = new Vector3( 268.0f, 240.0f, -15.0f);
			} 
		
		m_messageLabel.text = m_inboxObject.Message;
		// The message always sits at the top of the scroll content, at y 0 and z -1.
		m_messageLabel.gameObject.transform.localPosition = new Vector3( m_messageLabel.gameObject.transform.localPosition.x
																		,currentPosY
																		,-1 ); 
		// For example, a message 100 units high at scale 1 moves the cursor to -120.
		currentPosY -= NGUIMath.CalculateRelativeWidgetBounds(m_messageLabel.transform).size.y * m_messageLabel.transform.localScale.y + 20.0f;

		// The offset is RootScreenHeight minus designedHeight. On a screen 100 units taller than
		// the design, the background, scrollbar track and clip height each grow by 100, while the
		// scrollbar object moves up by 50.
		m_scrollPanelBackground.transform.localScale += new Vector3( 0.0f, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight, 0.0f);
		m_scrollBarBGObject.transform.localScale += new Vector3( 0.0f, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight, 0.0f ); 
		//don't know why * 0.5 is needed here.. should not be the case
		m_scrollBarObject.transform.localPosition += new Vector3(0.0f, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight)*0.5f, 0.0f); 
		m_scrollPanel.GetComponent<UIPanel>().clipRange += new Vector4( 0.0f, 0.0f, 0.0f, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight));
		// Forces the scrollbar to pick up the new clip range now rather than on its next update.
		m_scrollBarObject.GetComponent<UIScrollBar>().ForceUpdate();

		D.Log("TEST: w-" + m_scrollPanel.GetComponent<UIPanel>().clipRange.z + "| h-" + m_scrollPanel.GetComponent<UIPanel>().clipRange.w);
		
		// The link button appears when a broadcast link type is nonzero or the URL is non-empty;
		// URL is read without a null check.
		if(m_inboxObject.BroadcastLink != 0 || m_inboxObject.URL.Length > 0)
		{ 
			m_linkButton.SetActive(true);	
			float heightModifier = 0.0f;
			// The button's height comes from the scale of its child named Background; if there is
			// no such child, the height stays 0 and only the 20-unit gap is applied.
			foreach (Transform child in m_linkButton.transform)
			{
				if(child.name == "Background")
				{
					heightModifier = child.gameObject.transform.localScale.y;
					break;
				}
			}

			// The button is positioned by its centre. With the cursor at -120 and an 80-high
			// background, the button lands at -160 and the cursor moves to -220.
			currentPosY -= heightModifier * 0.5f;
			m_linkButton.transform.localPosition = new Vector3( 0.0f, currentPosY, -1.0f );
			currentPosY -= heightModifier * 0.5f + 20.0f;
		}
		else
		{
			m_linkButton.SetActive(false);
		}
		
		if(m_inboxObject.GotReward)
		{
			m_rewardContainer.SetActive(true);
			// The reward container is placed at the cursor, and the cursor then moves down by the
			// container's current bounds.
			m_rewardContainer.transform.localPosition = new Vector3( 0.0f, currentPosY, -1.0f );
			StartCoroutine(LoadRewardsContainer());
			currentPosY -= NGUIMath.CalculateRelativeWidgetBounds(m_rewardContainer.gameObject.transform).size.y;
			
			// An already claimed reward shows the claimed label in place of the claim button.
			if(m_inboxObject.IsRewardClaimed())
			{
				m_rewardClaimedLabel.gameObject.SetActive(true);
				m_claimButton.SetActive(false);
			}
			else
			{
				m_rewardClaimedLabel.gameObject.SetActive(false);
				m_claimButton.SetActive(true);
				m_claimButtonLabel.text = Text.Get("BUTTON_CLAIM").ToUpper();
				// Clearing the handler before adding it keeps repeated Refresh calls from stacking
				// handlers, which would otherwise send one claim per stacked handler on a single
				// click.
				UIEventListener.Get(m_claimButton).onClick = null;
				UIEventListener.Get(m_claimButton).onClick += OnClaimRewardsButtonClicked;
			}
		}
		else if(m_inboxObject.InboxType == InboxObject.INBOX_TYPE.SKIP_TUTORIAL || m_inboxObject.InboxType == InboxObject.INBOX_TYPE.SYNC_FACEBOOK)
		{
			// Tutorial-skip and Facebook-sync messages without rewards reuse the claim button as
			// an OK button that goes through the same server-time path.
			m_claimButton.SetActive(true);
			m_claimButtonLabel.text = Text.Get("BUTTON_OK").ToUpper();
			UIEventListener.Get(m_claimButton).onClick = null;
			UIEventListener.Get(m_claimButton).onClick += OnClaimRewardsButtonClicked;
			m_rewardContainer.SetActive(false);
			m_rewardClaimedLabel.gameObject.SetActive(false);
		}
		else
		{
			m_rewardContainer.SetActive(false);
			m_rewardClaimedLabel.gameObject.SetActive(false);
			m_claimButton.SetActive(false);
		}
		
		// Resets again now that the content has changed; the drag collider is resized one frame
		// later, once the bounds are up to date.
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		StartCoroutine("ResetScrollCollider");
		
	}
	
	/// <summary>
	/// Waits for the end of the frame so the widget bounds include the new content. It then sizes
	/// the drag collider to the content height and centres it half that height below the top. For
	/// example, content 600 high gives size y 600 and centre y -300. The width is the first width
	/// plus 30.
	/// </summary>
	IEnumerator ResetScrollCollider()
	{
		yield return new WaitForEndOfFrame();
		Bounds scrollContentContainerBounds = NGUIMath.CalculateRelativeWidgetBounds(m_scrollContentContainer.transform);	
				
		float scrollContentContainerHeight = scrollContentContainerBounds.size.y; 
		if(!m_colliderBaseWidth.HasValue) m_colliderBaseWidth = m_collider.size.x;
		m_collider.size = new Vector3(m_colliderBaseWidth.Value + 30.0f, scrollContentContainerHeight, 1.0f);
		m_collider.center = new Vector3(-10.0f, -0.5f * scrollContentContainerHeight, m_collider.center.z);
		
		if(m_linkButton.activeSelf)
		{
			// Shifts the link button's collider 10 units toward negative z relative to its original
			// centre, placing it apart in depth from the scroll collider resized above.
			BoxCollider linkCollider = m_linkButton.GetComponent<BoxCollider>();
			if(!m_linkColliderBaseZ.HasValue) m_linkColliderBaseZ = linkCollider.center.z;
			linkCollider.center = new Vector3( linkCollider.center.x, linkCollider.center.y, m_linkColliderBaseZ.Value - 10.0f );
		}
	}
	
	private void OnCloseDetailsButtonClicked(GameObject param)
	{
		D.Log("DEBUG_INBOX: Close Details Button has been pressed");
		if(OnInboxDetailCloseButtonClicked != null)
		{
			OnInboxDetailCloseButtonClicked.InvokeEvent();
		}
	}

	/// <summary>
	/// Expiry is judged against server time rather than the device clock, so the claim waits for
	/// the time request with a polling popup shown.
	/// </summary>
	private void OnClaimRewardsButtonClicked(GameObject param)
	{
		D.Log("DEBUG_INBOX: Claim Rewards Button has been pressed");
		//check if current local second is expired, get current time in the server

		Service.Get<PopupService>().ShowPolling(string.Empty);
		Service.Get<ServerService>().GetTime(0, GetServerTimeResponse);
	}

	/// <summary>
	/// On success, reads "time" from the JSON body; if that key is missing, nothing further
	/// happens. The network check runs before any claim action. A failed request is passed to
	/// GameUtility.HandleErrorMessage.
	/// </summary>
	void GetServerTimeResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();

		HttpResponse response = param[0] as HttpResponse;

		if (response.IsSuccess())
		{
			object time = null ;
			Dictionary<string, object> responseData = JsonReader.Deserialize<Dictionary<string, object>>(response.ResponseData);
			responseData.TryGetValue("time", out time);
			if(time != null)
			{
				double current_time = System.Convert.ToDouble(time);
				if(EvbeDorUtilities.IsNetworkNotAvailable())
				{
					Service.Get<PopupService>().ShowNetworkUnAvailable();
					return;
				}

				if(m_inboxObject.InboxType == InboxObject.INBOX_TYPE.SKIP_TUTORIAL)
				{
					this.OnUnlockTutorialClicked(current_time);
				}
				else if(m_inboxObject.InboxType == InboxObject.INBOX_TYPE.SYNC_FACEBOOK)
				{

					this.OnSyncFacebookClicked(current_time);
				}
				else
				{
					this.ClaimInboxRewards(current_time);
				}
			}
		}
		else if (GameUtility.HandleErrorMessage(response.Status))
		{
			return;
		}
	}
	
	/// <summary>
	/// Skips the tutorial first. A message with rewards then goes through the normal claim checks;
	/// one without rewards is marked claimed, the HUD is refreshed, the tutorial notification is
	/// cleared and the close action is raised with the message id.
	/// </summary>
	private void OnUnlockTutorialClicked(double currentTime)
	{
		TutorialService tutorialService = Service.Get<TutorialService>();

		if( tutorialService == null )
		{
			D.Error("Cannot find TutorialService singleton.");
			return;
		}
		
		tutorialService.SkipTutorial();
		
		if(m_inboxObject.GotReward)
		{
			this.ClaimInboxRewards(currentTime);
		}
		else
		{
			m_inboxObject.SetRewardClaimed();
			Service.Get<HUDService>().RefreshHUD();
			Service.Get<HUDService>().EnableTutorialNotification(false);
			
			if(OnInboxDetailCloseButtonClicked != null)
			{
				OnInboxDetailCloseButtonClicked(true, m_inboxObject.message_id);
			}
		}
		
		D.Log("Tutorials are skipped.");
	}
	
	/// <summary>
	/// A message without rewards is marked claimed before the Facebook init and login chain starts.
	/// </summary>
	private void OnSyncFacebookClicked(double currentTime)
	{ 
		if(m_inboxObject.GotReward)
		{
			this.ClaimInboxRewards(currentTime);
		}
		else
		{
			if(!m_inboxObject.IsRewardClaimed())
			{
				m_inboxObject.SetRewardClaimed();
			}
			CallFBInit();
		}
	}

	private void CallFBLogin()
	{
		// Requested permissions are passed as one comma-separated string.
		FB.Login("user_friends,publish_actions", LoginCallback);
	}

	/// <summary>
	/// OnInitCompleteLogin calls this with null when the user is already logged in, so a null
	/// result falls through to the logged-in check. On success, it fetches the basic profile and
	/// opens the social migration popup.
	/// </summary>
	void LoginCallback(FBResult result)
	{
		if (result != null && result.Error != null)
		{
			lastResponse = "Error Response:\n" + result.Error;
		}
		else if (!FB.IsLoggedIn)
		{
			lastResponse = "Login cancelled by Player";
		}
		else
		{
			lastResponse = "Login was successful!";
			FacebookHelper.GetBasicFBData(BasicFacebookData);
			Service.Get<MigrationService>().ShowMigrationPopup(MigrationService.MigrationType.eSOCIAL_MIGRATION);
		}
		D.Log("Last Response: " + lastResponse);
	}

	void BasicFacebookData(FBResult result)
	{
	   if (result.Error != null)
	   {
	        lastResponse = "Error Response:\n" + result.Error;
	   }
	   // The profile JSON is expected to contain first_name and id, which are passed to MapSocial
	   // as the Facebook social account.
	   Dictionary<string, object> dictionary = Json.Deserialize(result.Text) as Dictionary<string, object>;
	   GameLoader.Instance.MapSocial((string)dictionary["first_name"], (string)dictionary["id"], TYPE_SOCIAL.FACEBOOK);
	}
	
	/// <summary>
	/// Checks the network before FB.Init; when init completes, OnInitCompleteLogin carries the flow
	/// on to login.
	/// </summary>
	void CallFBInit(bool login = true )
	{
		if(EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable();
		}
		else
		{
			FB.Init(OnInitCompleteLogin, OnHideUnity);
		}
	}
	
	private void OnInitCompleteLogin()
	{
		isInit = true;
		
		// An existing session skips the login dialog and goes straight to the success path.
		if(FB.IsLoggedIn)
		{
			LoginCallback(null);
		}
		else
		{
			CallFBLogin();
		}
	}
	
	void OnHideUnity(bool isGameShown)
	{
		D.Log("Is game showing? " + isGameShown);
	}
	
	/// <summary>
	/// Checks run in this order: no reward, already claimed, then expired by the server time. Each
	/// failure shows a popup whose OK closes the topmost popup, and because of the order a claimed
	/// message reports as claimed even if it has also expired. Messages with prism are claimed on
	/// the server first; all others are granted directly.
	/// </summary>
	private void ClaimInboxRewards(double currentTime)
	{
		if(!m_inboxObject.GotReward)
		{
			string okText = Text.Get("BUTTON_OK");
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_INBOX_CLAIM_FAILURE_TITLE"), Text.Get("POPUP_INBOX_CLAIM_FAILURE_MESSAGE_NO_REWARD"), ErrorType.OtherErrors,
														 okText, (object[] action) => {Service.Get<PopupService>().CloseTopestPopup(); });
			return;
		}
		else if(m_inboxObject.IsRewardClaimed())
		{
			string okText = Text.Get("BUTTON_OK");
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_INBOX_CLAIM_FAILURE_TITLE"), Text.Get("POPUP_INBOX_CLAIM_FAILURE_MESSAGE_CLAIMED"), ErrorType.OtherErrors, 
														 okText, (object[] action) => {Service.Get<PopupService>().CloseTopestPopup(); });
			return;
		}
		else if(m_inboxObject.IsExpire(currentTime))
		{
			string okText = Text.Get("BUTTON_OK");
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_INBOX_CLAIM_FAILURE_TITLE"), Text.Get("POPUP_INBOX_CLAIM_FAILURE_MESSAGE_EXPIRED"), ErrorType.OtherErrors, 
														 okText, (object[] action) => {Service.Get<PopupService>().CloseTopestPopup(); });
			return;
		}
		else if(m_inboxObject.HasPrism())
		{
			// The polling popup started here is hidden in ClaimInboxGemResponse.
			Service.Get<ServerService>().ClaimInboxGems(m_inboxObject.IsBroadcast, m_inboxObject.MessageID, 0, ClaimInboxGemResponse);
			Service.Get<PopupService>().ShowPolling(string.Empty);
		}
		else
		{
			this.ClaimInboxRewardsSuccess();
		}
	}

	/// <summary>
	/// Rewards are granted only after the server confirms the gem claim; failures are passed to
	/// GameUtility.HandleErrorMessage.
	/// </summary>
	void ClaimInboxGemResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();

		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			this.ClaimInboxRewardsSuccess();
		}
		else if (GameUtility.HandleErrorMessage(response.Status))
		{
			return;
		}
	}

	private void ClaimInboxRewardsSuccess()
	{
		// The claim action is handed to ClaimRewards, which decides when it is raised.
		m_inboxObject.ClaimRewards(OnInboxDetailClaimRewardsButtonClicked);
		Service.Get<HUDService>().RefreshHUD();
		
		// Only broadcast messages switch the view to the claimed state here.
		if(m_inboxObject.IsBroadcast)
		{
			m_rewardClaimedLabel.gameObject.SetActive(true);
			m_claimButton.SetActive(false);
		}
	}
	
	private void OnLinkButtonClicked(GameObject param)
	{
		// BroadcastLink is cast to InboxBroadcastLinkType; the message object itself is passed
		// along only when the value is 6, and null otherwise.
		GameUtility.ProcessLink((InboxBroadcastLinkType)m_inboxObject.BroadcastLink, m_inboxObject.BroadcastLink == 6?m_inboxObject:null);
	}
}
