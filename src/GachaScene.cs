/*
 * Runs the draw screen from loading the offers to showing each new unit. Start either asks the
 * server for the offer list or, for a player who has not finished the draw tutorial, loads a
 * built-in offer set and shows the tutorial panel. Loaded offers are split into premium and social
 * lists, and each list is narrowed to one single-draw and one multi-draw offer, which the two main
 * buttons hand to the confirmation panel. A purchase comes back through that panel's static event,
 * is checked against funds and unit storage, and goes to the server, with a server-time check
 * first for promo offers. A successful reply adds the units to m_obtainedUnitList, the
 * LoadNewUnits coroutine waits for their asset bundles, the reveal popup plays, and ShowUnitDetail
 * then shows the revealed units one at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using EvbeDor;
using EvbeDor.Analytics;
using UnityExtensions;

public class GachaScene : MonoBehaviour
{
	// Front end objects
    [SerializeField]
    GameObject m_backButton = null;
    [SerializeField]
    GameObject m_premiumButton = null;
	[SerializeField]
	GameObject m_socialButton = null;
	[SerializeField]
    GameObject m_informationButton = null;
    [SerializeField]
    GameObject m_confirmationPanel = null;
    [SerializeField]
    GameObject m_gachaPanel = null;
	[SerializeField]
	GameObject m_tutorialPanel = null;
	[SerializeField]
	UITexture m_socialGachaBannerTexture = null;
	[SerializeField]
    UITexture m_premiumGachaBannertexture = null;
	[SerializeField]
	UILabel m_premiumLabel = null;
	[SerializeField]
	UILabel m_socialLabel = null;
	
    // Back-end parameters
	private Gacha m_premiumSingleGacha;
    private Gacha m_premiumMultiGacha;
	private Gacha m_socialSingleGacha;
    private Gacha m_socialMultiGacha;
    /// <summary>
    /// Filled by DoGachaResponse or ActivateTutorialGachaAnimation, read by LoadNewUnits and the
    /// reveal popup, and cleared in EndGachaAnimation so each draw starts empty.
    /// </summary>
    private List<Unit> m_obtainedUnitList;
    /// <summary>
    /// A queue handed back by the reveal popup; ShowUnitDetail takes units from the front until the
    /// list is empty.
    /// </summary>
    private List<Unit> m_displayUnitList;
	
	/// <summary>
	/// Filled and sorted by LoadGachaDataStringIntoObject and searched by FindGacha and
	/// checkCanBuyGacha. Nothing in this class clears them, so each load adds to what is already
	/// there.
	/// </summary>
	private List<Gacha> m_premiumGachaList = new List<Gacha>();
	private List<Gacha> m_socialGachaList = new List<Gacha>();
    /// <summary>
    /// Set by DoGachaResponse; ShowUnitDetail offers the after-draw cash bundle only when this is
    /// true.
    /// </summary>
    private bool m_lastPlayedPremiumGacha;

    public static GalnovoAction OnUnitDetailButtonClicked;

	#region MonoBehaviour

    /// <summary>
    /// Both events are static, so handlers are added while the screen is enabled and removed in
    /// OnDisable; otherwise a disabled screen would still react to buy clicks and the hardware back
    /// key.
    /// </summary>
    void OnEnable()
    {
        GachaConfirmationPanel.OnBuyGachaButtonClicked += OnBuyGachaButtonClicked;
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    void OnDisable()
    {
        GachaConfirmationPanel.OnBuyGachaButtonClicked -= OnBuyGachaButtonClicked;
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
        
    }

	/// <summary>
	/// Sets up labels and buttons, then takes one of two paths. A player who has finished the
	/// tutorial gets a server fetch with the HUD locked. A new player gets the tutorial panel and
	/// the built-in offers, so no network is needed.
	/// </summary>
	void Start ()
    {
        AnalyticsManager.trackViewCount("GACHA_PAGE");
        UIEventListener.Get(m_backButton).onClick+=OnGachaBackButtonClicked;
        UIEventListener.Get(m_premiumButton).onClick+=OnPremiumGachaButtonClicked;
        UIEventListener.Get(m_socialButton).onClick+=OnSocialGachaButtonClicked;
        // Created here, before any draw can add to it.
        m_obtainedUnitList = new List<Unit>();

        // Both panels start hidden; the main panel slides in only after the server reply arrives
        // or in the tutorial branch.
        m_confirmationPanel.SetActive(false);
        m_gachaPanel.SetActive(false);

        Service.Get<HUDService>().SetHUDTitle(Text.Get("BUTTON_GACHA", TextSubjectVerbAgreement.SINGULAR).ToUpper());
        m_premiumLabel.text = Text.Get("GACHA_MAIN_TITLE_PREMIUM", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_socialLabel.text  = Text.Get("GACHA_MAIN_TITLE_SOCIAL", TextSubjectVerbAgreement.SINGULAR).ToUpper();

        m_premiumLabel.ConstraintSize();
        m_socialLabel.ConstraintSize();


        if(Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            // Returning here skips the fetch, so the main panel never slides in and the offer
            // slots stay null.
            if(EvbeDorUtilities.IsNetworkNotAvailable())
            {
                Service.Get<PopupService>().ShowNetworkUnAvailable(null);
                return;
            }

            // The "GACHA" lock key must match the Unlock call in GetGachaDataResponse, or the HUD
            // stays locked.
            Service.Get<HUDService>().Lock("GACHA");
            Service.Get<PopupService>().ShowPolling(string.Empty);
            // The reply arrives asynchronously in GetGachaDataResponse, which also hides the
            // polling popup shown above.
            Service.Get<ServerService>().GetGachaData(0, new GalnovoAction(GetGachaDataResponse));
        }
        else
        {
            m_gachaPanel.DoSlideIn();
            m_tutorialPanel.SetActive(true);
            LoadTutorialGachaData();
        }
	}
	
	#endregion

	/// <summary>
	/// Returns the first offer in the list for the given currency whose ID matches, or null when
	/// the type is neither premium nor social or no offer has that ID.
	/// </summary>
	private Gacha FindGacha(GachaType type, int id)
	{
		if(type == GachaType.GachaTypePremium)
		{
			foreach (Gacha gacha in m_premiumGachaList)
			{
				if(gacha.ID == id)
				{
					return gacha;
				}
			}
			return null;
		}
		else if (type == GachaType.GachaTypeSocial)
		{
			foreach (Gacha gacha in m_socialGachaList)
			{
				if(gacha.ID == id)
				{
					return gacha;
				}
			}
			return null;
		}

		return null;
	}
	
	// Check if user is eligible to pay for something
	// Returns true if can pay, false if cannot pay
    private bool checkCanBuyGacha(GachaType gachaType, int id)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        bool canBuy = false;

        Gacha purchasedGacha = null;

		List<Gacha> targetList = null;

		if(gachaType == GachaType.GachaTypePremium)
		{
			targetList = m_premiumGachaList;
		}
		else if (gachaType == GachaType.GachaTypeSocial)
		{
			targetList = m_socialGachaList;
		}

		if(targetList == null)
		{
			return false;
		}

		for (int i = 0; i < targetList.Count; i++)
		{
			if(targetList[i].ID == id)
			{
				purchasedGacha = targetList[i];
                break;
			}
		}
		
		if(purchasedGacha == null)
		{
			return false;
		}

		if (gachaType == GachaType.GachaTypePremium)
		{
			canBuy = player.isEnoughPremiumCurrency(purchasedGacha.PremiumCurrencyCost);
		}
		else if (gachaType == GachaType.GachaTypeSocial)
		{
			canBuy = player.isEnoughSocialCurrency(purchasedGacha.SocialCurrencyCost);
		}
		
		return canBuy;
	}

    /// <summary>
    /// Sets the IAP launch location before opening the shop so the purchase is attributed to this
    /// screen.
    /// </summary>
    private void GoToShopScene()
    {
        D.Log("Going to IAP shop");
        Service.Get<IAPService>().launchLocation = "gacha";
        Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
    }
    
    /// <summary>
    /// Hides the HUD during the reveal; the popup calls EndGachaAnimation when it is dismissed.
    /// </summary>
    private void PlayGachaAnimation(GachaType type)
    {
        Service.Get<HUDService>().OpenHUD(false);
        Service.Get<PopupService>().ShowGachaAnimationPopup(type,m_obtainedUnitList,EndGachaAnimation);
    }
    
    /// <summary>
    /// param[0] is the display list from the reveal popup. Clearing the obtained list afterwards
    /// means the next draw's LoadNewUnits and reveal see only that draw's units.
    /// </summary>
    private void EndGachaAnimation(object[] param)
    {
        AnalyticsManager.trackFirstTimeUserGachaExperience(5, "bot_reveal_dismissed");

        // Get displayUnitList data from GachaSequence
        m_displayUnitList = (List<Unit>)param[0];

        m_obtainedUnitList.Clear();
        
        // An empty display list skips the detail view and brings the full HUD back at once.
        if (m_displayUnitList.Count > 0)
        {
            ShowUnitDetail();
        }
        else
        {
            Service.Get<HUDService>().OpenHUD(true);
        }
    }

    /// <summary>
    /// Shows the unit at the front of m_displayUnitList and then removes it. With several units,
    /// the close callback calls this method again, so each close shows the next unit. For example,
    /// 5 units give 5 detail views, and a sixth call finds the list empty and restores the full
    /// HUD.
    /// </summary>
    private void ShowUnitDetail()
    {
        if (m_displayUnitList.Count == 0)
        {
            Service.Get<HUDService>().OpenHUD(true);
            return;
        }

        // While a unit detail is open, only the top HUD is shown.
        Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Top);
        Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
        
        Unit unit = m_displayUnitList[0];

        // Show detail of the first unit in the list
        if(!Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            // In the tutorial, closing the detail view finishes the tutorial rather than showing
            // more units.
            GameUtility.LaunchUnitDetailDisplay(unit, new GalnovoAction( delegate(object[] action) { CompleteGachaTutorial(); }), true);
        }
        else if (m_displayUnitList.Count == 1)
        {
            MInAppPurchasePackData gachaCashBundle = Service.Get<IAPService>().GetLatestCashBundle(CashBundleTriggerType.AFTER_GACHA);

            // show the gacha cash bundle if available after the session is complete
            if(gachaCashBundle != null && !GameUtility.CheckForDLC() && Service.Get<TutorialService>().TutorialComplete && m_lastPlayedPremiumGacha)
            {
                GameUtility.LaunchUnitDetailDisplay(unit, new GalnovoAction( delegate(object[] action) { Service.Get<PopupService>().ShowCashBundlePopup(gachaCashBundle); }), true);
            }
            else
            {
                GameUtility.LaunchUnitDetailDisplay(unit, null, true);
            }
        }
        else
        {
            GameUtility.LaunchUnitDetailDisplay(unit, new GalnovoAction( delegate(object[] action) { ShowUnitDetail(); }), false, true);
        }

        // Removing the shown unit makes the next call take the following one.
        m_displayUnitList.RemoveAt(0);
    }

    /// <summary>
    /// The guard makes this run only once: after CompleteGachaTutorial is recorded, later calls do
    /// nothing. It restores the HUD, releases the HUD lock keyed "Tutorial" and closes every popup.
    /// </summary>
    private void CompleteGachaTutorial()
    {
        if(!Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            Service.Get<TutorialService>().CompleteGachaTutorial();
            Service.Get<HUDService>().EnableGachaTutorialNotification(false);
            Service.Get<HUDService>().OpenHUD(true);
            Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_FIGHT", TextSubjectVerbAgreement.SINGULAR));
            Service.Get<HUDService>().Unlock("Tutorial");
            Service.Get<HUDService>().TriggerQuest();
            Service.Get<PopupService>().CloseAllPopups();
        }
    }


	
	#region OnClick_Events
    /// <summary>
    /// While the tutorial is forced, or before it is complete, the hardware back key does nothing,
    /// so it cannot leave the tutorial draw.
    /// </summary>
    private void OnAndroidBackButton()
    {
        if (Service.Get<TutorialService>().m_forceGachaTutorial) { return; }
        if (Service.Get<TutorialService>().HasCompleteGachaTutorial()) { OnGachaBackButtonClicked(null); }
    }
    
	/// <summary>
	/// Back first closes an open confirmation panel. It leaves the screen only when the main panel
	/// is active and fully slid in, so a back press during the slide is ignored.
	/// </summary>
	private void OnGachaBackButtonClicked(GameObject param)
    {
        if(m_confirmationPanel.activeSelf)
        {
            m_confirmationPanel.SetActive(false);
        }
        else if (m_gachaPanel.activeSelf && m_gachaPanel.IsSlideIn())
        {
            Service.Get<HUDService>().BackToQuest();
            Service.Get<PopupService>().CloseAllPopups();
        }
	}
	
    private void OnSocialGachaButtonClicked(GameObject param)
    {
        // Only the single slot is checked; the multi slot may still be null and is handed to the
        // panel as it is.
        if(m_socialSingleGacha == null)
		{
			// If cannot load gacha asset, present this popup
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("SERVER_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("SERVER_ERROR_MSG", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate (object[] action) 
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                });
        }
		else
		{
	        // Offer type and slots are set before the panel is activated and refreshed, so
	        // RefreshPanel reads this currency's offers.
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_gachaType = GachaType.GachaTypeSocial;
			m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_singleGacha = m_socialSingleGacha;
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_multiGacha = m_socialMultiGacha;
	        m_confirmationPanel.SetActive(true);
	        // The info button is greyed and made unclickable while the confirmation panel is open.
	        EnableInformationButton(false);
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().RefreshPanel();
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().EnableButtons(true);
		}
        
    }

    private void OnPremiumGachaButtonClicked(GameObject param)
    {
		if(m_premiumSingleGacha == null)
		{
			// If cannot load gacha asset, present this popup
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("SERVER_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("SERVER_ERROR_MSG", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate (object[] action) 
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                });
		}
		else
		{
	        // Same steps as the social button, with the premium slots.
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_gachaType = GachaType.GachaTypePremium;
			m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_singleGacha = m_premiumSingleGacha;
			m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_multiGacha = m_premiumMultiGacha;
	        m_confirmationPanel.SetActive(true);
	        EnableInformationButton(false);
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().RefreshPanel();
	        m_confirmationPanel.GetComponent<GachaConfirmationPanel>().EnableButtons(true);
		}
    }
    
    /// <summary>
    /// param[0] is a GachaType and param[1] an offer ID that converts to int. Before the tutorial
    /// is finished, the tutorial draw runs at once, with no network, funds or server call.
    /// </summary>
    private void OnBuyGachaButtonClicked(object[] param)
    {
        if(!Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            AnalyticsManager.trackFirstTimeUserGachaExperience(3, "play_selected");
            ActivateTutorialGachaAnimation();
            return;
        }
        
        if(EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }

        GamePlayer player = GameUtility.GetGamePlayer();
        GachaType gachaType = (GachaType)param[0];
        int id = Convert.ToInt32(param[1]);
        D.Log(string.Format("BUY GACHA: {0} ID: {1}", gachaType, id));

        // Funds and storage are checked locally before any server request, so a refused purchase
        // never reaches the server.
        if (checkCanBuyGacha(gachaType, id))
        {
            bool unitCapacityCapReached = false;
            
            // When the player holds more units than the cap, the storage upgrade prompt replaces
            // the draw and the confirmation panel closes.
            if (player.units.Count > player.GetTotalUnitInventoryCapacityCap())
            {
                Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(Text.Get("QUEST_INSUFFICIENT_UNIT_INVENTORY"));
                m_confirmationPanel.SetActive(false);
                unitCapacityCapReached = true;
            }
            
            if(!unitCapacityCapReached)
            {
                // The polling popup is hidden again in GetTimeResponse or DoGachaResponse,
                // whichever reply arrives.
                Service.Get<PopupService>().ShowPolling(string.Empty);

                // If it's a promo gacha, get time first
                if(gachaType == GachaType.GachaTypePremium && FindGacha(GachaType.GachaTypePremium, id).IsPromo())
                {
                    Service.Get<ServerService>().GetTime(id, new GalnovoAction(GetTimeResponse));
                }
                else
                {
                    // gacha_seq is sent with each draw and raised by one only after a successful
                    // reply.
                    Service.Get<ServerService>().DoGacha(id, player.has_dlc, player.gacha_seq, 0, new GalnovoAction(DoGachaResponse));
                }
            }
        }
        else
        {
            D.Log(string.Format("Unable to buy gacha"));
            // A premium shortfall gets an OK button that leads to the purchase shop and a Cancel
            // button that only closes the popup; a social shortfall gets OK only.
            if (gachaType == GachaType.GachaTypePremium)
            {
				// Player does not have enough currency error popup. The popup presenter automatically leads to IAP page
                Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("POPUP_GACHA_PURCHASE_FAILURE_NOT_ENOUGH_PREMIUM_CURRENCY", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                    delegate (object[] action)
                    {
						Service.Get<PopupService>().CloseTopestPopup(false);    
                        // When the store cannot take purchases, an "unavailable" popup is shown
                        // instead of the shop.
                        if(!AppstoreManager.CanMakePurchase())
                        {
                            Service.Get<PopupService>().ShowIAPUnavailable(null);
                        }
                        else
                        {
                            Service.Get<IAPService>().launchLocation = "gacha";
                            Service.Get<HUDService>().TriggerShop();
                            Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.BuildTab);
                        }
                    },

                    Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
                    delegate (object[] action)
                    {
						Service.Get<PopupService>().CloseTopestPopup(false);	
                    });
            }
            else if (gachaType == GachaType.GachaTypeSocial)
			{
                Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("POPUP_GACHA_PURCHASE_FAILURE_NOT_ENOUGH_SOCIAL_CURRENCY", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                    delegate (object[] action)
                    {
                        Service.Get<PopupService>().CloseTopestPopup(false);
                    });
			}
        }
    }
    
    /// <summary>
    /// Turning off the BoxCollider stops clicks; the grey tint on the sprite and label shows the
    /// disabled state.
    /// </summary>
    public void EnableInformationButton(bool value)
    {
        m_informationButton.GetComponent<BoxCollider>().enabled = value;
        m_informationButton.GetComponentInChildren<UISlicedSprite>().color = value ? Color.white : Color.gray;
        m_informationButton.GetComponentInChildren<UILabel>().color = value ? Color.white : Color.gray;
    }
	
	/// <summary>
	/// param[0] is the time reply and param[1] the offer ID passed to GetTime. With no body or no
	/// "time" key, only the polling popup is hidden and the draw does not happen.
	/// </summary>
	public void GetTimeResponse(object[] param)
    {
        Service.Get<PopupService>().HidePolling();
        HttpResponse response = param[0] as HttpResponse;
        object time = null;

        if(response.ResponseData != null)
        {
            Dictionary<string, object> data = JsonReader.Deserialize<Dictionary<string, object>>(response.ResponseData);
            data.TryGetValue("time", out time);
        }

        if (time != null)
        {
            // The server time is read as a double and passed to the offer's IsExpired check.
            double expireTime = Convert.ToDouble(time);
            int id = (int)param[1];
            if(FindGacha(GachaType.GachaTypePremium, id).IsExpired(expireTime) == false)
            {
                // Sends the same draw request as the non-promo path in OnBuyGachaButtonClicked.
                Service.Get<ServerService>().DoGacha(id, GameUtility.GetGamePlayer().has_dlc, GameUtility.GetGamePlayer().gacha_seq, 0, new GalnovoAction(DoGachaResponse));
            }
            else
            {
				// If gacha expired, present this popup
                Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GACHA_ERROR_EXPIRE_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_GACHA_ERROR_EXPIRE_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate (object[] action) 
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                });
            }
        }
    }

    #endregion
    
    /// <summary>
    /// Releases the lock and polling popup from Start whatever the result. The panel slides in even
    /// after a failure; the offer slots then stay null and the buttons show the server error popup.
    /// </summary>
    public void GetGachaDataResponse(object[] param)
    {
        Service.Get<HUDService>().Unlock("GACHA");
        Service.Get<PopupService>().HidePolling();
        HttpResponse response = param[0] as HttpResponse;

        if (response.IsSuccess())
        {   // HTTP post complete and no network related problems")
            D.Log("GetGachaDataResponse success");
            D.Log(response.GetDecodedResponse());

            // The reply's server time is passed on so expired promo offers are dropped by the
            // server clock.
            LoadGachaDataStringIntoObject(response.GetDecodedResponse(), response.Time());
        }
        else
        {
            // Error happen need to handle error message
            D.Log("GetGachaDataResponse failed");
            GameUtility.HandleErrorMessage(response.Status);
        }

        m_gachaPanel.DoSlideIn();
    }

    /// <summary>
    /// Turns the offer JSON into the two lists. Disabled offers and expired promos are skipped, and
    /// offers whose GachaDataID is neither 1 nor 2 are dropped. Each list is then sorted and
    /// AssignGachaObjects picks the displayed offers. time defaults to 0 for the built-in tutorial
    /// data.
    /// </summary>
    private void LoadGachaDataStringIntoObject(string data, long time = 0)
    {
        GetGachaDataResponse responseJson = JsonReader.Deserialize<GetGachaDataResponse>(data);
        
        //Displaying gacha
        if (responseJson.gacha_list != null)
        {   
            foreach(KeyValuePair<string,Gacha> kVP in responseJson.gacha_list)
            {
                Gacha gacha = kVP.Value;
                if(gacha.IsEnabled == false) continue;
                if(gacha.IsPromo() && gacha.IsExpired(time)) continue; // Skip expired gachas
                
                if (gacha.GachaDataID == 1) // Social gacha
                {
                    m_socialGachaList.Add(gacha);
                }
                else if (gacha.GachaDataID == 2) // Premium gacha
                {
                    m_premiumGachaList.Add(gacha);
                }
            }
        }

        if(m_premiumGachaList.Count > 0)
        {
            // AssignGachaObjects scans from the end of each list, so this sort decides which
            // offers become the defaults.
            m_premiumGachaList.Sort(new SortGachaByID());
        }

        if(m_socialGachaList.Count > 0)
        {
            m_socialGachaList.Sort(new SortGachaByID());
        }

        AssignGachaObjects();
    }

    /// <summary>
    /// The same JSON is read twice, once for the units and once for the offer. Both parts must be
    /// present for success. A premium draw is accepted without any local deduction; a social draw
    /// re-checks the balance and deducts the cost locally.
    /// </summary>
    public void DoGachaResponse(object[] param)
    {
        Service.Get<PopupService>().HidePolling();
        HttpResponse response = param[0] as HttpResponse;

        if (response.IsSuccess())
        {   // HTTP post complete and no network related problems")
            D.Log("DoGachaResponse success");

            string data = response.GetDecodedResponse();
            D.Log(data);

            DoGachaGetUnitResponse unitResponseJson = JsonReader.Deserialize<DoGachaGetUnitResponse>(data);
            DoGachaGetGachaDataResponse gachaResponseJson = JsonReader.Deserialize<DoGachaGetGachaDataResponse>(data);
            
            Gacha gacha = null;
            List<uint> unitList = null;
            
            GamePlayer player = GameUtility.GetGamePlayer();
            
            bool success = false;

            if(unitResponseJson.units != null && gachaResponseJson.gacha_type != null)
            {
                gacha = gachaResponseJson.gacha_type;
                unitList = unitResponseJson.units;

                if (gacha.GachaDataID == 2)
                {    // gacha premium
                    m_lastPlayedPremiumGacha = true;
                    success = true;
                }
                else if (gacha.GachaDataID == 1 && player.isEnoughSocialCurrency(gacha.SocialCurrencyCost))
                {
					// Regular gacha
                    m_lastPlayedPremiumGacha = false;
                    player.social_currency -= gacha.SocialCurrencyCost;
                    success = true;
                    AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.SOCIAL_GACHA,
                        TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
                        gacha.SocialCurrencyCost, "ally_gacha", unitList.Count);
                }
            }
            
            // Activation analytics are sent before the success check, so failed replies are
            // tracked too.
            if (gacha != null && unitList != null)
            {
                AnalyticsManager.trackGachaActivate(gacha.GachaDataID == 2, gacha.BannerName, unitList.Count);
            }
            
            // Failure here covers a reply missing units or offer data, or a social balance that
            // can no longer cover the cost.
            if (success == false)
            {
                m_lastPlayedPremiumGacha = false;
                Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("POPUP_GACHA_PURCHASE_FAILURE_DEDUCT_CURRENCY", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                    delegate (object[] action)
                    {
						Service.Get<PopupService>().CloseTopestPopup(false);
                    });
            }
            else
            {
                // For Aggregated Trackings
                if(gacha.GachaDataID == 2)
                    GameUtility.GetGamePlayer().totalGachaPremium ++;
                else
                    GameUtility.GetGamePlayer().totalGachaNormal ++;
                AchievementManager.UpdateGacha();

                // Raising gacha_seq keeps the value sent with the next DoGacha one above this
                // draw.
                player.gacha_seq += 1;
                
                // add obtained card to unit list
                uint id;
                for (int i = 0; i < unitList.Count; i++)
                {
                    // Units are parsed through their string form; any entry that does not parse as
                    // uint falls back to the unit below.
                    bool conversionSuccessful = uint.TryParse(unitList[i].ToString(), out id);
                    
                    Unit unit;
                    
                    if (conversionSuccessful)
                    {
                        unit = player.AddUnit(id);
                        m_obtainedUnitList.Add(unit);
                    }
                    else
                    {
                        // Default unit if the id cannot be parsed.
                        id = 7;
                        unit = player.AddUnit(id);
                        m_obtainedUnitList.Add(unit);
                    }
                    
                    AnalyticsManager.trackUnit(unit.unit_id, unit.ID, TrackingConstants.AREA.GACHA, 1);
                    AnalyticsManager.trackGachaReward(gacha.GachaDataID == 2, unit);
                    // Knowledge is recorded with the same id that was added, including the
                    // fallback id.
                    player.SetPlayerUnitKnowledge(id, UnitKnowledgeType.Possess);
                }

                if (gacha.CoinsReward > 0)
                {
                    player.AddCoins(Convert.ToUInt32(gacha.CoinsReward));
                }
                if(gacha.SocialCurrencyReward > 0)
                {
                    player.social_currency += gacha.SocialCurrencyReward;
                }

                // Each extra entry adds q copies of unit i to the inventory; for example q = 3
                // makes three AddUnit calls. These units are not put in m_obtainedUnitList, so
                // they never show in the reveal or detail views.
                if (gacha.GachaExtraUnitsDictionary != null)
                {
                    foreach (KeyValuePair<string, GachaExtraUnits> pair in gacha.GachaExtraUnitsDictionary)
                    {
                        GachaExtraUnits gachaExtraUnit = pair.Value;
                        uint unitId = gachaExtraUnit.i;
                        for (int i = 0; i < gachaExtraUnit.q; i++)
                        {
                            player.AddUnit(unitId);
                        }
                    }
                }
				
				// Marks the player state as changed after all units, coins and currency have been
				// added.
				player.IsDirty = true;
				
                Service.Get<HUDService>().RefreshHUD();

                //refresh
                m_confirmationPanel.GetComponent<GachaConfirmationPanel>().RefreshPanel();

                // Exactly after refreshing, send the GamePlayer to S3 server
                GameUtility.GetGameStateManager().PostGameStateOnS3();

                // Started by name with one argument; the cast reads GachaDataID directly as a
                // GachaType value for the reveal.
                StartCoroutine("LoadNewUnits", (GachaType)gacha.GachaDataID);
            }
        }
        else
        {
            // Error happen need to handle error message
            D.Log("DoGachaResponse failed");
            // When the shared error handler deals with the status, it returns true and the generic
            // failure popup is skipped.
            if(GameUtility.HandleErrorMessage(response.Status)) { return; }
            
            Service.Get<PopupService>().ShowGeneralPopup(
                Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("POPUP_GACHA_PURCHASE_FAILURE_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors,
                Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                delegate (object[] action)
                {
					Service.Get<PopupService>().CloseTopestPopup(false);
                });
        }
    }

    /// <summary>
    /// The built-in JSON goes through the same parser as server data with time left at 0, so the
    /// tutorial fills the same lists and slots.
    /// </summary>
    private void LoadTutorialGachaData()
    {
        // We hardcode the Gacha data because the Gacha data only arrives after the game is loaded.
        // For the first time around, we need to hardcode the data so that user can trigger the Gacha without having to wait.
        string data = @"{""gacha_configs"":{""elemental_rates"":{""name"":""Dark"",""premium_unit_ids"":""25;26;27"",""social_unit_ids"":""28;29;30"",""element_id"":7,""id"":5,""rate_up_amount"":5}},""gacha_list"":{""11"":{""bin"":"""",""e"":true,""sr"":0,""ca"":1,""sp"":0,""dc"":5,""_nm"":""Premium Gacha"",""cr"":0,""_id"":11,""gi"":2},""13"":{""bin"":null,""e"":true,""sr"":0,""ca"":5,""sp"":0,""dc"":25,""_nm"":""Multi Premium Gacha"",""cr"":0,""_id"":13,""gi"":2}}}";
        LoadGachaDataStringIntoObject(data);
    }

    // This is for the first Tutorial Gacha
    private void ActivateTutorialGachaAnimation()
    {
        // With a single entry, roll % Count is always 0; for example, a roll of 57 gives 57 % 1
        // = 0, so the roll never changes the unit picked.
        List<uint> startingUnits = new List<uint>();
        startingUnits.Add(33);

        uint id = 0;
        Unit unit = null;

        // On the first tutorial draw, the unit is picked, stored in tutorialGachaUnitID, marked
        // dirty and added to the inventory. A repeat builds a locked placeholder Unit with ID 0
        // and never adds it, so replaying the tutorial grants no second copy.
        if (GameUtility.GetGamePlayer().tutorialGachaUnitID == 0)
        {
            // Random.Range over floats, rounded, gives an integer from 0 to 100.
            int roll = (int) Mathf.Round(UnityEngine.Random.Range(0f, 100f));
            GameUtility.GetGamePlayer().tutorialGachaUnitID = id = startingUnits[roll % startingUnits.Count];
            GameUtility.GetGamePlayer().IsDirty = true;
            unit = GameUtility.GetGamePlayer().AddUnit(id);
        }
        else
        {
            id = GameUtility.GetGamePlayer().tutorialGachaUnitID;
            unit = new Unit();
            unit.ID = 0;
            unit.unit_id = id;
            unit.is_locked = true;
        }

        m_obtainedUnitList.Add(unit);
        GameUtility.GetGamePlayer().SetPlayerUnitKnowledge(id, UnitKnowledgeType.Possess);
        Service.Get<HUDService>().RefreshHUD();  // save data

        // The tutorial draw always plays the premium reveal.
        StartCoroutine("LoadNewUnits", GachaType.GachaTypePremium);
    }

    /// <summary>
    /// Splits each currency's offers into single draws (CardAmount 1) and multi draws. Each premium
    /// group and the social single group take the promo nearest the end of the list, or the last
    /// entry when there is no promo. For example, singles [A, P, B] with P a promo give P, while
    /// [A, B] gives B. Slots are only filled here and the fallback applies only while a slot is
    /// null.
    /// </summary>
    private void AssignGachaObjects()
    {
		List<Gacha> premiumSingleGachaList = new List<Gacha>();
		List<Gacha> premiumMultiGachaList = new List<Gacha>();

		foreach (Gacha gacha in m_premiumGachaList)
		{
			if(gacha.CardAmount == 1)
			{
				premiumSingleGachaList.Add(gacha);
			}
			else
			{
				premiumMultiGachaList.Add(gacha);
			}
		}

		if(premiumSingleGachaList.Count > 0)
		{
			for (int i = premiumSingleGachaList.Count - 1; i >= 0; i--) 
			{
				if(premiumSingleGachaList[i].IsPromo())
				{
					// Get the first promo found
	                m_premiumSingleGacha = premiumSingleGachaList[i];
					break;
				}
			}

            if(m_premiumSingleGacha == null)
            {
                m_premiumSingleGacha = premiumSingleGachaList[premiumSingleGachaList.Count - 1];
            }
		}

		if(premiumMultiGachaList.Count > 0)
		{
			for (int i = premiumMultiGachaList.Count - 1; i >= 0; i--) 
			{
				if(premiumMultiGachaList[i].IsPromo())
				{
					// Get the first promo found
	                m_premiumMultiGacha = premiumMultiGachaList[i];
					break;
				}
			}

            if(m_premiumMultiGacha == null)
            {
                m_premiumMultiGacha = premiumMultiGachaList[premiumMultiGachaList.Count - 1];
            }
		}

        // The premium banner uses the single offer's bin name and is skipped when that name is
        // null or empty.
        if (m_premiumSingleGacha != null && m_premiumSingleGacha.bin != null && m_premiumSingleGacha.bin != string.Empty)
        {
            Service.Get<BannerAssetService>().SetBannerTexture(m_premiumGachaBannertexture, m_premiumSingleGacha.bin, "gacha", m_premiumSingleGacha.bin, false, string.Empty, null);
        }

		if (m_socialGachaList.Count > 0)
        {
            List<Gacha> socialSingleGachaList = new List<Gacha>();
            List<Gacha> socialMultiGachaList = new List<Gacha>();

            foreach (Gacha gacha in m_socialGachaList)
            {
                if(gacha.CardAmount == 1)
                {
                    socialSingleGachaList.Add(gacha);
                }
                else
                {
                    socialMultiGachaList.Add(gacha);
                }
            }

			if(socialSingleGachaList.Count > 1)
			{
				socialSingleGachaList.Sort(new SortGachaByID());
			}

			if(socialMultiGachaList.Count > 1)
			{
				socialMultiGachaList.Sort(new SortGachaByID());
			}
			
			for (int i = socialSingleGachaList.Count - 1; i >= 0; i--) 
			{
				if(socialSingleGachaList[i].IsPromo())
				{
					// Get the first promo found
	                m_socialSingleGacha = socialSingleGachaList[i];
					break;
				}
			}

            if(m_socialSingleGacha == null && socialSingleGachaList.Count > 0)
            {
                m_socialSingleGacha = socialSingleGachaList[socialSingleGachaList.Count - 1];
            }
			
			// Social multi draws are picked by affordability instead: the scan runs from the end
			// down to index 0 and takes the first offer whose cost is within the current balance.
			// If none is affordable the slot stays null. For example,
			// costs [100, 500, 1000] with a balance of 600 give the 500 offer.
			for (int i = socialMultiGachaList.Count - 1; i >= 0; i--) 
			{
                if(socialMultiGachaList[i].SocialCurrencyCost <= GameUtility.GetGamePlayer().social_currency)
				{
					// Get the highest cost you can have
	                m_socialMultiGacha = socialMultiGachaList[i];
					break;
				}
			}
        }

        // The social banner follows the same rule as the premium one, using the social single
        // offer's bin.
        if (m_socialSingleGacha != null && m_socialSingleGacha.bin != null && m_socialSingleGacha.bin != string.Empty)
        {
            Service.Get<BannerAssetService>().SetBannerTexture(m_socialGachaBannerTexture, m_socialSingleGacha.bin, "gacha", m_socialSingleGacha.bin, false, string.Empty, null);
        }
    }

    private void OnInformationButtonClicked()
    {
        // Opens the draw information popup.
        Service.Get<PopupService>().ShowInformationPopup(InformationPopupCategory.GACHA, null);
    }
    
    /// <summary>
    /// For each obtained unit whose thumbnail is not loaded yet, loads it through UnitAssetService
    /// and waits for it. Only then does the reveal start, so it always has icons for every unit.
    /// </summary>
    IEnumerator LoadNewUnits(GachaType type)
    {
        UnitAssetService uas = Service.Get<UnitAssetService>();
        
        // disable notification dot in hudservice
        Service.Get<HUDService>().EnableGachaTutorialNotification(false);
        
        foreach (Unit u in m_obtainedUnitList)
        {
            if (!uas.isUnitLoaded(u.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
            {
                yield return this.StartTask(uas.loadSingleUnitFlow(u.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)).UntilDone;
            }
        }

        PlayGachaAnimation(type);
    }
}
