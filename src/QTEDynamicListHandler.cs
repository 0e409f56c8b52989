/*
 * Sorts the player's units for the team lists and feeds them to the list items together with the
 * current sort choice. Refresh rebuilds the list from all of the player's units, sorts it by
 * level, initialises every created item and updates the owned/capacity label. Sort steps to the
 * next order. The chosen order is kept in m_lastChoice and passed to each item, so the item can
 * show the stat the list is sorted by.
 */
using UnityEngine;
using System.Collections.Generic;

public class QTEDynamicListHandler : DynamicListHandler<Unit> {

    /// <summary>
    /// The quick-edit type makes each item look up the control layer's selection when it is filled.
    /// </summary>
    public enum enumTeamSetupListType
    {
        eTeamEditList = 0,
        eQuickTeamEditList = 1,
    }

    [SerializeField]
    private UILabel m_sortlabel;

    [SerializeField]
    private UILabel m_countlabel;

    [SerializeField]
    private enumTeamSetupListType m_teamSetupListType;

    /// <summary>
    /// Holds the current OrderType as an int, and Init passes it to every item.
    /// </summary>
    private int m_lastChoice;

    public enumTeamSetupListType M_teamSetupListType { get { return m_teamSetupListType; } }

    public override void OnEnable()
    {
        Refresh();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void Init()
    {
        for (int i = 0; i < m_objcount; ++i)
        {
            InitItemData(i, i, m_objectList[i], m_lastChoice);
        }
    }

    /// <summary>
    /// The steps must run in this order, because Init reads m_objectList and so must come after the
    /// sort. Each refresh starts from level order (1), whatever order was chosen before.
    /// </summary>
    private void Refresh()
    {
        LocalCreateList(GameUtility.GetGamePlayer().GetAllUnits(), false, ListType.Vertical);

        SortListOrder(1);

        Init();

        if (m_countlabel != null)
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            // With 37 units and a cap of 100, the label reads "37/100".
            m_countlabel.text = string.Format("{0}/{1}", player.units.Count, player.GetTotalUnitInventoryCapacityCap());
        }
    }

    /// <summary>
    /// List&lt;T&gt;.Sort is not stable, so units with equal keys may swap places between sorts. A
    /// value outside 0 to 6 leaves the order unchanged, and the label then reads "SORTED BY " with
    /// nothing after it.
    /// </summary>
    private void SortListOrder(int order)
    {
        string sort = string.Empty;

        switch ((OrderType)order)
        {
            case OrderType.NEW:
                {
                    m_objectList.Sort(new SortUnitByNew());
                    sort = "NEW";
                    break;
                }
            case OrderType.LEVEL:
                {
                    m_objectList.Sort(new SortUnitByLevel());
                    sort = "LEVEL";
                    break;
                }
            case OrderType.HP:
                {
                    m_objectList.Sort(new SortUnitByHP());
                    sort = "HP";
                    break;
                }
            case OrderType.RARITY:
                {
                    m_objectList.Sort(new SortUnitByRarity());
                    sort = "RARITY";
                    break;
                }
            case OrderType.COST:
                {
                    m_objectList.Sort(new SortUnitByCost());
                    sort = "COST";
                    break;
                }
            case OrderType.ATK:
                {
                    m_objectList.Sort(new SortUnitByAtk());
                    sort = "ATK";
                    break;
                }
            case OrderType.RECOVERY:
                {
                    m_objectList.Sort(new SortyUnitByRecovery());
                    sort = "RECOVERY";
                    break;
                }
            default:
                {

                }
                break;
        }

        // Stored even when no case matched, so Sort goes on counting from this value.
        m_lastChoice = order;

        if (m_sortlabel != null)
        {
            m_sortlabel.text = "SORTED BY " + sort;
        }
    }

    /// <summary>
    /// Steps the order up by one and wraps back to 0 when it reaches 7. It then reinitialises the
    /// items so their labels follow the new order.
    /// </summary>
    private void Sort()
    {
        ++m_lastChoice;

        if (m_lastChoice == 7)
        {
            m_lastChoice = 0;
        }

        SortListOrder(m_lastChoice);

        Init();
    }
}
