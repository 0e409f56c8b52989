/* Formation setup
 * 
 * About Team Structure
 * Player has infinite Teams. Each team is a list<int> , where each entry is a unit Id of Units
 * curr_formation_id stores the current active team ID;
 * 
 * About This specific module ! Read Carefully
 * 
 * Data Structure Used 
 * List<List<int>>  = TeamData , Stores a Team with 5 positions , where list.Index = Team Placement, and list.Values = Unit ID 
 * eg : m_formationGroups =    team[0]   = {ID 2 , ID 4 , ID 5 , 0   , 0}
 *                          ,  team[1]   = {0    , 0    , 0    , 0   , 0}
 *                          ,  team[2]   = {0    , 0    , ID 1 , ID 2, ID 4}
 *
 * 
 * 
 * This module is divided into 3 pages , and each page is a unique prefab.
 * 
 * Page 1 - m_teamSetupPage
 * Page 2 - m_editTeamPage
 * Page 3 - m_quickTeamEditPage
 * 
 * Page 1: 
 * Every team existant is Drawn on this page. 
 * 
 * Page 2:
 * For the selected team from Page 1, are updated. These Units may be updated here.
 * Transition from Page 1 to Page 2 happens on tap on a particular unit
 * Transition from Page 2 to Page 1 happens on tap on any of the back buttons.
 * 
 * Page 3:
 * For the Already set of teams, the users requests a team without any unit set to them yet, at the adjacent position, 
 * and needs assigning of units for all new teams at a single tap. This page allows assigning A team of 5 new units to a selected team 
 * with 1 tap.
 * Transition from 1 to 3 - Happens on tap on "Quick Assign" button 
 * 
 * Saving Data
 * Multiple Canvases are integrated in this module. When a canvas is updated, all changes gets reflected in m_formationGroups.
 * Save data happens when - 
 * 1) Back button (navigation button, and not in-game back) - within this scene.
 * 2) Tap any other tab 
 * CheckAndSaveData() is the actual calling function as a result at above events. 
 * Saving of Data includes - Teams , Unit changes per team , updating of unit.isInSquad(imp), Active team
 * 
 * Checks Performed Before Saving Data
 * 1) Active team var (m_currentSelectedTeam), cannot be set to an empty team.
 * 2) Any Set of teams having an Empty leader are not acceptable.
 * 
 * 
 */


using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Keeps an editable copy of the player's teams in m_formationGroups. The page handlers write unit
/// IDs into it, and only CheckAndSaveData writes it back to the player, after validation. A slot
/// value of 0 means empty, and slot 0 holds the team leader.
/// </summary>
public class SquadSetup : MonoBehaviour
{
    /// <summary>
    /// Every team list needs at least TEAM_SIZE entries, because IsFormationEmpty and
    /// SaveFormationData read slots 0 to 4 directly.
    /// </summary>
    public const int TEAM_SIZE = 5;
    /// <summary>
    /// Raised by OnTeamBackButtonPressed only after the data has passed validation and been saved,
    /// just before the squad popup closes.
    /// </summary>
    public static GalnovoAction OnSquadPageClosed;

    public GameObject m_teamSetupPage;
    public GameObject m_editTeamPage;
    public GameObject m_quickTeamEditPage;
    public TeamMenuListHandler m_teamMenuHandler;       // Deals with the creation and animation of team 
    /// <summary>
    /// Built as a new outer list in Start from the player's formations. Teams are edited here by
    /// slot or replaced whole until a save.
    /// </summary>
    private List<List<int>> m_formationGroups;          // The value associated with all the formations 
    /// <summary>
    /// Stays -1 until Start loads the player's current formation id. Slot taps and the team back
    /// button change it, and it must be a valid team index whenever data is checked or saved.
    /// </summary>
    private int m_currentSelectedTeam = -1;             // Which team in the list of sets has user selected  
    /// <summary>
    /// Stays -1 until a slot is tapped; UnitSelectedAtEditTeamPage writes the chosen unit at this
    /// index.
    /// </summary>
    private int m_currentSelectedSlot = -1;


    public int M_currentSelectedTeam
    {
        get { return m_currentSelectedTeam; }
        set { m_currentSelectedTeam = value; }
    }


    void OnEnable()
    {
        // While enabled, every bottom-HUD navigation runs validation and saving; OnDisable removes
        // the hook.
        Service.Get<HUDService>().GetHandler().toNavigateOnBottomHudPressed += CheckAndSaveData;
    }

    void OnDisable()
    {
        Service.Get<HUDService>().GetHandler().toNavigateOnBottomHudPressed -= CheckAndSaveData;
    }

