/*
 * Builds the scrollable list of the player's owned units, with units in the squad first and all
 * others after, plus one trailing add-button entry. Refresh rebuilds everything from the player's
 * units and is rerun whenever any of the five unit screens raises BACK_TO_ALL. Sort steps to the
 * next of eight orders and re-sorts the rows already built. A parallel list of flags marks which
 * entries are disabled. The flags come from the per-screen rules first, then from the tutorial
 * rule when it applies. The comparer classes below supply each order; most of them put the highest
 * value first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitDynamicListHandler : DynamicListHandler<Unit>
{
    /// <summary>
    /// Raised at the end of every Refresh, after the rows and the count label are rebuilt.
    /// </summary>
    public static GalnovoAction UPDATE_UNIT;
    /// <summary>
    /// Raised at the start of Refresh, before any list is cleared, so that listeners can reset the
    /// scroll position first.
    /// </summary>
    public static GalnovoAction RESET_POS;

    /// <summary>
    /// Casts the stored index of the sort order; Sort keeps that index within 0 to 7.
    /// </summary>
    public OrderType LastSortOrder
    {
        get
        {
            return (OrderType) this.m_lastChoice;
        }
    }

    /// <summary>
    /// Works out the tutorial flag before it calls Refresh, because ProcessTutorial reads that
    /// flag.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        PanelControl.BACK_TO_ALL += new GalnovoAction(this.OnBack);
        UnitEvolve.BACK_TO_ALL += new GalnovoAction(this.OnBack);
        UnitEnhanceControlLayer.BACK_TO_ALL += new GalnovoAction(this.OnBack);
        UnitAllControlLayer.BACK_TO_ALL += new GalnovoAction(this.OnBack);
        UnitSellControlLayer.BACK_TO_ALL += new GalnovoAction(this.OnBack);
        this.m_service = EvbeDor.Service.Get<TutorialService>();
        // The tutorial rule applies only when the step matches the screen: the EVOLVE step on
        // screen 1, or the LEVELUP step on screen 2.
        if (((this.m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE) && (this.screen == 1)) || ((this.m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP) && (this.screen == 2)))
        {
            this.tutorial = true;
        }
        else
        {
            this.tutorial = false;
        }
        this.Refresh();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        PanelControl.BACK_TO_ALL -= new GalnovoAction(this.OnBack);
        UnitEvolve.BACK_TO_ALL -= new GalnovoAction(this.OnBack);
        UnitEnhanceControlLayer.BACK_TO_ALL -= new GalnovoAction(this.OnBack);
        UnitAllControlLayer.BACK_TO_ALL -= new GalnovoAction(this.OnBack);
        UnitSellControlLayer.BACK_TO_ALL -= new GalnovoAction(this.OnBack);
        // The flags are emptied here because LocalCreateList only appends to them.
        this.m_disableList.Clear();
    }

    /// <summary>
    /// Runs after ProcessDisableList and overwrites its flags. Every entry except the unit that the
    /// tutorial added to the squad is disabled, and null entries are disabled too. Nothing happens
    /// when the tutorial is off or no unit has been added.
    /// </summary>
    private void ProcessTutorial()
    {
        if (this.tutorial && (this.m_service.AddedSquadUnit != null))
        {
            for (int i = 0; i < this.m_objectList.Count; i++)
            {
                if (this.m_objectList[i] == null)
                {
                    this.m_disableList[i] = true;
                    continue;
                }
                if (this.m_objectList[i].ID == this.m_service.AddedSquadUnit.ID)
                {
                    this.m_disableList[i] = false;
                }
                else
                {
                    this.m_disableList[i] = true;
                }
            }
        }
    }

    /// <summary>
    /// Null entries are left enabled. On screen 1, units whose meta data has NextEvolve of 0 are
    /// disabled. On screen 2, units whose unit_id lies strictly between the two bounds (205 through
    /// 219) are disabled.
    /// </summary>
    private void ProcessDisableList()
    {
        for (int i = 0; i < this.m_objectList.Count; i++)
        {
            if (this.m_objectList[i] == null)
            {
                this.m_disableList[i] = false;
            }
            else if (((this.screen == 1) && (this.m_objectList[i].getMetaUnit().NextEvolve == 0)) || ((this.screen == 2) && ((this.m_objectList[i].unit_id > 0xcc) && (this.m_objectList[i].unit_id < 220))))
            {
                this.m_disableList[i] = true;
            }
            else
            {
                this.m_disableList[i] = false;
            }
        }
    }

    /// <summary>
    /// Writes the world position of the created row whose unit matches the tutorial's added unit.
    /// The lookup uses the same index in m_objectList and m_createdItems; a unit past the created
    /// rows sets nothing.
    /// </summary>
    public void SetTutorialArrowPosition()
    {
        for (int i = 0; i < this.m_objectList.Count; i++)
        {
            if (this.m_objectList[i] != null)
            {
                if (this.m_objectList[i].ID == this.m_service.AddedSquadUnit.ID && i < this.m_createdItems.Count)
                {
                    this.m_service.ArrowPosition = this.m_createdItems[i].transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Splits the units by squad membership and adds one false flag per unit. It then sizes the
    /// pool of row objects: one more visible row than m_visibleRowCol, times m_maxCol.
    /// </summary>
    protected override void LocalCreateList(Dictionary<string, Unit> objTable, bool loop, ListType type)
    {
        using (Dictionary<string, Unit>.Enumerator enumerator = objTable.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, Unit> entry = enumerator.Current;
                Unit unit = entry.Value;
                if (unit.isInSquad)
                {
                    this.m_inuseList.Add(unit);
                }
                else
                {
                    this.m_notuseList.Add(unit);
                }
                this.m_disableList.Add(false);
            }
        }
        int count = this.m_inuseList.Count + this.m_notuseList.Count;
        // On a higher screen, six visible rows are used in place of the serialized value.
        if (EvbeDor.EvbeDorUtilities.IsHigherScreen())
        {
            this.m_visibleRowCol = 6;
        }
        this.m_objcount = (this.m_visibleRowCol + 1) * this.m_maxCol;
        // When every unit fits in the pool, both counts are raised by one to hold the trailing add
        // button. For example, with 6 rows and 4 columns the pool is 7 * 4 = 28; with 20 units
        // this calls CreateList(21, 21). With 40 units the call is CreateList(41, 28).
        if (this.m_objcount >= count)
        {
            this.m_objcount = count;
            base.CreateList(count + 1, this.m_objcount + 1, this.m_gap, this.m_maxCol, type, loop);
        }
        else
        {
            base.CreateList(count + 1, this.m_objcount, this.m_gap, this.m_maxCol, type, loop);
        }
    }

    private void OnBack(params object[] data)
    {
        this.Refresh();
    }

    /// <summary>
    /// The order of steps matters. The list is rebuilt, then sorted with the last chosen order,
    /// then the add button is appended so that it stays last. After that come its flag, the screen
    /// rules, the tutorial override, and finally Init, which hands the data to the rows.
    /// </summary>
    public void Refresh()
    {
        if (RESET_POS != null)
        {
            RESET_POS(new object[0]);
        }
        this.m_objectList.Clear();
        this.m_disableList.Clear();
        this.m_inuseList.Clear();
        this.m_notuseList.Clear();
        base.ClearList();
        this.LocalCreateList(GameUtility.GetGamePlayer().GetAllUnits(), false, ListType.Vertical);
        this.SortList(this.m_lastChoice);
        this.m_objectList.Add(this.m_addbutton);
        this.m_disableList.Add(false);
        this.ProcessDisableList();
        this.ProcessTutorial();
        this.Init();
        if (this.m_countlabel != null)
        {
            GamePlayer gamePlayer = GameUtility.GetGamePlayer();
            // Shows the number of owned units over the capacity, for example "37/100".
            this.m_countlabel.text = string.Format("{0}/{1}", gamePlayer.units.Count, gamePlayer.GetTotalUnitInventoryCapacityCap());
        }
        if (UPDATE_UNIT != null)
        {
            UPDATE_UNIT(new object[0]);
        }
    }

    /// <summary>
    /// Sorts the squad and non-squad lists separately and then joins them, so squad units always
    /// come first whatever the order. An order value outside the switch leaves both lists unsorted
    /// and the label suffix empty.
    /// </summary>
    private void SortList(int order)
    {
        this.m_objectList.Clear();
        string sortName = string.Empty;
        switch (((OrderType) order))
        {
            case OrderType.NEW:
                this.m_inuseList.Sort(new SortUnitByNew());
                this.m_notuseList.Sort(new SortUnitByNew());
                sortName = Text.Get("BM_UDD_NEW", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.LEVEL:
                this.m_inuseList.Sort(new SortUnitByLevel());
                this.m_notuseList.Sort(new SortUnitByLevel());
                sortName = Text.Get("BM_UDD_LEVEL", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.HP:
                this.m_inuseList.Sort(new SortUnitByHP());
                this.m_notuseList.Sort(new SortUnitByHP());
                sortName = Text.Get("BM_UDD_HP", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.RARITY:
                this.m_inuseList.Sort(new SortUnitByRarity());
                this.m_notuseList.Sort(new SortUnitByRarity());
                sortName = Text.Get("BM_UDD_RARITY", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.COST:
                this.m_inuseList.Sort(new SortUnitByCost());
                this.m_notuseList.Sort(new SortUnitByCost());
                sortName = Text.Get("BM_UDD_COST", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.ATK:
                this.m_inuseList.Sort(new SortUnitByAtk());
                this.m_notuseList.Sort(new SortUnitByAtk());
                sortName = Text.Get("BM_UDD_ATK", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.RECOVERY:
                this.m_inuseList.Sort(new SortyUnitByRecovery());
                this.m_notuseList.Sort(new SortyUnitByRecovery());
                sortName = Text.Get("BM_UDD_REC", TextSubjectVerbAgreement.SINGULAR);
                break;

            case OrderType.ELEMENT:
                this.m_inuseList.Sort(new SortUnitByElement());
                this.m_notuseList.Sort(new SortUnitByElement());
                sortName = Text.Get("BM_UDD_ELE", TextSubjectVerbAgreement.SINGULAR);
                break;
        }
        this.m_lastChoice = order;
        if (this.m_sortlabel != null)
        {
            string sortPrefix = Text.Get("BM_USL_SORT", TextSubjectVerbAgreement.SINGULAR);
            this.m_sortlabel.SetLocalizedText(sortPrefix + " " + sortName, true, new object[0]);
        }
        this.m_objectList.AddRange(this.m_inuseList);
        this.m_objectList.AddRange(this.m_notuseList);
    }

    /// <summary>
    /// Advances to the next order and wraps from 7 back to 0. The add button is taken out before
    /// sorting and put back last. The existing rows are refreshed in place rather than rebuilt.
    /// The screen rules and then the tutorial override are applied again.
    /// </summary>
    private void Sort()
    {
        this.m_lastChoice++;
        if (this.m_lastChoice == 8)
        {
            this.m_lastChoice = 0;
        }
        if (this.m_objectList.Remove(this.m_addbutton))
        {
            D.Log("***********ADD ON BUTTON REMOVED***********");
        }
        this.SortList(this.m_lastChoice);
        D.Log("***********ADD ON BUTTON ADDED***********");
        this.m_objectList.Add(this.m_addbutton);
        this.ProcessDisableList();
        this.ProcessTutorial();
        this.RefreshItemList();
    }

    /// <summary>
    /// Each row receives its unit, the current order index, its own disabled flag and the whole
    /// flag list.
    /// </summary>
    protected override void Init()
    {
        for (int i = 0; i < this.m_objectList.Count; i++)
        {
            base.InitItemData(i, i, new object[] { this.m_objectList[i], this.m_lastChoice, this.m_disableList[i], this.m_disableList });
        }
    }

    private void RefreshItemList()
    {
        for (int i = 0; i < this.m_createdItems.Count; i++)
        {
            this.m_createdItems[i].GetComponent<UnitScrollListItem>().RefreshItemData((OrderType)this.m_lastChoice);
        }
    }

    [SerializeField]
    private UILabel m_sortlabel;
    [SerializeField]
    private UILabel m_countlabel;
    private List<bool> m_disableList = new List<bool>();
    private List<Unit> m_inuseList = new List<Unit>();
    private Unit m_addbutton;
    private List<Unit> m_notuseList = new List<Unit>();
    private TutorialService m_service;
    private bool tutorial;
    private int m_lastChoice;
    public int screen;
}

/// <summary>
/// Puts units in ascending order of the numeric value of the element enum in their meta data.
/// </summary>
internal class SortUnitByElement : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (Convert.ToInt32(lhs.getMetaUnit().UnitElement) > Convert.ToInt32(rhs.getMetaUnit().UnitElement))
        {
            return 1;
        }
        if (Convert.ToInt32(lhs.getMetaUnit().UnitElement) < Convert.ToInt32(rhs.getMetaUnit().UnitElement))
        {
            return -1;
        }
        return 0;
    }
}

/// <summary>
/// Puts units in ascending order of ID.
/// </summary>
internal class SortUnitByOld : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.ID > rhs.ID)
        {
            return 1;
        }
        if (lhs.ID < rhs.ID)
        {
            return -1;
        }
        return 0;
    }
}

/// <summary>
/// Puts units in descending order of ID, so the highest ID comes first.
/// </summary>
internal class SortUnitByNew : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.ID > rhs.ID)
        {
            return -1;
        }
        if (lhs.ID < rhs.ID)
        {
            return 1;
        }
        return 0;
    }
}

/// <summary>
/// The level, HP, rarity, cost, attack and recovery comparers all return 1 when lhs is lower, so
/// the highest value sorts first.
/// </summary>
internal class SortUnitByLevel : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        int lhsLevel = lhs.GetCurrentLevel();
        int rhsLevel = rhs.GetCurrentLevel();
        if (lhsLevel < rhsLevel)
        {
            return 1;
        }
        if (lhsLevel > rhsLevel)
        {
            return -1;
        }
        return 0;
    }
}

internal class SortUnitByHP : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.GetTotalHP() < rhs.GetTotalHP())
        {
            return 1;
        }
        if (lhs.GetTotalHP() > rhs.GetTotalHP())
        {
            return -1;
        }
        return 0;
    }
}

internal class SortUnitByRarity : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.getMetaUnit().RarityTier < rhs.getMetaUnit().RarityTier)
        {
            return 1;
        }
        if (lhs.getMetaUnit().RarityTier > rhs.getMetaUnit().RarityTier)
        {
            return -1;
        }
        return 0;
    }
}

internal class SortUnitByCost : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.getMetaUnit().Cost < rhs.getMetaUnit().Cost)
        {
            return 1;
        }
        if (lhs.getMetaUnit().Cost > rhs.getMetaUnit().Cost)
        {
            return -1;
        }
        return 0;
    }
}

internal class SortUnitByAtk : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.GetTotalAttack() < rhs.GetTotalAttack())
        {
            return 1;
        }
        if (lhs.GetTotalAttack() > rhs.GetTotalAttack())
        {
            return -1;
        }
        return 0;
    }
}

internal class SortyUnitByRecovery : IComparer<Unit>
{
    public int Compare(Unit lhs, Unit rhs)
    {
        if (lhs.GetTotalRecovery() < rhs.GetTotalRecovery())
        {
            return 1;
        }
        if (lhs.GetTotalRecovery() > rhs.GetTotalRecovery())
        {
            return -1;
        }
        return 0;
    }
}
