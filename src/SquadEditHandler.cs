/*
 * Runs the squad setup popup. Each saved formation gets a SquadNode clone, the clones sit one
 * screen width apart inside a DragSnapHandler, and swipes or arrow buttons shift them one cell at
 * a time. Each finished move adds its step to m_selected_squad, writes it to the player as the
 * current formation, and refreshes the page dots, the team label and the arrows. Editing swaps
 * screen1 for screen2, and returning rebuilds the positions from the saved formation id. Leaving
 * the popup first checks every formation and, if all pass, recomputes each unit's isInSquad flag
 * and marks the player dirty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class SquadEditHandler : MonoBehaviour {

	[SerializeField]
	private GameObject m_top;
	[SerializeField]
	private GameObject m_screen1;
	[SerializeField]
	private GameObject m_screen2;
	[SerializeField]
	private GameObject m_leftArrow;
	[SerializeField]
	private GameObject m_rightArrow;
	[SerializeField]
	private DragSnapHandler m_drag_handler;
	[SerializeField]
	private GameObject m_dotted_scroll;
	[SerializeField]
	private GameObject m_squadNode;
	[SerializeField]
	private GameObject[] m_buttons;
	[SerializeField]
	private UILabel m_squadlabel;

	/// <summary>
	/// Page-indicator sprites, found in Awake as children of m_dotted_scroll named "1" through
	/// DOT_COUNT.
	/// </summary>
	private List<UISprite> m_scroll_dots;
	readonly int DOT_COUNT = 5;
	readonly string UNSELECTED_DOT = "dot_unselect";
	readonly string SELECTED_DOT = "dot_selected";
	/// <summary>
	/// Slots read per formation by IsFormationEmpty and ChangeInsSquadDisplay, so each formation
	/// list must hold at least this many entries.
	/// </summary>
	readonly int TEAM_SIZE = 5; //fixed for now, but who knows what the future holds
	/// <summary>
	/// Index of the formation in view; OnSquadMoved also writes it to the player as the current
	/// formation.
	/// </summary>
	int m_selected_squad = 0;
	
	List<GameObject> m_squadlist = null;
	
	/// <summary>
	/// Gates OnUnitClicked, and decides whether OnSquadCancel validates and closes (true) or
	/// returns from screen2 (false).
	/// </summary>
	bool b_main_page; // false if edit page
	bool m_editButton = false;
	int m_screen;
	TutorialService m_tutorial;

	/// <summary>
	/// Read by OnUnitHold: 0 opens the default unit detail view, and any other value passes the
	/// extra null and false arguments.
	/// </summary>
	public int CurrentScreen {
		get{ return m_screen;}
		set{ m_screen = value;}
	}

	public static GalnovoAction SQUAD_EDIT_CLOSE;
	public static GalnovoAction SQUAD_CHANGED;
	/// <summary>
	/// SQUAD_EDIT_SELECT is raised with a slot index and false, and without a null check, so a
	/// listener must be attached before a unit is tapped.
	/// </summary>
	public static GalnovoAction SQUAD_EDIT_SELECT;

	private void Awake()
	{
		m_squadlist = new List<GameObject>();
		m_scroll_dots = new List<UISprite>();

		for( int i=1;i<=DOT_COUNT;i++)
		{
			GameObject dot = m_dotted_scroll.transform.Find(i.ToString()).gameObject;
			m_scroll_dots.Add(dot.GetComponent<UISprite>());
		}

		m_screen1.SetActive(true);
		m_screen2.SetActive(false);
		b_main_page = true;

		m_tutorial = Service.Get<TutorialService>();
	}

	private void Start()
	{
		InitData();
		HandleShowArrow();
	}

	public void SwitchEditButton(bool value)
	{
		m_buttons[0].SetActive(value);
	}

	private void OnEnable()
	{
		// These are static or shared events, so every += here is matched by a -= in OnDisable;
		// this keeps a disabled popup from reacting.
		m_drag_handler.MOVE_END += OnSquadMoved;

		SquadControlLayer.ON_CLOSE += OnSquadEdited;
		SquadEditControl.OnClicked += OnSquadEdited;
		
		ThumbNode.OnUnitSelected += OnUnitClicked;
		ThumbNode.OnUnitHold += OnUnitHold;

		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
	}

	private void OnDisable()
	{
		m_drag_handler.MOVE_END -= OnSquadMoved;
		
		SquadControlLayer.ON_CLOSE -= OnSquadEdited;
		SquadEditControl.OnClicked -= OnSquadEdited;
		
		ThumbNode.OnUnitSelected -= OnUnitClicked;
		ThumbNode.OnUnitHold -= OnUnitHold;

		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
	}

	private void InitData()
	{

		m_squadNode.SetActive(true); //needed into instantiate
		List<List<int>> formations = GameUtility.GetGamePlayer().formations;
		int count = 0;
		foreach(List<int> formation in formations)
		{
			GameObject squad = UnityEngine.GameObject.Instantiate(m_squadNode) as GameObject;
			squad.name = count.ToString();
			squad.transform.parent = m_squadNode.transform.parent;
			squad.transform.localPosition = m_squadNode.transform.localPosition;
			squad.transform.localScale = m_squadNode.transform.localScale;
			// Each clone is shifted one root screen width per index, e.g. the third formation
			// (count 2) sits two widths to the right of the template.
			squad.transform.localPosition += ((float)count) * new Vector3(EvbeDorUtilities.RootScreenWidth(),0f,0f);
			squad.GetComponent<SquadNode>().SetData(formation,true);
			squad.GetComponent<SquadNode>().SetLeaderData(formation);
			m_squadlist.Add(squad);
			count++;
		}
		// The template is hidden again so only the clones show.
		m_squadNode.SetActive(false);

		//set up dragsnap thing
		m_drag_handler.m_moveCellDis = EvbeDorUtilities.RootScreenWidth();
		m_drag_handler.m_listsize = count;
		// Moving the content left by width × curr_formation_id centres the saved formation, e.g.
		// id 2 shifts it two widths. m_moveCount grows by the same amount so the shift bounds and
		// arrows agree.
		m_drag_handler.transform.localPosition -= new Vector3(m_drag_handler.m_moveCellDis,0f,0f) * 
			GameUtility.GetGamePlayer().curr_formation_id;
		m_drag_handler.m_moveCount += GameUtility.GetGamePlayer().curr_formation_id;
		m_selected_squad = GameUtility.GetGamePlayer().curr_formation_id;

		OnUpdateScroll(); //update the scroll box

		// The page dots stay hidden until the EVOLVE_COMPLETE tutorial step has been completed.
		if(!Service.Get<TutorialService>().TutorialStepCompleted(TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE))
		{
			m_dotted_scroll.SetActive(false);
		}
	}

	/// <summary>
	/// Returns to the main page after editing. It reloads every SquadNode from the player's
	/// formations, zeroes and reapplies the drag offset so the current formation is centred, and
	/// raises SQUAD_CHANGED.
	/// </summary>
	private void OnSquadEdited(params object[] data)
	{
		b_main_page = true;
		m_top.DoSlideIn(0.25f);
		m_screen1.DoSlideIn(0.25f);

		m_buttons[1].SetActive(false);
		RefreshSquadData();
		// ResetSquad must run before RefreshSquad, which shifts relative to the current position
		// and move count; without the reset the offset would pile up.
		ResetSquad();
		RefreshSquad();

		if(SQUAD_CHANGED != null)
			SQUAD_CHANGED.InvokeEvent();
	}

	private void ResetSquad()
	{
		m_drag_handler.transform.localPosition = new Vector3(0f,0f,
			m_drag_handler.transform.localPosition.z);
		m_drag_handler.m_moveCount = 0;
	}

	private void RefreshSquad()
	{
		m_drag_handler.transform.localPosition -= new Vector3(m_drag_handler.m_moveCellDis,0f,0f) * 
			GameUtility.GetGamePlayer().curr_formation_id;
		m_drag_handler.m_moveCount += GameUtility.GetGamePlayer().curr_formation_id;
		m_selected_squad = GameUtility.GetGamePlayer().curr_formation_id;

		OnUpdateScroll(); //update the scroll box
		HandleShowArrow ();
	}

	private void RefreshSquadData()
	{
		List<List<int>> formations = GameUtility.GetGamePlayer().formations;
		// Formations are indexed by clone position, so the formation count must still match the
		// clones made in InitData.
		for(int i =0;i<m_squadlist.Count;i++)
		{
			m_squadlist[i].gameObject.GetComponent<SquadNode>().SetData(formations[i],true);
			m_squadlist[i].gameObject.GetComponent<SquadNode>().SetLeaderData(formations[i]);
		}
	}

	private void OnSquadMoved(object[] objects)
	{
		D.Warn("*****************OnSquad Move*****************");
		// objects[0] is the signed number of cells moved, e.g. index 1 with a move of -1 selects
		// formation 0.
		m_selected_squad += (int)objects[0];

		GamePlayer gp = GameUtility.GetGamePlayer();
		gp.ChangeCurrentFormationIndex(m_selected_squad);

		if(SQUAD_CHANGED != null)
			SQUAD_CHANGED.InvokeEvent();

		if(SQUAD_EDIT_CLOSE != null)
			SQUAD_EDIT_CLOSE.InvokeEvent();

		OnUpdateScroll(); //update the scroll box
		HandleShowArrow ();
	}

	private void  OnUpdateScroll()
	{
		// Maps the formation index onto DOT_COUNT dots by proportion. With 5 formations and index
		// 2, 2/5 × 5 = 2, so the third dot lights. The label shows the formation index plus one.
		int select = Mathf.RoundToInt((float)m_selected_squad/(float)(m_squadlist.Count)*DOT_COUNT);

		foreach(UISprite dot in m_scroll_dots)
		{
			dot.spriteName = UNSELECTED_DOT;
		}

		m_scroll_dots[select].spriteName = SELECTED_DOT;
		string team_string = Text.Get("BM_SQUAD_TEAMNUM",TextSubjectVerbAgreement.SINGULAR);
		m_squadlabel.text = team_string + string.Format(" {0}", m_selected_squad + 1);
	}

	private void OnAndroidBack()
	{
		// The Android back key does nothing during the SQUADSETUP tutorial step.
		if (m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.SQUADSETUP) {
			OnSquadCancel ();		
		} 
	}

	private void OnSquadCancel()
	{
		// On the main page the popup closes only if validation passes. On failure
		// CheckFormationData has already shown an error and the popup stays open.
		if(b_main_page && CheckAndSaveData())
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
			if(SQUAD_EDIT_CLOSE != null)
				SQUAD_EDIT_CLOSE.InvokeEvent();
		}
		else if(!b_main_page)
		{
			// From the edit page, back returns to the main page and restores the bottom HUD that
			// OnEditClicked hid.
			b_main_page = true;
			OnSquadEdited();
			m_screen2.DoSlideOut(0f);
			m_buttons[1].SetActive(false);

			GameUtility.OpenHUD(true, HUDService.HUDType.Bottom);
		}
	}

	private void OnInformationButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowInformationPopup(InformationPopupCategory.SQUADSETUP);
	}
	
	private void OnEditClicked(GameObject objClicked)
	{
		b_main_page = false;

		m_top.DoSlideOut(0);
		m_screen1.DoSlideOut(0);
		
		m_top.DoSlideIn(0.25f);
		m_screen2.DoSlideIn(0.25f);

		m_buttons[1].SetActive(true);
		SquadEditControl editControl = m_screen2.GetComponentInChildren<SquadEditControl>();
		if(editControl)
			editControl.ClearList();

		GameUtility.OpenHUD(false, HUDService.HUDType.Bottom);
	}

	private void OnUnitClicked(object[] data)
	{
		// During the tutorial step that adds the yellow unit, the thumbnail is loaded first. Any
		// other SQUADSETUP-step tap is ignored. In normal play only a main-page tap opens the
		// selection popup for the slot.
		if (Service.Get<TutorialService> ().AddYellowUnit()) {
			this.StartTask(LoadThumbNail(data));
		} 
        else if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
            return;
		else{
			if(!b_main_page) return;
			b_main_page = false;
			m_top.DoSlideOut(0);
			m_screen1.DoSlideOut(0);
			m_screen2.DoSlideOut(0);
		

			m_buttons[2].SetActive(true);
			Service.Get<PopupService>().ShowSquadEditSelection();

			// data[0] is the slot index as a string, parsed before SQUAD_EDIT_SELECT is raised.
			string UnitNum = (string) data[0];
			SQUAD_EDIT_SELECT.InvokeEvent(int.Parse(UnitNum),false);
		}
	}

	/// <summary>
	/// Shows the polling indicator and loads the thumbnail asset for 7 only if it is not loaded
	/// yet. It then waits one frame before hiding the screens and opening the selection popup with
	/// the tutorial dialogue hidden.
	/// </summary>
	IEnumerator LoadThumbNail (object[] data)
	{
		Service.Get<PopupService>().ShowPolling();
		UnitAssetService unit_loader = Service.Get<UnitAssetService> ();
		if (!unit_loader.isUnitLoaded (7, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(7,UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)).UntilDone;
		}
		Service.Get<PopupService>().HidePolling();
		yield return null;

		b_main_page = false;
		m_top.DoSlideOut(0);
		m_screen1.DoSlideOut(0);
		m_screen2.DoSlideOut(0);
		
		m_buttons[2].SetActive(false);
		Service.Get<PopupService>().ShowSquadEditSelection();


		m_tutorial.HideDialogue(true);
		string unitname = (string) data[0];
		SQUAD_EDIT_SELECT.InvokeEvent(int.Parse(unitname),false);
	}

	private void OnUnitHold(object[] data)
	{
		// A hold on a filled slot opens unit details, while an empty (null) slot falls through to
		// OnUnitClicked so a unit can be picked. The slot index is parsed before any tutorial
		// check.
		List<Unit> teamData = GameUtility.GetGamePlayer().GetSelectedFormation();
	
		string UnitNum = (string) data[0];
		Unit u = teamData[int.Parse(UnitNum)];

		if (Service.Get<TutorialService> ().AddYellowUnit()) {
			this.StartTask(LoadThumbNail(data));
		} else if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP) {
			return;
		} else if (u != null) {
			if (CurrentScreen == 0)
				GameUtility.LaunchUnitDetailDisplay (u); 
			else
				GameUtility.LaunchUnitDetailDisplay (u, null, false, false);
		}

		else {
			OnUnitClicked (data);
		}
	}

	/// <summary>
	/// Started by name from OnSquadShift, so the string there must match this method's name. It
	/// holds m_buttonBlock true for m_buttonBlockTimer seconds to drop rapid repeat taps.
	/// </summary>
	IEnumerator BlockShiftSquadButton()
	{
		m_buttonBlock = true;
		yield return new WaitForSeconds(m_buttonBlockTimer);
		m_buttonBlock = false;
	}

	bool m_buttonBlock = false;
	float m_buttonBlockTimer = 0.2f;
	private void OnSquadShift(GameObject objClicked)
	{
		if(m_buttonBlock) return;
		StartCoroutine("BlockShiftSquadButton");

		string objname = objClicked.name;
		// The clicked button's GameObject name is the step, so arrow buttons must be named with
		// integers such as "1" or "-1".
		int moveCount = int.Parse(objname);
		
		if(m_drag_handler.m_updating)  return;

		// A move is allowed only inside 0 to m_listsize - 1 and only when no move is running. With
		// m_moveCount 3, list size 5 and step 1, the move to 4 is allowed, but a further step to 5
		// is refused. m_selected_squad changes only in OnSquadMoved and the refresh paths.
		if(m_drag_handler.m_moveCount + moveCount >= 0 && 
		   m_drag_handler.m_moveCount + moveCount < m_drag_handler.m_listsize &&
		   !m_drag_handler.m_ismoving)
		{
			m_drag_handler.m_moveCount += moveCount;
			this.StartTask(m_drag_handler.Move(moveCount));
		}

	}

	/// <summary>
	/// Flags are refreshed and the player is marked dirty only after validation passes; on failure
	/// nothing is saved.
	/// </summary>
	bool CheckAndSaveData()
	{
		if(CheckFormationData())
		{
			ChangeInsSquadDisplay();
			GameUtility.GetGamePlayer().IsDirty = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Slot 0 holds the leader. A formation whose leader is 0 passes only if all TEAM_SIZE slots
	/// are 0. The current formation must also hold at least one unit.
	/// </summary>
	bool CheckFormationData()
	{
		List<List<int>> formations = GameUtility.GetGamePlayer().formations;
		
		for(int i = 0; i < formations.Count; i++)
		{
			if (formations[i][0]==0)
			{
				if (IsFormationEmpty(i)){
					continue;
				}
				Service.Get<PopupService>().ShowErrorPopup
					("Team Setup Error", 
					 string.Format("Team No. {0} does not have a Leader selected", i + 1),
					 ErrorType.OtherErrors
					);
				return false;
			}
		}

		if (IsFormationEmpty(GameUtility.GetGamePlayer().curr_formation_id))
		{
			Service.Get<PopupService>().ShowErrorPopup
				("Team Setup Error", 
					string.Format("Active Formation Cannot be empty"),
					ErrorType.OtherErrors
					);
			return false;
		}

		return	 true;
	}

	bool IsFormationEmpty(int formationNumber)
	{
		List<List<int>> formations = GameUtility.GetGamePlayer().formations;
		List<int> formation = formations[formationNumber];
		for (int i = 0; i < TEAM_SIZE; ++i)
		{
			if (formation[i] != 0)
			{
				return false;
			}
		}
		return true;
	}

	void ChangeInsSquadDisplay()
	{
		List<List<int>> formations = GameUtility.GetGamePlayer().formations;
		GamePlayer gp = GameUtility.GetGamePlayer();
		foreach(var unitEntry in gp.GetAllUnits())
		{
			// Every owned unit is cleared first, so a unit removed from all formations ends up
			// false.
			unitEntry.Value.isInSquad = false;	
		}
		
		for(int i = 0; i < formations.Count; i++)
		{
			for(int j = 0; j < TEAM_SIZE; j++)
			{
				int u = formations[i][j];
				if(u != 0)
					gp.units[u.ToString()].isInSquad = true;
			}
		}
	}

	/// <summary>
	/// Hides the left arrow on the first squad and the right arrow on the last, showing both in
	/// between. At an edge the other arrow is shown where a squad lies that way, once the tutorial
	/// is complete (until then SquadEditTutorial keeps the arrows hidden).
	/// </summary>
	private void HandleShowArrow()
	{
		if(m_drag_handler.m_moveCount <= 0)
		{
			if(m_leftArrow != null)
				m_leftArrow.SetActive(false);
			if(m_rightArrow != null && m_tutorial.TutorialComplete)
				m_rightArrow.SetActive(m_drag_handler.m_moveCount < m_drag_handler.m_listsize - 1);
		}
		else if(m_drag_handler.m_moveCount >= (m_drag_handler.m_listsize - 1))
		{
			if(m_rightArrow != null)
				m_rightArrow.SetActive(false);
			if(m_leftArrow != null && m_tutorial.TutorialComplete)
				m_leftArrow.SetActive(true);
		}
		else
		{
			if(m_leftArrow != null)
				if(!m_leftArrow.activeSelf)
					m_leftArrow.SetActive(true);
			if(m_rightArrow != null)
				if(!m_rightArrow.activeSelf)
					m_rightArrow.SetActive(true);
		}
	}
}
