/*
 * Plain unit list for the squad edit screen. On enable it rebuilds from all units sorted by NEW
 * and shows the unit count against the inventory cap. Sort runs as a task: it waits for the old
 * items to clear, raises RESET_POS, rebuilds, moves to the next order, reinitializes, then raises
 * UPDATE_UNIT so the drag contents reread their units.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class SquadEditDynamicListHandler : DynamicListHandler<Unit>
{
    [SerializeField]
    UILabel m_sortlabel;
    [SerializeField]
    UILabel m_countlabel;

	int m_lastChoice;

	public static GalnovoAction UPDATE_UNIT;
	public static GalnovoAction RESET_POS;
	
	
	public override void OnEnable()
	{base.OnEnable();
		Refresh();
	}
	
	public override void OnDisable()
	{base.OnDisable();}
	
	
	
	/// <summary>
	/// Only the first m_objcount entries get an item.
	/// </summary>
	protected override void Init()
	{
		for(int i = 0; i < m_objcount; i++)
		{
			// the item (UnitScrollListItem) also reads a disabled flag and the list's flags; none is disabled here
			InitItemData(i,i, m_objectList[i],m_lastChoice, false, m_objectList.ConvertAll((u) => false));
		}
	}
	
	void Refresh()
	{
		m_objectList.Clear();
		ClearList();
        LocalCreateList(GameUtility.GetGamePlayer().GetAllUnits(), false, ListType.Vertical);

		SortListOrder((int)OrderType.NEW);
		
		Init();

        if (m_countlabel != null)
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            m_countlabel.text = string.Format("{0}/{1}", player.units.Count, player.GetTotalUnitInventoryCapacityCap());
        }
	}

	void SortListOrder(int order)
	{
		string sort =string.Empty;
		switch(order)
		{
		case (int)OrderType.NEW:
			m_objectList.Sort(new SortUnitByNew());
			sort = "NEW";
			break;
			
		case (int)OrderType.LEVEL:
			m_objectList.Sort(new SortUnitByLevel());
			sort = "LEVEL";			
			break;
			
		case (int)OrderType.HP:
			m_objectList.Sort(new SortUnitByHP());
			sort = "HP";
			break;
			
		case (int)OrderType.RARITY:
			m_objectList.Sort(new SortUnitByRarity());
			sort = "RARITY";
			break;
			
		case (int)OrderType.COST:
			m_objectList.Sort(new SortUnitByCost());
			sort = "COST";
			break;
			
		case (int)OrderType.ATK:	
			m_objectList.Sort(new SortUnitByAtk());
			sort = "ATK";
			break;
			
		case (int)OrderType.RECOVERY:
			m_objectList.Sort(new SortyUnitByRecovery());
			sort = "RECOVERY";
			break;
		}
		m_lastChoice = order;
		
		if(m_sortlabel != null)
			m_sortlabel.text = "SORTED BY " + sort;
	}

	void Sort()
	{
		this.StartTask(_Sort());
	}

	IEnumerator _Sort()
	{
		yield return this.StartTask(ClearListTask()).UntilDone;
		if(RESET_POS != null)
			RESET_POS();

		m_objectList.Clear();
        LocalCreateList(GameUtility.GetGamePlayer().GetAllUnits(), false, ListType.Vertical);
		
		m_lastChoice++;
		// Cycles through 0 to 7. Value 7 (ELEMENT) has no case in SortListOrder, so that step
		// keeps the rebuilt order and shows an empty suffix.
		if(m_lastChoice == 8)
			m_lastChoice = 0;
		
		SortListOrder(m_lastChoice);
		
		Init();

		if(UPDATE_UNIT != null)
			UPDATE_UNIT();
	}

}
