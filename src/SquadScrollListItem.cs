/*
 * Drives one thumbnail cell of a recycled unit list that shows the squad's add/remove slot, a
 * blank filler, or a unit with its portrait, level, in-squad or leader tag and lock icon. The list
 * handler on the parent supplies the units, and SetData, UpdateItem and RefreshItemData each
 * rebuild the cell from a unit and a sort order. CheckValidCost greys cells whose unit would push
 * the team past its cost cap and picks the colour that Flash uses. DisplaySort and the Flash
 * coroutine then alternate the label between the sort value and the level, sharing m_text,
 * m_validColor and m_displayflag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;


public class SquadScrollListItem : DynamicListItem<Unit>
{
    [SerializeField]
    Vector3 m_worldPos;

    [SerializeField]
    private UILabel	m_label;
    
	[SerializeField]
    private UILabel	m_sortlabel; //Level, ATk, Recovery, RarityTier, Cost, ElementType
		
	[SerializeField]
	private UILabel m_insquad;
	
    [SerializeField]
    private UITexture m_texture;
	
	[SerializeField]
	private UITexture m_frame;
	
    [SerializeField]
    private BoxCollider m_box;
	
	[SerializeField]
	private UISprite m_lockdisp;
	
	[SerializeField]
	private SquadControlLayer m_controllayer;

    private DynamicListHandler<Unit>    m_handler;

    private SquadDragContent m_draginput;

	private Unit m_Unit;

	/// <summary>
	/// Chooses which half of the Flash cycle runs next; it is never reset when Flash restarts, so a
	/// restarted cycle may open on the level text.
	/// </summary>
	private bool m_displayflag = false;
	[SerializeField]
	float m_fadeout = 0.5f;

	[SerializeField]
	float m_fadein = 0.25f;

	[SerializeField]
	float m_holdTime = 0.25f;

	/// <summary>
	/// Green when the unit fits the cost cap and red when it does not; set by CheckValidCost and
	/// used only to colour the flashed sort value.
	/// </summary>
	private Color m_validColor = Color.green;

	/// <summary>
	/// Sort value text built by UpdateText or DisplaySort and shown by Flash; it stays empty for
	/// level, element and no-sort orders.
	/// </summary>
	private string m_text;

	public static GalnovoAction OnUnitScrollMenuSelected;

	public static GalnovoAction OnUnitScrollMenuUnSelected;

	public static GalnovoAction OnUnitScrollOver;

	public static GalnovoAction RefreshToSelected_Indi; 

	public static GalnovoAction RefreshToUnselected_Indi; 

	/// <summary>
	/// Last order passed to DisplaySort, reused by UpdateItem so a scrolled cell keeps the current
	/// sort text without restarting the flash.
	/// </summary>
	private OrderType m_sortType;

	public Unit UnitData
	{
		get{
			return m_Unit;
		}
	}
	
	/// <summary>
	/// Builds a new colour on every read; SetWhite uses it as the normal in-squad tag colour.
	/// </summary>
	public Color SKY_BLUE
	{
		get{
			return	new Color(0.0f,0.753f,1.0f,1.0f);
		}
	}
	protected override void OnEnable()
    {
        base.OnEnable();
		
		m_box = GetComponent<BoxCollider>();
        // UpdateItem and RefreshItemData read units from this handler's ObjectList, so the cell
        // must sit directly under the list handler.
        m_handler = transform.parent.GetComponent<DynamicListHandler<Unit>>();

        if(	m_handler == null)
        {
            D.Warn("No Handler");
        }
    }
	
	private void LoadTexture()
	{
		m_texture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(m_Unit));
	}
	
	//For HP, Rarity, Cost, Atk, Recovery
	private void UpdateText(OrderType type)
	{
		if(UnitData == null)
		{
			return;
		}
		
		m_text = string.Empty;
		
		// Orders with no case here (level, element, none) leave m_text empty.
		switch(type)
		{
			case OrderType.HP:
			{
				m_text = UnitData.GetTotalHP().ToString();
				break;
			}
			
			case OrderType.RARITY:
			{
				m_text = UnitData.getMetaUnit().RarityTier.ToString();
				break;
			}
			
			case OrderType.COST:
			{
				m_text = UnitData.getMetaUnit().Cost.ToString();
				D.Warn("m_text: " + m_text);
				break;
			}
			
			case OrderType.ATK:
			{
				m_text = UnitData.GetTotalAttack().ToString();
				break;
			}
				
			case OrderType.RECOVERY:
			{
				m_text = UnitData.GetTotalRecovery().ToString();
				break;
			}
		}
		
		if(UnitData == null) return;
		// The label always ends up showing the level, or the max-level text once the unit is
		// capped, whatever the order is.
		if(UnitData.GetCurrentLevel() == UnitData.getMetaUnit().MaxLevel)
		{
			m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
			
		}
		else
		{
			m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL", TextSubjectVerbAgreement.SINGULAR) + UnitData.GetCurrentLevel();
		}
	}
	
	//Trigger flash while sorting, update level string while sorting by level.
	private void DisplaySort(OrderType type)
	{
		if(UnitData == null)
		{
			return;
		}
		
		m_text = string.Empty;
		
		switch(type)
		{
			case OrderType.HP:
			{
				m_text = UnitData.GetTotalHP().ToString();
				break;
			}
			
			case OrderType.RARITY:
			{
				m_text = UnitData.getMetaUnit().RarityTier.ToString();
				break;
			}
			
			case OrderType.COST:
			{
				m_text = UnitData.getMetaUnit().Cost.ToString();
				break;
			}
			
			case OrderType.ATK:
			{
				m_text = UnitData.GetTotalAttack().ToString();
				break;
			}
				
			case OrderType.RECOVERY:
			{
				m_text = UnitData.GetTotalRecovery().ToString();
				break;
			}
		}
		
		m_sortType = type;
		// Orders whose value is the level itself need no flashing, so the label is shown solid and
		// white with the level.
		if(type == OrderType.LEVEL || type == OrderType.NEW || type == OrderType.ELEMENT)
		{
			m_sortlabel.alpha = 1.0f;
			StopCoroutine("Flash");
			m_sortlabel.color = Color.white;
			m_sortlabel.text =  Text.Get("QUEST_PB_SQUAD_LEVEL", TextSubjectVerbAgreement.SINGULAR) + UnitData.GetCurrentLevel();
			
		}
		else
		{
			// Stopping by name before starting by name keeps only one Flash running, because Unity
			// can stop a coroutine by name only when it was started by name.
			StopCoroutine("Flash");
			StartCoroutine("Flash");
			// Hidden at once so that Flash's first fade-in starts from transparent.
			m_sortlabel.alpha = 0f;
			
		}
	}
	
	private void UpdateSelectionIndex()
	{
		
		if((GetDataFromControlLayer != null) && (m_Unit != null))
		{
			object[] controlConfig = GetDataFromControlLayer();
			// Slot 0 of the control layer data is read as a map whose values are unit IDs; a unit
			// found among the values raises the selected event with this cell, otherwise the
			// unselected one.
			Dictionary<uint, uint> dic = controlConfig[0] as Dictionary<uint, uint>;
			if(dic.ContainsValue(m_Unit.ID))
			{
			
				SquadScrollListItem.RefreshToSelected_Indi.InvokeEvent(this);
			}
			else
			{
				SquadScrollListItem.RefreshToUnselected_Indi.InvokeEvent(this);
			}
		}
	}
	
	//Function to SetSprite active/deactive all at once
	private void SetDisplayObjects(bool texture, bool collider, bool sortlabel, 
									bool frame, bool lockdisp = false, bool insquad = false)
	{
		if(m_texture != null)
		{
			m_texture.enabled = texture;
		}
		
		if(m_box != null)
		{
			m_box.enabled = collider;
		}
		
		if(m_sortlabel != null)
		{
			m_sortlabel.enabled = sortlabel;
			
			//When display level label, update the level.
			if(m_Unit != null)
			{
				// Rewrites the label with the level whenever a unit is set, even when the label is
				// being switched off.
				if(m_Unit.GetCurrentLevel() == m_Unit.getMetaUnit().MaxLevel)
				{
					m_sortlabel.text = Text.Get("THUMB_MAXLEVEL", TextSubjectVerbAgreement.SINGULAR);
				}
				else
				{
					m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL", TextSubjectVerbAgreement.SINGULAR) + m_Unit.GetCurrentLevel();
				}
			}
			
		}
		
		if(m_frame != null)
		{
			m_frame.enabled = frame;
		}
		
		if( m_insquad != null)
		{
			m_insquad.enabled = insquad;
			// A unit whose ID matches the first entry of the selected formation is tagged as
			// leader; every other unit gets the in-squad text.
			if(UnitData != null && UnitData.ID == GameUtility.GetGamePlayer().GetSelectedFormation()[0].ID)
			{
				m_insquad.SetLocalizedText("BM_SQUAD_SELECT_LEADER");
			}
			else
			{
				m_insquad.SetLocalizedText("BM_UOL_INSQUAD");			
			}
		}
		
		if(m_lockdisp != null)
		{
			m_lockdisp.enabled = lockdisp;
		}
	}
	
	/// <summary>
	/// Greys the same widgets as SetGrey but also turns the collider off, so a disabled cell no
	/// longer takes taps.
	/// </summary>
	private void SetDisableObject()
	{
		if(m_texture != null)
		{
			m_texture.color = Color.grey;
		}
		if(m_box != null)
		{
			m_box.enabled = false;
		}
		if(m_frame != null)
		{
			m_frame.color = Color.grey;
		}
		if( m_insquad != null)
		{
			m_insquad.color = Color.grey;
		}
		if(m_lockdisp != null)
		{
			m_lockdisp.color = Color.grey;
		}
	}
	
	private void SetGrey()
	{
		if(m_texture != null)
		{
			m_texture.color = Color.grey;
		}
		if(m_frame != null)
		{
			m_frame.color = Color.grey;
		}
		if( m_insquad != null)
		{
			m_insquad.color = Color.grey;
		}
		if(m_lockdisp != null)
		{
			m_lockdisp.color = Color.grey;
		}
	}
	
	private void SetWhite()
	{
		if(m_texture != null)
		{
			m_texture.color = Color.white;
		}
		
		if(m_frame != null)
		{
			m_frame.color = Color.white;
		}
		
		if( m_insquad != null)
		{
			m_insquad.color = SKY_BLUE;
		}
		
		if(m_lockdisp != null)
		{
			m_lockdisp.color = Color.white;
		}
	}
	
	
	private void CheckValidCost()
	{
		// A unit may bring the team exactly to the cap; example: current team cost 40, unit cost
		// 15, cap 50 gives 55 > 50, so the cell is greyed and its flash turns red, while a cap of
		// 55 keeps it white and green.
		if((m_controllayer.GetCurrentTeamCost() + UnitData.getMetaUnit().Cost) 
			> GameUtility.GetGamePlayer().team_capacity_cap)
		{
			D.Warn("InValid Cost!!!");
			SetGrey();
			m_validColor = Color.red;
		}
		else
		{
			// Restores the colours that a reused cell may still carry from an earlier greying.
			SetWhite();
			m_validColor = Color.green;
		}
	}
	
	/// <summary>
	/// With the defaults (fade in 0.25, hold 0.25, fade out 0.5) each half starts fading in, waits
	/// 0.5 s, starts fading out, then waits 1.0 s, so the sort value and the level each take 1.5 s
	/// and a full cycle takes 3 s.
	/// </summary>
	private IEnumerator Flash()
    {
        while(true)
        {
			if(!m_displayflag)
			{
				m_sortlabel.color = m_validColor;
				m_sortlabel.text = m_text;
				StartCoroutine(GameGUIUtility.FadeIn(m_fadein, m_sortlabel));
				yield return new WaitForSeconds(m_holdTime + m_fadein);
				StartCoroutine(GameGUIUtility.FadeOut(m_fadeout, m_sortlabel));
				m_displayflag = true;
				
			}
			else
			{
				
				m_sortlabel.color = Color.white;
				//Display Level!!
				if(UnitData != null)
				{
					m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL", TextSubjectVerbAgreement.SINGULAR) + UnitData.GetCurrentLevel();
				}
				StartCoroutine(GameGUIUtility.FadeIn(m_fadein, m_sortlabel));
				yield return new WaitForSeconds(m_holdTime + m_fadein);
				StartCoroutine(GameGUIUtility.FadeOut(m_fadeout, m_sortlabel));
				m_displayflag = false;
				
			}
			// Waits for the fade-out started above to finish, plus the hold time, before the next
			// half begins.
			yield return new WaitForSeconds(m_holdTime + m_fadein + m_fadeout);
		}
    }
	
	public override void SetData(params object[] data)
	{
		// Cells can be handed out inactive by the pool, so the cell is switched on before it is
		// filled.
		gameObject.SetActive(true);
		
		if(data != null)
		{
			// The data array is read as: unit (null for the add/remove slot), sort order boxed as
			// an int, and a flag that disables the cell.
			m_Unit	=	(Unit)data[0];
			
			//For empty item(with add sprite)
			if(m_Unit == null)
			{
				SetDisplayObjects(true, true, false, false, false, false);
				Texture plustexture = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_empty");
				if(plustexture == null)
				{
					D.Warn("Add Button Not found");
				}
				else
				{
					m_texture.SetTexture(plustexture);
				}
				if(m_label != null)
				{
					m_label.gameObject.SetActive(true);
					m_label.SetLocalizedText("BM_SQUAD_REMOVE");
				}
				
				// The disable flag is read only after the slot is drawn, so the greying is not
				// overwritten.
				if((bool)data[2])
				{
					SetDisableObject();
				}
				
				return;
			}
			
			// Resets a grey tint the pooled cell may still carry.
			m_texture.color = Color.white;
			//For normal squad item
			SetDisplayObjects(true, true, true, true, false, false);
			LoadTexture();
			// Must run before DisplaySort, because it sets m_validColor, which the flash reads.
			CheckValidCost();
			DisplaySort((OrderType)(int)data[1]);
						
			if(m_insquad != null)
				m_insquad.enabled = m_Unit.isInSquad ? true : false;
			
			if(m_lockdisp != null)
				m_lockdisp.enabled = m_Unit.is_locked ? true : false;
			
			// Applied last so that it overrides the white colours and the enabled collider set
			// just above.
			if((bool)data[2])
			{
				SetDisableObject();
			}
			UpdateSelectionIndex();
		}
	}
	
	//This function is for drag behavoir.
    public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool loop)
    {
        // The base receives the stored m_loop, while the drag component receives the loop
        // argument.
        base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);

        m_draginput = GetComponent<SquadDragContent>();

        if( m_draginput != null )
        {
            // Row and column come from the base InitItem call above, so that call must come first.
            m_draginput.InitDragContent(m_currentRow, m_currentCol, m_totalRealRowCol, m_totalCreatedRowCol, itemSize, listType, loop);
        }
    }
	
	//for scrolling and rebuild item.
    //index : index in ObjectList
	public override void UpdateItem(int index)
    {
        // An index past the end of the list yields no unit, and such cells are hidden below.
        m_Unit = (index < m_handler.ObjectList.Count) ? m_handler.ObjectList[index] : null;

        if( m_draginput != null )
        {
            m_draginput.UpdateIndex( m_currentRow, m_currentCol );
            m_draginput.UnitData	= m_Unit;
        }
		
		UpdateSelectionIndex();
		
		// Slot 0 is always drawn as the add/remove button, even though m_Unit still holds the
		// first list entry.
		if(index == 0)
		{
			D.Warn("Adding Btn_add");
			//Adding Btn_add
			SetDisplayObjects(true, true, false, false, false, false);
			Texture plustexture = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_empty");
			if(plustexture == null)
			{
				D.Warn("Add Button Not found");
			}
			if(m_texture != null)
			{
				m_texture.SetTexture(plustexture);
			}
			if(m_label != null)
			{
				m_label.gameObject.SetActive(true);
				m_label.SetLocalizedText("BM_SQUAD_REMOVE");
			}
		}
		else if(m_Unit == null)
        {
			D.Warn("Index: " + index);
            SetDisplayObjects(false, false, false, false);
			if(m_label != null)
			{
				m_label.gameObject.SetActive(false);
			}
        }
        else
        {
			//Normal unit
		    SetDisplayObjects(true, true, true, true, false, false);
			LoadTexture();
			
			if(m_insquad != null)
				m_insquad.enabled = m_Unit.isInSquad ? true : false;
			
			if(m_lockdisp != null)
				m_lockdisp.enabled = m_Unit.is_locked ? true : false;
			
			if(m_label != null)
			{
				m_label.gameObject.SetActive(false);
			}
			CheckValidCost();
        }
		
		//Update Text which ever chosen.
		UpdateText(m_sortType);
    }
	
	//From UnitInfo to change sortType.
	//Need to force reloading conditional elements.
	public void RefreshItemData(int lastchoice)
	{
		
		// m_currentIndex comes from the base list item, so this redraws the cell in place rather
		// than for a new index.
		m_Unit	= (m_currentIndex < m_handler.ObjectList.Count) ? m_handler.ObjectList[m_currentIndex] : null;
        
		if( m_draginput != null )
        {
            m_draginput.UpdateIndex( m_currentRow, m_currentCol );
            m_draginput.UnitData	= m_Unit;
        }
		
		if(m_currentIndex == 0)
		{
			//Adding Btn_add
			SetDisplayObjects(true, true, false, false, false, false);
			Texture plustexture = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_empty");
			if(plustexture == null)
			{
				D.Warn("Add Button Not found");
			}
			if(m_texture != null)
			{
				m_texture.SetTexture(plustexture);
			}
			if(m_label != null)
			{
				m_label.gameObject.SetActive(true);
				m_label.SetLocalizedText("BM_SQUAD_REMOVE");
			}
		}
		else if(m_Unit == null)
        {
			D.Warn("Index: " + m_currentIndex);
            SetDisplayObjects(false, false, false, false, false, false);
			if(m_label != null)
			{
				m_label.gameObject.SetActive(false);
			}
        }
        else
        {
			//Normal unit
		    SetDisplayObjects(true, true, true, true, false, false);
			LoadTexture();
			
			if(m_insquad != null)
				m_insquad.enabled = m_Unit.isInSquad ? true : false;
			
			if(m_lockdisp != null)
				m_lockdisp.enabled = m_Unit.is_locked ? true : false;
			
			if(m_label != null)
			{
				m_label.gameObject.SetActive(false);
			}
			CheckValidCost();
        }
		
		// Unlike UpdateItem, this restarts or stops the flash for the newly chosen order.
		DisplaySort((OrderType)lastchoice);
		
		UpdateSelectionIndex();
	}
}
