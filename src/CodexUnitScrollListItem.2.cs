/*
 * Shows one unit slot in a recycled codex scroll list. The parent's list handler supplies the unit
 * for an index, and the item sets its number label and thumbnail from how well the player knows
 * that unit. Undiscovered units get a placeholder texture, owned units a white tint and all others
 * grey. OnEnable must find the handler before UpdateItem runs, because UpdateItem reads the
 * handler's ObjectList. When a drag component is present, it is kept in step with the item's row,
 * column and unit.
 */
using System;
using UnityEngine;

public class CodexUnitScrollListItem : DynamicListItem<MUnit>
{
	[SerializeField]
	private Vector3 m_worldPos;
	[SerializeField]
	private Transform m_target;
	[SerializeField]
	private UILabel m_label;
	[SerializeField]
	private UITexture m_texture;

	private DynamicListHandler<MUnit> m_handler;

	private CodexUnitDragContent m_draginput;

	public MUnit m_MUnit;

	[SerializeField]
	private UnitKnowledgeType m_knowledgeType;

	public static GalnovoAction OnUnitScrollMenuSelected;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The handler lives on the parent transform. If it is missing, only a warning is logged,
		// and UpdateItem still dereferences m_handler without a check.
		m_handler = base.transform.parent.GetComponent<DynamicListHandler<MUnit>>();
		if (m_handler == null)
		{
			D.Warn("No Handler");
		}
	}

	private void LoadTextureAndLabel()
	{
		// The ID is zero-padded to four digits, so ID 7 shows as the localized prefix followed by
		// 0007.
		m_label.text = Text.Get("CODEX_UNIT_NUMBER") + m_MUnit.ID.ToString("D4");
		m_label.ConstraintSize();
		m_knowledgeType = GameUtility.GetGamePlayer().GetPlayerUnitKnowledge(m_MUnit.ID);
		if (m_knowledgeType == UnitKnowledgeType.Undiscovered)
		{
			Texture tex = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_undiscovered");
			m_texture.SetTexture(tex);
		}
		else
		{
			Texture tex = m_MUnit.GetIconThumbnailTexture();
			m_texture.SetTexture(tex);
			// Only Possess gives full colour; any other discovered state is tinted grey.
			if (m_knowledgeType == UnitKnowledgeType.Possess)
			{
				m_texture.color = Color.white;
			}
			else
			{
				m_texture.color = Color.grey;
			}
		}
	}

	private void EnableTextureAndLabel(bool value)
	{
		m_label.gameObject.SetActive(value);
		m_texture.gameObject.SetActive(value);
	}

	public override void SetData(params object[] data)
	{
		base.gameObject.SetActive(true);
		if (data != null)
		{
			// Only the first argument is read, as the unit. A null unit shows the empty-slot
			// texture and leaves the label as it was.
			m_MUnit = (MUnit)data[0];
			if (m_MUnit == null)
			{
				Texture tex = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_empty");
				if (tex == null)
				{
					D.Warn("Add Button Not found");
				}
				else
				{
					m_texture.SetTexture(tex);
				}
			}
			else
			{
				LoadTextureAndLabel();
			}
		}
	}

	public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool loop)
	{
		base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);
		// The drag component is optional. When present, it receives the row and column that the
		// base InitItem has just computed, so the base call must come first.
		m_draginput = GetComponent<CodexUnitDragContent>();
		if (m_draginput != null)
		{
			m_draginput.InitDragContent(m_currentRow, m_currentCol, m_totalRealRowCol, m_totalCreatedRowCol, itemSize, listType, loop);
		}
	}

	public override void UpdateItem(int index)
	{
		// An index past the end of the handler's list gives a null unit, so a trailing slot hides
		// its texture and label. For example, index 12 in an 11-unit list is hidden.
		m_MUnit = ((index >= m_handler.ObjectList.Count) ? null : m_handler.ObjectList[index]);
		D.Log(index.ToString() + " - " + (index >= m_handler.ObjectList.Count) + " - " + ((m_MUnit == null) ? string.Empty : m_MUnit.ToString()));
		if (m_draginput != null)
		{
			m_draginput.UpdateIndex(m_currentRow, m_currentCol);
			m_draginput.UnitData = m_MUnit;
		}
		if (m_MUnit == null)
		{
			EnableTextureAndLabel(false);
		}
		else
		{
			EnableTextureAndLabel(true);
			LoadTextureAndLabel();
		}
	}

	public override void LateUpdate()
	{
		IsSelected();
	}

	private bool IsSelected()
	{
		return false;
	}
}
