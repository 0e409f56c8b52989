/*
 * Lets the player pick up to m_limit units in order to build a new squad, shown as portraits in
 * five slots with a running cost against the cap for the player's level. Three collections track
 * the picks: m_curDict maps a 1-based pick number to a unit ID, m_udclist holds each picked drag
 * content at index number − 1, and m_curList holds the units in pick order. OnUnitSelected toggles
 * a unit in or out of all three, and RemoveFromDictionary renumbers the picks so they stay 1..n
 * without gaps. Confirm checks the cost, saves m_curList as the formation and hides this control,
 * which clears the selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityExtensions;

public class SquadEditControl : MonoBehaviour
{
    #region public variables
    [SerializeField]
    private UILabel       m_unitCount = null;

    [SerializeField]
    private UILabel       m_teamcap = null;

    /// <summary>
    /// Maximum number of picks; OnUnitSelected refuses a new pick once m_curDict holds this many.
    /// </summary>
    [SerializeField]
    private int           m_limit = 0;

    [SerializeField]
    private GameObject[]  m_squad = null;

    [SerializeField]
    private GameObject    m_screen1 = null;

    
    /// <summary>
    /// Drag content of the last selected item. AddToDictionary appends this field rather than its
    /// argument.
    /// </summary>
    private SquadEditDragContent m_cur = null;
    public static GalnovoAction OnClicked = default(GalnovoAction);

    private int m_index = 0;
    private List<Unit> m_curList = new List<Unit>();
    private List<SquadEditDragContent> m_udclist = new List<SquadEditDragContent>();
    /// <summary>
    /// Maps each pick number, 1-based and contiguous, to a unit ID.
    /// </summary>
    private Dictionary<uint, uint> m_curDict = new Dictionary<uint, uint>();
    #endregion

    #region public functions
    public int SquadIndex
    {
        get { return m_index; }
        set { m_index = value; }
    }
    #endregion

    #region protected functions
    protected void OnEnable()
    {
        DragContent.OnUnitSelected += OnUnitSelected;
        DragContent.OnUnitHold += OnUnitHold;
        DynamicListItem<Unit>.GetDataFromControlLayer += SendDataToListItem;
        SquadEditScrollListItem.RefreshToSelected += RefreshToSelected;
        SquadEditScrollListItem.RefreshToUnselected += RefreshToUnselected;

        GamePlayer player = GameUtility.GetGamePlayer();
        if (m_teamcap != null)
        {
            string squadselect_cost = Text.Get("BM_SQUAD_SELECT_COST", TextSubjectVerbAgreement.SINGULAR);
            // Cost starts at 0, matching the empty selection left by Awake or OnDisable.
            m_teamcap.text = squadselect_cost + string.Format("{0}/{1}", 0, player.getMetaPlayerLevel(player.level).team_capacity_cap);
        }
    }

    protected void OnDisable()
    {
        DragContent.OnUnitSelected -= OnUnitSelected;
        DragContent.OnUnitHold -= OnUnitHold;
        DynamicListItem<Unit>.GetDataFromControlLayer -= SendDataToListItem;
        SquadEditScrollListItem.RefreshToSelected -= RefreshToSelected;
        SquadEditScrollListItem.RefreshToUnselected -= RefreshToUnselected;

        // Leaving the screen drops the whole selection.
        ClearList();
    }
    #endregion

    #region private functions
    private void Awake()
    {
        RefreshUnitSquad(); 
    }

    private void OnUnitHold(params object[] data)
    {
        GameUtility.LaunchUnitDetailDisplay((Unit)data[1], null, false, true);	
    }

    private void RefreshToUnselected(params object[] param)
    {
        SquadEditDragContent udc = ((SquadEditScrollListItem)param[0]).GetComponent<SquadEditDragContent>();
        SetUsed(udc, false);

        if (udc.m_label != null)
        {
            udc.m_label.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs when an item is bound to param[1]. It looks for that unit's ID among pick numbers 1 to
    /// m_limit. If found, the item gets the number label, replaces the older item at that position
    /// in m_udclist and is greyed; if not, nothing changes.
    /// </summary>
    private void RefreshToSelected(params object[] param)
    {
        SquadEditDragContent udc = ((SquadEditScrollListItem)param[0]).GetComponent<SquadEditDragContent>();
        Unit unit = (Unit)param[1];
        
        uint key = uint.MaxValue;

        for(uint i = 1; i < m_limit +1; i++)
        {
            if( m_curDict.ContainsKey(i) && m_curDict[i] == unit.ID)
            {
                key = i;
                break;
            }
        }

        if( key == uint.MaxValue )
        {
            return;
        }

        RefreshUnitDisplaySelected(udc, key);
        RefreshUnitInDisplayList(udc,key);

        SetUsed(udc, true);

        if( udc.m_label != null  )
        {
            udc.m_label.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Hands over the live dictionary as the only element of the returned array.
    /// </summary>
    private object[] SendDataToListItem()
    {
        object[] data = new object[1];
        data[0] = m_curDict;
        return data;
    }

    protected void SetUsed(SquadEditDragContent udc, bool use)
    {
        // Grey marks a picked item, white an unpicked one.
        if (use)
        {
            udc.Image.color = Color.grey;
        }
        else
        {
            udc.Image.color = Color.white;
        }
    }

    private void RefreshUnitDisplayUnselected(SquadEditDragContent unitDragContent)
    {
    }
    public void RefreshUnitDisplaySelected(SquadEditDragContent unitDragContent, uint key)
    {
        unitDragContent.m_label.text = key.ToString();
    }

    public void RefreshUnitInDisplayList(SquadEditDragContent unitDragContent, uint key )
    {
        // key is 1-based, so pick 1 maps to index 0; the list must already hold at least key
        // entries.
        m_udclist[(int)key-1] = unitDragContent;
    }

    /// <summary>
    /// Takes the lowest free number from 1 to 5 and returns it, or uint.MaxValue if all five are
    /// taken. Because removals renumber without gaps, the lowest free number is Count + 1, which
    /// matches the index m_cur gets in m_udclist.
    /// </summary>
    private uint AddToDictionary(SquadEditDragContent unitDragContent)
    {
        m_udclist.Add(m_cur);
        uint key = uint.MaxValue;

        for (uint i = 1; i < 6; i++)
        {
            if (!m_curDict.ContainsKey(i))
            {
                m_curDict.Add(i, unitDragContent.UnitData.ID);
                key = i;
                break;
            }
        }
        return key;
    }

    /// <summary>
    /// Only called for a unit present in m_curDict. Example: picks {1:A, 2:B, 3:C} with B removed
    /// become {1:A, 3:C}, m_udclist loses index 1, and the rebuild gives {1:A, 2:C} in the old
    /// order.
    /// </summary>
    private void RemoveFromDictionary(SquadEditDragContent unitDragContent)
    {
        uint key;

        key = m_curDict.FirstOrDefault(x => x.Value == unitDragContent.UnitData.ID).Key;
        m_curDict.Remove(key);
        m_udclist.RemoveAt((int)key - 1);

        List<uint> ids = m_curDict.OrderBy(x => x.Key).Select(x => x.Value).ToList();
        m_curDict.Clear();
        for (int i = 0; i < m_udclist.Count; i++)
        {
            m_curDict.Add((uint)(i + 1), ids[i]);
        }
    }

    /// <summary>
    /// Loads the frame texture for the element from Resources. eNoElement uses the blue frame, and
    /// an element with no case passes a null texture.
    /// </summary>
    private void SetSmallFrame(UITexture frame, MUnit.enumUnitElement element)
    {
        Texture sprite = null;

        frame.enabled = true;
        switch( element )
        {
            case MUnit.enumUnitElement.eBLUE   : sprite = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue"); break;
            case MUnit.enumUnitElement.eGREEN  : sprite = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green"); break;
            case MUnit.enumUnitElement.ePURPLE : sprite = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple"); break;
            case MUnit.enumUnitElement.eRED    : sprite = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red"); break;
            case MUnit.enumUnitElement.eYELLOW : sprite = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow"); break;
            case MUnit.enumUnitElement.eNoElement : sprite = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue"); break; 
        }

        frame.SetTexture(sprite);
    }
    
    /// <summary>
    /// Resets all five slots, then fills the first m_curList.Count of them in pick order with each
    /// unit's frame and thumbnail. m_squad needs at least five entries, each with "Portrait" and
    /// "Frame" children.
    /// </summary>
    private void RefreshUnitSquad()
    {
        InitializeSlots();

        for (int i = 0; i < m_curList.Count; i++)
        {
            UITexture unitImg = m_squad[i].transform.Find("Portrait").GetComponent<UITexture>();
            UITexture frame = m_squad[i].transform.Find("Frame").GetComponent<UITexture>();
            SetSmallFrame(frame, m_curList[i].getMetaUnit().UnitElement);
            Texture img = m_curList[i].GetIconThumbnailTexture();
            unitImg.mainTexture = img as Texture;
        }
    }

    private void InitializeSlots()
    {
        for (int i = 0; i < 5; i++)
        {
            UITexture unitImg = m_squad[i].transform.Find("Portrait").GetComponent<UITexture>();
            UITexture frame = m_squad[i].transform.Find("Frame").GetComponent<UITexture>();
            // An empty slot shows the add-button texture with its frame hidden.
            Texture img = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
            unitImg.mainTexture = img as Texture;
            frame.enabled = false;
        }
    }
    
    /// <summary>
    /// Relabels the picked items 1..n to match the renumbered m_curDict, updates the count text and
    /// shows the summed cost of m_curList over the level's cap. For example, picks costing 10 and
    /// 12 show 22.
    /// </summary>
    protected void RefreshCountList()
    {
        for (int i = 0; i < m_curDict.Count; i++)
        {
            m_udclist[i].m_label.text = (i + 1).ToString();
        }


        if (m_unitCount != null)
        {
            m_unitCount.text = string.Format("SELL({0})", m_curDict.Count);
        }

        int cost = 0;
        foreach (Unit unit in m_curList)
        {
            cost += unit.getMetaUnit().Cost;
        }

        GamePlayer player = GameUtility.GetGamePlayer();
        if (m_teamcap != null)
        {
            string squadselect_cost = Text.Get("BM_SQUAD_SELECT_COST", TextSubjectVerbAgreement.SINGULAR);
            m_teamcap.text = squadselect_cost + string.Format("{0}/{1}",cost,player.getMetaPlayerLevel(player.level).team_capacity_cap);
        }
    }

    protected virtual void OnUnitSelected(params object[] param)
    {
        // Selections are ignored while the menu is slid out.
        if( GUIMenuSlideExtension.IsSlideOut(this.gameObject) )
        {
            return;
        }
        m_cur = (SquadEditDragContent)param[0];
        // A unit already picked is removed from all three collections, and its label is hidden and
        // its colour reset.
        if (m_curDict.ContainsValue(m_cur.UnitData.ID))
        {
            if (m_cur.UnitData != null)
            {
                RefreshUnitDisplayUnselected(m_cur);
            }

            RemoveFromDictionary(m_cur);
            m_curList.Remove(m_cur.UnitData);
            if (m_cur.m_label != null)
            {
                m_cur.m_label.gameObject.SetActive(false);
            }

            SetUsed(m_cur, false);
        }
        else
        {
            // A new pick is refused once m_limit is reached; otherwise it takes the next number
            // and is labelled and greyed.
            if (m_curDict.Count >= m_limit)
            {
                return;
            }

            uint key = AddToDictionary(m_cur);


            if (m_cur.UnitData != null)
            {                
               RefreshUnitDisplaySelected(m_cur, key);
            }

            if (m_cur.m_label != null)
            {
                m_cur.m_label.gameObject.SetActive(true);
            }

            m_curList.Add(m_cur.UnitData);

            SetUsed(m_cur, true);
        }
        
        // Both paths redraw the slots, labels and cost.
        RefreshUnitSquad();
        RefreshCountList();
    }

    /// <summary>
    /// Un-greys and hides the label of every picked item while m_udclist still reaches them, then
    /// empties all three collections.
    /// </summary>
    public void ClearList()
    {
        InitializeSlots();

        for (int i = 0; i < m_curDict.Count; i++)
        {
            m_udclist[i].m_label.gameObject.SetActive(false);
            m_udclist[i].Image.color = Color.white;
        }

        m_curDict.Clear();
        m_curList.Clear();
        m_udclist.Clear();

        if (m_unitCount != null)
        {
            m_unitCount.text = string.Format("SELL({0})", m_curDict.Count);
        }
    }

    /// <summary>
    /// Sums every unit's cost and compares it with the cap for the player's current level; a total
    /// equal to the cap passes.
    /// </summary>
    private bool ValidityCheck(List<Unit> currunit)
    {
        int cost = 0;
        foreach (Unit unit in currunit)
        {
            cost += unit.getMetaUnit().Cost;
        }

        GamePlayer p = GameUtility.GetGamePlayer();
        if (cost > p.getMetaPlayerLevel(p.level).team_capacity_cap)
        {
            return false;
        }
        return true;
    }

    private void Confirm()
    {
        GamePlayer player = GameUtility.GetGamePlayer();

        List<int> formation = new List<int>();

        if( !ValidityCheck(m_curList) )
        {
            EvbeDor.Service.Get<PopupService>().ShowErrorPopup("Team Setup Error", "Team Capacity is not enough", ErrorType.OtherErrors, "OK", null, true, false);
            return;
        }

        // The formation always has five entries. m_curList fills them from index 0 in pick order,
        // so the first pick becomes slot 0 and unfilled slots stay 0.
        for (int i = 0; i < 5; i++ )
        {
            formation.Add(0);
        }

        for (int i = 0; i < m_curList.Count; i++ )
        {
            formation[i] = (int)m_curList[i].ID;
        }
        player.ChangeFormation(player.curr_formation_id, formation, true);

        OnClicked.InvokeEvent();
        m_screen1.SetActive(true);
        // Deactivating this object runs OnDisable, which clears the selection after the formation
        // has been saved.
        gameObject.SetActive(false);

        GameUtility.OpenHUD(true, HUDService.HUDType.Bottom);
    }

    #endregion
}
