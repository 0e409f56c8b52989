/*
 * Runs the team screen by showing one of several layer objects at a time. Each view handler hides
 * the squad frame, activates layer 0, raises ACTIVATE_SCREEN with a panel index and plays a
 * transition clip, and Back restores layer 0 and raises BACK_TO_ALL. Awake caches the HUD and
 * tutorial services that most methods use and opens the unit management layer. While the
 * tutorial's jump-to-level-up or jump-to-evolve flag is set, every click handler returns at once,
 * and TransitToNextScreen clears the flag after one second and opens that view itself. Tutorial
 * reward popups are only built after the reward unit's thumbnail asset has been loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class PanelControl : MonoBehaviour
{
	// Serialized properties
	[SerializeField]
	private GameObject[]  	m_Layers;
	[SerializeField] 
	private UITexture     	m_bg;
	[SerializeField]    
	private Camera        	m_camera;
	[SerializeField] 
	private Animation     	m_animation;
	[SerializeField] 
	private UIButton[]   	m_buttonObj;
	[SerializeField] 
	UnitDynamicListHandler 	m_handler;

	public static GalnovoAction BACK_TO_ALL;
	/// <summary>
	/// Raised with a panel index: 0 from ViewAllBots, 1 from EvolveDisplay, 2 from both level-up
	/// paths, and m_screen from SetActiveOverview.
	/// </summary>
	public static GalnovoAction ACTIVATE_SCREEN;

	private int				m_screen;
	private HUDService 		m_service 				= null;
	private TutorialService m_tutorial 				= null;

	/// <summary>
	/// Every subscription made here is removed in OnDisable, so a disabled panel gets no level-up
	/// or back-button events.
	/// </summary>
	void OnEnable()
	{
		UnitEvolve.TO_LEVEL_UP += ToLevelUp;

		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}

	void OnDisable()
	{
		UnitEvolve.TO_LEVEL_UP -= ToLevelUp;

		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	/// <summary>
	/// The services cached here are dereferenced by almost every other method, so no handler may
	/// run before Awake; UnitManagement(true) then opens layer 6 with the full background
	/// transition.
	/// </summary>
	void Awake()
	{
		AnalyticsManager.trackViewCount("TEAM_PAGE");

		m_service 	= EvbeDor.Service.Get<HUDService>();
		m_service.SetHUDTitle(Text.Get("HUD_TEAM", TextSubjectVerbAgreement.SINGULAR));
		m_tutorial 	= EvbeDor.Service.Get<TutorialService>();

		UnitManagement(true);
		
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
		{
			AnalyticsManager.trackFirstTimeUserTeamExperience(1, "enter_team_tab");
		}
	}

	void Start()
	{
		// A higher camera depth makes this camera draw after, and so over, cameras with a lower
		// depth.
		m_camera.depth = 4f;
	}

	/// <summary>
	/// Ignored while a forced tutorial runs or a jump flag is pending, so the back button can't
	/// leave the screen at those times; otherwise the team scene is hidden, the quest view returns
	/// and the top popup closes.
	/// </summary>
	void OnAndroidBackButton()
	{
		if(EvbeDor.Service.Get<TutorialService>().IsForceTutorialEnabled()) return;
		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve) return;

		m_service.ShowTeamScene(false);
		m_service.BackToQuest();
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
	}

	void CloseAll()
	{
		foreach(GameObject layer in m_Layers)
			layer.SetActive(false);
	}

	/// <summary>
	/// Besides the button's own state, its children named Background and Label are tinted grey when
	/// disabled and white when enabled, and either child may be absent. The child named ! is only
	/// switched on here and never off, so a notifier shown once stays visible until other code
	/// hides it.
	/// </summary>
	void SetButtonEnable(UIButton btn, bool value, bool showNotifier = false)
	{
		btn.SetButtonEnable( value ); 

		if(!value)
		{
			//grey
			Transform bgTransform = btn.transform.Find("Background");
			if(bgTransform != null)	bgTransform.GetComponent<UISprite>().color = Color.grey; 

			Transform lblTransform = btn.transform.Find("Label");
			if(lblTransform != null)	lblTransform.GetComponent<UILabel>().color = Color.grey; 
		}
		else
		{
			//white
			Transform bgTransform = btn.transform.Find("Background");
			if(bgTransform != null)	bgTransform.GetComponent<UISprite>().color = Color.white; 

			Transform lblTransform = btn.transform.Find("Label");
			if(lblTransform != null)	lblTransform.GetComponent<UILabel>().color = Color.white; 
		}

		if(showNotifier)
		{
			Transform notifier = btn.transform.FindChild("!");
			if(notifier != null) notifier.gameObject.SetActive(true);
		}
	}

	void TutorialMode()
	{
		// Slot 5 follows the player's level alone: at level 5 or more it is enabled, and at level
		// 4 it is greyed out whatever the tutorial step.
		if(GameUtility.GetGamePlayer().level >= 5)
			SetButtonEnable(m_buttonObj[5], true);
		else
			SetButtonEnable(m_buttonObj[5], false);
			
		// Past EVOLVE_COMPLETE all five tutorial buttons are enabled and the method returns; the >
		// comparison depends on the step enum being declared in order of progress.
		if(m_tutorial.CurrentTutorialStep > TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE)
		{
			//Enable All
			for(int i = 0; i < 5; i++)
			{
				SetButtonEnable(m_buttonObj[i], true);
			}
			return;
		}
		else
		{
			// Before that point all five are disabled first, and the code below re-enables only
			// the ones the current step allows.
			for(int i = 0; i < 5; i++)
			{
				SetButtonEnable(m_buttonObj[i], false);
			}
		}
		
		// In a forced tutorial the squad, level and evolve flags are checked in that order and the
		// first set one wins; only its button is enabled, with the notifier, and the squad frame
		// shows an arrow at a fixed position for that step.
		if(EvbeDor.Service.Get<TutorialService>().IsForceTutorialEnabled())
		{
			if(EvbeDor.Service.Get<TutorialService>().m_forceSquadTutorial)
			{
				EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().EnableForceTutorialArrow(new Vector3(0, 140, -100));
				SetButtonEnable(m_buttonObj[0], true, true);
			}
			else if(EvbeDor.Service.Get<TutorialService>().m_forceLevelTutorial)
			{
				EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().EnableForceTutorialArrow(new Vector3(-145, 20, -100));
				SetButtonEnable(m_buttonObj[1], true, true);
			}
			else if(EvbeDor.Service.Get<TutorialService>().m_forceEvolveTutorial)
			{
				EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().EnableForceTutorialArrow(new Vector3(160, 20, -100));
				SetButtonEnable(m_buttonObj[2], true, true);
			}
		}
		else
		{
			// Outside a forced tutorial the arrow is removed and slot 3 is always enabled. Each
			// listed step enables the buttons of the steps already reached and adds the notifier
			// to the newest one; any other step leaves slots 0 to 2 disabled.
			EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().DisableForceTutorialArrow();

			SetButtonEnable(m_buttonObj[3], true);
			switch(m_tutorial.CurrentTutorialStep)
			{
			case TutorialService.TUTORIALSTEP.SQUADSETUP:
				SetButtonEnable(m_buttonObj[0], true, true);
				break;
			case TutorialService.TUTORIALSTEP.SQUADSETUP_COMPLETE:
				SetButtonEnable(m_buttonObj[0], true);
				break;
			case TutorialService.TUTORIALSTEP.LEVELUP:
				SetButtonEnable(m_buttonObj[0], true);
				SetButtonEnable(m_buttonObj[1], true, true);
				break;
			case TutorialService.TUTORIALSTEP.LEVELUP_COMPLETE:
				SetButtonEnable(m_buttonObj[0], true);
				SetButtonEnable(m_buttonObj[1], true);
				break;
			case TutorialService.TUTORIALSTEP.EVOLVE:
				SetButtonEnable(m_buttonObj[0], true);
				SetButtonEnable(m_buttonObj[1], true);
				SetButtonEnable(m_buttonObj[2], true, true);
				break;
			case TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE:
				SetButtonEnable(m_buttonObj[0], true);
				SetButtonEnable(m_buttonObj[1], true);
				SetButtonEnable(m_buttonObj[2], true);
				break;
			}
		}
	}

	/// <summary>
	/// Handler for UnitEvolve.TO_LEVEL_UP; the event data is ignored and the level-up view opens
	/// exactly as from its button, jump-flag check included.
	/// </summary>
	void ToLevelUp(params object[] data)
	{
		EnhanceDisplay();
	}

	/// <summary>
	/// Hides every layer, shows layer 0 again and reopens both HUD parts. Only the background's
	/// alpha is set to 0.5, so its colour is kept.
	/// </summary>
	void Back()
	{
		CloseAll();
		m_Layers[0].SetActive(true);

		EvbeDor.Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Both);
		if(m_bg != null)
		{
			Color c = m_bg.color;
			c.a = 0.5f;
			m_bg.color = c;
		}

		if(BACK_TO_ALL != null)
			BACK_TO_ALL.InvokeEvent();
	}

	/// <summary>
	/// Unlike the other views it neither activates layer 0 nor raises ACTIVATE_SCREEN; it only
	/// hides the squad frame and plays its own clip.
	/// </summary>
	void EvolveMaterialList()
	{
		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve) return;

		AnalyticsManager.trackViewCount("PARTS_PAGE");

		m_service.ShowSquadFrame(false);

		m_animation.TryPlayClip("Transition_EvolveMaterialList");
	}

	/// <summary>
	/// Layer 0 is activated and ACTIVATE_SCREEN raised with index 1 before _EvolveDisplay starts
	/// the Transition_AllBots clip.
	/// </summary>
	void EvolveDisplay()
	{
		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve) return;

		AnalyticsManager.trackViewCount("EVOLVE_PAGE");

		EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().DisableForceTutorialArrow();

		m_service.ShowSquadFrame(false);
		m_Layers[0].SetActive(true);

		if(ACTIVATE_SCREEN != null) ACTIVATE_SCREEN.InvokeEvent(1);
		this.StartTask(_EvolveDisplay());

		// In the EVOLVE step the HUD tabs are locked with the tutorial's key; m_service and
		// m_tutorial are only set in Awake, which is why both are checked first.
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
		{
			AnalyticsManager.trackFirstTimeUserTeamExperience(12, "evolve_selected");

			if(m_service != null && m_tutorial != null) m_service.Lock(m_tutorial.KEY , HUDHandler.HUDTabs.AllTab);
		}
	}

	/// <summary>
	/// When AddXpUnits returns true, the view opens through _EnhanceDisplay, which loads the XP
	/// unit's thumbnail and shows a reward popup. Otherwise it opens at once with index 2 and the
	/// Transition_AllBots clip.
	/// </summary>
	void EnhanceDisplay()
	{
		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve) return;
		
		AnalyticsManager.trackViewCount("LEVEL_UP_PAGE");

		EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().DisableForceTutorialArrow();
		
		if(m_tutorial.AddXpUnits())
		{
			this.StartTask(_EnhanceDisplay());
		}
		else
		{
			m_service.ShowSquadFrame(false);
			m_Layers[0].SetActive(true);
			if(ACTIVATE_SCREEN != null) ACTIVATE_SCREEN.InvokeEvent(2);
			m_animation.TryPlayClip("Transition_AllBots");
		}

		// The lock and the analytics event happen right away in the LEVELUP step, even while
		// _EnhanceDisplay is still loading.
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
		{
			if(m_service != null && m_tutorial != null) m_service.Lock(m_tutorial.KEY , HUDHandler.HUDTabs.AllTab);
			AnalyticsManager.trackFirstTimeUserTeamExperience(7, "level_up_activated");
		}
	}

	#region IEnumerator Functions
	/// <summary>
	/// The tutorial arrow is positioned only after Transition_AllBots has finished playing.
	/// </summary>
	IEnumerator _EvolveDisplay()
	{
		yield return m_animation.PlayAnimationToEnd("Transition_AllBots", true, this);

		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
		{
			if(m_handler != null)
			{
				m_handler.SetTutorialArrowPosition();
			}
			
			EvbeDor.Service.Get<PopupService>().ShowHiroPrompt(false);
		}
	}

	/// <summary>
	/// Shows a polling indicator and, when the ExpUnit thumbnail isn't loaded yet, waits for its
	/// load to finish. Only then does it hide the indicator, open the level-up view with index 2,
	/// and wait for the clip before positioning the arrow.
	/// </summary>
	IEnumerator _EnhanceDisplay()
	{
		// Show polling while asset download
		EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
		
		UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
		if(!unit_loader.isUnitLoaded(m_tutorial.ExpUnit, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_tutorial.ExpUnit, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false)).UntilDone;
		
		EvbeDor.Service.Get<PopupService>().HidePolling();
		
		// Waits one frame between hiding the polling indicator and switching the view.
		yield return null;

		m_service.ShowSquadFrame(false);
		m_Layers[0].SetActive(true);
		if(ACTIVATE_SCREEN != null) ACTIVATE_SCREEN.InvokeEvent(2);
		yield return m_animation.PlayAnimationToEnd("Transition_AllBots", true, this);

		if(m_handler != null)
		{
			m_handler.SetTutorialArrowPosition();
		}

		// The single reward entry is the XP unit with type TASTE and amount 1, built after its
		// thumbnail was loaded above; the OK callback only calls ShowHiroPrompt(false).
		CustomReward[] reward = new CustomReward[1];
		reward[0] = new CustomReward(CustomReward.CustomRewardType.UNIT, 1, new Unit(m_tutorial.ExpUnit));
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopupReward(
			Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR), 
			Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
			reward,
			Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			delegate(object[] action) {
				EvbeDor.Service.Get<PopupService>().ShowHiroPrompt(false);
				return ;
			}
		);
	}
	#endregion

	/// <summary>
	/// Opens the all-units view, raising ACTIVATE_SCREEN with index 0.
	/// </summary>
	void ViewAllBots()
	{
		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve) return;

		AnalyticsManager.trackViewCount("BOTS_PAGE");

		m_service.ShowSquadFrame(false);
		m_Layers[0].SetActive(true);
		if(ACTIVATE_SCREEN != null) ACTIVATE_SCREEN.InvokeEvent(0);
		m_animation.TryPlayClip("Transition_AllBots");
	}

	/// <summary>
	/// Hides layers 0 to 6, skipping null entries, then shows layer 6 with the squad frame;
	/// withBackgroundTransition chooses between the Transition and Transition_StaticBackground
	/// clips. When a jump flag is set, TransitToNextScreen is started by name, so it can be stopped
	/// by that name.
	/// </summary>
	public void UnitManagement(bool withBackgroundTransition = true)
	{
        for(int i = 0 ; i < 7 ; ++i) {
            if(m_Layers[i] != null) {
                m_Layers[i].SetActive(false);
            }
        }
		
		m_Layers[6].SetActive(true);
		m_service.ShowSquadFrame(true);

		if(withBackgroundTransition)
			m_animation.TryPlayClip("Transition");
		else
			m_animation.TryPlayClip("Transition_StaticBackground");

		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve)
			StartCoroutine("TransitToNextScreen");
	}

	/// <summary>
	/// After one second, the set jump flag is cleared, with level up checked first, and that view
	/// is opened. The flag must be cleared before the call, because EnhanceDisplay and
	/// EvolveDisplay return at once while either flag is set.
	/// </summary>
	IEnumerator TransitToNextScreen()
	{
		yield return new WaitForSeconds(1.0f) ;

		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup)
		{
			EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup = false;
			EnhanceDisplay();
		}
		else if(EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve)
		{	
			EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve = false;
			EvolveDisplay();
		}
	
		yield return null;
	}

	/// <summary>
	/// Reads layer 6's own active flag, so it can be true while a parent is inactive.
	/// </summary>
	public bool IsUnitManagmentActive()
	{
		return m_Layers[6].activeSelf ;
	}
	
	/// <summary>
	/// Opens the squad edit popup; in the SQUADSETUP step it also starts TeamSetupTutorial, which
	/// shows the reward popup.
	/// </summary>
	void TeamSetup()
	{
		if(EvbeDor.Service.Get<TutorialService>().m_jumpToLevelup || EvbeDor.Service.Get<TutorialService>().m_jumpToEvolve) return;

		AnalyticsManager.trackViewCount("EDIT_TEAM_PAGE");

		EvbeDor.Service.Get<HUDService>().SquadHandler.gameObject.GetComponent<SquadFrameControl>().DisableForceTutorialArrow();

		EvbeDor.Service.Get<PopupService>().ShowSquadEdit(0);

		if(EvbeDor.Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
		{
			this.StartTask(TeamSetupTutorial());
			AnalyticsManager.trackFirstTimeUserTeamExperience(2, "edit_team_selected");
		}
	}

	#region IEnumerator Functions
	/// <summary>
	/// Follows the same load-then-reward sequence as _EnhanceDisplay, but for a fixed unit id
	/// instead of the tutorial's ExpUnit; its OK callback also sends an analytics event.
	/// </summary>
	IEnumerator TeamSetupTutorial()
	{
		uint rewardUnitID = 7;

		// Show polling while asset download
		EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
		
		UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
		if(!unit_loader.isUnitLoaded(rewardUnitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(rewardUnitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false)).UntilDone;
		
		EvbeDor.Service.Get<PopupService>().HidePolling();

		yield return null;

		CustomReward[] reward = new CustomReward[1];
		reward[0] = new CustomReward(CustomReward.CustomRewardType.UNIT, 1, new Unit(rewardUnitID));
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopupReward(
			Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR), 
			Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
			reward,
			Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			delegate(object[] action) {
				EvbeDor.Service.Get<PopupService>().ShowHiroPrompt(false);

				AnalyticsManager.trackFirstTimeUserTeamExperience(3, "confirmed_pipebot_received");
				return ;
			}
		);
	}
	#endregion

	/// <summary>
	/// Logs a warning, then re-raises ACTIVATE_SCREEN with m_screen as the index.
	/// </summary>
	public void SetActiveOverview()
	{
		D.Warn("**********************SETACTIVEOVERVIEW*********************");
		if(ACTIVATE_SCREEN != null) ACTIVATE_SCREEN.InvokeEvent(m_screen);
	}

	/// <summary>
	/// Layer 7 is kept hidden during the LEVELUP tutorial step and shown at any other step.
	/// </summary>
	public void ShowUnitEvolvePopup()
	{
		if(m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.LEVELUP)
			m_Layers[7].SetActive(true);
	}

	public bool IsPopupActive()
	{
		return m_Layers[7].transform.gameObject.activeSelf;
	}

	/// <summary>
	/// Sets the evolve data on layer 0 before layer 3 reopens its evolve screen; both layers must
	/// carry the named components.
	/// </summary>
	public void ForceShowUnitEvolveLayer()
	{
		m_Layers[0].GetComponent<UnitAllControlLayer>().SetEvolveScreenData();
		m_Layers[3].GetComponent<UnitEnhanceControlLayer>().CloseThenOpenEvolveScreen();
	}

	/// <summary>
	/// Unlike the click handlers, it isn't blocked by the jump flags; it hides the squad frame,
	/// plays Transition_Research and retitles the HUD.
	/// </summary>
	public void ViewResearch()
	{
		m_service.ShowSquadFrame(false);
		m_animation.TryPlayClip("Transition_Research");
		EvbeDor.Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_RESEARCH", TextSubjectVerbAgreement.SINGULAR));
	}
}
