/*
 * Tracks the player through a staged unit-management tutorial (squad setup, level up, evolve) plus
 * a separate gacha tutorial, storing the step on the game player and driving the prompt, HUD lock
 * and notification indicator. CurrentTutorialStep reads the stored step, advances it past a
 * _COMPLETE step when the matching value is set in the player's tutorialStep flags, and writes the
 * result back, so reading it can change saved state. EndCurrentTutorial moves one step forward,
 * reports analytics, unlocks the HUD and hides the prompt, and TriggerVortex starts the vortex
 * delegate only when TutorialComplete holds.
 */
using UnityEngine;
using EvbeDor;
using System.Collections.Generic;

public class TutorialService : CSingleton {

	/// <summary>
	/// Unit ID granted during the level-up step and exposed through ExpUnit.
	/// </summary>
	private const uint XP_UNIT = 206;
	/// <summary>
	/// Unit ID granted during squad setup and searched for by the evolve and level-up checks.
	/// </summary>
	private const uint YELLOW = 7;
	/// <summary>
	/// Values come in pairs, each stage followed by its _COMPLETE value, so adding one to the
	/// stored int moves from a stage to its completion and from a completion to the next stage.
	/// </summary>
	public enum TUTORIALSTEP {
		START = 0,
		START_COMPLETE,
		SQUADSETUP,
		SQUADSETUP_COMPLETE,
		LEVELUP,
		LEVELUP_COMPLETE,
		EVOLVE,
		EVOLVE_COMPLETE,
		GACHA,
		GACHA_COMPLETE,
		TOTAL_STEPS
	}
	
	private EventsVortexHandler m_vortex_delegate;

	private List<uint> m_starterUnits = new List<uint>() {(uint)61, (uint)94, (uint)79};
	
	private Unit m_addedSquadUnit;
	private Unit m_addedLevelUnit;
	private Unit m_addedLevelUnit2;

	private HiroPrompt m_dialogue;
	
	private HUDService m_HUD;
	public readonly string KEY = "TUTORIAL";
	
	private bool m_started = false;
	/// <summary>
	/// Lets AddXpUnits grant its unit at most once per service lifetime.
	/// </summary>
	private bool m_addedUnit = false;
	/// <summary>
	/// Lets AddYellowUnit grant its unit at most once per service lifetime.
	/// </summary>
	private bool m_unitAdded = false;
	private Vector3 m_arrowpos = new Vector3();
	
	public HiroPrompt Dialogue {
		get{
			return m_dialogue;
		}
	}

	public Vector3 ArrowPosition {
		get{
			return m_arrowpos;
		}
		set{
			m_arrowpos = value;
		}
	}

	public uint YellowID {
		get {
			return System.Convert.ToUInt32(GameUtility.GetGamePlayer().starterUnitId);
		}
		set {
			GameUtility.GetGamePlayer().starterUnitId = (int)value;
		}
	}

	public List<uint> StarterUnits {
		get {
			return m_starterUnits;
		}
	}

	/// <summary>
	/// Looks the unit up again by the player's starterUnitId on every read instead of returning the
	/// cached field.
	/// </summary>
	public Unit AddedSquadUnit {
		get {
			uint unitID = System.Convert.ToUInt32(GameUtility.GetGamePlayer().starterUnitId);
			m_addedSquadUnit = GameUtility.GetGamePlayer().GetUnit(unitID);
			return m_addedSquadUnit;
		}
	}
	public Unit AddedLevelUnit {
		get {
			return m_addedLevelUnit;
		}
		set {
			m_addedLevelUnit = value;
		}
	}
	public Unit AddedLevelUnit2 {
		get {
			return m_addedLevelUnit2;
		}
		set {
			m_addedLevelUnit2 = value;
		}
	}
	public uint ExpUnit {
		get {
			return XP_UNIT;
		}
	}
	public bool TutorialStarted {
		get {
			return m_started;
		}
	}
	public TUTORIALSTEP CurrentTutorialStep {
		get {
			TUTORIALSTEP tutorial_step = (TUTORIALSTEP)GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL;
			
			switch (tutorial_step)
			{
			case TUTORIALSTEP.START_COMPLETE: // for squad setup
				// With value 2 set, START_COMPLETE moves on to SQUADSETUP; flags 6 (2 and 4) pass
				// this test. Only one step advances per read, so later stages advance on later
				// reads.
				if ((GameUtility.GetGamePlayer().tutorialStep & 2) > 0) {
					tutorial_step++;
				}
				break;
			case TUTORIALSTEP.SQUADSETUP_COMPLETE: // for level up
				if ((GameUtility.GetGamePlayer().tutorialStep & 4) > 0) {
					tutorial_step++;
				}
				break;
			case TUTORIALSTEP.LEVELUP_COMPLETE: // for evolve
				if ((GameUtility.GetGamePlayer().tutorialStep & 8) > 0) {
					tutorial_step++;
				}
				break;
			case TUTORIALSTEP.EVOLVE_COMPLETE: // for gacha
				if ((GameUtility.GetGamePlayer().tutorialStep & 32) > 0) {
					tutorial_step++;
				}
				break;
			}
			
			// Writes back the possibly advanced step, so a plain read saves the advance on the
			// player.
			GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = (int)tutorial_step;
			
			return tutorial_step;
		}
		set {
			GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = (int)value;
		}
	}

