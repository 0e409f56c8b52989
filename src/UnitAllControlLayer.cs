/*
 * Drives the all-units list screen, whose mode is the integer m_screen set through
 * PanelControl.ACTIVATE_SCREEN: 0 is the overview, 1 is evolve and 2 is level-up. Each mode shows
 * or hides the sell and information buttons and sets the title. Taps and holds arrive through
 * DragContent events. They either open the unit detail view, after LaunchDetail loads the unit's
 * assets, or play a transition and hand off to the evolve or level-up layer in m_nextLayer, which
 * is indexed by the same screen number. The m_unitdetail flag is set on enable and by BACK_TO_ALL,
 * and cleared by LaunchDetail, so the overview cannot open a second detail view before the first
 * returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityExtensions;


public class UnitAllControlLayer : MonoBehaviour 
{
	[SerializeField] private GameObject m_unitsololayer;
	[SerializeField] private GameObject m_curLayer;
	[SerializeField] private GameObject m_sellbtn;
	/// <summary>
	/// Indexed by screen number. Entries 1 and 2 are the evolve and level-up layers, and
	/// OverallDisplay calls SetActive on every entry.
	/// </summary>
	[SerializeField] private GameObject[] m_nextLayer;
	[SerializeField] private UnitSoloDisplay m_usd;
	[SerializeField] private UILabel m_inventoryCapacityLabel;
	[SerializeField] UILabel m_title;
	[SerializeField] UnitDynamicListHandler m_unitDynamicList;
	[SerializeField] UnitSellDynamicListHandler m_unitEnhanceList;
	[SerializeField] Animation m_animation;
    [SerializeField] TutorialControl m_controlbuttons;
    [SerializeField] UnitEvolutionMaterialList m_evolveMatList;
	[SerializeField] GameObject m_backButton;
	[SerializeField] GameObject m_sortButton;
	[SerializeField] GameObject m_informationButton;

	private UnitDragContent m_prev;
	private int m_index;
	private int m_screen;
	private HUDService m_service;
	private TutorialService m_tutorial;
	/// <summary>
	/// Backing value of Tutorial; it is only written by that getter.
	/// </summary>
	private bool tutorial;
	/// <summary>
	/// True while an overview tap may open the detail view. LaunchDetail clears it and
	/// EnableUnitDetail sets it back.
	/// </summary>
	private bool m_unitdetail;

	public bool Tutorial 
    {
		get 
        {
			// Recomputed on every read, so it follows ForwardProgress at once. It is true only
			// below tutorial step 7 and outside the overview.
			tutorial = (int)m_tutorial.CurrentTutorialStep < (int)TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE && m_screen != 0;
			return tutorial;
		}
	}

	/// <summary>
	/// Static actions shared by every instance. BACK_TO_ALL is passed to the detail display as its
	/// return callback, and this layer also listens to it to re-arm m_unitdetail.
	/// </summary>
	public static GalnovoAction BACK_TO_ALL;
	public static GalnovoAction BACK_TO_MAIN;
	public static GalnovoAction VIEW_UNITS;

	/// <summary>
	/// Writes "count/cap", for example 45 units under a cap of 100 gives "45/100". It runs when a
	/// shop service closes, so a bought capacity increase shows at once.
	/// </summary>
	void UpdateInventory()
	{
		int unitCount = GameUtility.GetGamePlayer().GetAllUnits().Count;
		int unitCountCap = GameUtility.GetGamePlayer().GetTotalUnitInventoryCapacityCap();

		if(m_inventoryCapacityLabel)
			m_inventoryCapacityLabel.text = string.Format("{0}/{1}", unitCount, unitCountCap);
	}

	void EnableUnitDetail(object[] data)
	{
		m_unitdetail = true;
	}

	/// <summary>
	/// Every subscription here has a matching removal in OnDisable, so a hidden layer stops
	/// reacting. m_unitdetail is reset so overview taps work again even if an earlier detail view
	/// never fired BACK_TO_ALL.
	/// </summary>
	void OnEnable()
	{
		ShopService.OnIAPListOpen += OnIAPListLaunch;
		DragContent.OnUnitSelected += OnUnitSelected;
		DragContent.OnUnitHold += OnUnitHold;
		ShopService.OnServiceClose += OnServiceClose;
		PanelControl.ACTIVATE_SCREEN += OnActiveScreen;
		BACK_TO_ALL += EnableUnitDetail;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
		m_unitdetail = true;
	}
	
	void OnDisable()
	{
		ShopService.OnIAPListOpen -= OnIAPListLaunch;
		DragContent.OnUnitSelected -= OnUnitSelected;
		DragContent.OnUnitHold -= OnUnitHold;
		ShopService.OnServiceClose -= OnServiceClose;
		PanelControl.ACTIVATE_SCREEN -= OnActiveScreen;
		BACK_TO_ALL -= EnableUnitDetail;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
	}

	/// <summary>
	/// Unity runs Awake before OnEnable, so the services are cached before any subscribed handler
	/// can use m_tutorial or m_service.
	/// </summary>
	void Awake()
	{
		m_service = EvbeDor.Service.Get<HUDService>();
		m_tutorial = EvbeDor.Service.Get<TutorialService>();
	}

	void SetUsed( bool use)
	{
		if(use)
			m_prev.Image.color = Color.grey;
		else
			m_prev.Image.color = Color.white;
	}

	void OnServiceClose(params object[] data)
	{
		UpdateInventory();
	}

	/// <summary>
	/// data[0] must be a boxed int, or the cast throws. The same mode is pushed into the dynamic
	/// list and the tutorial buttons so all three agree.
	/// </summary>
	void OnActiveScreen(params object[] data)
	{
		m_screen = (int)data[0];
		
		if (m_screen != 0)
			m_sellbtn.SetActive(false);
		else
			m_sellbtn.SetActive(true);
		
		if (m_screen == 1 || m_screen == 2)
			m_informationButton.SetActive(true);
		else
			m_informationButton.SetActive(false);
		
		m_unitDynamicList.screen = m_screen;
        m_controlbuttons.m_screen = m_screen;
	
		// Modes other than 0, 1 and 2 leave the previous title text in place.
		if (m_title != null)
		{
            if (m_screen == 1)
                m_title.SetLocalizedText("BM_UEVL_TITLE");
			else if (m_screen == 2)
                m_title.SetLocalizedText("BM_UEL_TITLE");
			else if (m_screen == 0)
                m_title.SetLocalizedText("BM_UOL_OVERALL_TITLE");
		}
	}

	void OnUnitHold(params object[] param)
	{
		// A null unit in the second argument turns the hold into a request for more inventory
		// capacity instead of a unit action.
		if (param[1] == null)
		{
			EvbeDor.Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(String.Empty);
			return;
		}

		// During the level-up step in level-up mode, or the evolve step in evolve mode, holds are
		// ignored, so the detail view cannot open mid-step.
		if (((m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP) && (m_screen == 2)) ||
			((m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE) && (m_screen == 1)))
		{
			return;
		}
		
		// Unlike a tap, a hold opens details in every mode and does not check m_unitdetail.
		this.StartTask(LaunchDetail(BACK_TO_ALL, true, (Unit)param[1], m_unitDynamicList.LastSortOrder));
	}

	/// <summary>
	/// The amounts match the reward popup built in TransitToEvolve: 10 of item 5, 1 of item 10 and
	/// 10000 coins. The material list is refreshed so the new items appear.
	/// </summary>
	void TutorialGifts()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		player.AddEvolutionItem(5, 10, false);
		player.AddEvolutionItem(10, 1, false);
		player.AddCoins(10000, false);
		EvbeDor.Service.Get<HUDService>().RefreshHUD();
        AnalyticsManager.trackResourceEarning(
                    EvbeDor.Analytics.TrackingConstants.EARN_EVENT.TUTORIAL,
                    EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD,
                    EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
                    10000,
                    false,
                    10000);
		if(m_evolveMatList != null) 
        {
			m_evolveMatList.Refresh();
		}
	}

	void OnIAPListLaunch(params object[] param)
	{
		// The launch location is set on the IAP service before the IAP-only shop opens on the team
		// tab.
		EvbeDor.Service.Get<IAPService>().launchLocation = "team_scene";
		EvbeDor.Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.TeamTab);
	}

	void OnUnitSelected(params object[] param)
	{
		if (param[1] == null)
		{
			EvbeDor.Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(String.Empty);
			return;
		}

		// The first argument is the DragContent that was tapped and the second is its Unit.
		Unit selectedUnit = (Unit)param[1];

		if(selectedUnit == null)
		{
			D.Warn("Warning Unit cannot be found");
			return;
		}
		
		// Stored statically so DetailDisplay can reopen this unit later.
		UnitSoloDisplay.unitdata = selectedUnit;
		
		if (m_screen == 2)
		{
			// Units with unit_id from 205 to 219 inclusive do not enter level-up; for them the tap
			// only records the unit.
			if (!((selectedUnit.unit_id >= 205) && (selectedUnit.unit_id <= 219)))
			{
				// The enhance layer receives the unit and the HUD is closed before the transition
				// animation plays.
				m_nextLayer[m_screen].GetComponent<UnitEnhanceControlLayer>().InitUnitDisplay(selectedUnit);
				EvbeDor.Service.Get<HUDService>().OpenHUD(false);
				this.StartTask(TransitToEnhance());
			}
		} 
        else if (m_screen == 1) 
        {
			this.StartTask(TransitToEvolve((Unit)param[1]));
		} 
        else if (m_screen == 0 && m_unitdetail) 
        {
			DragContent dragContent = (DragContent)param[0];

			if (dragContent)
			{
				UnitScrollListItem scrollItem = dragContent.gameObject.GetComponent<UnitScrollListItem>();

				if(scrollItem != null)
					scrollItem.DisableNew();
			}

			// The new flag is cleared on both the row widget and the unit data.
			selectedUnit.isNew = false;
			this.StartTask(LaunchDetail(BACK_TO_ALL, true, (Unit)param[1], m_unitDynamicList.LastSortOrder));
		}
	}

	/// <summary>
	/// unit is dereferenced without a check, so it must be non-null despite its default.
	/// m_unitdetail is cleared first, so overview taps are ignored until BACK_TO_ALL fires. The
	/// detail display opens only after the asset load finishes, and VIEW_UNITS then receives the
	/// unit and the list's sort order.
	/// </summary>
	IEnumerator LaunchDetail(GalnovoAction callback = null, bool swipe = true, Unit unit = null, OrderType orderType = OrderType.ATK)
	{

		m_unitdetail = false;
		UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();

		// fetch assets as necessary
		yield return this.StartTask(unit_loader.loadSingleUnitFlow(unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone; 
		GameUtility.LaunchUnitDetailDisplaySwipe(callback, swipe);
		VIEW_UNITS.InvokeEvent(unit, orderType);
		yield return null;
	}

	/// <summary>
	/// The dialogue is hidden for the whole animation. In the tutorial it returns, the arrow is
	/// placed on the enhance list and the step advances. The layer then disables itself and unlocks
	/// the HUD tab with the tutorial key.
	/// </summary>
	IEnumerator TransitToEnhance()
	{
		m_tutorial.HideDialogue(true);
		yield return m_animation.PlayAnimationToEnd("Transition_Levelup", true, this);
		if (Tutorial)
		{
			m_tutorial.HideDialogue(false, true);
			m_unitEnhanceList.SetTutorialArrowPosition();
			m_tutorial.ForwardProgress();
		}
		gameObject.SetActive(false);
		m_service.Unlock( m_tutorial.KEY, HUDHandler.HUDTabs.AllTab );
	}

	/// <summary>
	/// Unlike TransitToEnhance, the HUD unlock happens only outside the tutorial; in the tutorial
	/// the step advances and a reward popup is shown instead.
	/// </summary>
	IEnumerator TransitToEvolve(Unit unit)
	{
		m_tutorial.HideDialogue(true);
		yield return m_animation.PlayAnimationToEnd("Transition_Evolve", true, this);
		if (Tutorial)
		{
			m_tutorial.HideDialogue(false, true);
			m_tutorial.ForwardProgress();

			// These are the entries shown in the popup; the matching items are granted only by
			// TutorialGifts.
			CustomReward[] params_list = {
				new CustomReward(7, 10, new EvolutionItem(5)),
				new CustomReward(7, 1, new EvolutionItem(10)),
				new CustomReward(3, 10000, null)
			};
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopupReward(	Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR),
			    Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
				params_list,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				new GalnovoAction((object[] action) => {
					TutorialGifts();
					AnalyticsManager.trackFirstTimeUserTeamExperience( 14, "confirmed_materials_received");
					return;
				}), true);
		}
		else
		{
			m_service.Unlock( m_tutorial.KEY, HUDHandler.HUDTabs.AllTab );
		}
		gameObject.SetActive(false);
	}

	void OnAndroidBack()
	{
		// The screen checks exclude each other, so one back press calls OnBack at most once. Back
		// is ignored in level-up mode during the level-up step, in evolve mode during the evolve
		// step, and for any other mode value.
		if(m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.LEVELUP && m_screen == 2)
			OnBack();
		
		if(m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.EVOLVE && m_screen == 1)
			OnBack();
		
		if(m_screen == 0)
			OnBack();
	}
	
	void OnBack()
	{
		m_service.ShowSquadFrame(true);
		// BACK_TO_MAIN is optional and is checked for null before the call.
		if(BACK_TO_MAIN != null)
			BACK_TO_MAIN();
		m_animation.TryPlayClip("Transition_AllBots_back");
	}

	void OnInformationButtonClicked()
	{
		if (m_screen==1)
		{
			EvbeDor.Service.Get<PopupService>().ShowInformationPopup(InformationPopupCategory.EVOLVE);
		}
		else if (m_screen==2)
		{
			EvbeDor.Service.Get<PopupService>().ShowInformationPopup(InformationPopupCategory.LEVELUP);
		}
	}


	/// <summary>
	/// In the overview no next layer is opened. In every mode the solo layer is hidden, m_curLayer
	/// is shown and this list disables itself.
	/// </summary>
	void Select()
	{
		if(m_screen != 0 && m_nextLayer[m_screen] != null)
			m_nextLayer[m_screen].SetActive(true);
		
		m_unitsololayer.SetActive(false);
		m_curLayer.SetActive(true);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides every follow-up layer and brings the list back.
	/// </summary>
	void OverallDisplay()
	{
		foreach(GameObject go in m_nextLayer)
			go.SetActive(false);
		
		gameObject.SetActive(true);
	}

	void SellDisplay()
	{
		AnalyticsManager.trackViewCount("SELL_PAGE");
		m_animation.TryPlayClip("Transition_Sell");
	}

	/// <summary>
	/// Works like Select fixed to mode 1, but it does not change m_screen.
	/// </summary>
	void EvolveDisplay()
	{
		m_unitsololayer.SetActive(false);
		m_curLayer.SetActive(true);
		
		if(m_nextLayer[1] != null)
			m_nextLayer[1].SetActive(true);
		
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Works like EvolveDisplay for mode 2, and it also closes the HUD like the level-up tap path.
	/// </summary>
	void EnhanceDisplay()
	{
		m_unitsololayer.SetActive(false);
		m_curLayer.SetActive(true);

		if(m_nextLayer[2] != null)
			m_nextLayer[2].SetActive(true);
		
		gameObject.SetActive(false);
		EvbeDor.Service.Get<HUDService>().OpenHUD(false);
	}

	void DetailDisplay()
	{
		// Reopens details for the last unit recorded by OnUnitSelected.
		this.StartTask(LaunchDetail(BACK_TO_ALL, true, UnitSoloDisplay.unitdata, m_unitDynamicList.LastSortOrder));
		
	}
	
	void CancelDisplay()
	{
		m_unitsololayer.SetActive(false);
		m_curLayer.SetActive(true);
		
		// Firing BACK_TO_ALL also re-arms m_unitdetail here through EnableUnitDetail while this
		// layer is enabled.
		if(BACK_TO_ALL != null)
			BACK_TO_ALL();
	}

    /// <summary>
    /// Sets evolve mode and its title directly, without running OnActiveScreen, so the buttons, the
    /// list and the tutorial buttons keep their previous mode.
    /// </summary>
    public void SetEvolveScreenData()
    {
        m_screen = 1;
        m_title.SetLocalizedText("BM_UEVL_TITLE");
    }
}
