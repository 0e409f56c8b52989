/*
 * Drives a scripted tutorial as a sequence of steps, each selected by stepId. Start sets the step
 * id to -1 and advances to step 0. IncrementTutorialStep picks the next unfinished sequence with
 * the matching id and decides whether input, hints and the HUD are free or restricted.
 * ShowTutorialPopup then displays the message, locks every gem except the listed ones and pulses
 * the gems to match. A step ends either through OnContinue (tap to continue) or through
 * HideTutorialPopup with a matching trigger key. Both run the step's end functions by SendMessage
 * on this object. The tutorial is done when no sequence matches the next id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

/// <summary>
/// A board cell, given by x and y, and the special power its gem is turned into when the step is
/// shown.
/// </summary>
[Serializable]
public class ConvertToSpecial
{
    public int x;
    public int y;
    public Tile.TilePower power;
};

[Serializable]
public class TutorialSequence
{
    /// <summary>
    /// Steps are looked up by this id, not by array position. Several entries can share an id; the
    /// first one not yet done is used.
    /// </summary>
    public int stepId;
    public string message;
    public bool tapToContinue;
    public bool showNextSequence;
    /// <summary>
    /// Board coordinates are stored as floats and cast to int to index gemArray. When enabledTiles
    /// is not empty, only these gems stay movable and player input stays on.
    /// </summary>
    public Vector2[] enabledTiles;
    public Vector2[] matchingTiles;
    public GameObject overlayPrefab;
    public ConvertToSpecial[] convertToSpecial;
    /// <summary>
    /// When set, the popup only closes through HideTutorialPopup called with this exact key.
    /// </summary>
    public string stringTrigger;
    /// <summary>
    /// Names of methods sent with SendMessage to this object when the step ends, whether by tap or
    /// by trigger.
    /// </summary>
    public string[] onStepEndCallFunction;
    public bool endTutorialIfBlockerClicked;
    /// <summary>
    /// Set when the step closes through HideTutorialPopup. A done sequence is skipped when steps
    /// advance and is never shown again.
    /// </summary>
    public bool isDone = false;
    public bool popupVisible = true;
    public bool extraOverlay = false;
    public bool isEmpty = false;
    /// <summary>
    /// Stops the same sequence being shown twice, for example when both OnContinue's delayed show
    /// and another caller request it.
    /// </summary>
    public bool isAlreadyShown = false;
};

public class TutorialController : MonoBehaviour
{
    public int currentTutorialStepId = 0;
    public bool disableHud = false;
    public bool permanentlyDisableHud = false;
    public bool disableHeroSkill = false;
    public TutorialSequence[] tutorialSequences;

    private TutorialSequence currentTutorialSequence = null;
    private GameObject tutorialPopup;
    private GameObject extraObject;
    private PuzzleMain puzzle;

    public TutorialNode currentNode;
    public bool tutorialIsDone = false;
    public bool disableYellowDrop = true;
    public bool disablePurpleDrop = true;

    /// <summary>
    /// Sets the popup's height for the current node and step. Node0 and Node4 take their y from
    /// per-step arrays indexed by step id, so they cover steps 0 to 9 and 0 to 3. The other listed
    /// nodes use one fixed y, and any node not listed keeps the current position.
    /// </summary>
    void UpdateTutorialPopupPos()
    {
        Vector3 newPos = tutorialPopup.transform.localPosition;
        switch ( currentNode )
        {
            case TutorialNode.Node0:
            {
                float[] posArr = {612, 520, 612, 520, 430, 580, 580, 520, 430, 612 };
                newPos.y = posArr[ currentTutorialStepId ];
                
                break;
            }
            case TutorialNode.Node1:
            {
                newPos.y = 612;
                break;
            }
            case TutorialNode.Node2:
            {
                newPos.y = 520;
                break;
            }
            case TutorialNode.Node3:
            {
                newPos.y = 612;
                break;
            }
            case TutorialNode.Node4:
            {
                float[] posArr = { 520, 458, 455, 295 };
                newPos.y = posArr[ currentTutorialStepId ];
                break;
            }
            case TutorialNode.Node5:
            {
                newPos.y = 450;
                break;
            }
        }
        tutorialPopup.transform.localPosition = newPos;
    }

    /// <summary>
    /// When the current step is marked endTutorialIfBlockerClicked, the tutorial is ended before
    /// advancing. ForceEndTutorial jumps the step id to the last index, so the advance looks for
    /// the id just past the end.
    /// </summary>
    public void IncrementTutorialStepFromMessage()
    {
        if (currentTutorialSequence != null && currentTutorialSequence.endTutorialIfBlockerClicked)
        {
            ForceEndTutorial();
            IncrementTutorialStep(true);
        }
        else
        {
            IncrementTutorialStep(true);
        }
    }

    /// <summary>
    /// Returns at once once the tutorial is done. Otherwise it advances the id, picks the matching
    /// sequence and applies one of three input states. With no sequence, the tutorial ends and
    /// everything is freed. With a sequence that has no popup, the board and HUD are freed without
    /// ending the tutorial. With a popup, hints and the HUD are locked and input stays on only if
    /// some tiles are enabled.
    /// </summary>
    public void IncrementTutorialStep(bool sendAnalytics = true)
    {
        if (tutorialIsDone)
        {
            return;
        }

        // The extra overlay belongs to the step being left, so it is hidden before
        // currentTutorialSequence is replaced.
        if (currentTutorialSequence != null && currentTutorialSequence.extraOverlay && puzzle.extraTutorialOverlay)
        {
            puzzle.extraTutorialOverlay.SetActive(false);
        }

        currentTutorialStepId++;
        currentTutorialSequence = null;

        int index = 0;
        foreach (var sequence in tutorialSequences)
        {
            if (sequence != null 
                && sequence.stepId == currentTutorialStepId 
                && sequence.isDone == false)
            {
                if (sendAnalytics == true)
                {
                    int value = 0;
                    // Counts how many right shifts bring the node value down to 1. For a node
                    // value of 8: 8, 4, 2, 1 gives 3, which is the index sent to analytics.
                    for (uint i = (uint)currentNode; i != 1; ++value)
                        i >>= 1;

                    AnalyticsManager.trackTutorial(value, currentTutorialStepId);
                }

                currentTutorialSequence = sequence;
                break;
            }

            ++index;
        }

        if ( !IsTutorialHasSequence() )
        {
            tutorialIsDone = true;

            // No sequence has the new id, so the tutorial is finished. Every gem is unlocked, the
            // HUD comes back unless it is meant to stay hidden, and hints and input are turned
            // back on.
            foreach( var go in puzzle.gemArray )
            {
                // At Start the board is not dealt yet, so its cells are still empty.
                if ( go == null ) continue;
                var tile = go.GetComponent< Tile >();
                tile.SetGemEnabled( true );
            }

            if ( !permanentlyDisableHud )
            {
                disableHud = false;
            }

            if ( puzzle )
            {
                PuzzleHint ph = puzzle.GetComponent< PuzzleHint >();
                if ( ph )
                    ph.enabled = true;

                puzzle.AddInput();
            }
        }
        else if ( IsTutorialHasSequence() && !IsTutorialHasPopup() )
        {
            foreach( var go in puzzle.gemArray )
            {
                // At Start the board is not dealt yet, so its cells are still empty.
                if ( go == null ) continue;
                var tile = go.GetComponent< Tile >();
                tile.SetGemEnabled( true );
            }

            if ( !permanentlyDisableHud )
            {
                disableHud = false;
            }

            if ( puzzle )
            {
                PuzzleHint ph = puzzle.GetComponent< PuzzleHint >();
                if ( ph )
                    ph.enabled = true;

                puzzle.AddInput();
            }
        }
        else
        {
            // A step with a popup. Hints are switched off so they do not point away from the
            // scripted move, and the HUD is hidden.
            if ( puzzle )
            {
                if ( currentTutorialSequence != null && currentTutorialSequence.enabledTiles.Length > 0 )
                {
                    puzzle.AddInput();
                }

                PuzzleHint ph = puzzle.GetComponent< PuzzleHint >();
                if ( ph )
                    ph.enabled = false;
            }

            disableHud = true;
        }
    }

    /// <summary>
    /// Only tap-to-continue steps block; steps that wait for a move or a trigger return false.
    /// </summary>
    public bool IsTutorialBlocking()
    {
        if (currentTutorialSequence == null)
        {
            return false;
        }
        if (currentTutorialSequence.tapToContinue == true)
        {
            return true;
        }
        return false;
    }

    public bool IsTutorialHasSequence()
    {
        return currentTutorialSequence != null;
    }

    public bool IsTutorialHasPopup()
    {
        return (currentTutorialSequence != null) && currentTutorialSequence.popupVisible;
    }

	/// <summary>
	/// Does nothing when there is no sequence, no popup object, or the sequence is already done or
	/// shown. The order of the later steps matters. All gems are first locked, then only
	/// enabledTiles are unlocked. Input is then removed for tap-to-continue steps and added
	/// otherwise.
	/// </summary>
	public void ShowTutorialPopup()
	{
		if (IsTutorialHasPopup() == false)
		{
			return;
		}
		
		if (currentTutorialSequence == null)
		{
			return;
		}
		
		if (tutorialPopup == null)
		{
			return;
		}

        if ( currentTutorialSequence.isDone )
        {
            return;
        }

        if ( currentTutorialSequence.isAlreadyShown )
        {
            return;
        }

		if (currentTutorialStepId == 0)
		{
			// At step 0, sibling components on this object receive InitExtraTutorialBehavior.
			// DontRequireReceiver keeps this from failing when no component handles it.
			gameObject.SendMessage("InitExtraTutorialBehavior", null, SendMessageOptions.DontRequireReceiver);
		}

        currentTutorialSequence.isAlreadyShown = true;

		tutorialPopup.SetActive(true);
		
		UILabel[] labels = tutorialPopup.GetComponentsInChildren<UILabel>(true);

        UpdateTutorialPopupPos();

		foreach (var label in labels)
		{
            if (label.gameObject.name == "TutorialMessage")
            {
                label.text = Text.Get(currentTutorialSequence.message, TextSubjectVerbAgreement.SINGULAR);
            }
            else if (label.gameObject.name == "TutorialTapToContinue")
            {
			    label.gameObject.SetActive(currentTutorialSequence.tapToContinue);
            }
		}

		UIButtonMessage[] buttons = tutorialPopup.GetComponentsInChildren<UIButtonMessage>(true);

		foreach (var button in buttons)
		{
		    // The continue buttons are only shown on tap-to-continue steps, and each is rewired to
		    // call OnContinue on this object.
		    button.gameObject.SetActive(currentTutorialSequence.tapToContinue);
		    button.target = gameObject;
		    button.functionName = "OnContinue";
		}

        foreach (var item in currentTutorialSequence.convertToSpecial)
        {
            if (item != null)
            {
                puzzle.ConvertToSpecialGem(item.power, item.x, item.y);
            }
        }

        foreach( var go in puzzle.gemArray )
        {
            var tile = go.GetComponent< Tile >();
            tile.SetGemEnabled( false );
        }

        if ( currentTutorialSequence.enabledTiles.Length > 0 )
        {
            foreach ( var vec in currentTutorialSequence.enabledTiles )
            {
                puzzle.gemArray[ (int)vec.x, (int)vec.y ].GetComponent< Tile >()
                    .SetGemEnabled( true );
            }
        }

        if ( currentTutorialSequence.matchingTiles.Length > 0 )
        {
            foreach ( var vec in currentTutorialSequence.matchingTiles )
            {
                PulseGem( puzzle.gemArray[ (int)vec.x, (int)vec.y ] );
            }
        }

        if ( currentTutorialSequence.tapToContinue )
        {
            puzzle.RemoveInput();
        }
        else
        {
            puzzle.AddInput();
        }

		if (currentTutorialSequence.overlayPrefab)
        {
			// Setting the parent keeps the world position and changes the local values, so the
			// prefab's own local position, rotation and scale are saved and then restored relative
			// to the projectile camera.
			GameObject go = Instantiate(currentTutorialSequence.overlayPrefab) as GameObject;
			
			Vector3 localpos = go.transform.localPosition;
			Quaternion localrot = go.transform.localRotation;
			Vector3 localscale = go.transform.localScale;
			
			go.transform.parent = puzzle.projectileCamera.transform;
			go.transform.localPosition = localpos;
			go.transform.localRotation = localrot;
			go.transform.localScale = localscale;
			
			extraObject = go;
			
			// The overlay's anchors are pointed at the camera it now lives under, so they position
			// against that camera's view.
			UIAnchor[] anchors = go.GetComponentsInChildren<UIAnchor>();
			foreach (var anchor in anchors)
			{
				anchor.uiCamera = puzzle.projectileCamera;
			}

            if (currentTutorialSequence.extraOverlay && puzzle.extraTutorialOverlay)
            {
                puzzle.extraTutorialOverlay.SetActive(true);
            }
		}
		else
		{
			extraObject = null;
		}
	}

	void Start()
	{
		// The tagged object's own transform comes first in the array, so index 1 is its first
		// descendant, which is used as the popup.
		GameObject go = GameObject.FindWithTag("TutorialPopupType1");
		if (go)
		{
			Transform[] tf = go.GetComponentsInChildren<Transform>(true);
			if (tf.Length > 1)
			{
				tutorialPopup = tf[1].gameObject;
			}
		}
        // Starting from -1 makes the first advance land on step 0.
        currentTutorialStepId = -1;
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
		IncrementTutorialStep(true);
	}

	/// <summary>
	/// Handles a tap on a tap-to-continue popup. It runs the step's end functions, hides the popup
	/// and its overlay, and advances. If another step follows, that step's popup is shown half a
	/// second later.
	/// </summary>
	public void OnContinue()
	{
		if (tutorialPopup)
        {
            foreach (var func in currentTutorialSequence.onStepEndCallFunction)
            {
                gameObject.SendMessage(func);
            }

			tutorialPopup.SetActive(false);
			
			if (extraObject)
			{
				Destroy(extraObject);
			}
			
			IncrementTutorialStep(true);

            if (currentTutorialSequence != null)
            StartCoroutine(ShowTutorialPopupWithDelay());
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

    /// <summary>
    /// The key must match the step's trigger. A step with trigger "A" closes only for key "A". A
    /// step with no trigger closes only for the empty key, so the overload without a key works only
    /// on untriggered steps. This marks the step done but does not advance the step id.
    /// </summary>
    public void HideTutorialPopup(string key)
    {
        if (currentTutorialSequence.stringTrigger != string.Empty && currentTutorialSequence.stringTrigger != key)
        {
            return;
        }

        if (currentTutorialSequence.stringTrigger == string.Empty && key != string.Empty)
        {
            return;
        }

        D.Log( "next step" );
        currentTutorialSequence.isDone = true;

        if (currentNode == TutorialNode.Node5)
        {
            // Finishing any step on Node5 records completion in PlayerPrefs under a fixed key.
            PlayerPrefs.SetString("Node5TutorialComplete", "true");
        }

        foreach (var func in currentTutorialSequence.onStepEndCallFunction)
        {
            gameObject.SendMessage(func);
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

    /// <summary>
    /// The original scale is captured when the tween is built. The gem grows to 1.25 times that
    /// size over 0.25 seconds, shrinks back, and repeats int.MaxValue times.
    /// </summary>
    void PulseGem( GameObject gameObject )
    {
        if ( gameObject == null ) return;

        Sequence seq = new Sequence();
        seq.Append(
            HOTween.To( gameObject.transform,
                        0.25f,
                        new TweenParms().Prop( "localScale",
                                               gameObject.transform.localScale * 1.25f ) ) );
        seq.Append(
            HOTween.To( gameObject.transform,
                        0.25f,
                        new TweenParms().Prop( "localScale",
                                               gameObject.transform.localScale ) ) );
        seq.loops = int.MaxValue;
        seq.Play();
    }

    /// <summary>
    /// Hides the current popup, then moves the id to the last array index. The next advance then
    /// looks one past it; when step ids run from 0 to Length-1, no sequence matches and the
    /// tutorial finishes.
    /// </summary>
    public void ForceEndTutorial()
    {
        HideTutorialPopup(currentTutorialSequence != null ? currentTutorialSequence.stringTrigger : string.Empty);
        currentTutorialStepId = tutorialSequences.Length - 1;
    }

    /// <summary>
    /// Returns false when there is no current sequence, so callers cannot tell "no step" apart from
    /// "non-empty step".
    /// </summary>
    public bool IsSequenceEmpty()
    {
        if (currentTutorialSequence == null)
        {
            return false;
        }

        return currentTutorialSequence.isEmpty;
    }

    /// <summary>
    /// Takes no arguments, so it can be named in a step's onStepEndCallFunction list, which is
    /// delivered by SendMessage.
    /// </summary>
    public void EnableHeroSkill()
    {
        disableHeroSkill = false;
    }
}
