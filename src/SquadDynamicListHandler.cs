/*
 * Builds the squad-selection grid from all of the player's units, placing units already in the
 * squad ahead of the rest and sorting each group by the chosen criterion. Start runs Refresh,
 * which splits the units into two groups, sizes the pooled item count, sorts by cost, puts a null
 * entry at index 0, applies the tutorial lock and initializes the items. m_objectList and
 * m_disableList are kept index-aligned, so every insert into one is matched in the other. Sort
 * moves to the next OrderType, removing and re-adding the leading null around the re-sort, then
 * notifies listeners and the created items.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Sort steps through these values by incrementing an int and wraps when it reaches COUNT, so COUNT
/// must stay last.
/// </summary>
public enum OrderType{NEW, LEVEL, HP, RARITY, COST, ATK,RECOVERY, ELEMENT, COUNT}
public class SquadDynamicListHandler : DynamicListHandler<Unit>{

    [SerializeField]
    UILabel m_sortlabel; 
    [SerializeField]
    UILabel m_countlabel;

	TutorialService m_service;
    /// <summary>
    /// One flag per entry of m_objectList, passed to InitItemData as its disable argument during
    /// the tutorial.
    /// </summary>
    List<bool> m_disableList = new List<bool>();
	/// <summary>
	/// In-squad and out-of-squad units are kept apart so each group is sorted on its own and then
	/// joined with in-squad units first.
	/// </summary>
	List<Unit> m_inuseList = new List<Unit>();
	List<Unit> m_notuseList = new List<Unit>();
	/// <summary>
	/// Index of the current OrderType; it is also handed to every item so it can show the matching
	/// stat.
	/// </summary>
	int m_lastChoice;
	/// <summary>
	/// Raised after a re-sort; RESET_POS is raised at the start of Refresh.
	/// </summary>
	public static GalnovoAction UPDATE_UNIT;
	public static GalnovoAction RESET_POS;
	
	public override void OnEnable()
	{
		base.OnEnable();
	}
	public override void OnDisable()
	{
		base.OnDisable();
	}
	
	void Start() 
	{
		m_service = EvbeDor.Service.Get<TutorialService>();
        Refresh();
        SetTutorialArrowPosition();
    }

    // Get Arrow Position
    void SetTutorialArrowPosition()
    {
        if (m_service.CurrentTutorialStep != TutorialService.TUTORIALSTEP.SQUADSETUP)
            return;

        // Finds the required unit and stores the world position of the created item at the same
        // index as the tutorial arrow target.
        for(int i = 0; i < m_objectList.Count; i++)
        {
            if(m_objectList[i] != null)
            {
                if(m_objectList[i].ID == m_service.AddedSquadUnit.ID)
                {
                    m_service.ArrowPosition = m_createdItems[i].transform.position;
                    D.Log("Setting Arrow Position: " + m_service.ArrowPosition);
                }
            }
        }
    }
	
	/// <summary>
	/// During SQUADSETUP, locks every non-null entry except the required unit; null entries keep
	/// their flag, and Init later forces index 0 to disabled.
	/// </summary>
	void ProcessTutorial()
	{
        if (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
        {
            for(int i = 0; i < m_objectList.Count; i++)
            {
                if(m_objectList[i] != null)
                {
                    if(m_objectList[i].ID == m_service.AddedSquadUnit.ID)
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
	}
	
	
	/// <summary>
	/// Appends rather than replaces, so callers clear the lists first. For example, with
	/// m_visibleRowCol 6 and m_maxCol 4 the pool is 28; with 10 units 28 &gt;= 10, so the pool
	/// shrinks to 10 and CreateList gets 11 and 11, leaving room for the null entry Refresh adds at
	/// index 0.
	/// </summary>
	protected override void LocalCreateList(Dictionary<string, Unit> objTable,  bool loop, ListType type)
	{
        foreach (KeyValuePair<string, Unit> kvpair in objTable)
        {
            Unit unit_data = kvpair.Value;
            if (unit_data.isInSquad)
            {
                m_inuseList.Add(unit_data);
            }
            else
            {
                m_notuseList.Add(unit_data);
            }

            m_disableList.Add(false);
        }
		
		int count = m_inuseList.Count + m_notuseList.Count;
		// Taller screens show six rows; otherwise the configured m_visibleRowCol is kept.
		if(EvbeDorUtilities.IsHigherScreen())
			m_visibleRowCol = 6;	
		
		m_objcount = (m_visibleRowCol + 1) * m_maxCol;//Maximum displayable at a time + Buffer
		
		if( m_objcount >= count)
		{
			m_objcount = count;
			CreateList(count + 1, m_objcount + 1, m_gap, m_maxCol,type, loop);
		}
		else
			CreateList(count, m_objcount, m_gap, m_maxCol,type, loop);
	}
	
	void Refresh()
	{
        if (RESET_POS != null)
            RESET_POS();

		// Cleared before the rebuild because LocalCreateList only appends.
		m_objectList.Clear();
		m_inuseList.Clear();
		m_notuseList.Clear();
        LocalCreateList(GameUtility.GetGamePlayer().GetAllUnits(), false, ListType.Vertical);
		// Cost is the default order; SortList also rebuilds m_objectList from the two groups.
		SortList((int)OrderType.COST);
		

		// The list always starts with one null entry, empty or not, and a false flag is added with
		// it so indices stay aligned.
		if(m_objectList.Count == 0)//if there are no units
		{
			m_objectList.Add(null);
            m_disableList.Add(false);
			m_objcount++;
		}
		else
		{
			m_objectList.Insert(0, null);
			m_disableList.Insert(0, false);
			m_objcount++;
		}
		
		// Runs after the null insert so the flags match the final positions.
		ProcessTutorial();
		
		Init();	
		
		if(m_countlabel != null)
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            if(player != null)
                m_countlabel.text =string.Format("{0}/{1}",player.GetSelectedFormationCost(), player.team_capacity_cap);
        }
	}
	

	/// <summary>
	/// Both groups use the same comparer. An order with no case, such as COUNT, leaves them in
	/// their current order and the label suffix empty.
	/// </summary>
	void SortList(int order)
	{
		m_objectList.Clear();
		string sort = string.Empty; 
        switch ((OrderType)order)
        {

            case OrderType.NEW:
                m_inuseList.Sort(new SortUnitByNew());
                m_notuseList.Sort(new SortUnitByNew());
                sort = Text.Get("BM_UDD_NEW", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.LEVEL:
                m_inuseList.Sort(new SortUnitByLevel());
                m_notuseList.Sort(new SortUnitByLevel());
                sort = Text.Get("BM_UDD_LEVEL", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.HP:
                m_inuseList.Sort(new SortUnitByHP());
                m_notuseList.Sort(new SortUnitByHP());
                sort = Text.Get("BM_UDD_HP", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.RARITY:
                m_inuseList.Sort(new SortUnitByRarity());
                m_notuseList.Sort(new SortUnitByRarity());
                sort = Text.Get("BM_UDD_RARITY", TextSubjectVerbAgreement.SINGULAR); ;
                break;

            case OrderType.COST:
                m_inuseList.Sort(new SortUnitByCost());
                m_notuseList.Sort(new SortUnitByCost());
                sort = Text.Get("BM_UDD_COST", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.ATK:
                m_inuseList.Sort(new SortUnitByAtk());
                m_notuseList.Sort(new SortUnitByAtk());
                sort = Text.Get("BM_UDD_ATK", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.RECOVERY:
                m_inuseList.Sort(new SortyUnitByRecovery());
                m_notuseList.Sort(new SortyUnitByRecovery());
                sort = Text.Get("BM_UDD_REC", TextSubjectVerbAgreement.SINGULAR);
                break;
                
            case OrderType.ELEMENT:
                m_inuseList.Sort(new SortUnitByElement());
                m_notuseList.Sort(new SortUnitByElement());
                sort = Text.Get("BM_UDD_ELE", TextSubjectVerbAgreement.SINGULAR);
                break;
        }
		m_lastChoice = order;
		
		if(m_sortlabel != null)
        {
            string sortby = Text.Get("BM_USL_SORT", TextSubjectVerbAgreement.SINGULAR);
            m_sortlabel.text = sortby + " " + sort;
        }
			
		m_objectList.AddRange(m_inuseList);
		m_objectList.AddRange(m_notuseList);

	}

	/// <summary>
	/// Wraps after ELEMENT (7): 7 becomes 8, which equals COUNT, so it resets to NEW (0).
	/// </summary>
	void Sort()
	{
		m_lastChoice++;
		if(m_lastChoice == (int) OrderType.COUNT)
			m_lastChoice = 0;
		
		// The null is taken out before SortList rebuilds the list from the groups. Remove returns
		// false when none is present, so m_objcount only drops when one was removed.
		if(m_objectList.Remove(null))
			m_objcount--;
		SortList(m_lastChoice);
		
		
		m_objectList.Insert(0, null);
		m_objcount++;

        // Reapplies the locks by unit ID, since the required unit may have moved.
        ProcessTutorial();

		if(UPDATE_UNIT != null)
			UPDATE_UNIT();

        // Existing items redraw with the new order rather than going through a full Init.
        RefreshItemList();
    }

    /// <summary>
    /// During the tutorial each item gets its flag and index 0 (the null entry) is always disabled;
    /// otherwise no item is disabled.
    /// </summary>
    protected override void Init()
    {
        if (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
        {
            // Always set first disable to true
            m_disableList[0] = true;

            for (int i = 0; i < m_objectList.Count; i++)
            {
                D.Warn(string.Format(" Index: {0}, Disable: {1}", i, m_disableList[i]));
                InitItemData(i, i, m_objectList[i], m_lastChoice, m_disableList[i]);
            }
        }
        else
        {
            D.Warn(string.Format("ObjectList Count: {0}, objcount: {1} ", m_objectList.Count, m_objcount));

            for (int i = 0; i < m_objectList.Count; i++)
            {
                InitItemData(i, i, m_objectList[i], m_lastChoice, false);
            }
        }
    }

    void RefreshItemList()
    {
        for(int i = 0; i < m_createdItems.Count; i++)
        {
            m_createdItems[i].GetComponent<SquadScrollListItem>().RefreshItemData(m_lastChoice);
        }
    }
}
