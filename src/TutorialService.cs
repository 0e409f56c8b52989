/*
 * Drives a staged tutorial whose current stage is an integer stored on the game player
 * (UNIT_MANAGEMENT_TUTORIAL). The stage moves on through EndCurrentTutorial, or inside the
 * CurrentTutorialStep getter when bits are already set in the player's tutorialStep field. Screens
 * pass their HiroPrompt to InitDialogue and then drive it through ForwardProgress, ReverseProgress
 * and HideDialogue. The gacha stage is tracked by a separate player flag and closed by
 * CompleteGachaTutorial. Each stage end marks the player dirty, unlocks HUD tabs, sends analytics
 * and refreshes the HUD notification. CheckForForceTutorial shows at most one offer or forced
 * popup per call and locks the HUD, and both completion paths undo those locks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class TutorialService : EvbeDor.CSingleton {
    /// <summary>
    /// Steps are compared with &gt; and advanced with ++ by their ordinal, so each stage must stay
    /// directly followed by its _COMPLETE value and the order must not change; TOTAL_STEPS lies
    /// past every stage and is what SkipTutorial stores.
    /// </summary>
    public enum TUTORIALSTEP {
        START,
        START_COMPLETE,
        SQUADSETUP,
        SQUADSETUP_COMPLETE,
        LEVELUP,
        LEVELUP_COMPLETE,
        EVOLVE,
        EVOLVE_COMPLETE,
        GACHA,
        GACHA_COMPLETE,
        TOTAL_STEPS,
        PUZZLE_INTERACTION = START	// the battle tutorial, played while the player's tutorialStep is still 0
    };
    
    private EventsVortexHandler m_vortex_delegate = null;
    private const uint XP_UNIT = 206;

    /// <summary>
    /// Force flags are public and set from outside; CheckForForceTutorial reads them in a fixed
    /// priority and DisableAllForceTutorial clears them together.
    /// </summary>
    public bool m_forceSquadTutorial = false;
    public bool m_forceLevelTutorial = false;
    public bool m_forceEvolveTutorial = false;
    public bool m_forceGachaTutorial = false;
    public bool m_showPlayerLevelUpHintPopup = false;
    public bool m_jumpToLevelup = false;
    public bool m_jumpToEvolve = false;

    /// <summary>
    /// Saved by CheckForForceTutorial so that finishing a step can re-enable touch on the same
    /// handler whose touch it disabled.
    /// </summary>
    private HQuestHandler m_questHandler = null;

    //based on unit management tutorial
    private List<uint> m_starterUnits = new List<uint>(new uint[] { 61, 94, 79 });
    private Unit m_addedSquadUnit; //unit used to complete squad setup
    private Unit m_addedLevelUnit; //unit used to complete level up
    private Unit m_addedLevelUnit2; //another for some more xp :P

    public readonly string KEY = "TUTORIAL";

    private HiroPrompt m_dialogue = null;
    private HUDService m_HUD = null;
    private bool m_started = false;
    /// <summary>
    /// Both guards live only in memory, so AddXpUnits and AddYellowUnit each add at most one unit
    /// per service instance, not per saved player.
    /// </summary>
    private bool m_addedUnit = false;
    private bool m_unitAdded = false;

    //arrow pos for giftbox
    private Vector3 m_arrowpos = new Vector3(999999, 999999, 999999);
    
    #region Initialization
    /// <summary>
    /// HUDService is cached here because Start can reach EndCurrentTutorial, which uses m_HUD, and
    /// Unity runs Awake before Start.
    /// </summary>
    void Awake() {
        m_HUD = Service.Get<HUDService>();
    }

    void Start() {
        CheckEvolveComplete();
        CheckLevelComplete();
    }

    /// <summary>
    /// At start-up, a player stored at EVOLVE who owns no unit with unit_id 7 (the id AddYellowUnit
    /// adds) is moved on through EndCurrentTutorial; any other step returns at once.
    /// </summary>
    void CheckEvolveComplete() {
        if (CurrentTutorialStep != TUTORIALSTEP.EVOLVE) return;

        Dictionary<string, Unit> units = GameUtility.GetGamePlayer().units;
        bool evolution_found = false;
        foreach (KeyValuePair<string, Unit> unit in units) {
            if (unit.Value.unit_id == 7) {
                evolution_found = true;
                break;
            }
        }
        if (!evolution_found) {
            EndCurrentTutorial(true);
        }
    }
    /// <summary>
    /// Runs only at the LEVELUP stage: if a unit with unit_id 7 is already at level 10, that stage
    /// is ended and the player moves to LEVELUP_COMPLETE.
    /// </summary>
    void CheckLevelComplete() {
        if (CurrentTutorialStep != TUTORIALSTEP.LEVELUP)
            return;

        Dictionary<string, Unit> units = GameUtility.GetGamePlayer().units;
        bool level_found = false;
        foreach (KeyValuePair<string, Unit> unit in units) {
            if (unit.Value.unit_id == 7 && unit.Value.GetCurrentLevel() == 10) {
                level_found = true;
                break;
            }
        }
        if (level_found) {
            EndCurrentTutorial(true);
        }
    }

    public HiroPrompt Dialogue { get { return m_dialogue; } }
    public Vector3 ArrowPosition { get { return m_arrowpos; } set { m_arrowpos = value; } }
    #endregion Initialization

    #region UnitManagement

    //ID of selected unit for tutorial
    public uint YellowID {
        get {
            // starterUnitId is an int on the player; Convert.ToUInt32 throws OverflowException
            // when it is negative, and the setter's cast stores ids above int.MaxValue as negative
            // numbers.
            return Convert.ToUInt32(GameUtility.GetGamePlayer().starterUnitId);
        }
        set {
            GameUtility.GetGamePlayer().starterUnitId = (int)value;
        }
    }

    //List of possible units for squad setup (w/ plasma pistol)
    public List<uint> StarterUnits {
        // Returns the service's own list, so a caller that modifies it changes the starter set for
        // every later reader.
        get {
            return m_starterUnits;
        }
    }
    //Added unit to complete tutorial
    public Unit AddedSquadUnit {
        get {
            // Looked up afresh from starterUnitId on every read, so it follows whatever YellowID
            // was last set to, including the unit AddYellowUnit created.
            uint unit_id = Convert.ToUInt32(GameUtility.GetGamePlayer().starterUnitId);

            m_addedSquadUnit = GameUtility.GetGamePlayer().GetUnit(unit_id);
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

    /// <summary>
    /// Reading the step can advance it. When the stored value is a _COMPLETE step and the matching
    /// bit of tutorialStep (2, 4, 8 or 32) is set, the next stage is returned and written back. For
    /// example stored 3 (SQUADSETUP_COMPLETE) with tutorialStep 6 has bit 4 set, so LEVELUP (4) is
    /// returned and stored. At most one step is added per read; the plain stages, GACHA_COMPLETE
    /// and TOTAL_STEPS come back unchanged.
    /// </summary>
    public TUTORIALSTEP CurrentTutorialStep {
        get {
            TUTORIALSTEP step = (TUTORIALSTEP)GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL;

            switch (step) {
                case TUTORIALSTEP.START_COMPLETE:
                    if ((GameUtility.GetGamePlayer().tutorialStep & 2) > 0)
                        step++;
                    break;
                case TUTORIALSTEP.SQUADSETUP_COMPLETE:
                    if ((GameUtility.GetGamePlayer().tutorialStep & 4) > 0)
                        step++;
                    break;
                case TUTORIALSTEP.LEVELUP_COMPLETE:
                    if ((GameUtility.GetGamePlayer().tutorialStep & 8) > 0)
                        step++;
                    break;
                case TUTORIALSTEP.EVOLVE_COMPLETE:
                    if ((GameUtility.GetGamePlayer().tutorialStep & 32) > 0)
                        step++;
                    break;
                default:
                    break;
            }
            // The write happens on every read, even when nothing changed, so the getter always
            // touches the player data.
            GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = (int)step;
            return step;
        }
        set {
            GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = (int)value;
        }
    }

    public bool HasCompleteAllySelectTutorial() {
        return GameUtility.GetGamePlayer().hasCompletedAllySelectTutorial;
    }

    public bool HasCompleteGachaTutorial() {
        return GameUtility.GetGamePlayer().hasCompletedGachaTutorial;
    }

    /// <summary>
    /// True only when the quest service lists level 5 among completed levels; an empty list gives
    /// false.
    /// </summary>
    public bool CanStartGachaTutorial() {
        var hasCompletedNormalLevel = false;

        foreach (var level in EvbeDor.Service.Get<QuestService>().CompletedLevels) {
            if (level.LevelId == 5) {
                hasCompletedNormalLevel = true;
                break;
            }
        }
        if (hasCompletedNormalLevel) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// The gacha flag is set before TriggerVortex so that TutorialComplete can already hold there;
    /// the vortex then starts only if the stage counter is also past EVOLVE.
    /// </summary>
    public void CompleteGachaTutorial() {
        GameUtility.GetGamePlayer().hasCompletedGachaTutorial = true;
        GameUtility.GetGamePlayer().IsDirty = true;
        m_started = false;

        // track gacha tutorial end

        int step_number = 9;
        int step_status = 3;
        AnalyticsManager.trackTutorial(step_number, step_status);

        TriggerVortex();
        
        //if forcegachaTutorial, dont forget to disable it
        if (IsForceTutorialEnabled()) {
            DisableAllForceTutorial();
            EvbeDor.Service.Get<HUDService>().Unlock("force_tutorial", HUDHandler.HUDTabs.AllTab);
            EvbeDor.Service.Get<HUDService>().SetPrismLock(false);
            if (m_questHandler != null) {
                m_questHandler.EnableTouch(true);
            }
        }

        if (TutorialComplete) {
            AnalyticsManager.trackTutorialComplete();
        }
    }

    /// <summary>
    /// Counts as finished once the stage counter reaches EVOLVE_COMPLETE or later and the separate
    /// gacha flag is set; the GACHA stages of the counter play no part.
    /// </summary>
    public bool TutorialComplete {
        get {
            return ((int)CurrentTutorialStep > (int)TUTORIALSTEP.EVOLVE) && GameUtility.GetGamePlayer().hasCompletedGachaTutorial;
        }
    }

    /// <summary>
    /// Strictly greater: a step counts as completed only once the counter has moved past it, e.g.
    /// counter LEVELUP (4) makes SQUADSETUP_COMPLETE (3) true but LEVELUP false.
    /// </summary>
    public bool TutorialStepCompleted(TUTORIALSTEP tutorial_step) {
        TUTORIALSTEP current_step = CurrentTutorialStep;
        return (int)current_step > (int)tutorial_step;
    }
       
    
    /// <summary>
    /// Marks a tutorial as running; EndCurrentTutorial and CompleteGachaTutorial clear m_started
    /// again but keep the dialogue reference.
    /// </summary>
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
        // Without a dialogue the progress reads as int.MaxValue, so any test of the form progress
        // >= n passes.
        return int.MaxValue;
    }

    /// <summary>
    /// Bumps the stored counter by one, then reads it back through CurrentTutorialStep, which may
    /// advance it one more step. It then persists the player, releases the KEY HUD lock, hides the
    /// dialogue, optionally closes the top popup, refreshes the notification and tears down any
    /// forced tutorial.
    /// </summary>
    public void EndCurrentTutorial(bool closepopup = true) {
        GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL++;

        // track tutorial-step end
        int step_number = 99;
        int step_status = 99;
        bool track = false;
        // Analytics go out only when the read-back lands on a _COMPLETE step. If the getter has
        // already moved past it because the matching tutorialStep bit was set, nothing is tracked:
        // stored SQUADSETUP (2) becomes 3, but with bit 4 set the getter returns LEVELUP and no
        // event is sent.
        switch (CurrentTutorialStep) {
            case TUTORIALSTEP.SQUADSETUP_COMPLETE:
                step_status = 3;
                track = true;
                step_number = 6;
                break;
            case TUTORIALSTEP.LEVELUP_COMPLETE:
                step_status = 4;
                track = true;
                step_number = 7;
                break;
            case TUTORIALSTEP.EVOLVE_COMPLETE:
                step_status = 3;
                track = true;
                step_number = 8;
                AnalyticsManager.trackFirstTimeUserTeamExperience(16, "dismiss_octane_info");
                // The vortex starts here only if the gacha flag is already set; otherwise
                // CompleteGachaTutorial starts it, so whichever of the two finishes last triggers
                // it.
                TriggerVortex();
                break;
            case TUTORIALSTEP.GACHA_COMPLETE:
                step_status = 3;
                track = true;
                step_number = 9;
                break;
        }
        if (track) {
            AnalyticsManager.trackTutorial(step_number, step_status);
        }

        // Stores the read-back step; the getter has already written the same value.
        GameUtility.GetGamePlayer().UNIT_MANAGEMENT_TUTORIAL = (int)CurrentTutorialStep;

        GameUtility.GetGamePlayer().IsDirty = true;
        m_HUD.Unlock(KEY, HUDHandler.HUDTabs.AllTab);
        HideDialogue(true, false);
        m_started = false;
        if (closepopup) {
            EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
        }

        #region CHECK FOR INDICATOR HIGHLIGHT
        CheckIndicatorHighLight();
        #endregion CHECK FOR INDICATOR HIGHLIGHT

        // disable all tutorial after tutorial is complete
        if (IsForceTutorialEnabled()) {
            DisableAllForceTutorial();
            // The forced-tutorial lock has its own key, separate from KEY released above, so both
            // must be released; the unlock covers all tabs, not only the one that was locked.
            EvbeDor.Service.Get<HUDService>().Unlock("force_tutorial", HUDHandler.HUDTabs.AllTab);
            EvbeDor.Service.Get<HUDService>().SetPrismLock(false);
            if (m_questHandler != null) {
                m_questHandler.EnableTouch(true);
            }
        }

        // Checked at the end of every call, so the event is sent on any call that leaves the
        // tutorial finished.
        if (TutorialComplete) {
            AnalyticsManager.trackTutorialComplete();
        }
    }
    
    /// <summary>
    /// Jumps straight to TOTAL_STEPS and sets the gacha flag, which makes TutorialComplete true; no
    /// step analytics, HUD unlocks or force cleanup run on this path.
    /// </summary>
    public void SkipTutorial() {
        CurrentTutorialStep = TUTORIALSTEP.TOTAL_STEPS;
        GamePlayer player = GameUtility.GetGamePlayer();
        if (player != null) {
            GameUtility.GetGamePlayer().hasCompletedGachaTutorial = true;
            GameUtility.GetGamePlayer().IsDirty = true;
        }
    }
    public bool AddXpUnits() {
        // Adds one XP_UNIT unit only during LEVELUP and only on the first call; the unit goes into
        // AddedLevelUnit, never AddedLevelUnit2. The return value tells whether a unit was added.
        if (!m_addedUnit && CurrentTutorialStep == TUTORIALSTEP.LEVELUP) {
            GamePlayer player = GameUtility.GetGamePlayer();

            m_addedLevelUnit = player.AddUnit(XP_UNIT, false);
            m_addedUnit = true;
            return true;
        }
        return false;
    }
    public bool AddYellowUnit() {
        // During SQUADSETUP, adds a locked unit with unit_id 7 and stores its ID as the player's
        // starterUnitId, which AddedSquadUnit later resolves.
        if (!m_unitAdded && CurrentTutorialStep == TUTORIALSTEP.SQUADSETUP) {
            GamePlayer player = GameUtility.GetGamePlayer();
            Unit yellowDude = player.AddUnit(7, false);
            yellowDude.is_locked = true;
            YellowID = yellowDude.ID;
            m_unitAdded = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows the HUD tutorial notification while tutorialStep records more finished stages than the
    /// counter reflects; from GACHA onward it is always hidden.
    /// </summary>
    public void CheckIndicatorHighLight() {
        int step_count = 0;

        if ((int)CurrentTutorialStep > (int)TUTORIALSTEP.EVOLVE_COMPLETE) {
            EvbeDor.Service.Get<HUDService>().EnableTutorialNotification(false);
            return;
        }

        //How many steps left before gacha?
        if ((GameUtility.GetGamePlayer().tutorialStep & 8) > 0) {
            step_count = 3;
        }else if ((GameUtility.GetGamePlayer().tutorialStep & 4) > 0) {
            step_count = 2;
        }else if ((GameUtility.GetGamePlayer().tutorialStep & 2) > 0) {
            step_count = 1;
        }

        //Precaution for remembering Tutorial step
        if (CurrentTutorialStep == TUTORIALSTEP.EVOLVE_COMPLETE) {
            // The highest set bit gives the finished stages (8 gives 3, 4 gives 2, 2 gives 1), and
            // the current _COMPLETE step subtracts what the counter already covers. Example:
            // tutorialStep 14 gives 3; at EVOLVE_COMPLETE this drops to 0 and the notification
            // hides, while at LEVELUP nothing is subtracted and it shows.
            step_count -= 3;
        } else if (CurrentTutorialStep == TUTORIALSTEP.LEVELUP_COMPLETE) {
            step_count -= 2;
        } else if (CurrentTutorialStep == TUTORIALSTEP.SQUADSETUP_COMPLETE) {
            step_count -= 1;
        }
        
        //Make the notification there only if at least one step left.
        if (step_count > 0) {
            EvbeDor.Service.Get<HUDService>().EnableTutorialNotification(true);
        } else {
            //Otherwise Remove it
            EvbeDor.Service.Get<HUDService>().EnableTutorialNotification(false);
        }
    }

    public void SetVortexDelegate(EventsVortexHandler vortex_delegate) {
        m_vortex_delegate = vortex_delegate;
    }
    /// <summary>
    /// Does nothing until TutorialComplete holds and a delegate has been registered through
    /// SetVortexDelegate.
    /// </summary>
    private void TriggerVortex() {
        if (TutorialComplete && m_vortex_delegate != null) {
            m_vortex_delegate.InitVortex();
        }
    }

    // begin: force tutorial for new users that just finished their first full normal level
    public void DisableAllForceTutorial() {
        m_forceSquadTutorial = false;
        m_forceLevelTutorial = false;
        m_forceEvolveTutorial = false;
        m_forceGachaTutorial = false;
        // The hint-popup flag is cleared with the rest, although IsForceTutorialEnabled does not
        // count it.
        m_showPlayerLevelUpHintPopup = false;
    }

    public bool IsForceTutorialEnabled() {
        if (m_forceSquadTutorial || m_forceLevelTutorial || m_forceEvolveTutorial || m_forceGachaTutorial)
            return true;
        return false;
    }

    /// <summary>
    /// Keeps the handler, then acts on the first match of: a first-time cash bundle once the
    /// tutorial is complete and GameUtility.CheckForDLC(false) is false, then the level-up hint,
    /// then the squad, level, evolve and gacha force flags. Only one branch runs per call, and none
    /// clears its own flag.
    /// </summary>
    public void CheckForForceTutorial(HQuestHandler questHandler) {
        m_questHandler = questHandler;
        MInAppPurchasePackData firstTimeBundle = Service.Get<IAPService>().GetLatestCashBundle(CashBundleTriggerType.FIRST_TIME);
        if (firstTimeBundle != null && !GameUtility.CheckForDLC(false) && TutorialComplete) {
            m_questHandler.StartCoroutine(WaitForIAPDataToFinish(firstTimeBundle));
        }
        else if (m_showPlayerLevelUpHintPopup) {
            D.Log("Show Player Level Up Hint Popup");
            // With no after-defeat bundle, or before the tutorial is complete, the plain
            // after-defeat popup is shown instead.
            MInAppPurchasePackData cashBundle = Service.Get<IAPService>().GetLatestCashBundle(CashBundleTriggerType.AFTER_BATTLE_DEFEAT);
            if(cashBundle != null && !GameUtility.CheckForDLC(false) && TutorialComplete) {
                EvbeDor.Service.Get<PopupService>().ShowCashBundlePopup(cashBundle);
            }else {
                EvbeDor.Service.Get<PopupService>().ShowAfterDefeatPopup();
            }
        }
        else if (m_forceSquadTutorial) {
            D.Log("Show Force Squad Tutorial Popup");
            // Forced steps block touch on the quest handler, lock the prism and lock the HUD under
            // the force_tutorial key before pointing the popup at a tab; the completion paths undo
            // all three.
            questHandler.EnableTouch(false);
            EvbeDor.Service.Get<HUDService>().SetPrismLock(true);
            EvbeDor.Service.Get<HUDService>().Lock("force_tutorial", HUDHandler.HUDTabs.TeamTab);
            EvbeDor.Service.Get<PopupService>().ShowBaymaxPopup(Text.Get("FORCE_SQUAD_TUTORIAL_TITLE", TextSubjectVerbAgreement.SINGULAR),
                                                                 Text.Get("FORCE_SQUAD_TUTORIAL_BODY", TextSubjectVerbAgreement.SINGULAR),
                                                                 string.Empty, null, HUDHandler.HUDTabs.TeamTab);
        }
        else if (m_forceLevelTutorial) {
            D.Log("Show Level Tutorial Popup");
            questHandler.EnableTouch(false);
            EvbeDor.Service.Get<HUDService>().SetPrismLock(true);
            EvbeDor.Service.Get<HUDService>().Lock("force_tutorial", HUDHandler.HUDTabs.TeamTab);
            EvbeDor.Service.Get<PopupService>().ShowBaymaxPopup(Text.Get("FORCE_LEVEL_TUTORIAL_TITLE", TextSubjectVerbAgreement.SINGULAR),
                                                                 Text.Get("FORCE_LEVEL_TUTORIAL_BODY", TextSubjectVerbAgreement.SINGULAR),
                                                                 string.Empty, null, HUDHandler.HUDTabs.TeamTab);
        }
        else if (m_forceEvolveTutorial) {
            D.Log("Show Evolve Tutorial Popup");
            questHandler.EnableTouch(false);
            EvbeDor.Service.Get<HUDService>().SetPrismLock(true);
            EvbeDor.Service.Get<HUDService>().Lock("force_tutorial", HUDHandler.HUDTabs.TeamTab);
            EvbeDor.Service.Get<PopupService>().ShowBaymaxPopup(Text.Get("FORCE_EVOLVE_TUTORIAL_TITLE", TextSubjectVerbAgreement.SINGULAR),
                                                                 Text.Get("FORCE_EVOLVE_TUTORIAL_BODY", TextSubjectVerbAgreement.SINGULAR),
                                                                 string.Empty, null, HUDHandler.HUDTabs.TeamTab);
        }
        else if (m_forceGachaTutorial) {
            // The gacha popup also needs level 1 among completed levels; without it the call does
            // nothing and flags and locks stay as they were.
            bool hasCompletedNormalLevel = false;

            foreach (var level in EvbeDor.Service.Get<QuestService>().CompletedLevels) {
                if (level.LevelId == 1) {
                    hasCompletedNormalLevel = true;
                    break;
                }
            }
            if (hasCompletedNormalLevel) {
                D.Log("Show Gacha Tutorial Popup");
                questHandler.EnableTouch(false);
                EvbeDor.Service.Get<HUDService>().SetPrismLock(true);
                EvbeDor.Service.Get<HUDService>().Lock("force_tutorial", HUDHandler.HUDTabs.BuildTab);
                EvbeDor.Service.Get<PopupService>().ShowBaymaxPopup(Text.Get("FORCE_GACHA_TUTORIAL_TITLE", TextSubjectVerbAgreement.SINGULAR),
                                                                     Text.Get("FORCE_GACHA_TUTORIAL_BODY", TextSubjectVerbAgreement.SINGULAR),
                                                                     string.Empty, null, HUDHandler.HUDTabs.BuildTab);
            }
        }
    }

    /// <summary>
    /// Runs on the quest handler's MonoBehaviour and polls every 0.2 seconds, with no time limit,
    /// until the store's product list is loaded, then shows the bundle popup.
    /// </summary>
    private System.Collections.IEnumerator WaitForIAPDataToFinish(MInAppPurchasePackData firstTimeCashBundle) {
        D.Log("Waiting for IAP to finish download");
        while (!AppstoreManager.ProductsListLoaded()) {
            yield return new WaitForSeconds(0.2f);
        }
        EvbeDor.Service.Get<PopupService>().ShowCashBundlePopup(firstTimeCashBundle);
        yield return null;
    }
    #endregion UnitManagement
}
