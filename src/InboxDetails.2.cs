/*
 * Fills and lays out the detail popup for one InboxObject. Refresh sets the title, the banner and
 * the scroll-area size for the banner and reward combination. It then stacks the message, optional
 * link button and optional reward grid downward with a running y cursor. Two coroutines finish
 * work on later frames: one rebuilds the reward items and one resizes the scroll hit collider. The
 * button handlers check the claim rules and report through the static GalnovoAction delegates. Set
 * m_inboxObject before calling Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
using UnityEngine;

// Handles inbox detail popups.
public class InboxDetails : MonoBehaviour 
{
	// References.
	public InboxObject				m_inboxObject = null;
	public GameObject				m_closeButton = null;
    public GameObject				m_claimButton = null;
    public GameObject				m_linkButton = null;
	public UITexture				m_bannerTexture = null;
	public UILabel					m_titleLabel = null;
	public UILabel					m_messageLabel = null;
	public UILabel					m_rewardClaimedLabel = null;
    [SerializeField]
    UILabel							m_linkButtonLabel = null;
    [SerializeField]
    UILabel							m_claimButtonLabel = null;
    public GameObject				m_rewardContainer = null;
    public GameObject				m_rewardContainerGrid = null;
    public GameObject				m_frame = null;
    public BoxCollider              m_collider = null;
    public GameObject               m_scrollContentContainer = null;
    public GameObject               m_scrollPanel = null;
    public GameObject               m_scrollPanelBackground = null;
    public GameObject               m_scrollBarObject = null;
    public GameObject               m_scrollBarBGObject = null;

    // Delegates.
    public static GalnovoAction        OnInboxDetailCloseButtonClicked;
    public static GalnovoAction        OnInboxDetailClaimRewardsButtonClicked;

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}

	void Awake()
	{
	}
	
	// Use this for initialization
	void Start () 
	{
		// Add delegates to buttons.
		UIEventListener.Get(m_closeButton).onClick += OnCloseDetailsButtonClicked;
		UIEventListener.Get(m_claimButton).onClick += OnClaimRewardsButtonClicked;
        UIEventListener.Get(m_linkButton).onClick += OnLinkButtonClicked;

        // Localization
        m_linkButtonLabel.text = Text.Get("BUTTON_LINK", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_claimButtonLabel.text = Text.Get("BUTTON_CLAIM", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_rewardClaimedLabel.text = Text.Get("INBOX_DETAIL_REWARD_CLAIMED", TextSubjectVerbAgreement.SINGULAR);
	}
	
	// Loads rewards container.
	IEnumerator LoadRewardsContainer()
	{
        // Get rewards gift list.
        List< InboxGiftObject > rewardList = m_inboxObject.Gift;

        // Destroy all residual children first before adding in the ones from above list.
        foreach(Transform child in m_rewardContainerGrid.transform)
        {
            // Destroy takes effect at the end of the frame, which is why the method yields before
            // adding new items.
            Destroy(child.gameObject);
        }

        // Wait 1 frame to allow destruction of ALL bundle items.
        yield return new WaitForEndOfFrame();

        // Add a new bundle item prefab for each items in the list.
        foreach(InboxGiftObject gift in rewardList)
        {
            // Gift types are matched exactly and case-sensitively. Any type not listed here adds
            // no item.
            if(gift.type.Equals("gold", StringComparison.Ordinal))
                AddRewardItem(BundleItemType.Coins, gift.quantity);
            else if(gift.type.Equals("premium_currency", StringComparison.Ordinal))
                AddRewardItem(BundleItemType.PremiumCurrency, gift.quantity);
            else if(gift.type.Equals("unit", StringComparison.Ordinal))
            {
                // Only unit and evolution material gifts pass their key on to the BundleItem. The
                // other types use the default key 0.
                int unitID = gift.key;
                int quantity = gift.quantity;
                AddRewardItem(BundleItemType.Units, quantity, unitID);
            }
            else if(gift.type.Equals("social_currency", StringComparison.Ordinal))
                AddRewardItem(BundleItemType.SocialCurrency, gift.quantity);
            else if(gift.type.Equals("energy", StringComparison.Ordinal))
                AddRewardItem(BundleItemType.Energy, gift.quantity);
            else if(gift.type.Equals("hero_power", StringComparison.Ordinal))
                AddRewardItem(BundleItemType.HeroPower, gift.quantity);
            else if(gift.type.Equals("evo_material", StringComparison.Ordinal))
            {
                int evoMatID = gift.key;
                int quantity = gift.quantity;
                AddRewardItem(BundleItemType.EvolutionMaterial, quantity, evoMatID);
            }
        }

        // Re-position grid.
        m_rewardContainerGrid.GetComponent<UIGrid>().Reposition();
	}

    // Helper for adding item into rewards container.
	void AddRewardItem(BundleItemType type, int quantity, int key = 0)
	{
		// Loads the "Shop/BundleItem" prefab from Resources and adds a copy as a child of the
		// grid, one per reward.
		GameObject newBundleItemPrefab = NGUITools.AddChild(m_rewardContainerGrid, Resources.Load("Shop/BundleItem") as GameObject);
		newBundleItemPrefab.GetComponent< BundleItem >().Init(type, quantity, key);
	}
	
	// Refresh dialog.
	public void Refresh()
	{
		// The scroll view is reset before its clip and contents change.
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
        // Running y position for stacking content downward. It starts at 0 and only decreases.
        float currentBuffer = 0f;

		// Set title.
		m_titleLabel.text = m_inboxObject.Title.ToUpper();
		// The title is set first because the layout below does not depend on its size.
		m_titleLabel.ConstraintSize();

        // Spacing offset below the message.
        float spacingBuff = 20f;
		
		// Refresh texture asset.
		if(m_inboxObject.HasBanner() == true)
		{
			m_bannerTexture.gameObject.SetActive(true);
			string bannerAssetName = m_inboxObject.GetBannerName();

            // The banner name is passed both as the texture key and as the asset name, under the
            // "inbox" category.
            Service.Get<BannerAssetService>().SetBannerTexture(m_bannerTexture, bannerAssetName, "inbox", bannerAssetName);
		}
		else
		{
            m_bannerTexture.gameObject.SetActive(false);
		}

        // Banner & Reward
        if (m_inboxObject.GotReward && m_inboxObject.HasBanner())
        {
            // The four branches cover every combination of reward and banner, so exactly one runs.
            // Each sets the clip (centre x, centre y, width, height), the panel position, the
            // background size and position, and the scroll bar size and position for that
            // combination.
            m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, -130f, 540f, 270f);
            m_scrollPanel.transform.localPosition = new Vector3(0f, 35f, -2f);
            m_scrollPanelBackground.transform.localScale = new Vector3(560f, 270f, 1f);
            m_scrollPanelBackground.transform.localPosition = new Vector3(0f, -95f, -1f);
            m_scrollBarBGObject.transform.localScale = new Vector3(15f, 260f, 1f);
            m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268f, 35f, -15f);
		}

        // NO Banner & Reward
        else if (m_inboxObject.GotReward && !m_inboxObject.HasBanner())
		{
            m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, -230f, 560f, 470f);
            m_scrollPanel.transform.localPosition = new Vector3(0f, 245f, -2f);
            m_scrollPanelBackground.transform.localScale = new Vector3(560f, 470f, 1f);
            m_scrollPanelBackground.transform.localPosition = new Vector3(0f, 15f, 0f);
            m_scrollBarBGObject.transform.localScale = new Vector3(15f, 450f, 1f);
            m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268f, 240f, -2f);
		}

        //Banner & NO Reward
        else if (!m_inboxObject.GotReward && m_inboxObject.HasBanner())
		{
            m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, -170f, 540f, 350f);
            m_scrollPanel.transform.localPosition = new Vector3(0f, 40f, -2f);
            m_scrollPanelBackground.transform.localScale = new Vector3(560f, 350f, 1f);
            m_scrollPanelBackground.transform.localPosition = new Vector3(0f, -130f, 0f);
            m_scrollBarBGObject.transform.localScale = new Vector3(15f, 330f, 1f);
            m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268f, 35f, -15f);
        }

        else if (!m_inboxObject.GotReward && !m_inboxObject.HasBanner())
        {
            m_scrollPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, -260f, 540f, 540f);
            m_scrollPanel.transform.localPosition = new Vector3(0f, 240f, -2f);
            m_scrollPanelBackground.transform.localScale = new Vector3(560f, 540f, 1f);
            m_scrollPanelBackground.transform.localPosition = new Vector3(0f, -20f, 0f);
            m_scrollBarBGObject.transform.localScale = new Vector3(15f, 520f, 1f);
            m_scrollBarBGObject.transform.parent.localPosition = new Vector3(268f, 240f, -15f);
        }

		// Set message.
		m_messageLabel.text = m_inboxObject.Message;
		// The message is placed at the top of the content, at y 0.
		m_messageLabel.gameObject.transform.localPosition = new Vector3(m_messageLabel.gameObject.transform.localPosition.x, currentBuffer, -1f);
		// Measures the message's parent, not the label itself. Example: a bounds height of 300
		// moves the cursor to 0 - (300 + 20) = -320.
		currentBuffer -= (NGUIMath.CalculateRelativeWidgetBounds(m_messageLabel.gameObject.transform.parent.gameObject.transform).size.y + spacingBuff);

		// Scroll panel(offset to adjust bottom)
        m_scrollPanelBackground.transform.localScale += new Vector3(0f, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight, 0f);
        // The background, scroll bar and clip height grow by the gap between the root screen
        // height and the designed height. Example: a gap of 100 adds 100 to each height and moves
        // the scroll bar up 50, half the gap.
        m_scrollBarBGObject.transform.localScale += new Vector3(0f, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight, 0f);
        m_scrollBarObject.transform.localPosition += new Vector3(0f, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0f);
        m_scrollPanel.GetComponent<UIPanel>().clipRange += new Vector4(0f, 0f, 0f, EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight);
        // Forces the scroll bar to recompute its size and value after the clip change.
        m_scrollBarObject.GetComponent<UIScrollBar>().ForceUpdate();
        D.Log("TEST: w-" + m_scrollPanel.GetComponent<UIPanel>().clipRange.z.ToString() + "| h-" + m_scrollPanel.GetComponent<UIPanel>().clipRange.w.ToString());

        // Any link type other than NONE shows the button. Only GACHA does anything when the button
        // is clicked.
        if (m_inboxObject.BroadcastLink != ServerDRMInbox.BROADCAST_LINK_TYPE.NONE)
        {
            m_linkButton.SetActive(true);
            float linkHeight = 0f;

            foreach (Transform child in m_linkButton.transform)
            {
                if (child.name == "Background")
                {
                    // The button height is read from the scale of the child named "Background".
                    // Without that child the height stays 0.
                    linkHeight = child.gameObject.transform.localScale.y;
                    break;
                }
            }

            // Example: with the cursor at -320 and a height of 60, the button is centred at -350
            // and the cursor moves to -400, which leaves a 20 gap.
            currentBuffer -= (linkHeight) * 0.5f;
            m_linkButton.transform.localPosition = new Vector3(0f, currentBuffer, -1f);
            currentBuffer -= ((linkHeight) * 0.5f) + 20f;
        }

        else
        {
            m_linkButton.SetActive(false);
        }

		// Rewards container.
		if(m_inboxObject.GotReward)
		{
			// Show rewards container
			m_rewardContainer.SetActive(true);
			
			// Set container position.
			m_rewardContainer.transform.localPosition = new Vector3(0f, currentBuffer, -1f);
			// StartCoroutine runs the coroutine only up to its first yield here. The new reward
			// items are added on a later frame, after the height below is read.
			StartCoroutine(LoadRewardsContainer());
			// This bounds measurement reflects the grid's children at this moment, not the items
			// the coroutine adds later.
			float rewardContainerHeight = NGUIMath.CalculateRelativeWidgetBounds(m_rewardContainer.gameObject.transform).size.y;
			currentBuffer -= rewardContainerHeight;

            // Claim Button
            if (m_inboxObject.IsRewardClaimed())
            {
                // Claimed rewards show the claimed label instead of the claim button.
                m_rewardClaimedLabel.gameObject.SetActive(true);
                m_claimButton.SetActive(false);
            }

            else
            {
                m_rewardClaimedLabel.gameObject.SetActive(false);
                m_claimButton.SetActive(true);
			}
		}

		// No rewards
		else
		{
			// Hide rewards container.
			m_rewardContainer.SetActive(false);
            m_rewardClaimedLabel.gameObject.SetActive(false);
            m_claimButton.SetActive(false);
		}

        // ReEvaluate dragpanel
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
        // Started by its name, so the string must match ResetScrollCollider.
        StartCoroutine("ResetScrollCollider");
    }

    IEnumerator ResetScrollCollider()
    {
        // A frame is needed to update ALL the bounds correctly.
        yield return new WaitForEndOfFrame();

        // Adjust the collider size of the scroll hit area.
        float scrollContentContainerHeight = NGUIMath.CalculateRelativeWidgetBounds(m_scrollContentContainer.transform).size.y;
        // The collider takes the content's full height, with depth 0 and its width unchanged.
        m_collider.size = new Vector3(m_collider.size.x, scrollContentContainerHeight, 0f);
        // Example: a content height of 400 puts the centre at -200 + 20 = -180. The collider then
        // spans from 20 down to -380.
        m_collider.center = new Vector3(-10f, (scrollContentContainerHeight * -0.5f) + 20f, m_collider.center.z);
    }

	// Close details button.
	void OnCloseDetailsButtonClicked(GameObject param)
	{
		// Closing is left to whoever subscribes to the static close delegate.
		D.Log("DEBUG_INBOX: Close Details Button has been pressed");
		
		// Close inbox details.
		OnInboxDetailCloseButtonClicked.InvokeEvent();
	}

    // Claim rewards button.
    void OnClaimRewardsButtonClicked(GameObject param)
    {
        D.Log("DEBUG_INBOX: Claim Rewards Button has been pressed");
        string closeBtnTxt;

        // The checks run in this order: no reward, then already claimed, then expired. Each
        // failure shows an OK popup, and only a reward that passes all three is claimed.
        if (m_inboxObject.GotReward == false)
        {
            closeBtnTxt = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
            PopupService popup = Service.Get<PopupService>();
            popup.ShowGeneralPopup(Text.Get("POPUP_INBOX_CLAIM_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("POPUP_INBOX_CLAIM_FAILURE_MESSAGE_NO_REWARD", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors, closeBtnTxt,
                new GalnovoAction((action) =>
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                }),
                string.Empty, null, false, false);
            return;
        }

        // A reward that is both claimed and expired reports "claimed".
        if (m_inboxObject.IsRewardClaimed() == true)
        {
            closeBtnTxt = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
            PopupService popup = Service.Get<PopupService>();
            popup.ShowGeneralPopup(Text.Get("POPUP_INBOX_CLAIM_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("POPUP_INBOX_CLAIM_FAILURE_MESSAGE_CLAIMED", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors, closeBtnTxt,
                new GalnovoAction((action) =>
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                }),
                string.Empty, null, false, false);
        }

        else if (m_inboxObject.IsExpire() == true)
        {
            closeBtnTxt = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
            PopupService popup = Service.Get<PopupService>();
            popup.ShowGeneralPopup(Text.Get("POPUP_INBOX_CLAIM_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("POPUP_INBOX_CLAIM_FAILURE_MESSAGE_EXPIRED", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors, closeBtnTxt,
                new GalnovoAction((action) =>
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                }),
                string.Empty, null, false, false);
        }

        else 
        {
            // Let server know that the rewards for this inbox has been claimed!
            m_inboxObject.ClaimRewards(OnInboxDetailClaimRewardsButtonClicked);

            // Refresh HUD appropriately
            Service.Get<HUDService>().RefreshHUD();

            // Handle claim ui
            if (m_inboxObject.IsBroadcast)
            {
                // After the claim request, which passes the static claim delegate as its callback,
                // and the HUD refresh, only broadcast mail has its button swapped for the claimed
                // label here.
                m_rewardClaimedLabel.gameObject.SetActive(true);
                m_claimButton.SetActive(false);
            }
        }
    }

    void OnLinkButtonClicked(GameObject param)
    {
        // Only the GACHA link type does anything. It closes the detail popup, opens the gacha
        // popup and triggers gacha on the HUD.
        if (m_inboxObject.BroadcastLink == ServerDRMInbox.BROADCAST_LINK_TYPE.GACHA)
        {
            Service.Get< PopupService >().CloseTopestPopup(false);
            Service.Get< PopupService >().ShowGachaPopup();
            Service.Get< HUDService >().TriggerGacha();
        }
    }
}
