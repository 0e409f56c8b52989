/*
 * Drives the team screen: it switches between child layers, plays transition clips, and broadcasts
 * the active view through two static events. On Awake it shows the unit-management layer, and the
 * other views hang off it. Those views are all bots (screen 0), evolve (screen 1) and level up
 * (screen 2), each raised through ACTIVATE_SCREEN. While enabled it listens for level-up requests
 * and the Android back button. During the early tutorial steps it greys out the navigation buttons
 * and re-enables only the one the current step needs. Some views first load a unit thumbnail and
 * then grant a reward popup.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using UnityExtensions;

public class PanelControl : MonoBehaviour {

	/// <summary>
	/// Layer 0 is the shared content layer for the sub views and layer 6 is the unit-management
	/// view; UnitManagement walks indexes 0 to 6, so at least seven entries are expected.
	/// </summary>
	[SerializeField] private GameObject[] m_Layers;
	[SerializeField] private UITexture m_bg;
	[SerializeField] private Camera m_camera;
	[SerializeField] private Animation m_animation;
	/// <summary>
	/// Indexed 0 to 4 by TutorialMode: 0 squad edit, 1 level up, 2 evolve, 3 view all bots.
	/// </summary>
	[SerializeField] private UIButton[] m_buttonObj;
	[SerializeField] private UnitDynamicListHandler m_handler;	
	/// <summary>
	/// Raised with no arguments by Back so listeners can return to the full list.
	/// </summary>
	public static GalnovoAction BACK_TO_ALL;
	/// <summary>
	/// Raised with the screen index (0 all bots, 1 evolve, 2 level up) before each view's
	/// transition.
	/// </summary>
	public static GalnovoAction ACTIVATE_SCREEN;
	private int m_screen;
	private HUDService m_service;
	private TutorialService m_tutorial;

	private void OnEnable() {
		// Subscribed here and removed in OnDisable, so a disabled panel never reacts to these
		// events.
		UnitEvolve.TO_LEVEL_UP += ToLevelUp;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	private void OnDisable() {
		UnitEvolve.TO_LEVEL_UP -= ToLevelUp;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	private void Awake() {
		AnalyticsManager.trackViewCount("TEAM_PAGE");
		m_service = Service.Get<HUDService>();
		m_service.SetHUDTitle(Text.Get("HUD_TEAM", TextSubjectVerbAgreement.SINGULAR));
		
		m_tutorial = Service.Get<TutorialService>();
		// Opens the unit-management layer with the full background transition as the first view.
		UnitManagement(true);
		if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP) {
			AnalyticsManager.trackFirstTimeUserTeamExperience(1, "enter_team_tab");
		}
	}
	
	private void Start() {
		// Sets the draw order of the panel's camera relative to other cameras once at start.
		m_camera.depth = 4.0f;
	}
	
	/// <summary>
	/// Leaves the team scene, returns to the quest view and closes the topmost popup.
	/// </summary>
	private void OnAndroidBackButton() {
		m_service.ShowTeamScene(false);
		m_service.BackToQuest();
		Service.Get<PopupService>().CloseTopestPopup();
	}

	private void CloseAll() {
		foreach(GameObject go in m_Layers) {
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Disabled buttons get grey Background and Label tints and enabled ones get white; a missing
	/// child is skipped. The "!" notifier child is only switched on here, never off.
	/// </summary>
	private void SetButtonEnable(UIButton btn, bool value, bool showNotifier = false) {
		btn.SetButtonEnable(value);
		
		Transform child;
		//Set btn background
		if(value == false) {
			child = btn.transform.Find("Background");
			if(child != null) {
				child.GetComponent<UISprite>().color = Color.grey;
			}
			//PIPE-16706 tutorial btn hacks
			child = btn.transform.Find("Label");
			if(child != null) {
				child.GetComponent<UILabel>().color = Color.grey;
			}
		}
		else {
			child = btn.transform.Find("Background");
			if(child != null) {
				child.GetComponent<UISprite>().color = Color.white;
			}
			//PIPE-16706 tutorial btn hacks
			child = btn.transform.Find("Label");
			if(child != null) {
				child.GetComponent<UILabel>().color = Color.white;
			}
		}
		
		if(showNotifier) {
			child = btn.transform.FindChild("!");
			if(child != null) {
				child.gameObject.SetActive(true);
			}
		}
	}
	
	private void TutorialMode() {
		// The tutorial steps are compared by order, so any step after EVOLVE counts as finished
		// and unlocks all five buttons.
		if(m_tutorial.CurrentTutorialStep > TutorialService.TUTORIALSTEP.EVOLVE) {
			//Enable all buttons
			for(int i = 0; i < 5; ++i) {
				SetButtonEnable(m_buttonObj[i], true);
			}
			return;
		}
		//Disable all buttons first
		for(int i = 0; i < 5; ++i) {
			SetButtonEnable(m_buttonObj[i], false);
		}
		//Enable button for viewing of all bots
		SetButtonEnable(m_buttonObj[3], true);
		
		// The step being taught gets its button enabled with the notifier, while earlier steps'
		// buttons stay enabled without it.
		switch (m_tutorial.CurrentTutorialStep) {
			case TutorialService.TUTORIALSTEP.SQUADSETUP:
				//Enable button for squad manipulation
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
		}
		
	}

	private void ToLevelUp(params object[] data) {
		// A level-up request from elsewhere opens the same view as the level-up button.
		EnhanceDisplay();
	}
	
	private void Back() {
		CloseAll();
		m_Layers[0].SetActive(true);
		Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Both);
		// Lowers the background texture to half opacity and keeps its colour.
		if(m_bg != null) {
			Color c = m_bg.color;
			c.a = 0.5f;
			m_bg.color = c;
		}
		if(BACK_TO_ALL != null) {
			BACK_TO_ALL.InvokeEvent();
		}
	}
		
	private void EvolveMaterialList() {
		AnalyticsManager.trackViewCount("PARTS_PAGE");
		m_service.ShowSquadFrame(false);
		m_animation.TryPlayClip("Transition_EvolveMaterialList");
	}
	
	private void EvolveDisplay() {
		AnalyticsManager.trackViewCount("EVOLVE_PAGE");
		m_service.ShowSquadFrame(false);
		m_Layers[0].SetActive(true);
		//Fix sorting issue for tutorial indicator
		if(ACTIVATE_SCREEN != null) {
			// Raised before the coroutine starts so listeners switch to the evolve screen before
			// the transition plays.
			ACTIVATE_SCREEN.InvokeEvent(1);
		}
		
		// The transition runs as a coroutine so the tutorial arrow is placed only after the clip
		// finishes.
		this.StartTask(_EvolveDisplay());
		
		//Tutorial lock
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE) {
			AnalyticsManager.trackFirstTimeUserTeamExperience(12, "evolve_selected");
			if(m_service != null && m_tutorial != null) {
				// Locks the HUD with the tutorial key so the player stays on the evolve step.
				m_service.Lock(m_tutorial.KEY);
			}
		}
	}
		
	private void EnhanceDisplay() {
		AnalyticsManager.trackViewCount("LEVEL_UP_PAGE");
		// When AddXpUnits returns true, the coroutine loads the unit thumbnail and grants the
		// reward before showing the view; otherwise the view opens at once.
		if(m_tutorial.AddXpUnits()) {	// GC WARNING - allocates memory
			this.StartTask(_EnhanceDisplay());
		}
		else {
			m_service.ShowSquadFrame(false);
			m_Layers[0].SetActive(true);
			//Fix sorting issue for tutorial indicator
			if(ACTIVATE_SCREEN != null) {
				ACTIVATE_SCREEN.InvokeEvent(2);
			}
			m_animation.TryPlayClip("Transition_AllBots");
		}
		
		//Tutorial lock
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP) {
			if(m_service != null && m_tutorial != null) {
				m_service.Lock(m_tutorial.KEY);
			}
			AnalyticsManager.trackFirstTimeUserTeamExperience(7,"level_up_activated");
		}
		
	}
	
	private IEnumerator _EvolveDisplay() {
		// Waits for the whole transition so the tutorial arrow lands on the final layout.
		yield return m_animation.PlayAnimationToEnd("Transition_AllBots", true, this);
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE) {
			if(m_handler != null) {
				m_handler.SetTutorialArrowPosition();
			}
			Service.Get<PopupService>().ShowHiroPrompt(false);
		}
	}
	
	private IEnumerator _EnhanceDisplay() {
		// Shows a blocking polling indicator while the thumbnail may be loading; it is hidden
		// whether or not a load was needed.
		Service.Get<PopupService>().ShowPolling(string.Empty);
		
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		if (!unit_loader.isUnitLoaded(m_tutorial.ExpUnit, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
			// Only loads the thumbnail when it is not already cached, and waits until that task is
			// done.
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_tutorial.ExpUnit, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
		}

		Service.Get<PopupService>().HidePolling();
		// Yields one frame after hiding the polling indicator and before building the view.
		yield return 0;
		
		m_service.ShowSquadFrame(false);
		m_Layers[0].SetActive(true);
		
		//Fix sorting issue for tutorial indicator
		if(ACTIVATE_SCREEN != null) {
			ACTIVATE_SCREEN.InvokeEvent(2);
		}
		
		yield return m_animation.PlayAnimationToEnd("Transition_AllBots", true, this);
		
		if(m_handler != null) {
			m_handler.SetTutorialArrowPosition();
		}
		
		// A single-entry reward of one unit built from the tutorial's ExpUnit id.
		CustomReward[] m_rewards = new CustomReward[1];
		m_rewards[0] = new CustomReward(RewardType.unit, 1, new Unit(m_tutorial.ExpUnit));
		
		Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR),
			Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
			m_rewards, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			delegate(object[] action) {
				// Confirming the reward popup hides the prompt character.
				Service.Get<PopupService>().ShowHiroPrompt(false);
			}, true);
	}
	
	private void ViewAllBots() {
		AnalyticsManager.trackViewCount("BOTS_PAGE");
		m_service.ShowSquadFrame(false);
		m_Layers[0].SetActive(true);
		//Fix sorting issue for tutorial indicator
		if(ACTIVATE_SCREEN != null) {
			ACTIVATE_SCREEN.InvokeEvent(0);
		}
		m_animation.TryPlayClip("Transition_AllBots");
	}
	
	public void UnitManagement(bool withBackgroundTransition = true) {
		// Hides layers 0 to 6, skipping null entries, then shows only layer 6.
		for(int i = 0; i < 7; ++i) {
			if(m_Layers[i] != null) {
				m_Layers[i].SetActive(false);
			}
		}
		m_Layers[6].SetActive(true);
		m_service.ShowSquadFrame(true);
		// Passing false plays the clip that keeps the background static instead of the full
		// transition.
		if(withBackgroundTransition) {
			m_animation.TryPlayClip("Transition");
		}
		else {
			m_animation.TryPlayClip("Transition_StaticBackground");
		}
	}
	
	/// <summary>
	/// True while the unit-management layer is the one shown.
	/// </summary>
	public bool IsUnitManagmentActive() {
		return m_Layers[6].activeSelf;
	}
		
	private void TeamSetup() {
		AnalyticsManager.trackViewCount("EDIT_TEAM_PAGE");
		// Opens the squad edit popup; during the squad-setup tutorial step a reward coroutine also
		// starts.
		Service.Get<PopupService>().ShowSquadEdit(false);
		if(Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP) {
			this.StartTask(TeamSetupTutorial());
			AnalyticsManager.trackFirstTimeUserTeamExperience(2, "edit_team_selected");
		}
	}

	private IEnumerator TeamSetupTutorial() {		
		// Fixed unit id granted as the squad-setup tutorial reward.
		uint rewardUnitID = 7;
		Service.Get<PopupService>().ShowPolling(string.Empty);
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		if (!unit_loader.isUnitLoaded(rewardUnitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(rewardUnitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
		}
		Service.Get<PopupService>().HidePolling();
		// Yields one frame between hiding the polling indicator and showing the reward popup.
		yield return 0;
		CustomReward[] m_rewards = new CustomReward[1];
		m_rewards[0] = new CustomReward(RewardType.unit, 1, new Unit(rewardUnitID));

		Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR), 
			Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
			m_rewards, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), 
			delegate(object[] action) {
				Service.Get<PopupService>().ShowHiroPrompt(false);
				AnalyticsManager.trackFirstTimeUserTeamExperience(3, "confirmed_pipebot_received");
			}, true);
	}
	
	/// <summary>
	/// Re-broadcasts the stored screen index so listeners can restore the matching view.
	/// </summary>
	public void SetActiveOverview() {
		D.Warn("**********************SETACTIVEOVERVIEW*********************");
		if(ACTIVATE_SCREEN != null) {
			ACTIVATE_SCREEN.InvokeEvent(m_screen);
		}
	}
	
}
