/*
 * Runs the gacha screen. On start it either asks the server for gacha data or, while the gacha
 * tutorial is unfinished, loads a fixed local reply. Both paths go through
 * LoadGachaDataStringIntoObject, which sorts offers into premium and social lists and lets
 * AssignGachaObjects pick the single and multi offer shown for each type. The buttons hand those
 * picks to a shared confirmation panel, whose buy event comes back here to check currency,
 * optionally confirm a promo against server time, and request the draw. A successful reply fills
 * m_obtainedUnitList, LoadNewUnits preloads those units' assets, and the reveal animation hands
 * off to a chain of unit detail displays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using EvbeDor.Analytics;
using JsonFx.Json;
using UnityEngine;

public class GachaScene : MonoBehaviour {
	[SerializeField] private GameObject 						m_backButton;
	[SerializeField] private GameObject 						m_premiumButton;
	[SerializeField] private GameObject 						m_socialButton;
	[SerializeField] private GameObject 						m_confirmationPanel;
	[SerializeField] private GameObject 						m_gachaPanel;
	[SerializeField] private GameObject 						m_tutorialPanel;
	[SerializeField] private UITexture							m_socialGachaBannerTexture;
	[SerializeField] private UITexture 							m_premiumGachaBannertexture;
	[SerializeField] private UILabel							m_premiumLabel;
	[SerializeField] private UILabel							m_socialLabel;

	/// <summary>
	/// Offers chosen for display, set only in AssignGachaObjects. A null single offer makes the
	/// matching button show a server error popup instead of opening the confirmation panel.
	/// </summary>
	private Gacha 												m_premiumSingleGacha = null;
	private Gacha 												m_premiumMultiGacha = null;
	private Gacha 												m_socialSingleGacha = null;
	private Gacha 												m_socialMultiGacha = null;

	/// <summary>
	/// Offers that are enabled and are not expired promos, each sorted by SortGachaByID. FindGacha
	/// and checkCanBuyGacha look up IDs here. Entries are only appended; nothing in this class
	/// clears these lists.
	/// </summary>
	private List<Gacha>											m_premiumGachaList = new List<Gacha>();
	private List<Gacha>											m_socialGachaList = new List<Gacha>();

	/// <summary>
	/// Units granted by the latest draw or tutorial draw. LoadNewUnits preloads their assets, the
	/// animation popup receives this list, and EndGachaAnimation clears it.
	/// </summary>
	private List<Unit> 											m_obtainedUnitList;
	/// <summary>
	/// Queue for the unit detail display, taken from the animation popup's callback. ShowUnitDetail
	/// removes the head each time it shows a unit.
	/// </summary>
	private List<Unit>											m_displayUnitList;

	public static GalnovoAction 									OnUnitDetailButtonClicked;

	/// <summary>
	/// Static events are subscribed while enabled, and OnDisable removes the same handlers. This
	/// keeps a disabled scene from reacting to buy or Android back events.
	/// </summary>
	void OnEnable() {
		GachaConfirmationPanel.OnBuyGachaButtonClicked += OnBuyGachaButtonClicked;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	void OnDisable() {
		GachaConfirmationPanel.OnBuyGachaButtonClicked -= OnBuyGachaButtonClicked;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	void Start () {
		AnalyticsManager.trackViewCount("GACHA_PAGE");

		UIEventListener.Get(m_backButton).onClick += OnGachaBackButtonClicked;
		UIEventListener.Get(m_premiumButton).onClick += OnPremiumGachaButtonClicked;
		UIEventListener.Get(m_socialButton).onClick += OnSocialGachaButtonClicked;
		// Must exist before ActivateTutorialGachaAnimation or DoGachaResponse add units to it,
		// since both paths can start from here.
		m_obtainedUnitList = new List<Unit>();

		// Both panels start hidden. The gacha panel slides in once the server data arrives or, on
		// the tutorial path, right away.
		m_confirmationPanel.SetActive(false);
		m_gachaPanel.SetActive(false);

		Service.Get<HUDService>().SetHUDTitle(Text.Get("BUTTON_GACHA", TextSubjectVerbAgreement.SINGULAR));
		m_premiumLabel.text = Text.Get("GACHA_MAIN_TITLE_PREMIUM", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_socialLabel.text = Text.Get("GACHA_MAIN_TITLE_SOCIAL", TextSubjectVerbAgreement.SINGULAR).ToUpper(); 		
		UnityExtensions.GeneralExtensions.ConstraintSize(m_premiumLabel, 0, 0);
		UnityExtensions.GeneralExtensions.ConstraintSize(m_socialLabel, 0, 0);

		// After the tutorial, offers come from the server. With no network the method returns
		// early, so no offers are loaded and both buttons later show the server error popup.
		if(Service.Get<TutorialService>().HasCompleteGachaTutorial())
		{
			if(EvbeDorUtilities.IsNetworkNotAvailable())
			{
				Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				return;
			}

			// The GACHA HUD lock and the polling overlay are both released in
			// GetGachaDataResponse, the callback of this request.
			Service.Get<HUDService>().Lock("GACHA");
			Service.Get<PopupService>().ShowPolling(string.Empty);
			Service.Get<ServerService>().GetGachaData(0,new GalnovoAction(GetGachaDataResponse));
		}
		else
		{
			// Tutorial path: the panel slides in at once, and offers come from a fixed local reply
			// with no server request.
			m_gachaPanel.DoSlideIn(0.0f);
			m_tutorialPanel.SetActive(true);
			LoadTutorialGachaData();
		}
		
	}

	/// <summary>
	/// Searches the list for the given type in order and returns the first offer with a matching
	/// ID. Returns null when the ID is absent or the type is neither premium nor social.
	/// </summary>
	private Gacha FindGacha(GachaType type, int id)
	{
		if(type == GachaType.GachaTypePremium)
		{
			foreach(Gacha gacha in this.m_premiumGachaList)
			{
				if(gacha.ID == id)
				{
					return gacha;
				}
			}
		}
		else if(type == GachaType.GachaTypeSocial)
		{
			foreach(Gacha gacha in this.m_socialGachaList)
			{
				if(gacha.ID == id)
				{
					return gacha;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the offer by ID in the list for its type, then compares that offer's cost in the
	/// matching currency with the player's balance. An unknown type or an ID not in the list yields
	/// false, and the caller then shows the not-enough-currency popup for that type.
	/// </summary>
	private bool checkCanBuyGacha(GachaType gachaType, int id) {
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		bool result = false;
		Gacha gacha = null;
		List<Gacha> gachaList = null;
		if (gachaType == GachaType.GachaTypePremium) {
			gachaList = m_premiumGachaList;
		} else if (gachaType == GachaType.GachaTypeSocial) {
			gachaList = m_socialGachaList;
		}

		if (gachaList == null) {
			return false;
		}

		for (int count = 0; count < gachaList.Count; count++) {
			if (gachaList[count].ID == id) {
				gacha = gachaList[count];
				break;
			}
		}

		if (gacha == null) {
			return false;
		}

		if (gachaType == GachaType.GachaTypePremium) {
			result = gamePlayer.isEnoughPremiumCurrency(gacha.PremiumCurrencyCost);
		}
		else if (gachaType == GachaType.GachaTypeSocial) {
			result = gamePlayer.isEnoughSocialCurrency(gacha.SocialCurrencyCost);
		}

		return result;	
	}

	private void GoToShopScene() {
		D.Log("Going to IAP shop", false);
		Service.Get<IAPService>().launchLocation = "gacha";
		Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
	}

	/// <summary>
	/// Hides the whole HUD for the reveal and passes m_obtainedUnitList to the popup. The popup
	/// later calls EndGachaAnimation with the units to show in detail.
	/// </summary>
	private void PlayGachaAnimation(GachaType type)
	{

		Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Both);
		Service.Get<PopupService>().ShowGachaAnimationPopup(type, m_obtainedUnitList, new GalnovoAction(EndGachaAnimation));
	}

	/// <summary>
	/// param[0] is the list of units to display. m_obtainedUnitList is emptied here so the next
	/// draw starts fresh.
	/// </summary>
	private void EndGachaAnimation(object[] param)
	{
		AnalyticsManager.trackFirstTimeUserGachaExperience(5, "bot_reveal_dismissed");
		m_displayUnitList = (List<Unit>)param[0];
		m_obtainedUnitList.Clear();

		// With nothing to show, the full HUD is restored straight away. Otherwise ShowUnitDetail
		// takes over and restores it when its queue runs out.
		if(m_displayUnitList.Count > 0)
		{
			ShowUnitDetail();
		}
		else
		{
			Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Both);
		}

	}

	/// <summary>
	/// Shows the head of m_displayUnitList, then removes it. With more than one unit queued, the
	/// display's callback calls this method again, so the units appear one by one. Example with [A,
	/// B, C]: A gets a callback and the list becomes [B, C]; B gets a callback and the list becomes
	/// [C]; C has count 1, so it launches with no callback.
	/// </summary>
	private void ShowUnitDetail()
	{
		if(m_displayUnitList.Count == 0)
		{
			Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Both);
			return;
		}

		// The top HUD stays visible while the bottom HUD is hidden during the detail display.
		Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Top);
		Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);

		Unit unit = m_displayUnitList[0];

		// During the tutorial, closing the first unit's display completes the tutorial instead of
		// moving through the queue.
		if(!Service.Get<TutorialService>().HasCompleteGachaTutorial())
		{
			GameUtility.LaunchUnitDetailDisplay(unit, new GalnovoAction((object[] action) =>
			{
				CompleteGachaTutorial();
			}), true, false);
		}
		else
		{
			if(m_displayUnitList.Count == 1)
			{
				GameUtility.LaunchUnitDetailDisplay(unit, null, true, false);
			}
			else
			{
				GameUtility.LaunchUnitDetailDisplay(unit, new GalnovoAction((object[] action) =>
				{
					ShowUnitDetail();
				}), false, true);
			}
		}

		// Dequeues the unit just launched. The count checks above used the length before this
		// removal.
		m_displayUnitList.RemoveAt(0);
	}

	/// <summary>
	/// The guard makes the tutorial completion steps run once. It restores the HUD, sets the fight
	/// title, unlocks the Tutorial lock, triggers the quest flow and closes all popups.
	/// </summary>
	private void CompleteGachaTutorial()
	{
		if(!Service.Get<TutorialService>().HasCompleteGachaTutorial())
		{
			Service.Get<TutorialService>().CompleteGachaTutorial() ;
			Service.Get<HUDService>().EnableGachaTutorialNotification(false); 
			Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Both);
			Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_FIGHT", TextSubjectVerbAgreement.SINGULAR));
			Service.Get<HUDService>().Unlock("Tutorial");
			Service.Get<HUDService>().TriggerQuest();
			Service.Get<PopupService>().CloseAllPopups();
		}
	}

	/// <summary>
	/// The Android back key is ignored until the gacha tutorial is complete.
	/// </summary>
	private void OnAndroidBackButton()
	{
		if(Service.Get<TutorialService>().HasCompleteGachaTutorial())
		{
			OnGachaBackButtonClicked(null);
		}
	}

	/// <summary>
	/// Back closes the confirmation panel first. It leaves for the quest screen only when that
	/// panel is hidden and the gacha panel is active and slid in.
	/// </summary>
	private void OnGachaBackButtonClicked(GameObject param)
	{
		if (m_confirmationPanel.activeSelf){
			m_confirmationPanel.SetActive(false);
		}
		else if(m_gachaPanel.activeSelf && m_gachaPanel.IsSlideIn())
		{
			Service.Get<HUDService>().BackToQuest();
			Service.Get<PopupService>().CloseAllPopups();
		}
	}

	/// <summary>
	/// A null single social offer means no data was loaded or no social offer had a CardAmount of
	/// 1. In that case a server error popup replaces the confirmation panel.
	/// </summary>
	private void OnSocialGachaButtonClicked(GameObject param)
	{
		if(m_socialSingleGacha == null)
		{
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("SERVER_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), 
			                                             Text.Get("SERVER_ERROR_MSG", TextSubjectVerbAgreement.SINGULAR), 
			                                             ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction((object[] action) => 
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			}));

			return;
		}
		
		// The shared confirmation panel is given the type and both offers before it is activated
		// and refreshed, so RefreshPanel sees the social values. The multi offer may be null here.
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_gachaType = GachaType.GachaTypeSocial;
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_singleGacha = m_socialSingleGacha;
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_multiGacha = m_socialMultiGacha;
		
		m_confirmationPanel.SetActive(true);
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().RefreshPanel();
	}

	/// <summary>
	/// Same flow as the social button, using the premium offers.
	/// </summary>
	private void OnPremiumGachaButtonClicked(GameObject param)
	{
		if(m_premiumSingleGacha == null)
		{
			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("SERVER_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR), 
			                                             Text.Get("SERVER_ERROR_MSG", TextSubjectVerbAgreement.SINGULAR), 
			                                             ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction((object[] action) => 
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			}));

			return;
		}

		// Premium type and offers are written to the shared panel before activation, then
		// RefreshPanel redraws it.
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_gachaType = GachaType.GachaTypePremium;
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_singleGacha = m_premiumSingleGacha;
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().m_multiGacha = m_premiumMultiGacha;

		m_confirmationPanel.SetActive(true);
		m_confirmationPanel.GetComponent<GachaConfirmationPanel>().RefreshPanel();

	}

	/// <summary>
	/// Raised by the confirmation panel, with param[0] as the GachaType and param[1] as the offer
	/// ID. Before the tutorial is done, no server call or currency check happens and the tutorial
	/// unit is granted locally.
	/// </summary>
	private void OnBuyGachaButtonClicked(object[] param) {


		if (!Service.Get<TutorialService>().HasCompleteGachaTutorial())
		{
			AnalyticsManager.trackFirstTimeUserGachaExperience(3, "play_selected");
			ActivateTutorialGachaAnimation();
		}
		else
		{
			// The params are read only on this path, after the network check has passed.
			if(EvbeDorUtilities.IsNetworkNotAvailable())
			{
				Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				return;
			}
			GamePlayer gamePlayer = GameUtility.GetGamePlayer();

			GachaType type = (GachaType)param[0];
			int id = Convert.ToInt32(param[1]);

			D.Log(String.Format("BUY GACHA: {0} ID: {1}", type, id), false);

			if (checkCanBuyGacha(type, id)) {
				Service.Get<PopupService>().ShowPolling(string.Empty);

				// A premium promo offer is first checked against server time: GetTime passes the
				// ID back to GetTimeResponse. Other offers go straight to DoGacha with the
				// player's has_dlc flag and current gacha_seq.
				if(type == GachaType.GachaTypePremium && FindGacha(GachaType.GachaTypePremium, id).IsPromo())
				{
					Service.Get<ServerService>().GetTime(id, new GalnovoAction(GetTimeResponse));
				}
				else
				{
					//Do normal Gacha
					Service.Get<ServerService>().DoGacha(id, gamePlayer.has_dlc, gamePlayer.gacha_seq, 0, new GalnovoAction(DoGachaResponse));
				}
			}
			else
			{
				// The currency check failed. For premium, OK opens the IAP-only shop when
				// purchases are possible, or the IAP-unavailable popup otherwise, and Cancel just
				// closes. For social there is only OK.
				D.Log(String.Format("Unable to buy gacha"), false);

				if (type == GachaType.GachaTypePremium)
				{
					string ok = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
					Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),                                                       
					                                             Text.Get("POPUP_GACHA_PURCHASE_FAILURE_NOT_ENOUGH_PREMIUM_CURRENCY", TextSubjectVerbAgreement.SINGULAR),
					                                             ErrorType.OtherErrors,
					                                             ok,
					                                             new GalnovoAction((object[] action) => {
						Service.Get<PopupService>().CloseTopestPopup(false);
						if(AppstoreManager.CanMakePurchase())
						{
							Service.Get<IAPService>().launchLocation = "gacha";
							Service.Get<HUDService>().TriggerShop();
							Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.BuildTab);
						}
						else
						{
							Service.Get<PopupService>().ShowIAPUnavailable(null);
						}
					}), 
					                                             Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
					                                             new GalnovoAction((action) => {
						Service.Get<PopupService>().CloseTopestPopup(false);
					}));
				}
				else if (type == GachaType.GachaTypeSocial)
				{
					Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR),
					                                             Text.Get("POPUP_GACHA_PURCHASE_FAILURE_NOT_ENOUGH_SOCIAL_CURRENCY", TextSubjectVerbAgreement.SINGULAR),
					                                             ErrorType.OtherErrors,
					                                             Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					                                             new GalnovoAction((action) => {
						Service.Get<PopupService>().CloseTopestPopup(false);
					}));
				}
			}
		}
	}

	#region ServerGachaProcess

	/// <summary>
	/// Reads "time" from the JSON body. If the body or the key is missing, only the polling overlay
	/// is hidden. param[1] is the gacha ID given to GetTime: an unexpired promo goes on to DoGacha,
	/// and an expired one shows the expiry popup.
	/// </summary>
	public void GetTimeResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;
		object time = null;

		if(response.ResponseData != null)
		{
			Dictionary<string,object> responseKeyValue = JsonReader.Deserialize<Dictionary<string,object>>(response.ResponseData);
			responseKeyValue.TryGetValue("time", out time);
		}

		if(time != null)
		{
			double serverTime = Convert.ToDouble(time);
			int gachaID = (int)param[1];

			if(!FindGacha(GachaType.GachaTypePremium, gachaID).IsExpired(serverTime))
			{
				Service.Get<ServerService>().DoGacha(gachaID, GameUtility.GetGamePlayer().has_dlc, GameUtility.GetGamePlayer().gacha_seq, 0, new GalnovoAction(DoGachaResponse));
			}
			else
			{
				Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GACHA_ERROR_EXPIRE_TITLE", TextSubjectVerbAgreement.SINGULAR), 
				                                             Text.Get("POPUP_GACHA_ERROR_EXPIRE_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), 
				                                             ErrorType.OtherErrors,		                 
				                                             Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				                                             new GalnovoAction((object[] action) => {
					Service.Get<PopupService>().CloseTopestPopup(false);
				}));
			}
		}
	}

	/// <summary>
	/// Releases the GACHA lock and the polling overlay, then slides the panel in whether or not the
	/// request succeeded. On failure the lists stay empty and no offers are picked.
	/// </summary>
	public void GetGachaDataResponse(object[] param)
	{
		Service.Get<HUDService>().Unlock("GACHA");
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;

		if(response.IsSuccess())
		{
			D.Log("GetGachaDataResponse success", false);
			D.Log(response.GetDecodedResponse(), false);
			// response.Time() supplies the server time that is used to drop expired promo offers.
			LoadGachaDataStringIntoObject(response.GetDecodedResponse(),response.Time());
		}
		else
		{
			D.Log("GetGachaDataResponse failed", false);
			GameUtility.HandleErrorMessage(response.Status);
		}

		m_gachaPanel.DoSlideIn(0.0f);
	}

	/// <summary>
	/// Keeps offers that are enabled and not expired promos. GachaDataID 1 goes to the social list,
	/// 2 to the premium list, and any other value is dropped. Both lists are sorted before
	/// AssignGachaObjects picks the displayed offers.
	/// </summary>
	private void LoadGachaDataStringIntoObject(string data, long time=0)
	{
		GetGachaDataResponse gachaDataResponse = JsonReader.Deserialize<GetGachaDataResponse>(data);

		if(gachaDataResponse.gacha_list != null)
		{
			foreach(KeyValuePair<string, Gacha> pair in gachaDataResponse.gacha_list)
			{
				Gacha gacha = pair.Value;
				
				if(!gacha.IsEnabled)
				{
					continue;
				}

				// Expiry is judged against the given time, which is 0 for the tutorial data and
				// for callers that omit the argument.
				if(gacha.IsPromo() && gacha.IsExpired(time))
				{
					continue;
				}

				if(gacha.GachaDataID == 1)
				{
					m_socialGachaList.Add(gacha);
				}
				else if(gacha.GachaDataID == 2)
				{
					m_premiumGachaList.Add(gacha);
				}
			}
		}

		if(m_premiumGachaList.Count > 0)
		{
			m_premiumGachaList.Sort(new SortGachaByID());
		}

		if(m_socialGachaList.Count > 0)
		{
			m_socialGachaList.Sort(new SortGachaByID());
		}

		AssignGachaObjects();
	}

	public void DoGachaResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();

		HttpResponse response = param[0] as HttpResponse;

		if (response.IsSuccess()) 
		{
			D.Log("DoGachaResponse success", false);

			string dataString = response.GetDecodedResponse();
			D.Log(dataString, false);

			// The same body is deserialized twice, once for the unit IDs and once for the gacha
			// record that was drawn.
			DoGachaGetUnitResponse doGacharesponse = JsonReader.Deserialize<DoGachaGetUnitResponse>(dataString);
			DoGachaGetGachaDataResponse gachaData = JsonReader.Deserialize<DoGachaGetGachaDataResponse>(dataString);

			Gacha gacha = null;
			List<uint> unitList = null;
			GamePlayer gamePlayer = GameUtility.GetGamePlayer();
			bool successDeductCurrency = false;
			// Currency is deducted locally using the cost in the gacha record from the reply. If
			// either field is missing, or the balance no longer covers the cost,
			// successDeductCurrency stays false and the failure popup appears with no units
			// granted. Example: a premium balance of 30 and a cost of 25 leaves 5.
			if (doGacharesponse.units != null && gachaData.gacha_type != null) 
			{
				gacha = gachaData.gacha_type;
				unitList = doGacharesponse.units;

				if(gacha.GachaDataID == 2)
				{
					if (gamePlayer.isEnoughPremiumCurrency(gacha.PremiumCurrencyCost)) {
						gamePlayer.premium_currency -= gacha.PremiumCurrencyCost;
						successDeductCurrency = true;
						AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.PREMIUM_GACHA, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, gacha.PremiumCurrencyCost, "prism_gacha", unitList.Count);
					}
				}
				else if(gacha.GachaDataID == 1)
				{
					if (gamePlayer.isEnoughSocialCurrency(gacha.SocialCurrencyCost)){
						gamePlayer.social_currency -= gacha.SocialCurrencyCost;
						successDeductCurrency = true;
						AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.SOCIAL_GACHA, TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS,gacha.SocialCurrencyCost, "ally_gacha", unitList.Count);
					}
				}
			}

			// This runs before the deduction check and is skipped when units or gacha_type is
			// missing from the reply.
			if(gacha != null && unitList != null)
				AnalyticsManager.trackGachaActivate(gacha.GachaDataID == 2, gacha.BannerName, unitList.Count);

			if(!successDeductCurrency)
			{
				string ok = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

				Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), 
				                                             Text.Get("POPUP_GACHA_PURCHASE_FAILURE_DEDUCT_CURRENCY", TextSubjectVerbAgreement.SINGULAR), 
				                                             ErrorType.OtherErrors,
				                                             ok,
				                                             new GalnovoAction((object[] action) => {
																Service.Get<PopupService>().CloseTopestPopup(false);
															}),
				                                             string.Empty, null,
				                                             false,false);

				return;
			}

			// Any GachaDataID other than 2 counts as a normal gacha for these totals.
			if(gacha.GachaDataID == 2)
			{
				GameUtility.GetGamePlayer().totalGachaPremium++;
			}
			else
			{
				GameUtility.GetGamePlayer().totalGachaNormal++;
			}
			AchievementManager.UpdateGacha();

			// gacha_seq is sent with each DoGacha request, so it advances once per draw that
			// reaches this point.
			gamePlayer.gacha_seq += 1;
			uint tempID = 7;

			// Each returned ID is converted through its string form. If parsing fails, tempID
			// falls back to the same fixed value it started with, so a unit is still added for
			// that entry. Every added unit is tracked and marked as possessed.
			for(int count = 0;count < unitList.Count; count++)
			{
				Unit obtainedUnit;
				if(UInt32.TryParse(unitList[count].ToString(), out tempID))
				{
					obtainedUnit = gamePlayer.AddUnit(tempID,true);
					m_obtainedUnitList.Add(obtainedUnit);
				}
				else
				{
					tempID = 7;
					obtainedUnit = gamePlayer.AddUnit(tempID, true);
					m_obtainedUnitList.Add(obtainedUnit);
				}	

				AnalyticsManager.trackUnit(obtainedUnit.unit_id, obtainedUnit.ID, TrackingConstants.AREA.GACHA, 1);
				AnalyticsManager.trackGachaReward(gacha.GachaDataID == 2, obtainedUnit);
				gamePlayer.SetPlayerUnitKnowledge(tempID, UnitKnowledgeType.Possess, true);
			}

			if(gacha.CoinsReward > 0)
			{
				gamePlayer.AddCoins(Convert.ToUInt32(gacha.CoinsReward), true);
			}
			if(gacha.SocialCurrencyReward > 0)
			{
				gamePlayer.social_currency += gacha.SocialCurrencyReward;
			}

			// Invoke Gacha Extra
			if(gacha.GachaExtraUnitsDictionary != null)
			{
				foreach(KeyValuePair<string,GachaExtraUnits> pair in gacha.GachaExtraUnitsDictionary)
				{
					GachaExtraUnits extra = pair.Value;
					uint unit_id = extra.i;
					int unit_count = extra.q;

					for(int count = 0; count< unit_count; count++)
					{
						gamePlayer.AddUnit(unit_id,true);
					}
				}
			}
			// Player state is marked dirty, the HUD and the panel are refreshed, and the game
			// state is posted before the coroutine starts the reveal.
			gamePlayer.IsDirty = true;
			Service.Get<HUDService>().RefreshHUD();
			m_confirmationPanel.GetComponent<GachaConfirmationPanel>().RefreshPanel();
			GameUtility.GetGameStateManager().PostGameStateOnS3();
			// Starting by name passes GachaDataID cast to GachaType. LoadNewUnits plays the
			// animation for that type once the assets are loaded.
			StartCoroutine("LoadNewUnits", (GachaType)gacha.GachaDataID);
		}
		else 
		{
			D.Log("DoGachaResponse failed", false);
			// When HandleErrorMessage returns true, no further popup is shown. Otherwise the
			// generic purchase failure popup appears.
			if(GameUtility.HandleErrorMessage(response.Status))
				return;

			string ok = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

			Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_GACHA_PURCHASE_FAILURE_TITLE", TextSubjectVerbAgreement.SINGULAR), 
			                                             Text.Get("POPUP_GACHA_PURCHASE_FAILURE_MESSAGE", TextSubjectVerbAgreement.SINGULAR), 
			                                             ErrorType.OtherErrors,
			                                             ok,
			                                             new GalnovoAction((object[] action) => {
																Service.Get<PopupService>().CloseTopestPopup(false);
															}),
			                                             string.Empty, null,
			                                             false,false);
		}
	}

	#endregion

	#region Tutorial

	/// <summary>
	/// A fixed reply with two entries, run through the same loading path as server data with time
	/// 0. This lets the tutorial show offers without any server request.
	/// </summary>
	private void LoadTutorialGachaData()
	{
		string tutorialResponse = "{\"gacha_configs\":{\"elemental_rates\":" + 
				"{\"name\":\"Dark\",\"premium_unit_ids\":\"25;26;27\",\"social_unit_ids\":\"28;29;30\",\"element_id\":7,\"id\":5,\"rate_up_amount\":5}}," + 
				"\"gacha_list\":{\"11\":" + 
				"{\"bin\":\"\",\"e\":true,\"sr\":0,\"ca\":1,\"sp\":0,\"dc\":5,\"_nm\":\"Premium Gacha\",\"cr\":0,\"_id\":11,\"gi\":2},\"13\":" + 
				"{\"bin\":null,\"e\":true,\"sr\":0,\"ca\":5,\"sp\":0,\"dc\":25,\"_nm\":\"Multi Premium Gacha\",\"cr\":0,\"_id\":13,\"gi\":2}}}";

		this.LoadGachaDataStringIntoObject(tutorialResponse, 0);
	}

	/// <summary>
	/// Grants the tutorial unit only once. The pool has one entry, so randNum % 1 is 0 for any
	/// randNum from 0 to 100, and the pick is always 33. The ID is stored in tutorialGachaUnitID.
	/// If an ID is already stored, a locked Unit with ID 0 is built from it instead of adding
	/// another unit.
	/// </summary>
	private void ActivateTutorialGachaAnimation()
	{
		List<uint> TutorialStaticUnitPool = new List<uint>();

		TutorialStaticUnitPool.Add(33);
		uint tutorialUnitID = 0;
		Unit obtainedUnit = null;

		if(GameUtility.GetGamePlayer().tutorialGachaUnitID == 0)
		{
			int randNum = (int)Mathf.Round(UnityEngine.Random.Range(0f, 100f));

			GameUtility.GetGamePlayer().tutorialGachaUnitID = tutorialUnitID = TutorialStaticUnitPool[randNum%TutorialStaticUnitPool.Count];		
			GameUtility.GetGamePlayer().IsDirty = true;
			obtainedUnit = GameUtility.GetGamePlayer().AddUnit(tutorialUnitID, true);
		}
		else
		{
			tutorialUnitID = GameUtility.GetGamePlayer().tutorialGachaUnitID;
			obtainedUnit = new Unit();
			obtainedUnit.ID = 0;
			obtainedUnit.unit_id = tutorialUnitID;
			obtainedUnit.is_locked = true;
		}

		m_obtainedUnitList.Add(obtainedUnit);

		// The unit is marked as possessed and the HUD refreshed before the reveal.
		GameUtility.GetGamePlayer().SetPlayerUnitKnowledge(tutorialUnitID, UnitKnowledgeType.Possess, true);
		Service.Get<HUDService>().RefreshHUD();

		// The tutorial reveal always uses the premium animation type.
		StartCoroutine("LoadNewUnits", GachaType.GachaTypePremium);
	}
	#endregion
	/// <summary>
	/// Assign gacha objects by GachaType.
	/// </summary>
	private void AssignGachaObjects()
	{
		//Assigne Premium gacha to single and multi gacha.
		List<Gacha> premiumSingleGacha = new List<Gacha>();
		List<Gacha> premiumMultiGacha = new List<Gacha>();
		
		// Offers with CardAmount 1 are singles; every other amount counts as a multi.
		foreach(Gacha gacha in m_premiumGachaList)
		{
			if(gacha.CardAmount == 1)
			{
				premiumSingleGacha.Add(gacha);
			}
			else
			{
				premiumMultiGacha.Add(gacha);
			}
		}
		
		// Within the sorted list, the last promo in sort order wins; failing that, the last offer.
		// Example: [A, B (promo), C] gives B, and with no promo it gives C.
		if(premiumSingleGacha.Count > 0)
		{
			for(int count = premiumSingleGacha.Count-1; count >= 0 ; count--)
			{
				if(premiumSingleGacha[count].IsPromo())
				{
					m_premiumSingleGacha = premiumSingleGacha[count];
					break;
				}
			}
			if(m_premiumSingleGacha == null)
			{
				m_premiumSingleGacha = premiumSingleGacha[premiumSingleGacha.Count-1];
			}
		}
		
		if(premiumMultiGacha.Count > 0)
		{
			for(int count = premiumMultiGacha.Count-1; count >= 0 ; count--)
			{
				if(premiumMultiGacha[count].IsPromo())
				{
					m_premiumMultiGacha = premiumMultiGacha[count];
					break;
				}
			}
			
			if(m_premiumMultiGacha == null)
			{
				m_premiumMultiGacha = premiumMultiGacha[premiumMultiGacha.Count-1];
			}
		}

		// The premium banner is only set when the chosen single offer has a non-empty bin, which
		// serves as both asset name and key.
		if(m_premiumSingleGacha != null && m_premiumSingleGacha.bin != null && m_premiumSingleGacha.bin != string.Empty)
		{
			Service.Get<BannerAssetService>().SetBannerTexture(m_premiumGachaBannertexture, m_premiumSingleGacha.bin, "gacha", m_premiumSingleGacha.bin);
		}
		
		//Assign Social gacha to single and multi gacha.
		if(m_socialGachaList.Count > 0)
		{
			List<Gacha> socialSingleGacha = new List<Gacha>();
			List<Gacha> socialMultiGacha = new List<Gacha>();
			
			foreach(Gacha gacha in m_socialGachaList)
			{
				if(gacha.CardAmount == 1)
				{
					socialSingleGacha.Add(gacha);
				}
				else
				{
					socialMultiGacha.Add(gacha);
				}
			}

			// The social subsets are sorted again before the backward scans pick the last matching
			// entry.
			if(socialSingleGacha.Count > 1)
			{
				socialSingleGacha.Sort(new SortGachaByID());
			}

			if(socialMultiGacha.Count > 1)
			{
				socialMultiGacha.Sort(new SortGachaByID());
			}
			
			for(int count = socialSingleGacha.Count-1; count >= 0; count--)
			{
				if(socialSingleGacha[count].IsPromo())
				{
					m_socialSingleGacha = socialSingleGacha[count];
					break;
				}
			}
			// With no single social offer, m_socialSingleGacha stays null.
			if(m_socialSingleGacha == null && socialSingleGacha.Count > 0)
			{
				m_socialSingleGacha = socialSingleGacha[socialSingleGacha.Count-1];
			}
			 

			// The loop walks down to index 0, so every multi offer is considered. It picks
			// the highest-ID multi offer the player can afford. If none qualifies,
			// m_socialMultiGacha stays null.
			for(int count = socialMultiGacha.Count-1; count >= 0 ; count--)
			{
				if(socialMultiGacha[count].SocialCurrencyCost <= GameUtility.GetGamePlayer().social_currency)
				{
					m_socialMultiGacha = socialMultiGacha[count];
					break;
				}
			}

		}

		// The social banner uses the chosen single social offer's bin, under the same non-empty
		// rule as premium.
		if(m_socialSingleGacha != null && m_socialSingleGacha.bin != null && m_socialSingleGacha.bin != string.Empty)
		{
			Service.Get<BannerAssetService>().SetBannerTexture(m_socialGachaBannerTexture, m_socialSingleGacha.bin, "gacha", m_socialSingleGacha.bin);
		}


	}
	
	#region New Unit AssetBundle Loading
	/// <summary>
	/// Loads each obtained unit that is not already cached or loading, one at a time. The coroutine
	/// waits for each load before starting that unit's element assets. Once every unit is handled,
	/// the reveal animation plays.
	/// </summary>
	IEnumerator LoadNewUnits(GachaType type)
	{
		UnitAssetService unitAssetService = Service.Get<UnitAssetService>();

		foreach(Unit unit in m_obtainedUnitList)
		{
			if (!unitAssetService.IsUnitInCacheOrLoading(unit.unit_id)) {
				yield return unitAssetService.StartCoroutine(unitAssetService.LoadUnit(unit.unit_id));
				unitAssetService.LoadConcurrentElementAssets(unit.element.id);
			}
		}

		PlayGachaAnimation(type);
	}
	#endregion

}
