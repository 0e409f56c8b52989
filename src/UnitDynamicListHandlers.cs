/*
 * Provides three behaviours for the unit screens: a scrolling unit list that keeps squad members
 * ahead of free units and flags which rows can be picked, a selection list that prices the picked
 * units and sells them for coins, and a layer that puts a tapped unit into the squad slot being
 * edited. The list listens to UnitControlLayer limit events to switch between two disabling rules.
 * Refresh depends on a fixed order: rebuild, sort, compute flags, apply the tutorial override,
 * then Init. Squad edits are saved with ChangeFormation, and then isInSquad is rebuilt for every
 * owned unit from all formations.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityExtensions;

/// <summary>
/// Scrolling unit list whose rows are the sorted units in m_objectList, each paired by index with a
/// flag in m_disableList.
/// </summary>
public class UnitSellDynamicListHandler : DynamicListHandler<Unit>
{
	[SerializeField]
	private UILabel m_sortlabel;
	[SerializeField]
	private UILabel m_countlabel;
	/// <summary>
	/// When false, the unit currently shown by UnitSoloDisplay is left out of the list; when true
	/// it is listed like any other.
	/// </summary>
	[SerializeField]
	private bool m_sell = false;

	private TutorialService m_service;

	/// <summary>
	/// Set by the limit events; it picks which rule ProcessDisableList applies.
	/// </summary>
	private bool m_maxselected = false;

	public static GalnovoAction UPDATE_UNIT = null;
	public static GalnovoAction RESET_POS = null;
	/// <summary>
	/// OrderType index from 0 to 7. It is kept across Refresh so that a rebuilt list keeps the last
	/// sort.
	/// </summary>
	private int m_lastChoice = 0;
	/// <summary>
	/// Flags are read by index next to m_objectList. ProcessDisableList rewrites them after each
	/// sort, so flag i matches sorted unit i.
	/// </summary>
	private List<bool> m_disableList = new List<bool>();
	/// <summary>
	/// Squad members and free units are sorted separately so that squad members always come first,
	/// whatever the order.
	/// </summary>
	private List<Unit> m_inuseList = new List<Unit>();
	private List<Unit> m_notuseList = new List<Unit>();

	public override void OnEnable ()
	{
		base.OnEnable ();

		m_service = EvbeDor.Service.Get<TutorialService>();

		// OnDisable removes these same handlers, so an inactive list no longer reacts to the
		// selection limit.
		UnitControlLayer.ON_LIMIT_REACHED += DisableOthers;
		UnitControlLayer.ON_LIMIT_OFF += ClearDisable;
		// Cleared before Refresh so the list opens under the normal rule and not the limit rule.
		m_maxselected = false;
		Refresh();
	}

	public override void OnDisable()
	{
		base.OnDisable ();

		UnitControlLayer.ON_LIMIT_REACHED -= DisableOthers;
		UnitControlLayer.ON_LIMIT_OFF -= ClearDisable;
	}

	/// <summary>
	/// Raised when the selection drops below the limit; free, unlocked units become selectable
	/// again.
	/// </summary>
	private void ClearDisable(params object[] Data)
	{
		m_maxselected = false;
		ProcessDisableList();	
		RefreshItemList();
	}

	private void DisableOthers(params object[] data)
	{
		m_maxselected = true;
		ProcessDisableList ();
		RefreshItemList ();
	}

	/// <summary>
	/// Stores the world position of the row showing the tutorial's added unit as the arrow target,
	/// taking created item i to be the row for unit i.
	/// </summary>
	public void SetTutorialArrowPosition()
	{
		for(int i = 0 ; i < m_objectList.Count ; i++)
		{
			if(m_objectList[i] == null)
			{
				continue;
			}
			else if(i < m_createdItems.Count && m_service.AddedLevelUnit != null && m_objectList[i].ID == m_service.AddedLevelUnit.ID)
			{
				m_service.ArrowPosition = m_createdItems[i].transform.position;
			}
		}
	}

	/// <summary>
	/// During the LEVELUP step every row except the tutorial unit is disabled. It runs after
	/// ProcessDisableList, so it overrides those flags. If the tutorial has no unit, the flags are
	/// left as they are.
	/// </summary>
	private void ProcessTutorial()
	{
		if (m_service == null)
		{
			return;
		}

		if(m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
		{
			for(int i = 0 ; i < m_objectList.Count ; i++)
			{
				if(m_objectList[i] == null)
				{
					continue;
				}
				else if(m_service.AddedLevelUnit == null)
				{
					return;
				}
				else if(m_objectList[i].ID == m_service.AddedLevelUnit.ID)
				{
					m_disableList[i] = false;
				}
				else
				{
					m_disableList[i] = true;
				}
			}
		}
	}
		
	private void ProcessDisableList()
	{
		// At the limit only units already in the static selection stay enabled, so they can still
		// be deselected.
		if(m_maxselected)
		{
			for(int i = 0 ; i < m_objectList.Count ; i++)
			{
				m_disableList[i] = true;

				foreach(var unit in UnitSelectedList.selectedList)
				{
					if(unit.ID == m_objectList[i].ID)
					{
						m_disableList[i] = false;
						break;
					}
				}
			}
		}
		else
		{
			for(int i = 0; i < m_objectList.Count ; i++)
			{
				// Normal rule: a unit is enabled only if it is neither in a squad nor locked. For
				// example, a locked unit that is not in a squad stays disabled.
				if((!m_objectList[i].isInSquad) && (!m_objectList[i].is_locked))
				{
					m_disableList[i] = false;
				}
				else
				{
					m_disableList[i] = true;
				}
			}
		}
	}

	protected override void LocalCreateList(Dictionary<string,Unit> objTable,bool loop,ListType type)
	{
		foreach(KeyValuePair<string,Unit> pair in objTable)
		{
			var data = pair.Value;
			// Skips the unit shown in UnitSoloDisplay unless the list is in sell mode.
			if(data != UnitSoloDisplay.unitdata || m_sell)
			{
				if(data.isInSquad)
				{
					m_inuseList.Add(data);
				}
				else
				{
					m_notuseList.Add(data);
				}

				if((!data.isInSquad) && (!data.is_locked))
				{
					m_disableList.Add(false);
				}
				else
				{
					m_disableList.Add(true);
				}
			}
		}

		int count = m_inuseList.Count + m_notuseList.Count;
		// Creates one row more than the visible count, capped at the unit count. For example, 4
		// visible rows by 5 columns gives 25 items, but with 12 units only 12 are created.
		m_objcount = (m_visibleRowCol + 1)*m_maxCol;
		m_objcount = m_objcount <= count ? m_objcount : count;
		var childcount = m_objcount; 
		CreateList(count,childcount,m_gap,m_maxCol,ListType.Vertical,false);
	}

	public void Refresh()
	{
		// Listeners are told to reset their scroll position before the list is rebuilt.
		if(RESET_POS != null)
		{
			RESET_POS.InvokeEvent();
		}
		m_objectList.Clear();
		m_inuseList.Clear();
		m_notuseList.Clear();
		m_disableList.Clear();
		ClearList();
		// The list is always built as a vertical, non-looping list from every unit the player
		// owns.
		LocalCreateList (GameUtility.GetGamePlayer().GetAllUnits(),false,ListType.Vertical);
		SortList (m_lastChoice);
		ProcessDisableList ();
		ProcessTutorial();
		Init ();

		if (m_countlabel != null)
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			// Shows owned units against inventory capacity, for example "37/50".
			m_countlabel.text = string.Format("{0}/{1}", player.units.Count, player.GetTotalUnitInventoryCapacityCap());
		}

		if (UPDATE_UNIT != null)
		{
			UPDATE_UNIT.InvokeEvent();
		}
	}

	/// <summary>
	/// Sorts both groups with the same comparer, sets the sort label, and rebuilds m_objectList as
	/// squad members followed by free units. An order outside the cases leaves the groups unsorted
	/// and the label suffix empty.
	/// </summary>
	private void SortList(int order)
	{
		m_objectList.Clear();
		string sortStr = string.Empty;
		switch((OrderType)order)
		{
		case OrderType.NEW:
			m_inuseList.Sort( new SortUnitByNew() );
			m_notuseList.Sort( new SortUnitByNew() );
			sortStr = Text.Get("BM_UDD_NEW", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.LEVEL:
			m_inuseList.Sort( new SortUnitByLevel() );
			m_notuseList.Sort( new SortUnitByLevel() );
			sortStr = Text.Get("BM_UDD_LEVEL", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.HP:
			m_inuseList.Sort( new SortUnitByHP() );
			m_notuseList.Sort( new SortUnitByHP() );
			sortStr = Text.Get("BM_UDD_HP", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.RARITY:
			m_inuseList.Sort( new SortUnitByRarity() );
			m_notuseList.Sort( new SortUnitByRarity() );
			sortStr = Text.Get("BM_UDD_RARITY", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.COST:
			m_inuseList.Sort( new SortUnitByCost() );
			m_notuseList.Sort( new SortUnitByCost() );
			sortStr = Text.Get("BM_UDD_COST", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.ATK:
			m_inuseList.Sort( new SortUnitByAtk() );
			m_notuseList.Sort( new SortUnitByAtk() );
			sortStr = Text.Get("BM_UDD_ATK", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.RECOVERY:
			m_inuseList.Sort( new SortyUnitByRecovery() );
			m_notuseList.Sort( new SortyUnitByRecovery() );
			sortStr = Text.Get("BM_UDD_REC", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.ELEMENT:
			m_inuseList.Sort( new SortUnitByElement() );
			m_notuseList.Sort( new SortUnitByElement() );
			sortStr = Text.Get("BM_UDD_ELE", TextSubjectVerbAgreement.SINGULAR);
			break;
		}
		m_lastChoice = order;
		if(m_sortlabel != null)
		{
			string sortat = Text.Get("BM_USL_SORT", TextSubjectVerbAgreement.SINGULAR);
			m_sortlabel.text = sortat + " " + sortStr;
		}
		m_objectList.AddRange(m_inuseList);
		m_objectList.AddRange(m_notuseList);
	}

	/// <summary>
	/// Moves to the next of the eight orders, wrapping from 7 to 0. It only re-sorts and refreshes
	/// flags and rows, without recreating items.
	/// </summary>
	private void Sort()
	{
		m_lastChoice++;
		if(m_lastChoice == 8)
		{
			m_lastChoice = 0;
		}
		SortList(m_lastChoice);
		ProcessDisableList ();
		RefreshItemList();
	}

	/// <summary>
	/// Only the first m_objcount rows get data. Each row receives its unit, the sort index, its own
	/// flag and the whole flag list.
	/// </summary>
	protected override void Init()
	{
		for(int i = 0;i < m_objcount;i++)
		{
			InitItemData(i,i,new object[]{m_objectList[i],m_lastChoice,m_disableList[i],m_disableList});
		}
	}

	private void RefreshItemList()
	{
		for(int i = 0 ; i < m_createdItems.Count; i++)
		{
			// Each created row redraws itself for the current sort order.
			m_createdItems[i].GetComponent<UnitScrollListItem>().RefreshItemData((OrderType)m_lastChoice);
		}
	}
}

/// <summary>
/// Selection list that shows the gold value of the picked units and carries out the sale.
/// </summary>
public class UnitSellList : UnitSelectedList
{
	private uint m_sale = 0;
	/// <summary>
	/// Element 0 shows the bare price. Element 1 shows it after a localized description.
	/// </summary>
	[SerializeField]
	private UILabel[] m_salePrice = new UILabel[2];
	
	public uint SalePrice
	{
		get { return m_sale; }
	}
	protected override void OnEnable()
	{
		base.OnEnable ();
		m_sale = 0;
	}
	public override void DisplaySelectedList()
	{
		base.DisplaySelectedList ();
		ComputeSale ();
	}
	/// <summary>
	/// Each unit is worth level × 50 × rarity tier. For example, a level 10 unit of tier 3 gives
	/// 1500, and with a level 1 tier 1 unit added the total is 1550.
	/// </summary>
	public void ComputeSale()
	{
		uint sale = 0;
		foreach(var unit in selectedList)
		{
			int lvl = unit.GetCurrentLevel();

            D.Log.Invoke("Rarity Tier: " + unit.getMetaUnit().RarityTier);

            sale += (uint) (lvl * 50 * unit.getMetaUnit().RarityTier);
		}
		m_sale = sale;

		//Safety Pricing
		if(selectedList.Count == 0)
		{
			m_sale = 0;
		}

		if(m_salePrice[0] != null)
		{
			m_salePrice[0].text = m_sale.ToString();
		}
		if(m_salePrice[1] != null)
		{
			string gold_costj = Text.Get("BM_USL_GOLD_DES", TextSubjectVerbAgreement.SINGULAR);
			m_salePrice[1].text = gold_costj + " " + sale;
		}
	}

	/// <summary>
	/// Recomputes the price first, removes each selected unit, clears the selection, and then
	/// grants the coins once for the units actually removed.
	/// </summary>
	public void SellUnitsInList()
	{
		ComputeSale ();
		foreach(var unit in selectedList)
		{
			// The ids are read before RemoveUnit so that analytics can still report them after the
			// unit is gone.
			var selectedUnitId = unit.unit_id;
			var selectedUniqueId = unit.ID;
			var success = GameUtility.GetGamePlayer().RemoveUnit(unit);
			
			if(!success)
			{
				D.Warn.Invoke("Unable to sell units");
				m_sale -= (uint)(unit.GetCurrentLevel() * 50 * unit.getMetaUnit().RarityTier);
			}
			else
			{
				AnalyticsManager.trackUnit(selectedUnitId, selectedUniqueId, EvbeDor.Analytics.TrackingConstants.AREA.UNITS, -1);
			}
		}
		UnitSelectedList.ClearList ();
		GameUtility.GetGamePlayer().AddCoins(m_sale, true);
		EvbeDor.Service.Get<HUDService>().RefreshHUD();
		AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.UNIT_SALE, EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD, EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, (int)m_sale, false, (int)m_sale);
		// Reset after payout; because the selection is cleared, a later ComputeSale also gives 0.
		m_sale = 0;
		if(m_salePrice[0] != null)
		{
			m_salePrice[0].text = m_sale.ToString();
		}
	}
}

/// <summary>
/// Handles picking a unit for one squad slot: swapping, cost limit, leader guard, saving the
/// formation and closing the popup.
/// </summary>
public class SquadControlLayer : MonoBehaviour
{
	[SerializeField]
	private BoxCollider m_box;
	[SerializeField]
	private GameObject m_bg;
	[SerializeField]
	private GameObject m_backbutton;
	[SerializeField]
	private GUIMenuSlide m_slider;

	/// <summary>
	/// The slot being edited; slot 0 is the leader.
	/// </summary>
	private int m_index;
	public static GalnovoAction ON_CLOSE = null;
	public static GalnovoAction OnClicked = null;

	public int SquadIndex
	{
		get { return m_index; }
		set { m_index = value; }
	}
	
	private void OnEnable()
	{
		DragContent.OnUnitSelected += OnUnitSelected;
		DragContent.OnUnitHold += OnUnitHold;
		SquadEditHandler.SQUAD_EDIT_SELECT += UpdateSquadIndex;
		SquadEditHandler.SQUAD_EDIT_SELECT += UpdateBackButton;
		SquadFrameControl.SQUAD_EDIT_SELECT += UpdateSquadIndex;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;

		m_backbutton.SetActive(true);

	}
	
	private void OnDisable()
	{
		DragContent.OnUnitSelected -= OnUnitSelected;
		DragContent.OnUnitHold -= OnUnitHold;
		SquadEditHandler.SQUAD_EDIT_SELECT -= UpdateSquadIndex;
		SquadEditHandler.SQUAD_EDIT_SELECT -= UpdateBackButton;
		SquadFrameControl.SQUAD_EDIT_SELECT -= UpdateSquadIndex;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
	}

	private TutorialService m_tutorial;

	/// <summary>
	/// The cached tutorial service is used by Update, OnUnitHold and OnAndroidBack.
	/// </summary>
	private void Awake()
	{
		m_tutorial = EvbeDor.Service.Get<TutorialService>();
	}

	/// <summary>
	/// Once the slide animation stops, the tutorial dialogue is hidden and the tutorial advances.
	/// Setting the slider to null makes this run only once.
	/// </summary>
	private void Update()
	{
		if(m_slider != null && !m_slider.IsSliding())
		{
			m_tutorial.HideDialogue(false, true);
			m_tutorial.ForwardProgress();
			m_slider = null;
		}

	}

	private void UpdateBackButton(params object[] dat)
	{
	}

	/// <summary>
	/// data[0] is the slot index. An optional data[1] turns the collider and background on or off
	/// together.
	/// </summary>
	private void UpdateSquadIndex(params object[] data)
	{
		SquadIndex = (int)data[0];
		if(data.Length == 2)
		{
			if(m_box != null)
			{
				m_box.enabled = (bool)data[1];
			}
			if(m_bg != null)
			{
				m_bg.SetActive((bool)data[1]);
			}
		}
	}
	
	/// <summary>
	/// Sums the costs of all members except the unit in the edited slot, since that unit is about
	/// to be replaced. For example, costs 10, 8, empty, 5 and 7 while editing slot 1 give 30 − 8 =
	/// 22.
	/// </summary>
	public int GetCurrentTeamCost()
	{
		List<Unit> currentSquad = GameUtility.GetGamePlayer().GetSelectedFormation();
		int cost = 0;
		foreach(var current in currentSquad)
		{
			if(current != null)
			{
				cost = cost + current.getMetaUnit().Cost;
			}
		}
		
		if(currentSquad[SquadIndex] != null)
		{
			cost = cost - currentSquad[SquadIndex].getMetaUnit().Cost;
		}
		
		return cost;
	}
	
	/// <summary>
	/// Adds the candidate's cost to the team cost without the edited slot and rejects the result if
	/// it exceeds team_capacity_cap. For example, 22 + 12 = 34 against a cap of 30 fails.
	/// </summary>
	private bool ValidityCheck(List<Unit> currentSquad,int squadindex,Unit selectedUnit)
	{
		int Teamcost = 0;
		Teamcost = GetCurrentTeamCost ();
		if(selectedUnit != null)
		{
			Teamcost = Teamcost + selectedUnit.getMetaUnit().Cost;
		}
		GamePlayer player = GameUtility.GetGamePlayer();
		if(Teamcost > player.team_capacity_cap)
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// A long press opens the unit detail view, except during the SQUADSETUP tutorial step; data[1]
	/// is the unit.
	/// </summary>
	private void OnUnitHold(params object[] data)
	{
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
		{
			return;
		}
		GameUtility.LaunchUnitDetailDisplay((Unit)data[1], null, true, true);
	}

	/// <summary>
	/// If the picked unit is already in slot i, it moves to SquadIndex and the unit from SquadIndex
	/// moves to slot i. Returns 1 for a swap, 0 if the unit is not in the squad, and -1 if the
	/// leader would be moved into an empty slot. A swap skips the cost check because the members
	/// stay the same.
	/// </summary>
	private int CheckSwap(ref List<Unit> currentSquad,ref Unit selected_unit)
	{
		bool swap = false;
		for(int i = 0; i < currentSquad.Count ; i++ )
		{
			if(currentSquad[i] != null && selected_unit != null && currentSquad[i].ID == selected_unit.ID)
			{
			if(i == 0 && currentSquad[SquadIndex] == null)
			{
                D.Warn.Invoke("I'M HERE");
				string header = Text.Get("BM_SQUAD_ERROR", TextSubjectVerbAgreement.SINGULAR);
				string desc = Text.Get("BM_SQUAD_ERROR_LEADER", TextSubjectVerbAgreement.SINGULAR);
				string buttonName = Text.Get("BM_SQUAD_ERROR_OK", TextSubjectVerbAgreement.SINGULAR);
				EvbeDor.Service.Get<PopupService>().ShowErrorPopup(header, desc, ErrorType.OtherErrors,buttonName,null, true, false);
				return -1;
			}
				currentSquad[i] = currentSquad[SquadIndex];
			swap = true;
			}
		}
		if(!swap)
		{
			return 0;
		}
		currentSquad[SquadIndex] = selected_unit;
		return 1;
	}

	private void OnUnitSelected(params object[] param)
	{
		if(param == null || param.Length < 2)
		{
			D.Warn.Invoke("Unit not parsed");
			return;
		}

		Unit Selected_Unit  = (Unit)param[1];
		string header = Text.Get("BM_SQUAD_ERROR", TextSubjectVerbAgreement.SINGULAR);
		string desc = string.Empty;
		string buttonName = Text.Get("BM_SQUAD_ERROR_OK", TextSubjectVerbAgreement.SINGULAR);
		// A null selection means clearing the slot, which the leader slot does not allow.
		if(SquadIndex == 0 && Selected_Unit == null)
		{
			desc = Text.Get("BM_SQUAD_ERROR_LEADER", TextSubjectVerbAgreement.SINGULAR);
			EvbeDor.Service.Get<PopupService>().ShowErrorPopup(header, desc, ErrorType.OtherErrors,buttonName, null, true, false);
			return;
		}

		GamePlayer player = GameUtility.GetGamePlayer();
		List<Unit> currentSquad = player.GetSelectedFormation();
		int swap = CheckSwap(ref currentSquad,ref Selected_Unit);
		if(swap == 0)
		{
			// Clearing a slot is always allowed; placing a unit must pass the cost limit.
			if(ValidityCheck(currentSquad,SquadIndex,Selected_Unit) || Selected_Unit == null)
			{
				currentSquad[SquadIndex] = Selected_Unit;
			}
			else
			{
				desc = string.Format(Text.Get("BM_SQUAD_ERROR_TEAM_CAP", TextSubjectVerbAgreement.SINGULAR),Text.Get(Selected_Unit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR),Selected_Unit.getMetaUnit().Cost);
				EvbeDor.Service.Get<PopupService>().ShowErrorPopup(header, desc, ErrorType.OtherErrors,buttonName, null, true, false);
				return;
			}
		}
		else if(swap == -1)
		{
			return;
		}

		// One id per slot, with 0 for an empty slot, which is the same encoding
		// ChangeInsSquadDisplay reads back.
		List<int> slotIds = new List<int>();
		foreach(var unit in currentSquad)
		{
			if(unit != null)
			{
				slotIds.Add((int)unit.ID);
			}
			else
			{
				slotIds.Add(0);
			}
		}

		var tutorialservice = EvbeDor.Service.Get<TutorialService>();
		if(tutorialservice.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
		{
			tutorialservice.ForwardProgress();
			player.ChangeFormation(player.curr_formation_id,slotIds,false);
		}
		else
		{
			player.ChangeFormation(player.curr_formation_id,slotIds,false);
		}
		// Rebuilds squad membership so the unit lists show the new squad flags.
		ChangeInsSquadDisplay();

		if(ON_CLOSE != null)
		{
			ON_CLOSE.InvokeEvent();
		}
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup (false);
	}

	/// <summary>
	/// Clears isInSquad on every unit, then sets it for each nonzero id in the first five slots of
	/// every formation, looking units up by the id as a string key.
	/// </summary>
	private void ChangeInsSquadDisplay()
	{
		var formations = GameUtility.GetGamePlayer().formations;
		var unitdict = GameUtility.GetGamePlayer();
		foreach(var unit in unitdict.GetAllUnits()){
			unit.Value.isInSquad = false;
		}

		for(int i = 0 ; i < formations.Count ; i++)
		{
			for(int j = 0 ; j < 5; j++)
			{
				int id = formations[i][j];
				if(id != 0){
					unitdict.units[id.ToString()].isInSquad = true;
				}
			}
		}

	}

	/// <summary>
	/// The Android back key is ignored during SQUADSETUP so the tutorial cannot be skipped.
	/// </summary>
	private void OnAndroidBack()
	{
		if (m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.SQUADSETUP)
		{
			OnBack();
		}
	}

	private void OnBack()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup (false);
		if(ON_CLOSE != null)
		{
			ON_CLOSE.InvokeEvent();
		}
	}
}
