/*
 * Handles picking units into the squad being edited: tapping a list item toggles it in or out, up
 * to m_limit, and the five slot widgets show the chosen units in pick order. Three structures
 * change together: m_curDict maps a 1-based slot number to a unit ID, m_udclist holds the drag
 * contents in slot order, and m_curList holds the chosen units in pick order. Reused list items
 * read m_curDict through SendDataToListItem and call back RefreshToSelected or RefreshToUnselected
 * so they show the right state. Confirm checks the total cost against the team cap and writes a
 * five-entry formation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityExtensions;
using System;

public class SquadEditControl : MonoBehaviour 
{
	SquadEditDragContent m_cur;

	[SerializeField] UILabel m_unitCount;
	[SerializeField] UILabel m_teamcap;
	/// <summary>
	/// Upper bound on chosen units; RefreshToSelected also searches slots 1 to m_limit.
	/// </summary>
	[SerializeField] int m_limit;
	/// <summary>
	/// InitializeSlots always reads five entries, each needing Portrait and Frame children.
	/// </summary>
	[SerializeField] GameObject[] m_squad;
    [SerializeField] GameObject m_screen1;
	
	public static GalnovoAction	OnClicked;
	
	int m_index;
    public int SquadIndex { get { return m_index; } set { m_index = value; } }
	
	List<Unit>m_curList = new List<Unit>();
	List<SquadEditDragContent> m_udclist = new List<SquadEditDragContent>();
	/// <summary>
	/// Slot numbers start at 1; RemoveFromDictionary keeps them contiguous.
	/// </summary>
	Dictionary<uint,uint> m_curDict = new Dictionary<uint,uint>();

    /// <summary>
    /// Handlers added here are removed in OnDisable, which also clears the selection; the cost
    /// label starts at 0.
    /// </summary>
    void OnEnable()
    {
        DragContent.OnUnitSelected += OnUnitSelected;
		DragContent.OnUnitHold += OnUnitHold;

        DynamicListItem<Unit>.GetDataFromControlLayer += SendDataToListItem;
        UnitScrollListItem.RefreshToSelected += RefreshToSelected;
		UnitScrollListItem.RefreshToUnselected += RefreshToUnselected; 
        GamePlayer player = GameUtility.GetGamePlayer();

        if (m_teamcap != null)
        {
            string squadselect_cost = Text.Get("BM_SQUAD_SELECT_COST", TextSubjectVerbAgreement.SINGULAR);
            m_teamcap.text = squadselect_cost + string.Format("{0}/{1}",0, player.getMetaPlayerLevel(player.level).team_capacity_cap);
        }

    }

    void OnDisable()
    {
        DragContent.OnUnitSelected -= OnUnitSelected;
		DragContent.OnUnitHold -= OnUnitHold;

        DynamicListItem<Unit>.GetDataFromControlLayer -= SendDataToListItem;
        UnitScrollListItem.RefreshToSelected -= RefreshToSelected;
		UnitScrollListItem.RefreshToUnselected -= RefreshToUnselected; 

		ClearList();
    }
	

	void Awake()
	{
		RefreshUnitSquad();
	}

	void OnUnitHold(params object[] data)
	{
		// data[1] carries the held unit.
		GameUtility.LaunchUnitDetailDisplay(((Unit)data[1]));
	}

	/// <summary>
	/// A reused list item now showing an unchosen unit takes it for its taps, gets its white tint
	/// back and its slot label hidden.
	/// </summary>
	void RefreshToUnselected(object[] param)
	{
		SquadEditDragContent udc = ((UnitScrollListItem)param[0]).GetComponent<SquadEditDragContent>();
		udc.UnitData = (Unit)param[1];
		SetUsed(udc, false);
		
		if(udc.m_label != null)
			udc.m_label.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The item takes the unit for its taps, then finds the slot holding its ID; if there is none,
	/// the item is left as it is.
	/// Otherwise, for a unit in slot 3 the label shows "3" and m_udclist[2] now points at this
	/// item, because pooled items change which unit they show.
	/// </summary>
	void RefreshToSelected(object[] param)
	{
		SquadEditDragContent udc = ((UnitScrollListItem)param[0]).GetComponent<SquadEditDragContent>();
		
		Unit unit = (Unit)param[1];
		udc.UnitData = unit;

		//unit search algorithm
		uint key = uint.MaxValue;

        for (uint i = 1; i < m_limit + 1; ++i)
        {
            if (m_curDict.ContainsKey(i))
            if (m_curDict[i] == unit.ID) 
            {
                key = i;
                break;
            }
        }
		
		if(key == uint.MaxValue) 
			return;
		
		RefreshUnitDisplaySelected(udc, key);

		RefreshUnitInDisplayList(udc, key);
		
		SetUsed(udc, true);
		
		if(udc.m_label != null)
			udc.m_label.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Items receive the live dictionary object, so they see the current selection.
	/// </summary>
	object[] SendDataToListItem()
	{
		object[] data = new object[1];
		
		data[0] = m_curDict;
		
		return data;
	}
	
	protected void SetUsed(SquadEditDragContent udc, bool use)
	{
		if(use)
			udc.Image.color = Color.grey;
		else
			udc.Image.color = Color.white;
	}
	
	void RefreshUnitDisplayUnselected(SquadEditDragContent unitDragContent)
	{
    }
	
	public void RefreshUnitDisplaySelected(SquadEditDragContent unitDragContent, uint key)
	{unitDragContent.m_label.text = key.ToString();}
	
	
	public void RefreshUnitInDisplayList(SquadEditDragContent unitDragContent, uint key)
	{m_udclist[ (int)key - 1] = unitDragContent;}
	
	/// <summary>
	/// Takes the lowest free slot from 1 to 5 and returns uint.MaxValue when all are taken. Because
	/// removal renumbers, the free slot is normally Count + 1: with slots 1 and 2 used, the unit
	/// gets 3.
	/// </summary>
	uint AddToDictionary(SquadEditDragContent unitDragContent)
	{//Unit allocation
		m_udclist.Add(m_cur);
		
		uint key = uint.MaxValue;

        for (uint i = 1; i < 6; ++i)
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
	/// After removing the unit, renumbers the rest so slots stay 1..n in m_udclist order. Example:
	/// 1=A, 2=B, 3=C; removing B leaves [A, C], and the loop re-adds 1=A and 2=C.
	/// </summary>
	void RemoveFromDictionary(SquadEditDragContent unitDragContent)
	{
        uint key;

        // Get the key whose value is equal to the unit's ID
        key = m_curDict.FirstOrDefault(x => x.Value == unitDragContent.UnitData.ID).Key;

        // Remove the extra key
        m_curDict.Remove(key);

        // Remove the unit from the list of SquadEditDragContent
        m_udclist.RemoveAt((int)key - 1);

        // Remaining IDs in slot order; pooled items in m_udclist may now show other units.
        List<uint> ids = m_curDict.OrderBy(x => x.Key).Select(x => x.Value).ToList();
        m_curDict.Clear();
		
		for(int i = 0; i < m_udclist.Count; i++) 
		{
            // The dictionary was cleared above, so each slot i + 1 is added once.
            
            m_curDict.Add((uint)(i + 1), ids[i]);
		}
	}

    /// <summary>
    /// Units with no element use the blue frame; any element not listed leaves the texture null.
    /// </summary>
    void SetSmallFrame(UITexture frame, MUnit.enumUnitElement element)
    {
        Texture texture = null;
        frame.enabled = true;

        switch (element)
        {
            case MUnit.enumUnitElement.eBLUE:
                texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                break;
            case MUnit.enumUnitElement.eGREEN:
                texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green");
                break;
            case MUnit.enumUnitElement.ePURPLE:
                texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple");
                break;
            case MUnit.enumUnitElement.eRED:
                texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red");
                break;
            case MUnit.enumUnitElement.eYELLOW:
                texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow");
                break;
            case MUnit.enumUnitElement.eNoElement:
                texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                break;
        }
        frame.SetTexture(texture);
    }


	/// <summary>
	/// Resets all five slots to the add image, then fills the first m_curList.Count slots in pick
	/// order.
	/// </summary>
	void RefreshUnitSquad()
	{
		InitializeSlots();
		
		for(int i = 0; i < m_curList.Count; i++)
		{
			UITexture squadImage = m_squad[i].transform.Find("Portrait").GetComponent<UITexture>();
            UITexture squadFrame = m_squad[i].transform.Find("Frame").GetComponent<UITexture>();
            
            SetSmallFrame(squadFrame, m_curList[i].getMetaUnit().UnitElement);

            Texture unitTexture = m_curList[i].GetIconThumbnailTexture();

            squadImage.mainTexture = unitTexture;

		}
	}
	void InitializeSlots()
	{
		for(int i = 0; i < 5; i++)
		{
            UITexture squadImage = m_squad[i].transform.Find("Portrait").GetComponent<UITexture>();
            UITexture squadFrame = m_squad[i].transform.Find("Frame").GetComponent<UITexture>();
            Texture squadTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;

            squadImage.mainTexture = squadTexture;
        
			squadFrame.enabled = false;
		}
	}
	
	/// <summary>
	/// Relabels the chosen items 1..n in slot order and totals cost over m_curList; units costing 8
	/// and 12 show "20/" and then the cap.
	/// </summary>
	protected void RefreshCountList()
    {
		
		for(int i = 0; i < m_curDict.Count; i++)
		{
			m_udclist[i].m_label.text = (i + 1).ToString();
		}

		if(m_unitCount != null)
		{
			m_unitCount.text = string.Format("SELL({0})", m_curDict.Count);	
		}

		int capacity = 0;
		foreach(Unit unit in m_curList)
		{
			capacity += unit.getMetaUnit().Cost;
		}

		GamePlayer player = GameUtility.GetGamePlayer();
		if(m_teamcap != null)
        {
            string squadselect_cost = Text.Get("BM_SQUAD_SELECT_COST", TextSubjectVerbAgreement.SINGULAR);
            m_teamcap.text = squadselect_cost + string.Format("{0}/{1}", capacity,player.getMetaPlayerLevel(player.level).team_capacity_cap);
        }

    }
    
    /// <summary>
    /// Nothing happens while the menu is slid out. A chosen unit is removed; at the limit nothing
    /// changes and nothing redraws; otherwise the unit is added. The slots and counts are then
    /// redrawn.
    /// </summary>
    virtual protected void OnUnitSelected(object[] param)
    {
        if (GUIMenuSlideExtension.IsSlideOut(gameObject))
            return;
            
        m_cur = (SquadEditDragContent)param[0];

        if (m_curDict.ContainsValue(m_cur.UnitData.ID) == true)
        {
            if (m_cur.UnitData != null)
                RefreshUnitDisplayUnselected(m_cur);

            RemoveFromDictionary(m_cur);
            m_curList.Remove(m_cur.UnitData);
			
			if(m_cur.m_label != null)
				m_cur.m_label.gameObject.SetActive(false);
			SetUsed(m_cur, false);
        }
        else if (m_curDict.Count >= m_limit)
        {
            return;
        }
        else
        {
            uint key = AddToDictionary(m_cur);
            if (m_cur.UnitData != null)
                RefreshUnitDisplaySelected(m_cur, key);

            if (m_cur.m_label != null)
                m_cur.m_label.gameObject.SetActive(true);
            m_curList.Add(m_cur.UnitData);

            SetUsed(m_cur, true);
        }

        RefreshUnitSquad();
        RefreshCountList();
    }

	public void ClearList()
	{
		InitializeSlots();

        // Runs before the collections are cleared so the chosen items lose their label and grey
        // tint.
        for (int i = 0; i < m_curDict.Count; i++)
        {
            m_udclist[i].m_label.gameObject.SetActive(false);
            m_udclist[i].Image.color = Color.white;
        }
		m_curDict.Clear();
		m_curList.Clear();
		m_udclist.Clear();

		if(m_unitCount != null)
		{
			m_unitCount.text = string.Format("SELL({0})", m_curDict.Count);	
		}
	}
	
	/// <summary>
	/// A total equal to the cap passes; only a total above it fails. An empty list totals 0 and
	/// passes.
	/// </summary>
	bool ValidityCheck(List<Unit> currunit)
	{
		int cost = 0;
		foreach(Unit temp in currunit)
		{
			cost += temp.getMetaUnit().Cost;
		}
		
		GamePlayer player = GameUtility.GetGamePlayer();
		if(cost > player.getMetaPlayerLevel(player.level).team_capacity_cap)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// On failure a popup is shown and the screen stays open. Otherwise five zeros are filled in
	/// pick order, so two units give [idA, idB, 0, 0, 0]. Then OnClicked fires, m_screen1 returns,
	/// this screen hides and the bottom HUD opens.
	/// </summary>
	void Confirm()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		List<int> intlist = new List<int>();
		if(ValidityCheck(m_curList) == false)
		{
			Service.Get<PopupService>().ShowErrorPopup("Team Setup Error", "Team Capacity is not enough",
				                                     ErrorType.OtherErrors, "OK");
			return;
		}
		for(int i = 0; i < 5; ++i)
		{
			intlist.Add(0);
		}
		for(int i = 0; i < m_curList.Count; ++i)
		{
			intlist[ i ] = (int)m_curList[ i ].ID;
		}
		
		player.ChangeFormation(player.curr_formation_id, intlist);

		if(OnClicked != null)
			OnClicked();

        m_screen1.SetActive(true);
        gameObject.SetActive(false);
        GameUtility.OpenHUD(true, HUDService.HUDType.Bottom);
    }

}
