/*
 * Edits the player's squad teams on a local copy. Each team is a list of unit ids, where 0 marks
 * an empty slot and index 0 is the leader. TeamMenuListHandler shows the teams on the setup page.
 * Clicking a slot records the team and slot and opens the edit page, and the unit chosen there is
 * written into that slot before returning. Changes reach the player only when CheckAndSaveData
 * passes, which runs on the team back button and on bottom HUD navigation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityExtensions;

public class SquadSetup : MonoBehaviour 
{
	/// <summary>
	/// IsFormationEmpty and SaveFormationData read only the first TEAM_SIZE slots of each team.
	/// </summary>
	public const int TEAM_SIZE = 5;
	
	/// <summary>
	/// Raised only after a successful save from OnTeamBackButtonPressed, just before the top popup
	/// closes.
	/// </summary>
	public static GalnovoAction OnSquadPageClosed;
	
	public GameObject m_teamSetupPage;
	public GameObject m_editTeamPage;
	public GameObject m_quickTeamEditPage;
	
	public TeamMenuListHandler m_teamMenuHandler;
	
	List<List<int> > m_formationGroups;
	
	/// <summary>
	/// -1 until Start copies in the player's current formation index.
	/// </summary>
	int m_currentSelectedTeam = -1;
	/// <summary>
	/// Set only by OnFormationSlotClicked; UnitSelectedAtEditTeamPage writes into this slot.
	/// </summary>
	int m_currentSelectedSlot = -1;
	
	public int M_currentSelectedTeam
	{
		get { return m_currentSelectedTeam; }
		set { m_currentSelectedTeam = value; }
	}
	
	void OnEnable()
	{
		// The HUD handler is hooked only while this object is enabled, so bottom HUD navigation
		// validates and saves the edits.
		Service.Get<HUDService>().GetHandler().toNavigateOnBottomHudPressed += CheckAndSaveData; 
	}
	
	void OnDisable()
	{
		Service.Get<HUDService>().GetHandler().toNavigateOnBottomHudPressed -= CheckAndSaveData; 
	}
	
	// Use this for initialization
	void Start () 
	{
		// The outer list and each inner team list are copied, so slot edits stay local until
		// the data is saved.
		m_formationGroups = new List<List<int>>(GameUtility.GetGamePlayer().formations.Select(f => new List<int>(f)));
		m_currentSelectedTeam = GameUtility.GetGamePlayer().curr_formation_id;
		
		m_teamSetupPage.SetActive(true);
		m_editTeamPage.SetActive(false);
		m_quickTeamEditPage.SetActive(false);
		
		// Only direct children are searched, by exact name, and the first BackButton found gets
		// the click handler.
		foreach(Transform editTeamPageTransforms in m_editTeamPage.transform)
		{
			if (editTeamPageTransforms.name == "BackButton")
			{
				UIEventListener.Get(editTeamPageTransforms.gameObject).onClick += OnEditTeamBackButtonPressed;
				break;
			}
		}
		
		foreach(Transform quickTeamEditTransform in m_quickTeamEditPage.transform)
		{
			if (quickTeamEditTransform.name == "BackButton")
			{
				UIEventListener.Get(quickTeamEditTransform.gameObject).onClick += OnQuickTeamEditBackButtonPressed;
				break;
			}
		}
		
		CreateTeamSetupPage();
	}
	
	void Update()
	{
		
	}
	
	void OnEditTeamBackButtonPressed(GameObject gameObject)
	{
		// The list is rebuilt before the swap so the setup page shows the edited slots.
		CreateTeamSetupPage();
		onCreatePageDone(m_editTeamPage, m_teamSetupPage);
	}
	
	void OnQuickTeamEditBackButtonPressed(GameObject gameObject)
	{
		D.Log("Quick Team Edit back button pressed");
	}
	
	void OnQuickEditTeamButtonPressed()
	{
		D.Log("Quick Team Edit button pressed");
		
		CreateQuickEditTeamPage();
		onCreatePageDone(m_teamSetupPage, m_quickTeamEditPage);
	}
	
	void CreateTeamSetupPage()
	{
		// The list highlights the player's saved formation, not m_currentSelectedTeam.
		int currentSelectedFormaionId = GameUtility.GetGamePlayer().curr_formation_id;
		m_teamMenuHandler.SetData(new object[] { m_formationGroups});
		m_teamMenuHandler.CreateList(m_formationGroups.Count,  m_formationGroups.Count, ListType.Horizontal, false, currentSelectedFormaionId);
	}
	
	void CreateEditTeamPage(int FormationGroupNumber, int FormationSlot)
	{
		foreach (Transform editTeamPageTransforms in m_editTeamPage.transform)
		{
			if (editTeamPageTransforms.name == "UnitDescriptionTemp")
			{
				UILabel tempLabel = editTeamPageTransforms.GetComponent<UILabel>();
				tempLabel.text = string.Format("FormationGroup:{0}, \n FormationSlot:{1} selected ", FormationGroupNumber, FormationSlot);
				break;
			}
		}
	}
	
	void CreateQuickEditTeamPage()
	{
	
	}
	
	/// <summary>
	/// Swaps pages instantly by active state, with no slide animation.
	/// </summary>
	void onCreatePageDone(GameObject outGoingPage, GameObject inComingPage)
	{
		outGoingPage.SetActive(false);
		inComingPage.SetActive(true);
	}

	bool CheckAndSaveData()
	{
		if(CheckFormationData() == true)
		{
			SaveFormationData();
			return true;
		}
			
		return false;
	}
	
	bool CheckFormationData()
	{
		// A team with an empty leader slot passes only if every slot is empty. For example,
		// [0,12,0,0,0] at index 0 fails with "Team No. 1".
		for(int i = 0; i < m_formationGroups.Count; i++)
		{
			if(m_formationGroups[i][0] == 0)
			{
				if(IsFormationEmpty(i) == true)
					continue;
				else
				{
					Service.Get<PopupService>().ShowErrorPopup("Team Setup Error", string.Format("Team No. {0} does not have a Leader selected", i + 1), ErrorType.OtherErrors);
					return false;
				}
			}
		}
		
		// The active team must hold at least one unit, even when every team passed the leader
		// check.
		if(IsFormationEmpty(m_currentSelectedTeam) == true)
		{
			Service.Get<PopupService>().ShowErrorPopup("Team Setup Error", string.Format("Active Formation Cannot be empty"), ErrorType.OtherErrors);
			return false;
		}

		return true;
	}
		
	bool IsFormationEmpty(int formationNumber)
	{
		List<int> formation = m_formationGroups[formationNumber];
		
		for(int i = 0; i < TEAM_SIZE; i++)
		{
			if(formation[i] != 0)
				return false;
		}
		
		return true;
	}
	
	void SaveFormationData()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		
		// Every unit's flag is cleared first, so a unit removed from all teams ends up outside the
		// squad.
		foreach(KeyValuePair<string, Unit> units in player.GetAllUnits())
		{
			units.Value.isInSquad = false;
		}
		
		for(int i = 0; i < m_formationGroups.Count; i++)
			for(int j = 0; j < TEAM_SIZE; j++)
			{
				int unitID = m_formationGroups[i][j];
				if(unitID == 0)
					continue;
				
				// Units are keyed by the string form of the id, and a unit in several teams is
				// simply flagged again.
				player.units[unitID.ToString()].isInSquad = true;
			}
		
		for(int i = 0; i < m_formationGroups.Count; i++)
			player.ChangeFormation(i, m_formationGroups[i], true);
		
		// The current index is written only after every formation has been stored.
		player.ChangeCurrentFormationIndex(m_currentSelectedTeam, true);
	}
	
	public void ResetCurrentFormation()
	{
		// Five zeros, one per TEAM_SIZE slot.
		List<int> emptyTeam = new List<int>();
		emptyTeam.Add(0);	
		emptyTeam.Add(0);
		emptyTeam.Add(0);
		emptyTeam.Add(0);
		emptyTeam.Add(0);
		
		m_formationGroups[m_currentSelectedTeam] = emptyTeam;
		
		// The data is re-sent before the refresh because the team list was replaced with a new
		// object.
		m_teamMenuHandler.SetData(new object[] { m_formationGroups});
		m_teamMenuHandler.RefreshListContent(m_currentSelectedTeam);
	}

	public void OnFormationSlotClicked (int formationGroup, int formationSlot)
	{
		m_currentSelectedTeam = formationGroup;
		m_currentSelectedSlot = formationSlot;
		CreateEditTeamPage(m_currentSelectedTeam, m_currentSelectedSlot);
		
		onCreatePageDone(m_teamSetupPage, m_editTeamPage);
	}
	
	public void OnFormationSlotHeld(int formationGroups, int formationSlot)
	{
		
	}
	
	public void OnTeamBackButtonPressed(int selectedTeam)
	{
		// The team chosen in the menu becomes the active one before validation. On failure the
		// error popup shows and the page stays open.
		m_currentSelectedTeam = selectedTeam;
		
		if(CheckAndSaveData() == true)
		{
			OnSquadPageClosed.InvokeEvent();
			Service.Get<PopupService>().CloseTopestPopup();
		}
	}
	
	public void UnitSelectedAtEditTeamPage(uint ID)
	{
		List<int> selectedTeamFormation = m_formationGroups[m_currentSelectedTeam];
		// Convert.ToInt32 throws OverflowException for an id above int.MaxValue.
		selectedTeamFormation[m_currentSelectedSlot] = System.Convert.ToInt32(ID);;
		
		CreateTeamSetupPage();
		onCreatePageDone(m_editTeamPage, m_teamSetupPage);
	}
	
	public void TeamSelectedAtQuickEditPage(List<int> team)
	{
		// The passed list is stored as-is, not copied, so later slot edits change the caller's
		// list too.
		m_formationGroups[m_currentSelectedTeam] = team;
		
		CreateTeamSetupPage();
		onCreatePageDone(m_quickTeamEditPage, m_teamSetupPage);
	}
}