    void Start()
    {
        // The team data is loaded before the page is drawn at the end of Start, which reads it.
        m_formationGroups = new List<List<int>>(GameUtility.GetGamePlayer().formations);
        for (int teamNo = 0; teamNo < m_formationGroups.Count; teamNo++)
        {
            m_formationGroups[teamNo] = new List<int>(m_formationGroups[teamNo]);
        }
        m_currentSelectedTeam = GameUtility.GetGamePlayer().curr_formation_id;

        m_teamSetupPage.SetActive(true);
        m_editTeamPage.SetActive(false);
        m_quickTeamEditPage.SetActive(false);


        // Setting up the called function to all the back buttons of different canvas pages
        foreach (Transform child in m_editTeamPage.transform)
        {
            // Only direct children named exactly "BackButton" are matched. The break wires the
            // first match only, so no button gets two handlers.
            if (child.name == "BackButton")
            {
                UIEventListener.Get(child.gameObject).onClick += OnEditTeamBackButtonPressed;
                break;
            }
        }

        foreach (Transform child in m_quickTeamEditPage.transform)
        {
            if (child.name == "BackButton")
            {
                UIEventListener.Get(child.gameObject).onClick += OnQuickTeamEditBackButtonPressed;
                break;
            }
        }


        CreateTeamSetupPage();
    }

    void Update()
    {

    }

    /* button message */
    void OnEditTeamBackButtonPressed(GameObject gameObject)
    {
        // Redraws page 1 from the current unsaved data and swaps pages; nothing is saved here.
        CreateTeamSetupPage();
        onCreatePageDone(m_editTeamPage, m_teamSetupPage);
    }

    void OnQuickTeamEditBackButtonPressed(GameObject gameObject)
    {
        // Only logs; this back button causes no page change.
        D.Log.Invoke("Quick Team Edit back button pressed");
    }
    /* button message */

    void OnQuickEditTeamButtonPressed()
    {
        D.Log.Invoke("Quick Team Edit button pressed");
        CreateQuickEditTeamPage();
        onCreatePageDone(m_teamSetupPage, m_quickTeamEditPage);
    }

    // Should only create when a new page has to be plotted 

    private void CreateTeamSetupPage()
    {
        // This functions is used when the backbutton is pressed and a new team is set active
        int selectedTeam = GameUtility.GetGamePlayer().curr_formation_id;

        // SetData must come before CreateList. The highlighted team comes from the player's saved
        // curr_formation_id, not from m_currentSelectedTeam, so an unsaved selection is not
        // highlighted.
        m_teamMenuHandler.SetData(m_formationGroups);
        // Drawing the no of teams with all slots filled with units
        m_teamMenuHandler.CreateList(m_formationGroups.Count, m_formationGroups.Count, ListType.Horizontal, false, selectedTeam);
    }


    private void CreateEditTeamPage(int FormationGroupNumber, int FormationSlot)
    {
        // Shows the chosen group and slot in the UnitDescriptionTemp label, for example group 2
        // and slot 0 gives "FormationGroup:2, \n FormationSlot:0 selected ".
        foreach (Transform child in m_editTeamPage.transform)
        {
            if (child.name == "UnitDescriptionTemp")
            {
                UILabel unitDescLabel = child.GetComponent<UILabel>();
                unitDescLabel.text = string.Format("FormationGroup:{0}, \n FormationSlot:{1} selected ", FormationGroupNumber, FormationSlot);
                break;
            }
        }
    }

    private void CreateQuickEditTeamPage()
    {

    }


    private void onCreatePageDone(GameObject outGoingPage, GameObject inComingPage)
    {
        // Switches pages instantly with no animation, deactivating the outgoing page before
        // activating the incoming one.
        outGoingPage.SetActive(false);
        inComingPage.SetActive(true);
    }

    // this is called everytime the bottom menu buttons are pressed on HUD
    private bool CheckAndSaveData()
    {
        // Data is written only when every check passes; false means the player's data was left
        // untouched.
        if (CheckFormationData())
        {
            SaveFormationData();
            return true;
        }
        return false;
    }

    private bool CheckFormationData()
    {
        //1) Check if the team has an empty leader - Not allowed
        for (int teamCount = 0; teamCount < m_formationGroups.Count; teamCount++)
        {
            // A team with an empty leader slot is rejected unless the whole team is empty. For
            // example, {0, 0, ID 1, ID 2, ID 4} fails, while {0, 0, 0, 0, 0} is skipped.
            if (m_formationGroups[teamCount][0] == 0)
            {
                if (IsFormationEmpty(teamCount))
                {
                    continue;
                }


                EvbeDor.Service.Get<PopupService>().ShowErrorPopup("Team Setup Error", string.Format("Team No. {0} does not have a Leader selected", teamCount + 1), ErrorType.OtherErrors);


                return false;
            }
        }


        //2) Check if the selected team is a valid team
        if (IsFormationEmpty(m_currentSelectedTeam))
        {
            // Runs only after every team passed the leader check; the first failing check shows
            // one popup and stops.
            EvbeDor.Service.Get<PopupService>().ShowErrorPopup("Team Setup Error", string.Format("Active Formation Cannot be empty"), ErrorType.OtherErrors);
            return false;
        }

        return true;
    }

