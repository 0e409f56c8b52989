/*
 * Builds the scrolling grid of the player's units, plus a list of disabled flags kept index for
 * index with the unit list. Refresh rebuilds everything in a fixed order. It clears both lists,
 * loads every unit, and sorts them by ascending ID in the tutorial or else by the last chosen
 * order. It then appends the add-button entry, sets flags by screen, lets the tutorial rule
 * override them, and hands each item its data through Init. While enabled, five panels'
 * BACK_TO_ALL events trigger Refresh. Sort steps through the seven orders without rebuilding
 * items.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
using UnityEngine;

public class UnitDynamicListHandler : DynamicListHandler<Unit>
{
	[SerializeField]
	private UILabel m_sortlabel;
	[SerializeField]
	private UILabel m_countlabel;
	/// <summary>
	/// Appended after every sort so it sits last; Sort removes it first so the comparers never rank
	/// it.
	/// </summary>
	private Unit m_addbutton;
	/// <summary>
	/// Each add to m_objectList is paired with an add here, so index i in both lists refers to the
	/// same slot.
	/// </summary>
	private List<bool> m_disableList = new List<bool> ();
	private TutorialService m_service;
	/// <summary>
	/// True only at the evolve tutorial step on screen 1 or the level-up step on screen 2.
	/// </summary>
	private bool tutorial;
	
	/// <summary>
	/// OrderType value 0..6; Sort wraps 6 back to 0.
	/// </summary>
	private int m_lastChoice;
	public OrderType LastSortOrder {
		get {return (OrderType)m_lastChoice;}
	}
	
	/// <summary>
	/// 1 and 2 select the evolve and level-up rules; any other value disables nothing by screen.
	/// </summary>
	public int screen;
	public static GalnovoAction UPDATE_UNIT;
	public static GalnovoAction RESET_POS;
	
	public UnitDynamicListHandler()
	{
		
	}

	public override void OnEnable()
	{
		base.OnEnable ();
		PanelControl.BACK_TO_ALL += OnBack;
		UnitEvolve.BACK_TO_ALL += OnBack;
		UnitEnhanceControlLayer.BACK_TO_ALL += OnBack;
		UnitAllControlLayer.BACK_TO_ALL += OnBack;
		UnitSellControlLayer.BACK_TO_ALL += OnBack;

		// The tutorial flag must be set before Refresh, because Refresh uses it to choose the sort
		// and disable rules.
		m_service = Service.Get<TutorialService>();
		if ((m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE && screen == 1) ||
		    (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP && screen == 2))
		{
			tutorial = true;

		}
		else
		{
			tutorial = false;
		}

		Refresh();
	}
	
	public override void OnDisable()
	{
		base.OnDisable ();
		PanelControl.BACK_TO_ALL -= OnBack;
		UnitEvolve.BACK_TO_ALL -= OnBack;
		UnitEnhanceControlLayer.BACK_TO_ALL -= OnBack;
		UnitAllControlLayer.BACK_TO_ALL -= OnBack;
		UnitSellControlLayer.BACK_TO_ALL -= OnBack;

		m_disableList.Clear ();
	}

	private void ProcessTutorial()
	{
		// Runs after ProcessDisableList and overrides it: every slot is disabled except the one
		// whose unit ID matches the tutorial's added squad unit, and null slots are disabled too.
		if (tutorial &&
		    m_service.AddedSquadUnit != null)
		{
			for (int i = 0; i < m_objectList.Count; i++)
			{
				if (m_objectList [i] == null)
				{
					m_disableList [i] = true;
				}
				else if (m_objectList [i].ID == m_service.AddedSquadUnit.ID)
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
		for (int i = 0; i < m_objectList.Count; i++)
		{
			if (m_objectList [i] == null)
			{
				m_disableList [i] = false;
			}
			else if ((screen == 1 && m_objectList [i].getMetaUnit ().NextEvolve == 0) ||
			         (screen == 2 && (m_objectList [i].unit_id > 204 && m_objectList [i].unit_id < 220)))
			{
				m_disableList [i] = true;
			}
			else
			{
				m_disableList [i] = false;
			}
		}
	}
	
	/// <summary>
	/// Expects m_service to have been set by OnEnable and an added squad unit to exist; only
	/// indices that already have a created item are used, and the last match wins.
	/// </summary>
	public void SetTutorialArrowPosition()
	{
		for (int i = 0; i < m_objectList.Count; i++)
		{
			if (m_objectList[i] == null)
				continue;
			
			if (m_objectList[i].ID == m_service.AddedSquadUnit.ID && i < m_createdItems.Count)
			{
				m_service.ArrowPosition = m_createdItems[i].transform.position;
			}
		}
	}

	protected override void LocalCreateList(Dictionary<string, Unit> objTable, bool loop, ListType type)
	{
		foreach (KeyValuePair<string, Unit> iter in objTable)
		{
			Unit unit = iter.Value;
			m_objectList.Add (unit);
			m_disableList.Add (false);
		}

		if (!EvbeDorUtilities.IsHigherScreen())
		{
			// Lower screens show 6 visible rows; otherwise the inherited value stays.
			m_visibleRowCol = 6;
		}
		
		// Example: 6 rows and 4 columns give 28 pooled items. With 10 units, 28 >= 10, so
		// CreateList(11, 11). With 40 units, CreateList(41, 28). The extra 1 makes room for the
		// add-button entry that Refresh appends.
		m_objcount = (m_visibleRowCol + 1) * m_maxCol;
		if (m_objcount >= m_objectList.Count)
		{
			m_objcount = m_objectList.Count;
			CreateList (m_objectList.Count + 1, m_objcount + 1, m_gap, m_maxCol, type, loop);
		}
		else
		{
			CreateList (m_objectList.Count + 1, m_objcount, m_gap, m_maxCol, type, loop);
		}
	}

	private void OnBack(params object[] data)
	{
		Refresh ();
	}

	public void Refresh()
	{
		// Listeners are told to reset position before the lists are emptied and rebuilt.
		if (RESET_POS != null)
			RESET_POS ();

		// m_disableList is cleared together with m_objectList so flags stay aligned with the units.
		m_disableList.Clear ();
		m_objectList.Clear ();
		ClearList();

		LocalCreateList (GameUtility.GetGamePlayer().GetAllUnits(), false, ListType.Vertical);
		if (tutorial)
		{
			m_objectList.Sort (new SortUnitByOld ());
		}
		else
		{
			SortListOrder(m_lastChoice);
		}

		// Appended after sorting so the add-button stays last whatever the order.
		m_objectList.Add (m_addbutton);
		m_disableList.Add (false);

		ProcessDisableList ();

		ProcessTutorial();
		Init ();

		if (m_countlabel != null)
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			
			// Example text: "35/100" for 35 owned units and a capacity of 100.
			m_countlabel.text = string.Format("{0}/{1}", player.units.Count, player.GetTotalUnitInventoryCapacityCap());
		}

		if (UPDATE_UNIT != null)
			UPDATE_UNIT();
	}

	private void SortListOrder(int order)
	{
		// If order matches no case, the list stays unsorted and the label is empty, but the order
		// is still stored.
		string label = string.Empty;
		switch(order)
		{
		case (int)OrderType.NEW:
			m_objectList.Sort (new SortUnitByNew ());
			label = Text.Get("BM_UDD_NEW", TextSubjectVerbAgreement.SINGULAR);
			break;
		case (int)OrderType.LEVEL:
			m_objectList.Sort (new SortUnitByLevel ());
			label = Text.Get("BM_UDD_LEVEL", TextSubjectVerbAgreement.SINGULAR); ;
			break;
		case (int)OrderType.HP:
			m_objectList.Sort (new SortUnitByHP ());
			label = Text.Get("BM_UDD_HP", TextSubjectVerbAgreement.SINGULAR); ;
			break;
		case (int)OrderType.RARITY:
			m_objectList.Sort (new SortUnitByRarity ());
			label = Text.Get("BM_UDD_RARITY", TextSubjectVerbAgreement.SINGULAR); ;
			break;
		case (int)OrderType.COST:
			m_objectList.Sort (new SortUnitByCost ());
			label = Text.Get("BM_UDD_COST", TextSubjectVerbAgreement.SINGULAR); ;
			break;
		case (int)OrderType.ATK:
			m_objectList.Sort (new SortUnitByAtk ());
			label = Text.Get("BM_UDD_ATK", TextSubjectVerbAgreement.SINGULAR); ;
			break;
		case (int)OrderType.RECOVERY:
			m_objectList.Sort (new SortyUnitByRecovery ());
			label = Text.Get("BM_UDD_REC", TextSubjectVerbAgreement.SINGULAR); ;
			break;
		}
		
		m_lastChoice = order;

		if (m_sortlabel != null)
		{
			var sortlabel = Text.Get("BM_USL_SORT", TextSubjectVerbAgreement.SINGULAR);
			m_sortlabel.SetLocalizedText(sortlabel + " " + label);
		}
	}
	
	private void Sort()
	{
		// Example: last choice 6 becomes 7, which wraps to 0 (NEW).
		int id = m_lastChoice;
		id++;
		
		if (id == 7)
			id = 0;

		if (m_objectList.Remove (m_addbutton))
			D.Warn ("***********ADD ON BUTTON REMOVED***********");

		SortListOrder (id);

		D.Warn ("***********ADD ON BUTTON ADDED***********");
		m_objectList.Add (m_addbutton);

		// Flags are recomputed because sorting moved units to new indices; existing items are then
		// refreshed in place instead of being recreated.
		ProcessDisableList ();
		ProcessTutorial();
		RefreshItemList ();
	}

	protected override void Init ()
	{
		for (int i = 0; i<m_objectList.Count; i++) 
		{
			// Each item also receives the whole flag list, not just its own flag.
			InitItemData (i, i, new object[]{m_objectList[i], m_lastChoice, m_disableList[i], m_disableList});
		}
	}

	private void RefreshItemList()
	{
		for(int i = 0; i < m_createdItems.Count; ++i)
		{
			m_createdItems[i].GetComponent<UnitScrollListItem>().RefreshItemData((OrderType)m_lastChoice);
		}
	}

}

/// <summary>
/// Ascending ID (oldest first); the comparers below rank in descending order.
/// </summary>
class SortUnitByOld : IComparer<Unit>
{
	public SortUnitByOld() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.ID > rhs.ID)
		{
			return 1;
		}
		else if (lhs.ID < rhs.ID)
		{
			return -1;
		}
		
		return 0;
	}
}

/// <summary>
/// Higher ID first.
/// </summary>
class SortUnitByNew : IComparer<Unit>
{
	public SortUnitByNew() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.ID > rhs.ID)
		{
			return -1;
		}
		else if (lhs.ID < rhs.ID)
		{
			return 1;
		}
		
		return 0;
	}
}

/// <summary>
/// Descending by level; HP, rarity, cost, attack and recovery follow the same pattern.
/// </summary>
class SortUnitByLevel : IComparer<Unit>
{
	public SortUnitByLevel() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		int l = lhs.GetCurrentLevel();
		int r = rhs.GetCurrentLevel();
		if (l < r)
		{
			return 1;
		}
		else if (l > r)
		{
			return -1;
		}
		
		return 0;
	}
}

class SortUnitByHP : IComparer<Unit>
{
	public SortUnitByHP() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.GetTotalHP() < rhs.GetTotalHP())
		{
			return 1;
		}
		else if (lhs.GetTotalHP() > rhs.GetTotalHP())
		{
			return -1;
		}
		
		return 0;
	}
}

class SortUnitByRarity : IComparer<Unit>
{
	public SortUnitByRarity() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.getMetaUnit().RarityTier < rhs.getMetaUnit().RarityTier)
		{
			return 1;
		}
		else if (lhs.getMetaUnit().RarityTier > rhs.getMetaUnit().RarityTier)
		{
			return -1;
		}
		
		return 0;
	}
}

class SortUnitByCost : IComparer<Unit>
{
	public SortUnitByCost() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.getMetaUnit().Cost < rhs.getMetaUnit().Cost)
		{
			return 1;
		}
		else if (lhs.getMetaUnit().Cost > rhs.getMetaUnit().Cost)
		{
			return -1;
		}
		
		return 0;
	}
}

class SortUnitByAtk : IComparer<Unit>
{
	public SortUnitByAtk() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.GetTotalAttack() < rhs.GetTotalAttack())
		{
			return 1;
		}
		else if (lhs.GetTotalAttack() > rhs.GetTotalAttack())
		{
			return -1;
		}
		
		return 0;
	}
}

class SortyUnitByRecovery : IComparer<Unit>
{
	public SortyUnitByRecovery() {}
	
	public int Compare(Unit lhs, Unit rhs)
	{
		if (lhs.GetTotalRecovery() < rhs.GetTotalRecovery())
		{
			return 1;
		}
		else if (lhs.GetTotalRecovery() > rhs.GetTotalRecovery())
		{
			return -1;
		}
		
		return 0;
	}
}
