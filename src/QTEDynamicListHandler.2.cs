/*
 * Fills the unit scroll list from all of the player's units, sorts it, and passes each item its
 * unit plus the current sort choice so the item can show the matching stat. Refresh runs on every
 * enable and also updates the owned/capacity count label. Sort steps through the sort orders in
 * turn. M_teamSetupListType tells items whether to sync with the quick edit selection.
 */
using UnityEngine;

public class QTEDynamicListHandler : DynamicListHandler<Unit>
{
    [SerializeField]
    private UILabel m_sortlabel;

    [SerializeField]
    private UILabel m_countlabel;

    [SerializeField]
    private enumTeamSetupListType m_teamSetupListType;
    private int m_lastChoice;

    public enum enumTeamSetupListType
    {
        eTeamEditList,
        eQuickTeamEditList
    }

    public enumTeamSetupListType M_teamSetupListType
    {
        get
        {
            return m_teamSetupListType;
        }
    }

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
        for (int index = 0; index < m_objcount; index++)
        {
            // The second value reaches QTEScrollListItem.SetData as data[1], where it is read as
            // the OrderType to display.
            InitItemData(index, index, new object[] { m_objectList[index], m_lastChoice });
        }
    }

    private void Refresh()
    {
        LocalCreateList(GameUtility.GetGamePlayer().GetAllUnits());
        // Each enable resets the order to choice 1.
        SortListOrder(1);
        Init();

        if (m_countlabel != null)
        {
            GamePlayer playerData = GameUtility.GetGamePlayer();
            // Shows owned units over capacity, e.g. "12/50".
            m_countlabel.text = string.Format("{0}/{1}", playerData.units.Count, playerData.GetTotalUnitInventoryCapacityCap());
        }
    }

    private void SortListOrder(int order)
    {
        string label = string.Empty;
        switch ((OrderType)order)
        {
            case OrderType.NEW:
                m_objectList.Sort(new SortUnitByNew());
                label = "NEW";
                break;
            case OrderType.LEVEL:
                m_objectList.Sort(new SortUnitByLevel());
                label = "LEVEL";
                break;
            case OrderType.HP:
                m_objectList.Sort(new SortUnitByHP());
                label = "HP";
                break;
            case OrderType.RARITY:
                m_objectList.Sort(new SortUnitByRarity());
                label = "RARITY";
                break;
            case OrderType.COST:
                m_objectList.Sort(new SortUnitByCost());
                label = "COST";
                break;
            case OrderType.ATK:
                m_objectList.Sort(new SortUnitByAtk());
                label = "ATK";
                break;
            case OrderType.RECOVERY:
                m_objectList.Sort(new SortyUnitByRecovery());
                label = "RECOVERY";
                break;
        }

        // Stored even when no case matched. In that case the label reads just "SORTED BY ".
        m_lastChoice = order;
        if (m_sortlabel != null)
        {
            m_sortlabel.text = "SORTED BY " + label;
        }
    }

    private void Sort()
    {
        // Cycles choices 0 through 6: from 6 the increment gives 7, which wraps back to 0.
        m_lastChoice++;
        if (m_lastChoice == 7)
        {
            m_lastChoice = 0;
        }

        SortListOrder(m_lastChoice);
        Init();
    }
}