    private bool IsFormationEmpty(int formationNumber)
    {
        List<int> teamSlots = m_formationGroups[formationNumber];

        for (int x = 0; x < TEAM_SIZE; x++)
        {
            // Any nonzero value among the first TEAM_SIZE slots makes the team non-empty; entries
            // past that are never read.
            if (teamSlots[x] != 0)
            {
                return false;
            }
        }

        return true;
    }



    private void SaveFormationData()
    {
        GamePlayer player = GameUtility.GetGamePlayer();

        // Resetting all unit's state 
        foreach (var entry in player.GetAllUnits())
        {
            // Every unit's flag is cleared first, so a unit removed from all teams ends up false
            // after the loop below.
            entry.Value.isInSquad = false;
        }

        //Setting Unit's isInSquad var - flexible
        for (int teamNo = 0; teamNo < m_formationGroups.Count; teamNo++)
        {
            for (int slot = 0; slot < TEAM_SIZE; slot++)
            {
                int unitID = m_formationGroups[teamNo][slot];

                if (unitID != 0)
                {
                    // The unit ID is looked up as a string key, so ID 4 reads units["4"]; every
                    // nonzero ID in any team must be a key of player.units. A unit placed in
                    // several teams is simply flagged again.
                    player.units[unitID.ToString()].isInSquad = true;
                }
            }
        }

        // Changing teams
        for (int teamNo = 0; teamNo < m_formationGroups.Count; teamNo++)
        {
            // Each team is written back by its index, 0 to Count minus 1, before the active index
            // is set.
            player.ChangeFormation(teamNo, m_formationGroups[teamNo]);
        }

        // Forced: Changing the active team
        player.ChangeCurrentFormationIndex(m_currentSelectedTeam);
    }


    /** Quick Edit functions **/

    // This function is for re-assigning all empty teams
    public void ResetCurrentFormation()
    {
        // Builds a new list of TEAM_SIZE zeros and replaces the team object rather than clearing
        // the old list, so other holders of that list are not changed. The change stays local
        // until a save, and an emptied active team fails the second check.
        List<int> configurationEmpty = new List<int>();
        configurationEmpty.Add(0);
        configurationEmpty.Add(0);
        configurationEmpty.Add(0);
        configurationEmpty.Add(0);
        configurationEmpty.Add(0);

        // Update team list
        m_formationGroups[m_currentSelectedTeam] = configurationEmpty;

        // Draw again
        m_teamMenuHandler.SetData(m_formationGroups);
        // Redraws only the entry of the reset team.
        m_teamMenuHandler.RefreshListContent(m_currentSelectedTeam);

    }

    /** Backbutton and control functions**/

    // Slot Clicked ?
    public void OnFormationSlotClicked(int formationGroup, int formationSlot)
    {
        // Records both the team and the slot that UnitSelectedAtEditTeamPage writes into later.
        m_currentSelectedTeam = formationGroup;
        m_currentSelectedSlot = formationSlot;


        CreateEditTeamPage(m_currentSelectedTeam, m_currentSelectedSlot);
        onCreatePageDone(m_teamSetupPage, m_editTeamPage);
    }

    public void OnFormationSlotHeld(int formationGroups, int formationSlot)
    {
        // do nothing for now
    }

    public void OnTeamBackButtonPressed(int selectedTeam)
    {
        // The active team is set before validation, so the empty-team check tests the team being
        // chosen. On failure this value is kept and the popup stays open.
        m_currentSelectedTeam = selectedTeam;

        if (CheckAndSaveData())
        {
            OnSquadPageClosed.InvokeEvent();
            EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
        }
    }


    /** Transitional functions from inter pages**/

    // All Unit selected at Individual team selection are returned here (Unit IDs)
    public void UnitSelectedAtEditTeamPage(uint ID)
    {
        // OnFormationSlotClicked must run first so both indices are valid. The write changes the
        // team list in place, and Convert.ToInt32 throws an OverflowException for an ID above
        // int.MaxValue.
        List<int> selectedTeamFormation = m_formationGroups[m_currentSelectedTeam];
        selectedTeamFormation[m_currentSelectedSlot] = System.Convert.ToInt32(ID);

        CreateTeamSetupPage();
        onCreatePageDone(m_editTeamPage, m_teamSetupPage);
    }

    // Team data from Page 3
    public void TeamSelectedAtQuickEditPage(List<int> team)
    {
        // Replaces the selected team with the given list, which needs TEAM_SIZE entries for the
        // checks and the save to read.
        m_formationGroups[m_currentSelectedTeam] = team;
        CreateTeamSetupPage();
        onCreatePageDone(m_quickTeamEditPage, m_teamSetupPage);
    }
}
