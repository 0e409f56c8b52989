/*
 * One pooled slot in the unit codex grid that shows a unit's number and thumbnail. SetData and
 * UpdateItem bind a unit, or no unit, to the slot. The look depends on the player's knowledge of
 * the unit: a placeholder if undiscovered, full colour if possessed, and grey otherwise. As the
 * slot is recycled while scrolling, UpdateItem reads the unit at the new index from the parent
 * handler's list and passes the row, column and unit to an optional drag component.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class CodexUnitScrollListItem : DynamicListItem<MUnit>
{
    [SerializeField]
    private Vector3 m_worldPos;

    [SerializeField]
    private UnityEngine.Transform m_target;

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

        // The handler must sit on the parent; UpdateItem reads its ObjectList and fails without
        // it.
        m_handler = transform.parent.GetComponent<DynamicListHandler<MUnit>>();

        if (m_handler == null)
        {
            D.Warn("No Handler");
        }
    }

    private void LoadTextureAndLabel()
    {
        // "D4" pads the ID to four digits, so ID 7 shows as the prefix followed by "0007".
        m_label.text = Text.Get("CODEX_UNIT_NUMBER", TextSubjectVerbAgreement.SINGULAR) + (m_MUnit.ID).ToString("D4");
        m_label.ConstraintSize();

        // The knowledge state chooses the look: an undiscovered unit gets a placeholder image, a
        // possessed unit is shown in white, and any other state shows the real icon in grey.
        m_knowledgeType = GameUtility.GetGamePlayer().GetPlayerUnitKnowledge(m_MUnit.ID);

        if (m_knowledgeType == UnitKnowledgeType.Undiscovered)
        {
            Texture emptyTexture = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_undiscovered");
            m_texture.SetTexture(emptyTexture);
        }
        else
        {
            Texture texture = m_MUnit.GetIconThumbnailTexture();
            m_texture.SetTexture(texture);

            if (m_knowledgeType == UnitKnowledgeType.Possess)
                m_texture.color = Color.white;
            else
                m_texture.color = Color.grey;
        }
    }

    private void EnableTextureAndLabel(bool value)
    {
        m_label.gameObject.SetActive(value);
        m_texture.gameObject.SetActive(value);
    }

    public override void SetData(params object[] data)
    {
        gameObject.SetActive(true);

        if (data != null)
        {
            m_MUnit = (MUnit)data[0];

            // A null entry shows the empty avatar texture instead of a unit.
            if (m_MUnit == null)
            {
                Texture new_texture = Resources.Load<Texture>("Textures/UnitThumbNails/avatar_empty");
                if (new_texture == null)
                {
                    D.Warn("Add Button Not found");
                }
                else
                {
                    m_texture.SetTexture(new_texture);
                }
            }
            else
            {
                LoadTextureAndLabel();
            }
        }
    }

    public override void InitItem(UnityEngine.Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool loop)
    {
        base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);

        m_draginput = GetComponent<CodexUnitDragContent>();

        if (m_draginput != null)
        {
            // The drag component is optional and gets the grid position worked out by the base
            // InitItem above.
            m_draginput.InitDragContent(m_currentRow, m_currentCol, m_totalRealRowCol, m_totalCreatedRowCol, itemSize, listType, loop);
        }
    }

    public override void UpdateItem(int index)
    {
        // An index past the end of the list leaves the slot with no unit, which hides its label
        // and texture below.
        m_MUnit = (index >= m_handler.ObjectList.Count) ? null : m_handler.ObjectList[index];

        D.Log(index + " - " + (index >= m_handler.ObjectList.Count) + " - " + ((m_MUnit != null) ? m_MUnit.ToString() : string.Empty));

        if (m_draginput != null)
        {
            m_draginput.UpdateIndex(m_currentRow, m_currentCol);
            // The drag component gets the new row, column and unit before the early return, so it
            // stays in step even for an empty slot.
            m_draginput.UnitData = m_MUnit;
        }

        if (m_MUnit == null)
        {
            EnableTextureAndLabel(false);
            return;
        }

        EnableTextureAndLabel(true);
        LoadTextureAndLabel();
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