	public bool HasCompleteGachaTutorial() {
		return GameUtility.GetGamePlayer().hasCompletedGachaTutorial;
	}

	public bool CanStartGachaTutorial() {
		bool completedshogun = false;
		
		// The gacha tutorial becomes available once any completed level has LevelId 5.
		foreach (MLevelStats ml in Service.Get<QuestService>().CompletedLevels) {
			if (ml.LevelId == 5) {
				completedshogun = true;
				break;
			}
		}

		if (completedshogun) {
			return true;
		}
		return false;
	}
	
	public void CompleteGachaTutorial() {
		GameUtility.GetGamePlayer().hasCompletedGachaTutorial = true;
		GameUtility.GetGamePlayer().IsDirty = true;
		m_started = false;

		int step_difficulty_1_to_10 = 9;
		int variant_0_to_3 = 3;
		AnalyticsManager.trackTutorial(step_difficulty_1_to_10, variant_0_to_3);

		TriggerVortex();
	}

	public bool TutorialComplete {
		get {
			// True only after the evolve stage is passed and the gacha flag is set.
			return (int)CurrentTutorialStep > (int)TUTORIALSTEP.EVOLVE && GameUtility.GetGamePlayer().hasCompletedGachaTutorial;
		}
	}

	public bool TutorialStepCompleted(TUTORIALSTEP tutorial_step) {
		return (int)CurrentTutorialStep > (int)tutorial_step;
	}
	
	void Awake() {
		m_HUD = Service.Get<HUDService>();
	}
	
	void Start() {
		// Each check does nothing unless the current step is the one it handles.
		CheckEvolveComplete();
		CheckLevelComplete();
	}

	void CheckEvolveComplete() {
		if (CurrentTutorialStep != TUTORIALSTEP.EVOLVE) 
			return;

		Dictionary<string, Unit> unit_dict = GameUtility.GetGamePlayer().units;
		bool foundfire = false;
		
		foreach (KeyValuePair<string, Unit> unit in unit_dict)
		{
			if (unit.Value.unit_id == YELLOW) {
				foundfire = true;
				break;
			}
		}

		// During the evolve step, owning no YELLOW unit ends the step.
		if (!foundfire)  {
			EndCurrentTutorial();
		}
	}

	void CheckLevelComplete() {
		if (CurrentTutorialStep != TUTORIALSTEP.LEVELUP)
			return;
		
		Dictionary<string, Unit> unit_dict = GameUtility.GetGamePlayer().units;
		
		bool founddude = false;
		foreach (KeyValuePair<string, Unit> unit in unit_dict)
		{
			// The level-up step counts as done once a YELLOW unit is at exactly level 10.
			if (unit.Value.unit_id == YELLOW && unit.Value.GetCurrentLevel() == 10) {
				founddude = true;
				break;
			}
		}

		if (founddude) {
			EndCurrentTutorial();
		}
	}

	public void InitDialogue(HiroPrompt Dialogue) {
		m_dialogue = Dialogue;
		m_started = true;
	}

	public void ForwardProgress() {
		if (m_dialogue != null) {
			m_dialogue.ForwardProgress();
		}
	}

	public void ReverseProgress() {
		if (m_dialogue != null) {
			m_dialogue.ReverseProgress();
		}
	}

	public void HideDialogue(bool value, bool arrow = false) {
		if (m_dialogue != null) {
			m_dialogue.HideDialogue(value, arrow);
		}
	}

	public int GetTutorialProgress() {
		if (m_dialogue != null) {
			return m_dialogue.GetProgress();
		}
		// Without a prompt the progress reported is int.MaxValue.
		return int.MaxValue;
	}

