/*
 * Drives the squad editing screen, with one squad page per player formation laid side by side and
 * slid between by a DragSnapHandler. Awake collects the five scroll dots and shows the main
 * screen. Start clones the squad node template once per formation and scrolls to the player's
 * current formation. While enabled, the handler reacts to drag ends, edit-control closes and
 * clicks, unit taps and holds, and the Android back button, switching between the main, edit and
 * unit-selection views through b_main_page. Moving between pages writes the player's current
 * formation. Closing first checks every formation, then recomputes each unit's isInSquad flag and
 * marks the player dirty. The SQUADSETUP tutorial step and the yellow-unit tutorial path redirect
 * or block several of these actions.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;
using System.Collections.Generic;

public class SquadEditHandler : MonoBehaviour
{
    [SerializeField] private GameObject m_top;
    
    [SerializeField] private GameObject m_screen1;
    [SerializeField] private GameObject m_screen2;

    [SerializeField] private GameObject m_leftArrow;
    [SerializeField] private GameObject m_rightArrow;

    /// <summary>
    /// Here m_moveCount is read as the index of the page in view, m_listsize as the page count and
    /// m_moveCellDis as the distance between pages.
    /// </summary>
    [SerializeField] private DragSnapHandler m_drag_handler;

    [SerializeField] private GameObject m_dotted_scroll;

    [SerializeField] private GameObject m_squadNode;

    /// <summary>
    /// Index 0 is toggled by SwitchEditButton, index 1 is shown on the edit screen, and index 2 is
    /// shown when a unit slot is tapped.
    /// </summary>
    [SerializeField] private GameObject[] m_buttons;

    [SerializeField] private UILabel m_squadlabel;

    private List<UISprite> m_scroll_dots;

    /// <summary>
    /// Index of the formation in view, kept equal to the player's curr_formation_id after each
    /// move.
    /// </summary>
    private int m_selected_squad;

    private List<GameObject> m_squadlist;

    /// <summary>
    /// True while the squad list (screen1) is the active view; false on the edit screen or during
    /// unit selection.
    /// </summary>
    private bool b_main_page;
    private bool m_editButton;

    /// <summary>
    /// Static events, so every subscriber hears them whichever instance raises them.
    /// </summary>
    public static GalnovoAction SQUAD_EDIT_CLOSE;
    public static GalnovoAction SQUAD_CHANGED;
    public static GalnovoAction SQUAD_EDIT_SELECT;

    private readonly int DOT_COUNT = 5;
    private readonly string UNSELECTED_DOT = "dot_unselect";
    private readonly string SELECTED_DOT = "dot_selected";

    private readonly int TEAM_SIZE = 5;
    private TutorialService m_tutorial;

    //------------------------------------------------------------------------------
    private void Awake() // Executed on script load 
    {
        m_squadlist = new List<GameObject>();

        m_scroll_dots = new List<UISprite>();

        // Dots must be children of m_dotted_scroll named "1" to "5"; a missing child makes Find
        // return null and the .gameObject access throw.
        for (int i = 1; i <= DOT_COUNT; ++i)
        {
            GameObject dot = m_dotted_scroll.transform.Find(i.ToString()).gameObject;
            m_scroll_dots.Add(dot.GetComponent<UISprite>());
        }

        m_screen1.SetActive(true);
        m_screen2.SetActive(false);

        b_main_page = true;

        m_tutorial = EvbeDor.Service.Get<TutorialService>();
    }

    //------------------------------------------------------------------------------
    private void Start() // Executed at Script to Activate
    {
        // Runs after Awake, so the dot list exists before InitData calls OnUpdateScroll.
        InitData();

        HandleShowArrow();
    }

    //------------------------------------------------------------------------------
    public void SwitchEditButton( bool value )
    {
        m_buttons[0].SetActive( value );
    }

    //------------------------------------------------------------------------------
    private void OnEnable() // Executed at Script to Activate
    {
        DragSnapHandler.MOVE_END += OnSquadMoved;
        SquadControlLayer.ON_CLOSE += OnSquadEdited;
        SquadEditControl.OnClicked += OnSquadEdited;

        ThumbNode.OnUnitSelected += OnUnitClicked;
        ThumbNode.OnUnitHold += OnUnitHold;

        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
    }

    //------------------------------------------------------------------------------
    private void OnDisable()
    {
        DragSnapHandler.MOVE_END -= OnSquadMoved;
        SquadControlLayer.ON_CLOSE -= OnSquadEdited;
        SquadEditControl.OnClicked -= OnSquadEdited;

        ThumbNode.OnUnitSelected -= OnUnitClicked;
        ThumbNode.OnUnitHold -= OnUnitHold;

        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
    }

    //------------------------------------------------------------------------------
    private void InitData()
    {
        m_squadNode.SetActive(true);

        // Each formation is a list of unit ids, where 0 marks an empty slot.
        List<List<int>> formation_data = GameUtility.GetGamePlayer().formations;

        int idx = 0;

        foreach (List<int> squad in formation_data)
        {
            // Clones are named by index and placed one screen width apart: with a width of 640,
            // formation 2 starts 1280 to the right of the template.
            GameObject copy = Instantiate(m_squadNode) as GameObject;
            copy.name = idx.ToString();
            copy.transform.parent = m_squadNode.transform.parent;

            copy.transform.localPosition = m_squadNode.transform.localPosition;
            copy.transform.localScale = m_squadNode.transform.localScale;

            copy.transform.localPosition += idx * new Vector3(EvbeDor.EvbeDorUtilities.RootScreenWidth(), 0, 0); 

            copy.GetComponent<SquadNode>().SetData(squad, true);
            copy.GetComponent<SquadNode>().SetLeaderData(squad);

            m_squadlist.Add(copy);

            ++idx;
        }

        // The template is active only while cloning, so the clones start active but the template
        // stays hidden.
        m_squadNode.SetActive(false);

        m_drag_handler.m_moveCellDis = EvbeDor.EvbeDorUtilities.RootScreenWidth();
        m_drag_handler.m_listsize = idx;

         // Shifts the strip left by one page per index so the current formation is in view: index
         // 2 with width 640 moves it -1280 and adds 2 to m_moveCount.
         m_drag_handler.transform.localPosition -= new Vector3(m_drag_handler.m_moveCellDis, 0, 0) * GameUtility.GetGamePlayer().curr_formation_id;
         m_drag_handler.m_moveCount += GameUtility.GetGamePlayer().curr_formation_id;

         m_selected_squad = GameUtility.GetGamePlayer().curr_formation_id;

         OnUpdateScroll();
    }

    //------------------------------------------------------------------------------
    private void OnSquadEdited(params object[] data)
    {
        // Shared return path to the main view after the edit screen closes or is clicked.
        b_main_page = true;

        m_top.DoSlideIn();
        m_screen1.DoSlideIn();

        m_buttons[1].SetActive(false);

        // Order matters: data is reloaded, the drag strip is zeroed, and only then is the
        // current-formation offset applied. RefreshSquad moves relative to the present position,
        // so without the reset the offset would pile up.
        RefreshSquadData();
        ResetSquad();
        RefreshSquad();

        if (SQUAD_CHANGED != null)
            SQUAD_CHANGED.InvokeEvent();
    }

    //------------------------------------------------------------------------------
    private void ResetSquad()
    {
        // Only X and Y are reset; the strip keeps its depth.
        m_drag_handler.transform.localPosition = new Vector3( 0, 0, m_drag_handler.transform.localPosition.z );
        m_drag_handler.m_moveCount = 0;
    }

    //------------------------------------------------------------------------------
    private void RefreshSquad()
    {
        m_drag_handler.transform.localPosition -= new Vector3(m_drag_handler.m_moveCellDis, 0, 0) * GameUtility.GetGamePlayer().curr_formation_id;
        m_drag_handler.m_moveCount += GameUtility.GetGamePlayer().curr_formation_id;

        m_selected_squad = GameUtility.GetGamePlayer().curr_formation_id;

        OnUpdateScroll();

        HandleShowArrow();
    }

    //------------------------------------------------------------------------------
    private void RefreshSquadData()
    {
        // Assumes there are at least as many formations as cloned pages, since the same index is
        // used on both lists.
        List<List<int>> formation_data = GameUtility.GetGamePlayer().formations;

        for (int idx = 0; idx < m_squadlist.Count; idx++)
        {
            (m_squadlist[idx].GetComponent<SquadNode>()).SetData(formation_data[idx], true);
            (m_squadlist[idx].GetComponent<SquadNode>()).SetLeaderData(formation_data[idx]);
        }
    }

    //------------------------------------------------------------------------------
    private void OnSquadMoved(object[] objects)
    {
        // objects[0] is the signed number of pages moved, added to the current index.
        m_selected_squad += (int)objects[0];

        GamePlayer player = GameUtility.GetGamePlayer();
        // The page now in view becomes the player's active formation immediately, not only when
        // the screen closes.
        player.ChangeCurrentFormationIndex(m_selected_squad);

        SQUAD_CHANGED.InvokeEvent();

        OnUpdateScroll();

        HandleShowArrow();
    }

    //------------------------------------------------------------------------------
    private void OnUpdateScroll()
    {
        // Maps the formation index onto five dots: with 10 formations and index 3, 3 / 10 × 5 =
        // 1.5 rounds to dot 2; with 5 formations each index gets its own dot.
        int selected_dot_pos = Mathf.RoundToInt((float)m_selected_squad / (float)m_squadlist.Count * DOT_COUNT);

        foreach (UISprite dot in m_scroll_dots)
        {
            dot.spriteName = UNSELECTED_DOT;
        }

        m_scroll_dots[selected_dot_pos].spriteName = SELECTED_DOT;

        string squad = Text.Get("BM_SQUAD_TEAMNUM", TextSubjectVerbAgreement.SINGULAR);

        // The team number shown is the selected squad index plus one.
        m_squadlabel.text = squad + string.Format(" {0}", m_selected_squad + 1);

    }

    //------------------------------------------------------------------------------
    private void OnAndroidBack()
    {
        // Back is ignored during the SQUADSETUP tutorial step.
        if (m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.SQUADSETUP)
        {
            OnSquadCancel();
        }
    }

    //------------------------------------------------------------------------------
    private void OnSquadCancel()
    {
        // On the main view the popup closes only if the formations pass validation; otherwise an
        // error popup has already been shown and the screen stays. On the edit view, Back returns
        // to the main view.
        if (b_main_page && CheckAndSaveData())
        { 
            EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
            SQUAD_EDIT_CLOSE.InvokeEvent();
        }
        else if (!b_main_page) // Edit screen
        {
            b_main_page = true;
            OnSquadEdited();
            
            m_screen2.DoSlideOut(0f);

            m_buttons[1].SetActive(false);
            // Shows the bottom HUD again; OnEditClicked hides it.
            GameUtility.OpenHUD(true, HUDService.HUDType.Bottom ); 
        }
    }

    //------------------------------------------------------------------------------
    private void OnEditClicked(GameObject objClicked)
    {
        // Slides top and screen1 out at once, then slides top back in with screen2, clears the
        // edit list if present, and hides the bottom HUD.
        b_main_page = false;

        m_top.DoSlideOut(0f);
        m_screen1.DoSlideOut(0f);

        m_top.DoSlideIn();
        m_screen2.DoSlideIn();

        m_buttons[1].SetActive(true);
        SquadEditControl squad_edit_ctrl = m_screen2.GetComponentInChildren<SquadEditControl>();
        if (squad_edit_ctrl)
        {
            squad_edit_ctrl.ClearList();
        }

        GameUtility.OpenHUD(false, HUDService.HUDType.Bottom);
    }

    //------------------------------------------------------------------------------
    private void OnUnitClicked(object[] data)
    {
        // On the yellow-unit tutorial path, the tap loads a thumbnail and opens selection through
        // LoadThumbNail instead of the checks below.
        if (EvbeDor.Service.Get<TutorialService>().AddYellowUnit())
        {
            this.StartTask(LoadThumbNail(data));
            return;
        }

        if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
            return;
            
        // Opens selection only from the main view, so a second tap during selection does nothing.
        if (!b_main_page)
            return;

        b_main_page = false; 

        m_top.DoSlideOut();
        m_screen1.DoSlideOut();
        m_screen2.DoSlideOut();

        m_buttons[2].SetActive(true);

        EvbeDor.Service.Get<PopupService>().ShowSquadEditSelection();

        // data[0] holds the tapped slot as a string; it is parsed and sent with false to listeners
        // of SQUAD_EDIT_SELECT.
        string unitname = (string)data[0];
        SQUAD_EDIT_SELECT.InvokeEvent( int.Parse(unitname), false );
    }

    //------------------------------------------------------------------------------
    private IEnumerator LoadThumbNail(object[] data)
    {
        // A polling popup covers the wait, and the coroutine waits for the load only when the 7u
        // thumbnail is not already loaded.
        EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);

        UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
        
        if (!unit_loader.isUnitLoaded(7u, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(7u, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false)).UntilDone;

        EvbeDor.Service.Get<PopupService>().HidePolling();

        // Waits one frame after hiding the polling popup before moving on.
        yield return null;

        TutorialService tutorial = EvbeDor.Service.Get<TutorialService>();

        // If done, go to unit catalog selection
        b_main_page = false;

        m_top.DoSlideOut();
        m_screen1.DoSlideOut();
        m_screen2.DoSlideOut();

        m_buttons[2].SetActive(false);

        // Tutorial progress moves forward before the selection popup opens.
        tutorial.ForwardProgress();

        EvbeDor.Service.Get<PopupService>().ShowSquadEditSelection();

        string unitname = (string)data[0];
        SQUAD_EDIT_SELECT.InvokeEvent(int.Parse(unitname), false);
    }

    //------------------------------------------------------------------------------
    private void OnUnitHold(object[] data)
    {
        // data[0] is the slot position in the selected formation; an empty slot gives a null unit,
        // which falls back to OnUnitClicked to pick one.
        List<Unit> current_squad = GameUtility.GetGamePlayer().GetSelectedFormation();
        string unitposition = (string) data[0];
        Unit unit = current_squad[int.Parse(unitposition)];
        if ( EvbeDor.Service.Get<TutorialService>().AddYellowUnit() )
        {
            this.StartTask(LoadThumbNail(data));
            return;
        }
        
        if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
            return;
        
        if (unit != null)
            GameUtility.LaunchUnitDetailDisplay(unit, null);
        else
            OnUnitClicked(data);
    }

    //------------------------------------------------------------------------------
    private void OnSquadShift(GameObject objClicked)
    {
        float shift_time = 0f;
        if (Time.time - shift_time < .2f)
            return;

        // The clicked object's name is parsed as the page offset to move by.
        string name = objClicked.name;
        int shift = int.Parse(name);

        // Clicks are ignored while the drag handler is mid-move.
        if (m_drag_handler.m_updating)
            return;

        // Moves only when the target page is in range: from page 0, a shift of -1 gives -1 and is
        // rejected; with 3 pages, page 2 plus 1 gives 3 and is rejected.
        if (m_drag_handler.m_moveCount + shift >= 0 && m_drag_handler.m_moveCount + shift < m_drag_handler.m_listsize)
        {
            m_drag_handler.m_moveCount += shift;

            this.StartTask(m_drag_handler.Move(shift));
        }
    }

    //------------------------------------------------------------------------------
    private bool CheckAndSaveData()
    {
        // Check for empty formations and/or formations without a leader unit selected - if all good, save formation data
        if(CheckFormationData())
        {
            // Squad flags are rebuilt before the player is marked dirty, so saved state includes
            // them.
            ChangeInsSquadDisplay();
            GameUtility.GetGamePlayer().IsDirty = true;
            return true;
        }
        return false;
    }

    //------------------------------------------------------------------------------
    // Check to make sure that each formation is not blank again - if there's no leader, does not close
    private bool CheckFormationData()
    {
        // Slot 0 is the leader; a formation with no leader passes only when all its slots are
        // empty, otherwise the error names team i + 1 and validation stops.
        List<List<int>> formation_data = GameUtility.GetGamePlayer().formations;

        for (int i = 0; i < formation_data.Count; ++i)
        {
            if (formation_data[i][0] == 0)
            {
                if (IsFormationEmpty(i))
                {
                    continue;
                }

                EvbeDor.Service.Get<PopupService>().ShowErrorPopup(
                    "Team Setup Error",
                    string.Format("Team No. {0} does not have a Leader selected", i + 1),
                    ErrorType.OtherErrors, "OK", null, true, false);
                return false;
            }
        }

        // Check current formation is not empty
        if (IsFormationEmpty(GameUtility.GetGamePlayer().curr_formation_id))
        {
            // The active formation must hold at least one unit, even though empty inactive
            // formations pass the loop above.
            EvbeDor.Service.Get<PopupService>().ShowErrorPopup(
                    "Team Setup Error",
                    string.Format("Active Formation Cannot be empty"),
                    ErrorType.OtherErrors, "OK", null, true, false);
            return false;
        }

        return true;
    }

    //------------------------------------------------------------------------------
    private bool IsFormationEmpty(int formationNumber)
    {
        // Checks only the first TEAM_SIZE slots, so every formation needs at least five entries.
        List<List<int>> formation_data = GameUtility.GetGamePlayer().formations;
        List<int> formation = formation_data[formationNumber];

        for (int j = 0; j < TEAM_SIZE; ++j)
        {
            if (formation[j] != 0)
            {
                return false;
            }
        }

        return true;
    }

    //------------------------------------------------------------------------------
    private void ChangeInsSquadDisplay()
    {
        List<List<int>> formation_data = GameUtility.GetGamePlayer().formations;
        GamePlayer player = GameUtility.GetGamePlayer();

        // Flags are cleared on all units first, so a unit removed from every formation ends up
        // false.
        foreach (KeyValuePair<string, Unit> unitpair in player.GetAllUnits())
            unitpair.Value.isInSquad = false;

        // Get each formation to mark units
        for (int i = 0; i < formation_data.Count; ++i)
        {
            for (int j = 0; j < TEAM_SIZE; ++j)
            {
                int unit_id = formation_data[i][j];

                // 0 id means its empty
                if (unit_id == 0)
                {
                    continue;
                }

                // A unit is flagged once for each formation it appears in; its id string is the
                // key into player.units.
                player.units[unit_id.ToString()].isInSquad = true;
            }   
        }
    }

    //------------------------------------------------------------------------------
    // Shows arrows depending on position
    private void HandleShowArrow()
    {
        // The arrow at an end is hidden; the opposite arrow is shown when a page exists on that
        // side, once the tutorial is complete (until then SquadEditTutorial keeps them hidden).
        if (m_drag_handler.m_moveCount <= 0)
        {
            // With a single page, both arrows end up hidden, since m_moveCount 0 is not less than
            // m_listsize - 1 = 0.
            if (m_leftArrow != null)
                m_leftArrow.SetActive(false);
            if (m_rightArrow != null && m_tutorial.TutorialComplete)
                m_rightArrow.SetActive(m_drag_handler.m_moveCount < m_drag_handler.m_listsize - 1);
        }

        else if (m_drag_handler.m_moveCount >= m_drag_handler.m_listsize - 1)
        {
            if (m_rightArrow != null)
                m_rightArrow.SetActive(false);
            if (m_leftArrow != null && m_tutorial.TutorialComplete)
                m_leftArrow.SetActive(true);
        }
        else
        {
            // Middle pages show both arrows without checking the tutorial state.
            if (m_leftArrow != null && !m_leftArrow.activeSelf)
                m_leftArrow.SetActive(true);
            if (m_rightArrow != null && !m_rightArrow.activeSelf)
                m_rightArrow.SetActive(true);
        }
    }
}
