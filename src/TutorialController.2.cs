/*
 * Runs a scripted tutorial over the puzzle board as a list of steps, each described by a
 * serializable TutorialSequence that is found by its stepId. Start finds the popup and the
 * PuzzleMain, sets the step to -1, and advances to step 0; each later advance picks the first
 * unfinished sequence with the next id, or ends the tutorial when none matches. ShowTutorialPopup
 * then fills in the popup text, locks every gem except the listed ones, pulses the matching gems,
 * and may add an overlay. A step ends through OnContinue for tap-to-continue popups, or through
 * HideTutorialPopup from game events, and another advance follows; both paths send each
 * onStepEndCallFunction name to this object's components.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

[System.Serializable]
public class ConvertToSpecial
{
    /// <summary>
    /// Board indices of a gem that is turned into the given special power when its step's popup is
    /// shown.
    /// </summary>
    public int x;
    public int y;
    public Tile.TilePower power;
}

[System.Serializable]
public class TutorialSequence
{
    /// <summary>
    /// Matched against currentTutorialStepId; if several sequences share an id, they are tried in
    /// array order.
    /// </summary>
    public int stepId;
    public string message;
    public bool popupVisible = true;
    /// <summary>
    /// When true, the step waits for the popup's continue button, and board input is removed while
    /// the popup is shown.
    /// </summary>
    public bool tapToContinue = false;
    public bool showNextSequence = false;
    /// <summary>
    /// Board coordinates stored as floats and cast to int indices into gemArray.
    /// </summary>
    public Vector2[] enabledTiles;
    public Vector2[] matchingTiles;
    public GameObject overlayPrefab;
    public ConvertToSpecial[] convertToSpecial;
    /// <summary>
    /// When set, only HideTutorialPopup called with this exact key ends the step.
    /// </summary>
    public string stringTrigger;
    /// <summary>
    /// Method names sent with SendMessage to this object when the step ends, such as
    /// RestorePopupCancel.
    /// </summary>
    public string[] onStepEndCallFunction;
    public bool endTutorialIfBlockerClicked;
    /// <summary>
    /// Set when the popup is hidden; a finished sequence is skipped when stepping and is never
    /// shown again.
    /// </summary>
    public bool isDone = false;
    public bool extraOverlay = false;
}

public class TutorialController : MonoBehaviour {

    public int currentTutorialStepId;
    public bool permanentlyDisableHud = false;
    public bool disableHud = false;
    public bool disableHeroSkill = false;
    public TutorialSequence[] tutorialSequences;

    private TutorialSequence currentTutorialSequence;
    private GameObject tutorialPopup;
    private GameObject extraObject;

    private PuzzleMain puzzle;

    public TutorialNode currentNode;

    public bool tutorialIsDone;

    public bool disableYellowDrop = true;
    public bool disablePurpleDrop = true;

    public void IncrementTutorialStepFromMessage() {
        
        // A step marked endTutorialIfBlockerClicked jumps to the end before advancing.
        if (currentTutorialSequence != null && currentTutorialSequence.endTutorialIfBlockerClicked) {
            ForceEndTutorial();
            IncrementTutorialStep();
        }
        else {
            IncrementTutorialStep();
        }
    }

    public void IncrementTutorialStep(bool sendAnalytics = true)
    {
        if (tutorialIsDone) return;

        // The extra overlay belongs to the step being left, so it is hidden before the step
        // changes.
        if (currentTutorialSequence != null && currentTutorialSequence.extraOverlay)
        {
            if (puzzle.extraTutorialOverlay)
            {
                puzzle.extraTutorialOverlay.SetActive(false);
            }
        }

        currentTutorialStepId++;
        // Cleared first, so that if no sequence has the new id it stays null and the tutorial ends
        // below.
        currentTutorialSequence = null;
        int counter = 0;
        
        foreach (TutorialSequence sequence in tutorialSequences)
        {
            if (sequence == null) continue;

            if (sequence.stepId == currentTutorialStepId && !sequence.isDone) 
            {
                if (sendAnalytics) {
                    // The loop counts halvings until the node value reaches 1, so node 8 gives
                    // level 3 and node 1 gives level 0.
                    int node = (int)currentNode;
                    int level = 0;
                    while (node != 1) {
                        level += 1;
                        node >>= 1;
                    }

                    AnalyticsManager.trackTutorial(level, currentTutorialStepId);
                }
                else {
                    // Don't send analytics
                }

                currentTutorialSequence = sequence;
                break;
            }
            counter++;
        }

        // There are three outcomes: no sequence ends the tutorial and unlocks the board; a step
        // without a popup unlocks the board but keeps the tutorial running; a step with a popup
        // turns the hint off and disables the HUD until the popup is shown.
        if (!IsTutorialHasSequence()) // the tutorial has ended
        {
            tutorialIsDone = true;

            GameObject obj;
            foreach (GameObject cell in puzzle.gemArray)
            {
                // At Start the board is not dealt yet, so its cells are still empty.
                if (cell == null) continue;
                obj = cell;
                // Passing false turns the colliders back on while leaving the sprites at their
                // current color.
                obj.GetComponent<Tile>().SetGemEnabled(true, false);
            }

            // permanentlyDisableHud keeps the HUD off even after the tutorial ends.
            if (!permanentlyDisableHud)
            {
                disableHud = false;
            }

            if (puzzle)
            {
                PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
                if (hint)
                {
                    hint.enabled = true;
                }
                puzzle.AddInput();
            }
        }
        else if (IsTutorialHasSequence() && !IsTutorialHasPopup())
        {
            GameObject obj;
            foreach (GameObject cell in puzzle.gemArray)
            {
                // At Start the board is not dealt yet, so its cells are still empty.
                if (cell == null) continue;
                obj = cell;
                obj.GetComponent<Tile>().SetGemEnabled(true, false);
            }

            if (!permanentlyDisableHud)
            {
                 disableHud = false;
            }

            if (puzzle)
            {
                PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
                if (hint)
                {
                    hint.enabled = true;
                }
                puzzle.AddInput();
            }
        }
        else 
        {
            if (puzzle)
            {
                PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
                if (hint)
                {
                    hint.enabled = false;
                }
            }

            // The board is left as it is here; ShowTutorialPopup locks the gems once the popup
            // appears.
            disableHud = true;
        }
    }

    /// <summary>
    /// Only tap-to-continue steps block.
    /// </summary>
    public bool IsTutorialBlocking()
    {
        if (currentTutorialSequence == null)
        {
            return false;
        }
        else
        {
            if (currentTutorialSequence.tapToContinue) {
                return true;
            }
            else {
                return false;
            }
        }
    }

    public bool IsTutorialHasSequence()
    {
        return !(currentTutorialSequence == null);
    }

    public bool IsTutorialHasPopup() {
        if (currentTutorialSequence != null)
        {
            return currentTutorialSequence.popupVisible;
        }
        return false;
    }

    public void ShowTutorialPopup()
    {
        // Nothing is shown when the step has no popup, when the popup object was not found, or
        // when the step is already done.
        if (!IsTutorialHasPopup()) return;
        if (currentTutorialSequence == null) return;

        if (tutorialPopup == null) return;

       
        if (currentTutorialSequence.isDone) return;

        // On the first step, every component on this object that has an InitExtraTutorialBehavior
        // method, such as HackSkillPopupNoCancel, applies its tutorial change.
        if (currentTutorialStepId == 0) {
            gameObject.SendMessage("InitExtraTutorialBehavior", null, 
                SendMessageOptions.DontRequireReceiver);
        }

        tutorialPopup.SetActive(true);
        UILabel[] componentLabels = tutorialPopup.GetComponentsInChildren<UILabel>(true);
        foreach (UILabel label in componentLabels)
        {
            // Labels are matched by object name, and the step's message is passed through Text.Get
            // before it is displayed.
            if (label.gameObject.name == "TutorialMessage") {
                label.text = Text.Get(currentTutorialSequence.message, TextSubjectVerbAgreement.SINGULAR);
            }
            else if (label.gameObject.name == "TutorialTapToContinue") {
                label.gameObject.SetActive(currentTutorialSequence.tapToContinue);
            } 
        }

        // Every button in the popup is shown only for tap-to-continue steps and is rewired to call
        // OnContinue here.
        UIButtonMessage[] buttons = tutorialPopup.GetComponentsInChildren<UIButtonMessage>(true);
        foreach (UIButtonMessage button in buttons)
        {
            button.gameObject.SetActive(currentTutorialSequence.tapToContinue);
            button.target = gameObject;
            button.functionName = "OnContinue";
        }

        foreach (ConvertToSpecial convertToSpecial in currentTutorialSequence.convertToSpecial)
        {
            if (convertToSpecial == null) continue;
            puzzle.ConvertToSpecialGem(convertToSpecial.power, convertToSpecial.x, convertToSpecial.y);
        }

        GameObject obj;
        // All gems are locked without dimming, then only enabledTiles are unlocked; an empty
        // enabledTiles leaves the whole board locked.
        foreach (GameObject cell in puzzle.gemArray)
        {
            obj = cell;
            obj.GetComponent<Tile>().SetGemEnabled(false, false);
        }

        if (currentTutorialSequence.enabledTiles.Length > 0)
        {
            foreach (Vector2 tile in currentTutorialSequence.enabledTiles)
            {
                // A tile's x and y index the first and second dimensions of gemArray, so (2, 4)
                // unlocks gemArray[2, 4].
                puzzle.gemArray[(int)tile.x, (int)tile.y].GetComponent<Tile>().SetGemEnabled(true, false);
            }
        }

        if (currentTutorialSequence.matchingTiles.Length > 0)
        {
            foreach (Vector2 tile in currentTutorialSequence.matchingTiles)
            {
                PulseGem(puzzle.gemArray[(int)tile.x, (int)tile.y]);
            }
        }

        // Tap-to-continue steps take away board input, so only the popup button can advance them.
        if (currentTutorialSequence.tapToContinue)
        {
            puzzle.RemoveInput();
        }
        else {
            puzzle.AddInput();
        }

        if (currentTutorialSequence.overlayPrefab)
        {
            GameObject overlayPopup = Instantiate(currentTutorialSequence.overlayPrefab) as GameObject;
            // Reparenting keeps the world position, so the prefab's local position, rotation and
            // scale are saved here and restored under the projectile camera.
            Vector3 originalPosition = overlayPopup.transform.localPosition;
            Quaternion originalRotation = overlayPopup.transform.localRotation;
            Vector3 originalScale = overlayPopup.transform.localScale;

            overlayPopup.transform.parent = puzzle.projectileCamera.transform;
            overlayPopup.transform.localPosition = originalPosition;
            overlayPopup.transform.localRotation = originalRotation;
            overlayPopup.transform.localScale = originalScale;

            // Kept so that OnContinue or HideTutorialPopup can destroy the overlay when the step
            // ends.
            extraObject = overlayPopup;

            // The anchors are pointed at the same camera the overlay now hangs under.
            UIAnchor[] labelAnchors = overlayPopup.GetComponentsInChildren<UIAnchor>();
            foreach(UIAnchor anchor in labelAnchors)
            {
                anchor.uiCamera = puzzle.projectileCamera;
            }

            if (currentTutorialSequence.extraOverlay && puzzle.extraTutorialOverlay)
            {
                puzzle.extraTutorialOverlay.SetActive(true);
            }
        }
        else {
            extraObject = null;
        }
        
    }

    void Start() {
        // GetComponentsInChildren puts the root's own Transform at index 0, so index 1 is the
        // root's first descendant.
        GameObject tutorialPopupRoot = GameObject.FindWithTag("TutorialPopupType1");
        if (tutorialPopupRoot)
        {
            Transform[] tutorialPopupChildren = tutorialPopupRoot.GetComponentsInChildren<Transform>(true);
            if (tutorialPopupChildren.Length > 1)
            {
                tutorialPopup = tutorialPopupChildren[1].gameObject;
            }
        }

        // puzzle must be found before the first advance, which may read its gemArray; starting at
        // -1 makes that advance land on step 0.
        currentTutorialStepId = -1;
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        IncrementTutorialStep();

        if (puzzle)
        {
            // With these flags on, purple and yellow gems get a zero drop rate for this scene.
            if (disablePurpleDrop)
            {
                puzzle._purpleDropRate = 0;
            }

            if(disableYellowDrop)
            {
                puzzle._yellowDropRate = 0;
            }
        }
    }

	public void OnContinue() {
        if (tutorialPopup) {
            // The end-of-step functions run before the popup hides and the step advances.
            foreach (string function in currentTutorialSequence.onStepEndCallFunction)
            {
                gameObject.SendMessage(function);
            }
            tutorialPopup.SetActive(false);
            if (extraObject)
            {
                Destroy(extraObject);
            }
            IncrementTutorialStep();
            // The next popup appears half a second later, and only if a next step exists.
            if(currentTutorialSequence != null){
                StartCoroutine(ShowTutorialPopupWithDelay());
            }
        }
    }

    IEnumerator ShowTutorialPopupWithDelay()
    {
        yield return new WaitForSeconds(0.5f);
        ShowTutorialPopup();
    }

    public void HideTutorialPopup()
    {
        HideTutorialPopup(string.Empty);
    }

    public void HideTutorialPopup(string key)
    {
        // A step with a trigger ends only on that exact key, and a step without one ends only on
        // an empty key: for trigger "X", HideTutorialPopup("X") ends the step, but
        // HideTutorialPopup() does not.
        if (currentTutorialSequence.stringTrigger != string.Empty && 
            currentTutorialSequence.stringTrigger != key) return;

        if (currentTutorialSequence.stringTrigger == string.Empty && key != string.Empty) return;

        D.Log("next step", false);

        // Marking the step done stops it from being shown or selected again; the step id itself is
        // not advanced here.
        currentTutorialSequence.isDone = true;
        foreach (string function in currentTutorialSequence.onStepEndCallFunction)
        {
            gameObject.SendMessage(function);
        }

        if (tutorialPopup)
        {
            tutorialPopup.SetActive(false);
        }

        if (extraObject)
        {
            Destroy(extraObject);
        }

    }

    private void PulseGem(GameObject gameObject)
    {
        if (gameObject == null) return;
        // Each pulse grows the gem to 1.25 times its current scale over 0.25 seconds, then returns
        // it over another 0.25 seconds, repeating int.MaxValue times.
        Sequence seq = new Sequence();
        seq.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().
                               Prop("localScale", gameObject.transform.localScale * 1.25f)));
        seq.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().
                            Prop("localScale", gameObject.transform.localScale)));
        seq.loops = int.MaxValue;
        seq.Play();
    }

    public void ForceEndTutorial() {
        HideTutorialPopup(currentTutorialSequence != null ? currentTutorialSequence.stringTrigger : string.Empty);
        // The next IncrementTutorialStep moves the id to tutorialSequences.Length; while step ids
        // stay below that, no sequence matches and the tutorial ends.
        currentTutorialStepId = tutorialSequences.Length-1;
    }
}
