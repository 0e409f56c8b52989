/*
 * A recycled cell of a dynamic unit list that draws one unit's thumbnail, its level or sort value,
 * and its lock, squad and new badges, or else an add button. SetData fills it directly. As the
 * list scrolls, UpdateItem and RefreshItemData read the unit from the parent handler's ObjectList
 * and the disabled state from the list that SetData stored. Disabled entries are greyed and their
 * collider is turned off. For sort orders other than level and newest, the Flash coroutine
 * alternates the sort value with the level text. Each LateUpdate checks the item against the
 * Target selector and raises the static selection event while the item is near.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using System.Collections.Generic;

public class UnitScrollListItem : DynamicListItem<Unit> 
{	
	/// <summary>
	/// Tolerance, in local units along y, within which the item counts as being under the selector.
	/// </summary>
	[SerializeField] private int m_distbtwobj 	= 40;

	[SerializeField] private float m_fadeout	= 0.5f;
	[SerializeField] private float m_fadein		= 0.25f;
	/// <summary>
	/// After each fade in, Flash waits hold + fade in, then waits hold + fade in + fade out more.
	/// With the defaults, each half of the cycle takes 0.5 plus 1.0 seconds.
	/// </summary>
	[SerializeField] private float m_holdTime	= 0.25f;

	[SerializeField] private bool m_displayAdd  = true;
	
	[SerializeField] private Vector3 m_worldPos;

	/// <summary>
	/// InitItem finds this as the Target child of the grandparent.
	/// </summary>
	[SerializeField] private GameObject m_selectorObj;
	
	[SerializeField] private UILabel m_label;
	[SerializeField] private UITexture m_marker;
	[SerializeField] private UILabel m_sortlabel;
	[SerializeField] private UILabel m_insquad;
	[SerializeField] private UITexture m_texture;
	[SerializeField] private UITexture m_frame;
	[SerializeField] private BoxCollider m_box;
	[SerializeField] private UISprite m_lockdisp;
	[SerializeField] private UILabel m_new;
	
	private DynamicListHandler<Unit> m_handler;
	/// <summary>
	/// Stored from data[3] of SetData and indexed by the list index in UpdateItem and
	/// RefreshItemData, so it must be set before they run.
	/// </summary>
	private List<bool> m_disableList;
	
	private UnitDragContent m_draginput;

	/// <summary>
	/// These static events are shared by every item; RefreshToSelected and RefreshToUnselected
	/// receive the item and its unit.
	/// </summary>
	public static GalnovoAction OnUnitScrollMenuSelected;
	public static GalnovoAction OnUnitScrollMenuUnSelected;
	public static GalnovoAction OnUnitScrollOver;

	public static GalnovoAction RefreshToSelected;
	public static GalnovoAction RefreshToUnselected;

	private Unit m_Unit;
	/// <summary>
	/// Tells Flash which half comes next: false shows the sort value, true shows the level text.
	/// </summary>
	private bool m_displayflag;

	private string m_text;
	/// <summary>
	/// DisplaySort sets this, and UpdateItem reuses it when cells are recycled.
	/// </summary>
	private OrderType m_sortType;
	
	public Color SKY_BLUE
	{
		get
		{
			return new Color(0.0f,0.753f,1.0f);
		}
	}

	public Unit UnitData
	{
		get
		{
			return m_Unit;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Overwrites any serialized m_box with the object's own collider.
		m_box = GetComponent<BoxCollider>();
		// The handler on the parent supplies the unit list; without it, UpdateItem and
		// RefreshItemData do nothing.
		m_handler = transform.parent.GetComponent<DynamicListHandler<Unit>>();
		if(m_handler == null)
		{
			D.Error("No Handler");
		}
	}
	
	private void LoadTexture()
	{
		Texture unitThumbnail = m_Unit.GetIconThumbnailTexture();
		if ( unitThumbnail )
			m_texture.SetTexture(unitThumbnail);
	}

	/// <summary>
	/// Refreshes m_text and the level label for a sort type without starting or stopping Flash.
	/// LEVEL and NEWEST leave m_text empty.
	/// </summary>
	private void UpdateText(OrderType type)
	{
		m_text = string.Empty;
		
		if(UnitData == null)
		{
			return;
		}

		switch(type)
		{
			case OrderType.HP:
				m_text = UnitData.GetTotalHP().ToString();
				break;	
			
			case OrderType.RARITY:
				m_text = UnitData.getMetaUnit().RarityTier.ToString();
				break;
			
			case OrderType.COST:
				m_text = UnitData.getMetaUnit().Cost.ToString();
				D.Warn("m_text: " + m_text);
				break;
				
			case OrderType.ATK:
				m_text = UnitData.GetTotalAttack().ToString();				
				break;
			case OrderType.RECOVERY:
				m_text = UnitData.GetTotalRecovery().ToString();
				break;
		}
		
		if(UnitData == null)
		{
			return;
		}
				
		if(UnitData.GetCurrentLevel() == UnitData.getMetaUnit().MaxLevel)
		{
			m_sortlabel.text = Text.Get("THUMB_MAXLEVEL");
		}
		else
		{
			m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
		}
		
	}
	
	/// <summary>
	/// LEVEL and NEWEST show a steady white level label. Any other type restarts Flash, and hiding
	/// the label first lets Flash's fade in reveal it. Stopping by name reaches only coroutines
	/// that were started by name, which is why Flash is started that way here.
	/// </summary>
	private void DisplaySort(OrderType type)
	{
		m_text = string.Empty;
		m_sortType = type;
		
		if(UnitData == null)
		{
			return;
		}
		
		switch(type)
		{
			case OrderType.HP:	
				m_text = UnitData.GetTotalHP().ToString();
				break;	
			
			case OrderType.RARITY:
				m_text = UnitData.getMetaUnit().RarityTier.ToString();
				break;
	
			case OrderType.COST:			
				m_text = UnitData.getMetaUnit().Cost.ToString();
				break;
				
			case OrderType.ATK:	
				m_text = UnitData.GetTotalAttack().ToString();
				break;	
			case OrderType.RECOVERY:
				m_text = UnitData.GetTotalRecovery().ToString();
				break;
		}
		
		if(type == OrderType.LEVEL || type == OrderType.NEWEST)
		{
			m_sortlabel.alpha = 1.0f;
			
			StopCoroutine("Flash");
			
			m_sortlabel.color = Color.white;
			if(UnitData.GetCurrentLevel() == UnitData.getMetaUnit().MaxLevel)
			{
				m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
			}
			else
			{
				m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
			}
		}
		else
		{
			StopCoroutine("Flash");
			
			StartCoroutine("Flash");
			m_sortlabel.alpha = 0.0f;
		}
	}

	/// <summary>
	/// The first element of the control layer's data is a map whose values are selected unit ids.
	/// The item reports itself as selected when its unit's id is among them.
	/// </summary>
	private void UpdateSelectionIndex()
	{
		if(GetDataFromControlLayer != null && m_Unit != null)
		{
			object[] data = GetDataFromControlLayer();
			Dictionary<uint,uint> selectedIndex = data[0] as Dictionary<uint,uint>;
			
			if(selectedIndex.ContainsValue(m_Unit.ID))
			{
				RefreshToSelected.InvokeEvent(this, UnitData);
			}
			else
			{
				RefreshToUnselected.InvokeEvent(this, UnitData);
			}
		}
	}
	
	/// <summary>
	/// Enables or disables each piece. Label and marker toggle their whole GameObject, while the
	/// rest toggle only their component. The level text is rewritten whenever a unit is set.
	/// </summary>
	private void SetDisplayObjects(bool texture, bool collider, bool sortlabel, bool frame, bool lockdisp = false, bool insquad = false, bool label = false, bool marker = false)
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
			
			if(m_Unit != null)
			{
				if(m_Unit.GetCurrentLevel() == m_Unit.getMetaUnit().MaxLevel)
				{
					m_sortlabel.text = Text.Get("THUMB_MAXLEVEL");
				}
				else
				{
					m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + m_Unit.GetCurrentLevel();
				}
			}
		}
		
		if(m_frame != null)
		{
			m_frame.enabled = frame;
		}
		
		if(m_insquad != null)
		{
			m_insquad.enabled = insquad;
			m_insquad.SetLocalizedText( "BM_UOL_INSQUAD");
		}
		
		if(m_lockdisp != null)
		{
			m_lockdisp.enabled = lockdisp;
		}

		if(m_label != null)
		{
			m_label.gameObject.SetActive(label);
		}

		if(m_marker != null)
		{
			m_marker.gameObject.SetActive(marker);
		}
	}
	
	/// <summary>
	/// Disabled entries are greyed and lose their collider so they cannot be tapped. Enabled
	/// entries get white back, and the squad label turns sky blue.
	/// </summary>
	private void SetDisableObject(bool disable = true)
	{
		if(disable)
		{
			if(m_texture != null)
			{
				m_texture.color = Color.grey;
			}
			
			if(m_frame != null)
			{
				m_frame.color = Color.grey;
			}
			
			if(m_box != null)
			{
				m_box.enabled = false;
			}
			
			if(m_insquad != null)
			{
				m_insquad.color = Color.grey;
			}

			if(m_lockdisp != null)
			{
				m_lockdisp.color = Color.grey;
			}
		}
		else
		{
			if(m_texture != null)
			{
				m_texture.color = Color.white;
			}
			
			if(m_frame != null)
			{
				m_frame.color = Color.white;
			}
			
			if(m_box != null)
			{
				m_box.enabled = true;
			}
			
			if(m_insquad != null)
			{
				m_insquad.color = SKY_BLUE;
			}
			
			if(m_lockdisp != null)
			{
				m_lockdisp.color = Color.white;
			}
		}
	}
	
	/// <summary>
	/// Runs until stopped, alternating the green sort value and the white level text with fades. It
	/// ends by itself only on the level half, when the label or the unit is missing.
	/// </summary>
	private IEnumerator Flash()
	{
		while(true)
		{
			if(!m_displayflag)
			{
				m_sortlabel.color = Color.green;
				m_sortlabel.text = m_text;
				
				StartCoroutine(GameGUIUtility.FadeIn(m_fadein,m_sortlabel));
				yield return (new WaitForSeconds(m_holdTime + m_fadein));
				StartCoroutine(GameGUIUtility.FadeOut(m_fadeout,m_sortlabel));
				m_displayflag = true;
			}
			else
			{
				if(m_sortlabel == null || UnitData == null)
				{
					yield break;
				}
				
				m_sortlabel.color = Color.white;
				
				if(UnitData.GetCurrentLevel() == UnitData.getMetaUnit().MaxLevel)
				{
					m_sortlabel.text = Text.Get("THUMB_MAXLEVEL");
				}
				else
				{
					m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
				}
				
				StartCoroutine(GameGUIUtility.FadeIn(m_fadein,m_sortlabel));
				yield return (new WaitForSeconds(m_holdTime + m_fadein));
				StartCoroutine(GameGUIUtility.FadeOut(m_fadeout,m_sortlabel));
				m_displayflag = false;
			}
			
			yield return (new WaitForSeconds(m_holdTime + m_fadein + m_fadeout));
		}
	}

	/// <summary>
	/// Expects data[0] to be a unit or null, data[1] an OrderType, data[2] a disabled flag and
	/// data[3] the disabled list. A null unit shows the add button and returns before data[1] and
	/// data[3] are read.
	/// </summary>
	public override void SetData(params object[] data)
	{
		gameObject.SetActive(true);

		if(data != null)
		{
			m_Unit = (Unit)data[0];			
			if(m_Unit == null)
			{
				SetDisplayObjects(true,true,false,false,false,false,false,false);
				
				Texture addbtn =  Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
				if(addbtn == null)
				{
					D.Warn("Add Button Not found");
				}
				else
				{

					m_texture.SetTexture(addbtn);
				}
				
				if((bool)data[2])
				{
					SetDisableObject(true);
				}
				
				return;
			}
			
			m_texture.color = Color.white;
			
			// Lock and squad badges are turned on here, then set from the unit's own flags below.
			SetDisplayObjects(true,true,true,true, true, true);
			LoadTexture();
			DisplaySort((OrderType)data[1]);
			
			if(m_insquad != null)
			{
				m_insquad.enabled = (m_Unit.isInSquad ? true : false);
			}
			
			if(m_lockdisp != null)
			{
				m_lockdisp.enabled = (m_Unit.is_locked ? true : false);
			}
			
			UpdateSelectionIndex();
			
			if((bool)data[2])
			{
				SetDisableObject(true);
			}
			else
			{
				SetDisableObject(false);
			}
			
			m_disableList = (List<bool>)data[3];

			if(m_new != null && m_Unit != null)
			{
				m_new.enabled = m_Unit.isNew;
				m_new.text = Text.Get("BM_UDD_NEW");
			}
		}
	}
	/// <summary>
	/// Passes the row, column and list sizes from the base to a UnitDragContent on the same object,
	/// if one exists.
	/// </summary>
	public override void InitItem(Vector3 startPos, int index, int totalCreatedItem,  int totalRealItem, int maxCol,  int itemSize, ListType listType, bool loop)
	{
		// Passes the loop argument to the base, as the drag content gets loop too.
		base.InitItem(startPos, index,  totalCreatedItem,  totalRealItem,  maxCol,  itemSize,  listType,  loop);
		m_draginput = GetComponent<UnitDragContent>();
		
		if(m_draginput != null)
		{
			m_draginput.InitDragContent(m_currentRow, m_currentCol, m_totalRealRowCol, m_totalCreatedRowCol, itemSize, listType, loop);
		}

		// IsSelected relies on this selector, so InitItem must have run before LateUpdate.
		m_selectorObj = transform.parent.parent.FindChild("Target").gameObject;
	}
	
	public override void UpdateItem(int index)
	{
		if(m_handler == null)
		{
			return;
		}
		
		// An index past the end of ObjectList leaves the cell empty and hidden.
		m_Unit = index >= m_handler.ObjectList.Count ? null : m_handler.ObjectList[index];
		
		if(m_draginput != null)
		{
			m_draginput.UpdateIndex(m_currentRow, m_currentCol);
			m_draginput.UnitData = m_Unit;
		}
				
		// With m_displayAdd set, the last entry of ObjectList is drawn as the add button, for
		// example index 9 of 10 entries. Its unit still goes to the drag content.
		if(index == m_handler.ObjectList.Count - 1 && m_displayAdd)
		{
			SetDisplayObjects(true,true,false,false,false,false,false,false);
			Texture addbtn =  Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
			if(addbtn == null)
			{
				D.Warn("Add Button Not found");
			}
			
			if(m_texture != null)
			{
				m_texture.SetTexture(addbtn);
			}
			
		}
		else
		{
			if(m_Unit == null)
			{
				SetDisplayObjects(false,false,false,false,false,false,false,false);
				return;
			}
			
			// A disabled entry keeps its texture and labels but loses its collider through both
			// calls.
			if(m_disableList[index])
			{
				SetDisableObject(true);
				SetDisplayObjects(true,false,true,true, m_Unit.is_locked, m_Unit.isInSquad);
				LoadTexture();
			}
			else
			{	
				
				SetDisableObject(false);
				SetDisplayObjects(true,true,true,true, m_Unit.is_locked, m_Unit.isInSquad);
				LoadTexture();
			}
		}

		D.Warn("SortType: " + m_sortType);
		// Uses the remembered sort type, so a recycled cell gets its text without restarting
		// Flash.
		UpdateText(m_sortType);
		UpdateSelectionIndex();
		
		if(m_new != null && m_Unit != null)
		{
			m_new.enabled = m_Unit.isNew;
			m_new.text = Text.Get("BM_UDD_NEW");
		}
	}
	
	public override void LateUpdate()
	{
		// The item's position in the grandparent's space, where the selector sits.
		m_worldPos = transform.parent.localPosition + transform.localPosition;
		IsSelected();
	}
	
	private bool IsSelected()
	{
		// Compares the current position against the selector within m_distbtwobj.
		if( Mathf.Abs(m_worldPos.y- m_selectorObj.transform.localPosition.y) < m_distbtwobj )
		{
			// Fires every frame while the item stays in range. The distance passed uses the item's
			// own local y against the selector, without the parent offset used in the check.
			OnUnitScrollMenuSelected.InvokeEvent(gameObject,Mathf.Abs(-transform.localPosition.y + m_selectorObj.transform.localPosition.y));
			return true;
		}

		return false;
	}
	
	public void DisableNew()
	{
		if(m_new)
		{
			m_new.enabled = false;
		}
	}

	/// <summary>
	/// Follows the same steps as UpdateItem for the base's current index. It then applies
	/// lastchoice through DisplaySort, which restarts Flash and stores it as the new sort type.
	/// </summary>
	public void RefreshItemData(OrderType lastchoice)
	{
		if(m_handler == null)
		{
			return;
		}
	
		m_Unit = m_currentIndex >= m_handler.ObjectList.Count ? null : m_handler.ObjectList[m_currentIndex];
		
		if(m_draginput != null)
		{
			m_draginput.UpdateIndex(m_currentRow, m_currentCol);
			m_draginput.UnitData = m_Unit;
		}
		
		if(m_currentIndex == m_handler.ObjectList.Count - 1 && m_displayAdd)
		{
			SetDisplayObjects(true,true,false,false,false,false,false,false);
			Texture addbtn =  Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
			if(addbtn == null)
			{
				D.Warn("Add Button Not found");
			}
			
			if(m_texture != null)
			{
				m_texture.SetTexture(addbtn);
			}
			
		}
		else
		{
			if(m_Unit == null)
			{
				SetDisplayObjects(false,false,false,false,false,false,false,false);
				return;
			}
			
			if(m_disableList[m_currentIndex])
			{
				SetDisableObject(true);
				SetDisplayObjects(true,false,true,true, m_Unit.is_locked, m_Unit.isInSquad);
				LoadTexture();
			}
			else
			{	
				
				SetDisableObject(false);
				SetDisplayObjects(true,true,true,true, m_Unit.is_locked, m_Unit.isInSquad);
				LoadTexture();
			}
		}
		
		DisplaySort(lastchoice);
		UpdateSelectionIndex();
		
		if(m_new != null && m_Unit != null)
		{
			m_new.enabled = m_Unit.isNew;
			m_new.text = Text.Get("BM_UDD_NEW");
		}
	}
}
