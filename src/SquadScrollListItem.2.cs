/*
 * Shows one unit thumbnail in a recycled, scrolling squad list, and redraws its texture, labels,
 * badges and grey-out state whenever the list binds it to a new data index. Data arrives either
 * directly through SetData or by index from the parent DynamicListHandler's ObjectList through
 * UpdateItem and RefreshItemData. Each path calls SetDisplayObjects, LoadTexture and
 * CheckValidCost, then sets up the sort label. Index 0 is drawn as the empty add/remove slot, and
 * an index past the list end hides the item. The sort label alternates between the chosen stat and
 * the unit's level through the Flash coroutine, which reads m_text, m_validColor and m_displayflag
 * as the other methods set them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SquadScrollListItem : DynamicListItem<Unit>
{
	[SerializeField]
	private Vector3 m_worldPos;
	[SerializeField]
	private UILabel m_label;
	[SerializeField]
	private UILabel m_sortlabel;
	[SerializeField]
	private UILabel m_insquad;
	[SerializeField]
	private UITexture m_texture;
	[SerializeField]
	private UITexture m_frame;
	[SerializeField]
	private UISprite m_lockdisp;
	/// <summary>
	/// Fade and hold lengths in seconds for Flash; with the defaults each half-cycle waits 0.25 +
	/// 0.25 = 0.5 s, then 0.25 + 0.25 + 0.5 = 1.0 s, so stat and level each take 1.5 s.
	/// </summary>
	[SerializeField]
	private float m_fadeout = 0.5f;
	[SerializeField]
	private float m_fadein = 0.25f;
	[SerializeField]
	private float m_holdTime = 0.25f;
	[SerializeField]
	private SquadControlLayer m_controllayer;

	public static GalnovoAction OnUnitScrollMenuSelected;
	public static GalnovoAction OnUnitScrollMenuUnSelected;
	public static GalnovoAction OnUnitScrollOver;

	/// <summary>
	/// Raised by UpdateSelectionIndex with this item as the argument, one or the other on each
	/// call.
	/// </summary>
	public static GalnovoAction RefreshToSelected_Indi;
	public static GalnovoAction RefreshToUnselected_Indi;

	[SerializeField]
	BoxCollider m_box;
	DynamicListHandler<Unit> m_handler;

	SquadDragContent m_draginput;

	/// <summary>
	/// Null means an empty slot or an index past the end of the handler's list.
	/// </summary>
	Unit m_Unit;
	/// <summary>
	/// Chooses which half of the Flash cycle runs next: false shows the stat, true shows the level.
	/// </summary>
	bool m_displayflag = false;
	string m_text;
	/// <summary>
	/// Green when the unit fits under the team cost cap, red otherwise; set by CheckValidCost and
	/// used to tint the stat text.
	/// </summary>
	Color m_validColor = Color.green;

	public Unit UnitData {
		get { return m_Unit; }
	}

	/// <summary>
	/// The last type passed to DisplaySort; UpdateItem reuses it.
	/// </summary>
	OrderType m_sortType;

	public Color SKY_BLUE {
		get { return new Color(0, 0.753f, 1f); }
	}

	override protected void OnEnable () 
	{
		base.OnEnable ();

		m_box = GetComponent<BoxCollider>();
		// UpdateItem and RefreshItemData index this handler's ObjectList without a null check, so
		// the item must sit directly under a list handler.
		m_handler = transform.parent.GetComponent<DynamicListHandler<Unit>>();
		if(m_handler == null)
		{
			D.Warn("No Handler");
		}
	}

	void LoadTexture()
	{
		m_texture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(m_Unit));
	}

	/// <summary>
	/// Rebuilds m_text without restarting Flash, so a running Flash shows the new stat on its next
	/// stat phase. LEVEL and any unlisted type leave m_text empty.
	/// </summary>
	void UpdateText(OrderType type)
	{
		if(UnitData == null) return;
		m_text = string.Empty;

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
			m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
		else
			m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
	}

	/// <summary>
	/// Builds the same stat text as UpdateText, except that COST gets a localized prefix. It then
	/// records the type and chooses between flashing and a steady level label.
	/// </summary>
	void DisplaySort(OrderType type)
	{
		if(UnitData == null) return;
		m_text = string.Empty;

		switch(type)
		{
		case OrderType.HP:
			m_text = UnitData.GetTotalHP().ToString();
				break;
		case OrderType.RARITY:
			m_text = UnitData.getMetaUnit().RarityTier.ToString();
				break;
		case OrderType.COST:
			m_text = Text.Get("HELP_TITLE_CAT2_TIP0004") + ": " + UnitData.getMetaUnit().Cost.ToString();
				break;
		case OrderType.ATK:
			m_text = UnitData.GetTotalAttack().ToString();
				break;
		case OrderType.RECOVERY:
			m_text = UnitData.GetTotalRecovery().ToString();
				break;
		}

		m_sortType = type;

		// LEVEL and the enum's default value have no extra stat, so flashing stops and the label
		// shows the level steadily in white.
		if(type != OrderType.LEVEL && type != default(OrderType))
		{
			// The name-based StopCoroutine only stops coroutines started by name, which is why
			// Flash is also started by its string name.
			StopCoroutine("Flash");
			StartCoroutine("Flash");
			// Alpha starts at 0 so the first fade-in rises from invisible.
			m_sortlabel.alpha = 0f;
		}
		else
		{
			m_sortlabel.alpha = 1f;
			StopCoroutine("Flash");
			m_sortlabel.color = Color.white;
			m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
		}
	}

	void UpdateSelectionIndex()
	{
		if(GetDataFromControlLayer != null && m_Unit != null)
		{
			// Element 0 must be a dictionary whose values are unit IDs; the item counts as
			// selected when any value equals this unit's ID.
			object[] myControl = GetDataFromControlLayer();

			Dictionary<uint, uint> list = myControl[0] as Dictionary<uint,uint>;
			if(list.ContainsValue(m_Unit.ID))
			{
				RefreshToSelected_Indi.InvokeEvent(this);
			}
			else
			{
				RefreshToUnselected_Indi.InvokeEvent(this);
			}
		}
	}

	/// <summary>
	/// Toggles each part only when its reference is set. Whenever a unit is bound, it also rewrites
	/// the sort label as the max-level text or as level plus number.
	/// </summary>
	void SetDisplayObjects(bool texture, bool collider, bool sortlabel, bool frame, bool lockdisp = false, bool insquad = false)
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
			m_insquad.SetLocalizedText("BM_UOL_INSQUAD");
		}
		if(m_lockdisp != null)
		{
			m_lockdisp.enabled = lockdisp;
		}
	}

	/// <summary>
	/// Same grey as SetGrey, but it also disables the collider so the item can't be tapped.
	/// </summary>
	void SetDisableObject()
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
		if(m_insquad != null)
		{
			m_insquad.color = Color.grey;
		}
		if(m_lockdisp != null)
		{
			m_lockdisp.color = Color.grey;
		}
	}

	void SetGrey()
	{
		if(m_texture != null)
		{
			m_texture.color = Color.grey;
		}
		if(m_frame != null)
		{
			m_frame.color = Color.grey;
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

	void SetWhite()
	{
		if(m_texture != null)
		{
			m_texture.color = Color.white;
		}
		if(m_frame != null)
		{
			m_frame.color = Color.white;
		}
		if(m_insquad != null)
		{
			// The in-squad label goes back to sky blue rather than white.
			m_insquad.color = SKY_BLUE;
		}
		if(m_lockdisp != null)
		{
			m_lockdisp.color = Color.white;
		}
	}

	void CheckValidCost()
	{
		D.Warn(string.Format("Current Team Cost: {0}, UnitData Cost: {1}, team_capacity_cap: {2}"
			, m_controllayer.GetCurrentTeamCost(), UnitData.getMetaUnit().Cost, GameUtility.GetGamePlayer().team_capacity_cap));

		// Example: current cost 40, unit cost 15, cap 50 gives 55 > 50, so the item greys and the
		// stat text turns red; a cost of 10 gives 50, which is not over the cap.
		if(m_controllayer.GetCurrentTeamCost() + UnitData.getMetaUnit().Cost > 
			GameUtility.GetGamePlayer().team_capacity_cap)
		{
			D.Warn("InValid Cost!!!");
			SetGrey();
			m_validColor = Color.red;
		}
		else
		{
			SetWhite();
			m_validColor = Color.green;
		}
	}

	/// <summary>
	/// Loops until stopped by name or until the object is disabled. Each half sets the text, starts
	/// a fade-in, waits, starts a fade-out, and waits again before switching.
	/// </summary>
	IEnumerator Flash()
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
				if(UnitData != null)
					m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
				StartCoroutine(GameGUIUtility.FadeIn(m_fadein, m_sortlabel));
				yield return new WaitForSeconds(m_holdTime + m_fadein);
				StartCoroutine(GameGUIUtility.FadeOut(m_fadeout, m_sortlabel));

				m_displayflag = false;
			}
			// This wait covers the fade-out before the next half fades back in.
			yield return new WaitForSeconds(m_holdTime + m_fadein + m_fadeout);
		}
	}

	public override void SetData (params object[] data)
	{
		gameObject.SetActive(true);
		if(data == null)
		{
			return;
		}

		// data[0] is the unit or null, data[1] the OrderType and data[2] a bool that disables the
		// item.
		m_Unit = (Unit)data[0];
		if(m_Unit == null)
		{
			SetDisplayObjects(true, true, false, false, false, false);
			Texture empty = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;

			if(empty == null)
			{
				D.Warn("Add Button Not found");
			}
			else
			{
				m_texture.SetTexture(empty);
			}

			if(m_label != null)
			{
				m_label.gameObject.SetActive(true);
				m_label.SetLocalizedText("BM_SQUAD_REMOVE");
			}

			if((bool)data[2])
			{
				SetDisableObject();
			}
			return;
		}
		// Resets any grey left from the item's previous use.
		m_texture.color = Color.white;
		SetDisplayObjects(true, true, true, true, false, false);
		LoadTexture();
		// CheckValidCost must run first, because DisplaySort starts Flash, and Flash reads
		// m_validColor at once.
		CheckValidCost();
		DisplaySort((OrderType)data[1]);

		// The badges are set after SetDisplayObjects, which has just turned them off.
		if(m_insquad != null)
			m_insquad.enabled = m_Unit.isInSquad ? true : false;

		if(m_lockdisp != null)
			m_lockdisp.enabled = m_Unit.is_locked ? true : false;

		// The disabled flag is applied last so its grey overrides the colours set by
		// CheckValidCost.
		if((bool)data[2])
		{
			SetDisableObject();
		}

		UpdateSelectionIndex();
	}

	public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool loop)
	{
		base.InitItem (startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);

		m_draginput = GetComponent<SquadDragContent>();
		if(m_draginput != null)
		{
			// Hands the grid row and column computed by the base class to the drag component, when
			// one exists.
			m_draginput.InitDragContent(m_currentRow, m_currentCol, m_totalRealRowCol, m_totalCreatedRowCol, itemSize, listType, loop);
		}
	}

	public override void UpdateItem (int index)
	{
		// Example: with 5 units, index 5 and above bind null and hide the item.
		m_Unit = index >= m_handler.ObjectList.Count ? null : m_handler.ObjectList[index];

		if(m_draginput != null)
		{
			m_draginput.UpdateIndex(m_currentRow, m_currentCol);
			m_draginput.UnitData = m_Unit;
		}
		UpdateSelectionIndex();

		// Index 0 is always drawn as the add slot, even if ObjectList holds a unit there.
		if(index == 0)
		{
			D.Warn("Adding Btn_add");
			SetDisplayObjects(true, true, false, false, false, false);
			Texture empty = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;

			if(empty == null)
			{
				D.Warn("Add Button Not found");
			}

			if(m_texture != null)
			{
				m_texture.SetTexture(empty);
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
			SetDisplayObjects(false, false, false, false, false, false);
			if(m_label != null)
			{
				m_label.gameObject.SetActive(false);
			}
		}
		else
		{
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
		// Refreshes the stat text with the remembered sort type without restarting Flash.
		UpdateText(m_sortType);
	}

	/// <summary>
	/// Redraws the current index like UpdateItem, but re-applies the sort through DisplaySort,
	/// which restarts Flash with lastchoice cast to OrderType.
	/// </summary>
	public void RefreshItemData(int lastchoice)
	{
		m_Unit = m_currentIndex >= m_handler.ObjectList.Count ? null : m_handler.ObjectList[m_currentIndex];
		if(m_draginput != null)
		{
			m_draginput.UpdateIndex(m_currentRow, m_currentCol);
			m_draginput.UnitData = m_Unit;
		}

		if(m_currentIndex == 0)
		{
			SetDisplayObjects(true, true, false, false, false, false);
			Texture empty = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;

			if(empty == null)
			{
				D.Warn("Add Button Not found");
			}

			if(m_texture != null)
			{
				m_texture.SetTexture(empty);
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
		DisplaySort((OrderType)lastchoice);
		UpdateSelectionIndex();
	}
}