	public void EndCurrentTutorial(bool closepopup = true) {	
		// Raises the raw stored step first, so the read below sees the completion value and may
		// advance further by flags: LEVELUP (4) becomes LEVELUP_COMPLETE (5), and with flag 8 set
		// the read returns EVOLVE (6), which matches no case and sends no analytics.
		GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL + 1;

		int step_difficulty_1_to_10 = 99;
		int variant_0_to_3 = 99;
		bool is_complete = false;
		switch (CurrentTutorialStep) 
		{
		case TUTORIALSTEP.SQUADSETUP_COMPLETE:
			variant_0_to_3 = 3;// dismissed
			is_complete = true;
			step_difficulty_1_to_10 = 6;
			break;
		case TUTORIALSTEP.LEVELUP_COMPLETE:
			variant_0_to_3 = 4;
			is_complete = true;
			step_difficulty_1_to_10 = 7;
			break;
		case TUTORIALSTEP.EVOLVE_COMPLETE:
			variant_0_to_3 = 3;// dismissed
			is_complete = true;
			step_difficulty_1_to_10 = 8;
			AnalyticsManager.trackFirstTimeUserTeamExperience(16, "dismiss_octane_info");
			TriggerVortex();
			break;
		case TUTORIALSTEP.GACHA_COMPLETE:
			variant_0_to_3 = 3;// dismissed
			is_complete = true;
			step_difficulty_1_to_10 = 9;
			break;
		}
		if (is_complete) {
			AnalyticsManager.trackTutorial(step_difficulty_1_to_10, variant_0_to_3);
		}

		// Stores the step exactly as read, which can be one past the value incremented above.
		GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = (int)CurrentTutorialStep;
		GameUtility.GetGamePlayer().IsDirty = true;
		// Releases the HUD lock held under KEY.
		m_HUD.Unlock(KEY);
		HideDialogue(true);
		m_started = false;
		if(closepopup)
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		// Refreshes the notification for the new step.
		CheckIndicatorHighLight();
	}
	
	public void SkipTutorial() {
		// TOTAL_STEPS matches no case in the getter, so it stays put and every step counts as
		// completed; the gacha flag is left unchanged, so TutorialComplete still needs it.
		CurrentTutorialStep = TUTORIALSTEP.TOTAL_STEPS;
	}
	
	public bool AddXpUnits() {
		if (!m_addedUnit) {
			// Grants the XP unit only while the level-up step is current, returning true on the
			// call that adds it.
			if (CurrentTutorialStep == TUTORIALSTEP.LEVELUP) {
				GamePlayer player = GameUtility.GetGamePlayer();
				m_addedLevelUnit = player.AddUnit(XP_UNIT);
				m_addedUnit = true;
				return true;
			}
		}
		return false;
	}
	
	public bool AddYellowUnit() {
		if (!m_unitAdded) {
			if (CurrentTutorialStep == TUTORIALSTEP.SQUADSETUP) {
				GamePlayer player  = GameUtility.GetGamePlayer();
				Unit yellow = player.AddUnit(YELLOW);
				// Locks the granted unit and saves its ID as the player's starterUnitId, which
				// YellowID and AddedSquadUnit read back.
				yellow.is_locked = true;
				YellowID = yellow.ID;
				m_unitAdded = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The highest flag set gives a stage count (8 gives 3, 4 gives 2, 2 gives 1), then the number
	/// of the current _COMPLETE step is subtracted; e.g. flags 4 at SQUADSETUP_COMPLETE give 2
	/// minus 1 = 1, so the notification shows. Past EVOLVE_COMPLETE it is always hidden.
	/// </summary>
	public void CheckIndicatorHighLight() {
		int notificationcount = 0;
		if ((int)CurrentTutorialStep > (int)TUTORIALSTEP.EVOLVE_COMPLETE) {
			Service.Get<HUDService>().EnableTutorialNotification(false);
			return;
		}

		if ((GameUtility.GetGamePlayer().tutorialStep & 8) > 0) { //EVOLVE
			notificationcount = 3;
		}
		else if ((GameUtility.GetGamePlayer().tutorialStep & 4) > 0) { //LEVELUP
			notificationcount = 2;
		}
		else if ((GameUtility.GetGamePlayer().tutorialStep & 2) > 0) { //SQUADSETUP
			notificationcount = 1;
		}

		if (CurrentTutorialStep == TUTORIALSTEP.EVOLVE_COMPLETE) {
			notificationcount = notificationcount -3;
		}
		else if (CurrentTutorialStep == TUTORIALSTEP.LEVELUP_COMPLETE) {
			notificationcount = notificationcount -2;
		}
		else if (CurrentTutorialStep == TUTORIALSTEP.SQUADSETUP_COMPLETE) {
			notificationcount = notificationcount -1;
		}

		if (notificationcount > 0) {
			Service.Get<HUDService>().EnableTutorialNotification(true);
		}
		else {
			Service.Get<HUDService>().EnableTutorialNotification(false);
		}
	}

	public void SetVortexDelegate(EventsVortexHandler vortex_delegate) {
		m_vortex_delegate = vortex_delegate;
	}

	private void TriggerVortex() {
		// Fires only when both the evolve stage and the gacha tutorial are done and a delegate has
		// been set.
		if (TutorialComplete && m_vortex_delegate != null) {
			m_vortex_delegate.InitVortex();
		}
	}
}
