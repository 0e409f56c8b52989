/*
 * Builds the scrollable list of the player's units for the sell and selection screens, together
 * with a per-item disabled flag. Refresh rebuilds the list from the player's inventory, sorts it
 * by the last chosen order and works out which items are disabled. In the level-up tutorial step,
 * tutorial rules override those flags. When UnitControlLayer reports that the selection limit is
 * reached, every unselected item is disabled until the limit is lifted. The Sort button cycles
 * through the sort orders and re-renders existing items without rebuilding them.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class UnitSellDynamicListHandler : DynamicListHandler<Unit> {
	[SerializeField] private UILabel m_sortlabel;
	[SerializeField] private UILabel m_countlabel;
	/// <summary>
	/// When true, the unit shown in UnitSoloDisplay is kept in the list as well.
	/// </summary>
	[SerializeField] private bool m_sell;
	private TutorialService m_service;
	/// <summary>
	/// Set while the selection limit is reached, which switches ProcessDisableList to
	/// selection-only mode.
	/// </summary>
	private bool m_maxselected;
	public static GalnovoAction UPDATE_UNIT;
	public static GalnovoAction RESET_POS;
	/// <summary>
	/// Index of the current sort order; it persists across Refresh, so a rebuilt list keeps the
	/// player's sort.
	/// </summary>
	private int m_lastChoice;
	private List<bool> m_disableList = new List<bool>();
	
	// Invoked when GameObject is set to Active
	public override void OnEnable () {
		base.OnEnable();
		
		m_service = Service.Get<TutorialService>();
		UnitControlLayer.ON_LIMIT_REACHED +=DisableOthers;
		UnitControlLayer.ON_LIMIT_OFF +=ClearDisable;
		
		// A fresh enable starts without the selection limit applied.
		m_maxselected = false;
		
		Refresh();
	}
	
	// Invoked when GameObject is set to Inactive
	public override void OnDisable () {
		
		base.OnDisable();
		UnitControlLayer.ON_LIMIT_REACHED -=DisableOthers;
		UnitControlLayer.ON_LIMIT_OFF -=ClearDisable;
	}
	
	private void ClearDisable(object[] Data) {
		m_maxselected = false;
		ProcessDisableList();
		RefreshItemList();
	}
	
	private void DisableOthers(object[] data) {
		m_maxselected = true;
		ProcessDisableList();
		RefreshItemList();
	}
	
	private void ProcessTutorial() {
		if(m_service == null) {
			return;
		}
		// Only the LEVELUP step changes the flags: the tutorial's added unit stays selectable and
		// every other item is disabled.
		switch (m_service.CurrentTutorialStep) {
			case TutorialService.TUTORIALSTEP.LEVELUP:
			for (int i = 0; i < m_objectList.Count; ++i) {
				if(m_objectList[i] == null) {
					continue;
				}
				if(m_service.AddedLevelUnit == null) {
					// If the tutorial unit does not exist yet, it returns early and leaves the
					// flags already set by ProcessDisableList.
					D.Warn("Xp Units not created");
					return;
				}
				if(m_objectList[i].ID == m_service.AddedLevelUnit.ID) {
					m_disableList[i] = false;
				}
				else {
					m_disableList[i] = true;
				}
			}
			break;
			default:
			break;
		}
	}
	
	private void ProcessDisableList() {
		// With the limit reached, an item stays enabled only if its ID is in the shared selection,
		// so the player can still deselect.
		if(m_maxselected) {
			for (int i = 0; i < m_objectList.Count; ++i) {			
				m_disableList[i] = true;
				foreach(Unit u in UnitSelectedList.selectedList) {
					if(u.ID == m_objectList[i].ID) {
						m_disableList[i] = false;
						break;
					}
				}
			}
		}
		else {
			for (int i = 0; i < m_objectList.Count; ++i) {			
				// Without the limit, units in the squad or locked are disabled and all others are
				// selectable.
				if(m_objectList[i].isInSquad == false && m_objectList[i].is_locked == false) {
					m_disableList[i] = false;
				}
				else {
					m_disableList[i] = true;
				}
			}
		}
	}
	
	private void CreateDynamicSellList() {
		Dictionary<string, Unit> units = GameUtility.GetGamePlayer().GetAllUnits();
		foreach(KeyValuePair<string, Unit> item in units) {
			Unit u = item.Value;
			// The unit in the solo display is left out unless this list is in sell mode.
			if(UnitSoloDisplay.unitdata != u || m_sell) {
				m_objectList.Add(u);
			}
			
			if(u.isInSquad == false && u.is_locked == false) {
				m_disableList.Add(false);
			}
			else {
				m_disableList.Add(true);
			}
		}
			
		// Creates only enough items for the visible rows plus one spare row. For example, 3
		// visible rows with 4 columns give 16, capped at the unit count, so 10 units give 10.
		m_objcount = (m_visibleRowCol + 1) * m_maxCol;
		m_objcount = m_objcount > m_objectList.Count ? m_objectList.Count : m_objcount;
		
		CreateList(m_objectList.Count, m_objcount, m_gap, m_maxCol, ListType.Vertical, false);
	}
	
	public void Refresh() {		
		m_objectList.Clear();
		m_disableList.Clear();
		ClearList();
		
		// Lets listeners reset the scroll position before the list is rebuilt.
		if(RESET_POS != null) {
			RESET_POS.InvokeEvent();
		}
		
		CreateDynamicSellList();
		
		// Sorting runs before the flags are computed because ProcessDisableList sets them by list
		// position.
		SortListOrder(m_lastChoice);
		ProcessDisableList();
		// Tutorial rules run after the normal flags so they override them.
		ProcessTutorial();
		Init();
		if(m_countlabel != null) {
			GamePlayer player = GameUtility.GetGamePlayer();
			// Shows owned units against inventory capacity, for example "42/50".
			m_countlabel.text = string.Format("{0}/{1}", player.units.Count, player.GetTotalUnitInventoryCapacityCap());
		}
	}
	
	private void SortListOrder(int order) {
		string itemName = string.Empty;
		// An order value with no matching case leaves the list unsorted and the label suffix
		// empty.
		switch((OrderType)order) {
		case OrderType.NEW:
			m_objectList.Sort(new SortUnitByNew());
			itemName = Text.Get("BM_UDD_NEW", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.LEVEL:
			m_objectList.Sort(new SortUnitByLevel());
			itemName = Text.Get("BM_UDD_LEVEL", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.HP:
			m_objectList.Sort(new SortUnitByHP());
			itemName = Text.Get("BM_UDD_HP", TextSubjectVerbAgreement.SINGULAR);
			break;
			case OrderType.RARITY:
			m_objectList.Sort(new SortUnitByRarity());
			itemName = Text.Get("BM_UDD_RARITY", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.COST:
			m_objectList.Sort(new SortUnitByCost());
			itemName = Text.Get("BM_UDD_COST", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.ATK:
			m_objectList.Sort(new SortUnitByAtk());
			itemName = Text.Get("BM_UDD_ATK", TextSubjectVerbAgreement.SINGULAR);
			break;
		case OrderType.RECOVERY:
			m_objectList.Sort(new SortyUnitByRecovery());
			itemName = Text.Get("BM_UDD_REC", TextSubjectVerbAgreement.SINGULAR);
			break;
		}
		m_lastChoice = order;
	
		if(m_sortlabel != null) {
			string sort = Text.Get("BM_USL_SORT", TextSubjectVerbAgreement.SINGULAR);
			m_sortlabel.SetLocalizedText(sort+" "+itemName);
		}
	}
	
	private void Sort() {
		m_lastChoice++;
		// Wraps back to the first order after the last one, so repeated presses cycle through
		// them.
		if(m_lastChoice == (int)OrderType.COUNT) {
			m_lastChoice = 0;
		}
		SortListOrder(m_lastChoice);
		ProcessDisableList();
		RefreshItemList();
	}
	
	protected override void Init ()
	{
		for(int i = 0; i < m_objcount; ++i) {
			// Each item gets its unit, the sort order, its own disabled flag and the whole flag
			// list.
			InitItemData (i, i, new object[]{m_objectList[i], m_lastChoice, m_disableList[i], m_disableList});
		}
	}
	
	private void RefreshItemList() {
		for(int i = 0; i < m_createdItems.Count; ++i) {
			// Re-renders existing items with the current order and flags without creating new
			// ones.
			m_createdItems[i].GetComponent<UnitScrollListItem>().RefreshItemData((OrderType)m_lastChoice);
		}
	}
}
