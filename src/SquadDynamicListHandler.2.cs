/*
 * Builds the scrolling list of all the player's units for squad selection, sorted by one of seven
 * orders and headed by a null placeholder entry. Start loads the tutorial service and calls
 * Refresh. Refresh rebuilds m_objectList with a parallel m_disableList, sorts it, inserts the
 * placeholder at index 0, applies tutorial locks and binds the items through Init. Sort moves to
 * the next order, keeps the placeholder first, raises UPDATE_UNIT so drag contents re-read their
 * units, and pushes the order to every created item.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtensions;

public class SquadDynamicListHandler : DynamicListHandler<Unit>
{
    #region private variables
    [SerializeField]
    private UILabel m_sortlabel = null;

    [SerializeField]
    private UILabel m_countlabel = null;

    private TutorialService m_service;
    /// <summary>
    /// Kept at the same indices as m_objectList: entry i says whether item i is shown disabled.
    /// </summary>
    private List<bool> m_disableList = new List<bool>();
    #endregion

    #region private variables    
    /// <summary>
    /// Current sort order as an OrderType value from 0 to 6. It is passed to each item through
    /// InitItemData and RefreshItemData.
    /// </summary>
    private int m_lastChoice = 0;
    #endregion

    #region public variables
    /// <summary>
    /// Static and shared by all instances. UPDATE_UNIT is raised after a re-sort, and RESET_POS at
    /// the start of Refresh.
    /// </summary>
    public static GalnovoAction UPDATE_UNIT = default(GalnovoAction);
    public static GalnovoAction RESET_POS = default(GalnovoAction);
    #endregion

    #region protected overridden functions
    public override void OnEnable()
    {   
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
    #endregion

    #region private functions
    private void Start()
    {
        m_service = EvbeDor.Service.Get<TutorialService>();

        Refresh();
    }

    /// <summary>
    /// In the SQUADSETUP step, every entry is disabled unless its ID matches the tutorial's
    /// AddedSquadUnit. Null entries are skipped, so the placeholder keeps its flag; Init disables
    /// it separately.
    /// </summary>
    private void ProcessTutorial()
    {
        if (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
        {
            for( int i = 0; i < m_objectList.Count; i++ )
            {
                if( m_objectList[i] == null)
                {
                    continue;
                }

                if( m_objectList[i].ID == m_service.AddedSquadUnit.ID )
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

    private void CreateDynamicSellList()
    {
        Dictionary<string, Unit> units = GameUtility.GetGamePlayer().GetAllUnits();
        foreach (var u in units)
        {
            Unit unit = u.Value as Unit;
            m_objectList.Add(unit);
            m_disableList.Add(false);
        }

        if (!EvbeDor.EvbeDorUtilities.IsHigherScreen())
        {
            // Lower screens show six rows regardless of the serialized value.
            m_visibleRowCol = 6;
        }
        
        // One row more than is visible gets created. Example: 6 visible rows and 4 columns give 7
        // × 4 = 28 items.
        m_objcount = (m_visibleRowCol + 1) * m_maxCol;

        // When every unit fits, one item per unit is created plus one for the placeholder inserted
        // later, so 20 units give 21 items. Otherwise the count stays at 28.
        if (m_objcount >= m_objectList.Count)
        {
            m_objcount = m_objectList.Count;
            CreateList(m_objectList.Count+1, m_objcount+1, m_gap, m_maxCol, ListType.Vertical, false); 
        }
        else
        {
            CreateList(m_objectList.Count, m_objcount, m_gap, m_maxCol, ListType.Vertical, false); 
        }
    }

    private void Refresh()
    {
        if( RESET_POS != null )
        {
            RESET_POS();
        }
        
        m_objectList.Clear();
        ClearList();
        CreateDynamicSellList();


        // The tutorial uses order 0 and normal use order 4. Sorting happens before the placeholder
        // is added, so the comparers never receive it.
        if( m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP )
        {
            SortListOrder(0);
        }
        else
        {
            SortListOrder(4);
        }

        // Both branches leave the null placeholder at index 0 and count it in m_objcount.
        if( m_objectList.Count == 0 )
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

        ProcessTutorial();
        Init(); 

	    if (m_countlabel != null)
	    {
		    GamePlayer player = GameUtility.GetGamePlayer();
		    if (player != null)
		    {
			    // Shows the selected formation's cost over the team capacity cap, for example
			    // "15/25".
			    m_countlabel.text = string.Format("{0}/{1}",player.GetSelectedFormationCost(),player.team_capacity_cap);
		    }
	    }
    }
    /// <summary>
    /// Casts order to OrderType and sorts with the matching comparer. A value with no case leaves
    /// the order unchanged, and the label ends with an empty name.
    /// </summary>
    private void SortListOrder(int order)
    {
        string sortname = string.Empty;

        switch( (OrderType)order )
        {
            case OrderType.NEW : m_objectList.Sort(new SortUnitByNew());        sortname = Text.Get("BM_UDD_NEW", TextSubjectVerbAgreement.SINGULAR); break;
            case OrderType.LEVEL: m_objectList.Sort(new SortUnitByLevel());     sortname = Text.Get("BM_UDD_LEVEL", TextSubjectVerbAgreement.SINGULAR); break;
            case OrderType.HP: m_objectList.Sort(new SortUnitByHP());           sortname = Text.Get("BM_UDD_HP", TextSubjectVerbAgreement.SINGULAR); break;
            case OrderType.RARITY: m_objectList.Sort(new SortUnitByRarity());   sortname = Text.Get("BM_UDD_RARITY", TextSubjectVerbAgreement.SINGULAR);break;
            case OrderType.COST: m_objectList.Sort(new SortUnitByCost());       sortname = Text.Get("BM_UDD_COST", TextSubjectVerbAgreement.SINGULAR); break;
            case OrderType.ATK: m_objectList.Sort(new SortUnitByAtk());         sortname = Text.Get("BM_UDD_ATK", TextSubjectVerbAgreement.SINGULAR); break;
            case OrderType.RECOVERY: m_objectList.Sort(new SortyUnitByRecovery());     sortname = Text.Get("BM_UDD_REC", TextSubjectVerbAgreement.SINGULAR); break;
        }

        m_lastChoice = order;
        if (m_sortlabel != null)
        {
            string sorttext = Text.Get("BM_USL_SORT", TextSubjectVerbAgreement.SINGULAR);
    	    m_sortlabel.SetLocalizedText(sorttext + " " + sortname);
        }
        
    }

    private void Sort()
    {
        // Advances to the next order and wraps 7 back to 0, so repeated calls cycle through the
        // seven cases.
        m_lastChoice++;

        if (m_lastChoice == 7)
        {
            m_lastChoice = 0;
        }

        // The placeholder is removed before sorting and put back at index 0 afterwards, keeping it
        // first and away from the comparers; m_objcount moves with it.
        if (m_objectList.Remove(null))
        {
            m_objcount--;
        }

        SortListOrder(m_lastChoice);

        m_objectList.Insert(0, null);
        m_objcount++;

        ProcessTutorial();
        // Lets each SquadDragContent re-read its unit now that entries have moved.
        if( UPDATE_UNIT != null )
        {
            UPDATE_UNIT();
        }
        RefreshItemList();
    }

    protected override void Init()
    {
        // In the SQUADSETUP step the placeholder at index 0 is always disabled and the other
        // entries follow m_disableList; otherwise nothing is disabled.
        if( m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP ) 
        {
            m_disableList[0] = true; 
            for (int i = 0; i < m_objectList.Count; i++)
            {
                D.Warn(string.Format(" Index: {0}, Disable: {1}", i, m_disableList[i] ),false);
                InitItemData(i,i, m_objectList[i], m_lastChoice, m_disableList[i] );
            }
        }
        else
        {
            D.Warn(string.Format("ObjectList Count: {0}, objcount: {1} ", m_objectList.Count, m_objcount),false);
            for (int i = 0; i < m_objectList.Count; i++)
            {
                InitItemData(i,i, m_objectList[i], m_lastChoice, false);
            }
        }
    }

    private void RefreshItemList()
    {
        for( int i = 0; i < m_createdItems.Count; i++ )
        {
            m_createdItems[i].GetComponent<SquadScrollListItem>().RefreshItemData(m_lastChoice);
        }
    }
    #endregion
}
