/*
 * Lets the player fill one slot of the current squad formation from a unit list, while keeping the
 * team's total cost within the player's capacity cap. SquadIndex is set by the slot-select events
 * before a unit is picked. DragContent.OnUnitSelected then runs OnUnitSelected, which checks the
 * cost with ValidityCheck, places or swaps the unit, saves the formation as a list of unit IDs and
 * recomputes each unit's isInSquad flag. Holding a unit opens its detail view, and the Android
 * back button closes the popup. During the SQUADSETUP tutorial step both of these are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtensions;

public class SquadControlLayer : MonoBehaviour 
{
    [SerializeField]
    private BoxCollider m_box = null;
    [SerializeField]
    private GameObject m_bg = null;
    [SerializeField]
    private GameObject m_backbutton = null;

    #region public variables
    /// <summary>
    /// Static, so every instance shares it. It is raised when a selection is saved and when going
    /// back, and the top popup is closed on both paths.
    /// </summary>
    public static GalnovoAction ON_CLOSE = default(GalnovoAction);
    public static GalnovoAction OnClicked = default(GalnovoAction);
    #endregion

    #region private variables
    /// <summary>
    /// Slot being edited in the current formation. Index 0 is the leader slot, which OnUnitSelected
    /// refuses to leave empty.
    /// </summary>
    private int m_index = 0;

    //TutorialVariables
    private TutorialService m_tutorial;
    #endregion

    #region public functions
    public int SquadIndex
    {
        get { return m_index; }
        set { m_index = value; }
    }
    #endregion

    #region protected functions
    /// <summary>
    /// Each subscription here is matched in OnDisable, because these events are static and would
    /// otherwise keep holding this layer's handlers after it is disabled.
    /// </summary>
    protected void OnEnable()
    {
        DragContent.OnUnitSelected += OnUnitSelected;
        DragContent.OnUnitHold += OnUnitHold;
        SquadEditHandler.SQUAD_EDIT_SELECT += UpdateSquadIndex;
        SquadEditHandler.SQUAD_EDIT_SELECT += UpdateBackButton;
        SquadFrameControl.SQUAD_EDIT_SELECT += UpdateSquadIndex;
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;

        m_backbutton.SetActive(true);
    }

    protected void OnDisable()
    {
        DragContent.OnUnitSelected -= OnUnitSelected;
        DragContent.OnUnitHold -= OnUnitHold;
        SquadEditHandler.SQUAD_EDIT_SELECT -= UpdateSquadIndex;
        SquadEditHandler.SQUAD_EDIT_SELECT -= UpdateBackButton;
        SquadFrameControl.SQUAD_EDIT_SELECT -= UpdateSquadIndex;
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
    }
    #endregion

    #region private functions
    private void Awake()
    {
        m_tutorial = EvbeDor.Service.Get<TutorialService>();
    }
    private void UpdateBackButton(params object[] dat)
    {
    }

    /// <summary>
    /// data[0] must be an int slot index. An optional bool second element switches the collider and
    /// the background on or off together; a one-element call leaves both as they are.
    /// </summary>
    private void UpdateSquadIndex(params object[] data)
    {
        SquadIndex = (int)data[0];

        if( data.Length == 2 )
        {
            if( m_box != null )
            {
                m_box.enabled = (bool)data[1];
            }
            if( m_bg != null )
            {
                m_bg.SetActive((bool)data[1]);
            }
        }
    }

    /// <summary>
    /// Sums the cost of every unit in the current formation, then subtracts the unit in SquadIndex,
    /// giving what the team costs with that slot empty. Example: costs 10, 8 and 5 plus two empty
    /// slots, with SquadIndex 1, give 23 − 8 = 15.
    /// </summary>
    public int GetCurrentTeamCost()
    {
        List<Unit> currentsquad = GameUtility.GetGamePlayer().GetSelectedFormation();

        int cost = 0;

        foreach( Unit unit in currentsquad )
        {
            if (unit != null)
            {
                cost += unit.getMetaUnit().Cost;
            }
        }

        // SquadIndex must be a valid index into the formation list.
        if (currentsquad[SquadIndex] != null)
	    {
            cost -= currentsquad[SquadIndex].getMetaUnit().Cost;
	    }

        return cost;
    }

    /// <summary>
    /// Returns whether putting selectedUnit into squadindex keeps the team cost at or below
    /// team_capacity_cap. It starts from the cost without that slot, and a new unit adds its own
    /// cost. With the example above, a unit costing 12 gives 15 + 12 = 27, which is rejected under
    /// a cap of 25. A null selectedUnit adds nothing.
    /// </summary>
    private bool ValidityCheck(List<Unit> currentSquad, int squadindex, Unit selectedUnit)
    {
        int cost = 0;
        
        cost = GetCurrentTeamCost();

        if( selectedUnit != null )
        {
            int at = currentSquad.FindIndex(u => u != null && u.ID == selectedUnit.ID);
            // Example: choosing the unit in slot 2 (cost 5) for slot 1 adds back slot 1's 8,
            // giving 15 + 8 = 23, the unchanged total. When at equals squadindex, the else branch
            // re-adds the same unit's cost, again restoring the total.
            if( at != -1 && at != squadindex )
            {
                // A unit already in another slot is swapped, so the team total stays the same.
                if( currentSquad[squadindex] != null )
                {
                    cost += currentSquad[squadindex].getMetaUnit().Cost;
                }
            }
            else
            {
                cost += selectedUnit.getMetaUnit().Cost;
            }
        }

	    GamePlayer p = GameUtility.GetGamePlayer();

        D.Warn("Cost: " + cost +" Team Cap: "+p.team_capacity_cap + " Player Level: " + p.level,false);
	    if ( cost > p.team_capacity_cap )
	    {
		    return false;
	    }	

        return true;
    }

    private void OnUnitHold(params object[] data)
    {
        // During the SQUADSETUP tutorial step a hold does nothing; otherwise data[1] is shown as
        // the held unit.
        if( m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP )
        {
            return;
        }
        GameUtility.LaunchUnitDetailDisplay((Unit)data[1], null, true, true);
    }

    /// <summary>
    /// param[1] holds the chosen unit; null means the slot is to be emptied.
    /// </summary>
    private void OnUnitSelected(object[] param)
    {
        if( param == null || param.Length < 2 )
        {
            D.Warn("Unit not parsed");
            return;
        }

        Unit unit = (Unit)param[1];

        string title = Text.Get("BM_SQUAD_ERROR", TextSubjectVerbAgreement.SINGULAR);
        string msg = string.Empty;
        string msg4 = Text.Get("BM_SQUAD_ERROR_OK", TextSubjectVerbAgreement.SINGULAR);

        // A null unit on slot 0 would leave the squad without a leader, so it is refused with an
        // error popup.
        if( SquadIndex == 0 && unit == null ) //check if leader
        {
            msg = Text.Get("BM_SQUAD_ERROR_LEADER", TextSubjectVerbAgreement.SINGULAR);
            EvbeDor.Service.Get<PopupService>().ShowErrorPopup(title, msg, ErrorType.OtherErrors, msg4, null, true, false);
            return;
        }

        GamePlayer player = GameUtility.GetGamePlayer();
        List<Unit> currentsquad = player.GetSelectedFormation();

        // A null unit is accepted whatever the cost check returns.
        if (ValidityCheck(currentsquad, SquadIndex, unit) || unit == null)
        {
            for(int i=0; i<currentsquad.Count; i++)
            {
                // If the chosen unit already sits in slot i, slot i takes the unit currently in
                // SquadIndex, so the two swap instead of one unit appearing twice.
                if( currentsquad[i] != null && unit != null && currentsquad[i].ID == unit.ID  )
                {
                    // Moving the leader out of slot 0 into an empty slot would leave slot 0 empty,
                    // so this is refused.
                    if( i == 0 && currentsquad[SquadIndex] == null ) //check if leader
                    {
                        msg = Text.Get("BM_SQUAD_ERROR_LEADER", TextSubjectVerbAgreement.SINGULAR);
                        EvbeDor.Service.Get<PopupService>().ShowErrorPopup(title, msg, ErrorType.OtherErrors, msg4, null, true, false);
                        return;
                    }

                    currentsquad[i] = currentsquad[SquadIndex];
                }
            }

            currentsquad[SquadIndex] = unit;
        }
        else 
        {
            // Only reached with a non-null unit, since null units are accepted above. The message
            // is filled with the unit's localized name and its cost.
            msg = string.Format(Text.Get("BM_SQUAD_ERROR_TEAM_CAP", TextSubjectVerbAgreement.SINGULAR), Text.Get(unit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR), unit.getMetaUnit().Cost );
            EvbeDor.Service.Get<PopupService>().ShowErrorPopup(title, msg, ErrorType.OtherErrors, msg4, null, true, false);
            return;
        }

        // The formation is saved as unit IDs in slot order, with 0 marking an empty slot;
        // ChangeInsSquadDisplay reads the same convention.
        List<int> data = new List<int>();

        foreach( Unit u in currentsquad)
        {
            if( u != null)
            {
                data.Add((int)u.ID);
            }
            else
            {
                data.Add(0);
            }
        }

        TutorialService ts = EvbeDor.Service.Get<TutorialService>();

        // In the SQUADSETUP step the tutorial is advanced before the formation is saved; the save
        // itself is the same in both branches.
        if( ts.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP )
        {
            ts.ForwardProgress();
            player.ChangeFormation(player.curr_formation_id, data, false);
        }
        else
        {
            player.ChangeFormation(player.curr_formation_id, data, false);
        }

        ChangeInsSquadDisplay();

        if( ON_CLOSE != null )
        {
            ON_CLOSE();
        }

        EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);

    }

    /// <summary>
    /// Clears isInSquad on every owned unit, then sets it for each nonzero ID in the first five
    /// entries of every formation, not only the current one. Each formation needs at least five
    /// entries, and each nonzero ID must exist as a string key in gp.units.
    /// </summary>
    private void ChangeInsSquadDisplay()
    {
        List<List<int>> formation = GameUtility.GetGamePlayer().formations;

        GamePlayer gp = GameUtility.GetGamePlayer();
        foreach(  KeyValuePair<string,Unit> unit in gp.GetAllUnits() )
        {
            unit.Value.isInSquad = false;
        }

        for( int i= 0 ; i < formation.Count ; i++ )
        {
            for( int j = 0 ; j < 5 ; j++ )
            {
                int id = formation[i][j];
                if( id != 0 )
                {
                    gp.units[id.ToString()].isInSquad = true;
                }
            }
        }
    }
    private void OnAndroidBack()
    {
        // The back button does nothing during the SQUADSETUP tutorial step.
        if( m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.SQUADSETUP )
        {
            OnBack();
        }
            
    }

    private void OnBack()
    {
        EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
        ON_CLOSE.InvokeEvent();
    }
    #endregion
}
