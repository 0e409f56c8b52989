/*
 * One recycled cell of the unit list. The handler fills it through SetData and UpdateItem with a
 * unit from its sorted list, or with null past the end of the list, which hides the cell and its
 * collider. The cell loads an element frame and a thumbnail, and either shows the unit's level or
 * flashes the stat the list is sorted by. In the quick-edit list it asks the control layer for the
 * selection and raises RefreshToSelected or RefreshToUnselected. Each frame it checks whether it
 * sits under the "Target" selector, and on entering it reports its offset so the panel can snap to
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityExtensions;

public class QTEScrollListItem : DynamicListItem<Unit> {

    /// <summary>
    /// Display index of this list item
    /// </summary>
    [SerializeField]
    private int m_currID = 0;

    /// <summary>
    /// Display the index of selected list item
    /// </summary>
    [SerializeField]
    private int m_selectedID = 0;

    [SerializeField]
    private TweenPosition m_tweenPos;

    [SerializeField]
    private Vector3 m_worldPos;

    [SerializeField]
    private GameObject m_selectorObj;

    [SerializeField]
    private UILabel m_label;

    [SerializeField]
    private UILabel m_sortlabel;

    [SerializeField]
    private UITexture m_frame;

    [SerializeField]
    private UITexture m_texture;

    [SerializeField]
    private BoxCollider m_box;

    /// <summary>
    /// Vertical distance, in the selector's local units, within which this cell counts as being
    /// under the selector.
    /// </summary>
    [SerializeField]
    private int m_distbtwobj = 40;

    [SerializeField]
    private float m_fadeout = 0.5f;
    [SerializeField]
    private float m_fadein = 0.25f;
    [SerializeField]
    private float m_holdTime = 0.25f;

    /// <summary>
    /// Set in OnEnable from the parent object. UpdateItem and SetData read its list and its list
    /// type.
    /// </summary>
    private QTEDynamicListHandler m_handler;

    public static GalnovoAction OnUnitScrollMenuSelected;

    public static GalnovoAction OnUnitScrollMenuUnSelected;
    
    public static GalnovoAction RefreshToSelected;

    public static GalnovoAction RefreshToUnselected;

    private Unit m_Unit;

    private IEnumerator m_fade;

    private OrderType? m_orderType;

    public Unit UnitData { get { return m_Unit; } }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_box = GetComponent<BoxCollider>();
        m_handler = transform.parent.GetComponent<QTEDynamicListHandler>();

        if (m_handler == null)
        {
            D.Warn("No Handler");
        }
    }


    /// <summary>
    /// Chooses the frame by the unit's element. eNoElement reuses the blue frame, and any other
    /// value leaves the frame texture null.
    /// </summary>
    private void LoadTexture()
    {
        Texture texture = null;

        switch (m_Unit.getMetaUnit().UnitElement)
        {
            case MUnit.enumUnitElement.eBLUE:
                {
                    texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                    break;
                }
               
            case MUnit.enumUnitElement.eGREEN:
                {
                    texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green");
                    break;
                }
              
            case MUnit.enumUnitElement.ePURPLE:
                {
                    texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple");
                    break;
                }

            case MUnit.enumUnitElement.eRED:
                {
                    texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red");
                    break;
                }
              
            case MUnit.enumUnitElement.eYELLOW:
                {
                    texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow");
                    break;
                }
              
            case MUnit.enumUnitElement.eNoElement:
                {
                    texture = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                    break;
                }
        }

        m_frame.SetTexture( texture, false);
        m_texture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(m_Unit), false);
    }

    /// <summary>
    /// Alternates the stat text in green with the level in white until stopped. With the defaults,
    /// each half is shown for 0.5 s (hold plus fade in), then a 0.5 s fade out starts and the loop
    /// waits 1.0 s. One half therefore takes 1.5 s and a full cycle takes 3.0 s.
    /// </summary>
    private IEnumerator Flash(string text)
    {
        bool m_displayflag = false;

        while(true)
        {
            if (!m_displayflag)
            {
                m_sortlabel.color = Color.green;
                m_sortlabel.text = text;
                m_fade = GameGUIUtility.FadeIn(m_fadein, m_sortlabel);
                StartCoroutine(m_fade);
                yield return new WaitForSeconds(m_holdTime + m_fadein);
                m_fade = GameGUIUtility.FadeOut(m_fadeout, m_sortlabel);
                StartCoroutine(m_fade);
                m_displayflag = true;
            }
            else
            {
                m_sortlabel.color = Color.white;
                m_sortlabel.text = "Lv." + UnitData.GetCurrentLevel();
                m_fade = GameGUIUtility.FadeIn(m_fadein, m_sortlabel);
                StartCoroutine(m_fade);
                yield return new WaitForSeconds(m_holdTime + m_fadein);
                m_fade = GameGUIUtility.FadeOut(m_fadeout, m_sortlabel);
                StartCoroutine(m_fade);
                m_displayflag = false;
            }

            yield return new WaitForSeconds(m_holdTime + m_fadein + m_fadeout);
        }
    }

    /// <summary>
    /// LEVEL and NEW only show the level, at full alpha, since NEW has no stat of its own. For
    /// every other order, Flash is restarted with the stat text.
    /// </summary>
    private void DisplaySort(OrderType type)
    {
        string sort = string.Empty;

        switch ((OrderType)type)
        {
            case OrderType.HP:
                {
                    sort = UnitData.GetTotalHP().ToString();
                    break;
                }
            case OrderType.RARITY:
                {
                    sort = UnitData.getMetaUnit().RarityTier.ToString();
                    break;
                }
            case OrderType.COST:
                {
                    sort = UnitData.getMetaUnit().Cost.ToString();
                    break;
                }
            case OrderType.ATK:
                {
                    sort = UnitData.GetTotalAttack().ToString();
                    break;
                }
            case OrderType.RECOVERY:
                {
                    sort = UnitData.GetTotalRecovery().ToString();
                    break;
                }

        }

        if (type == OrderType.LEVEL || type == OrderType.NEW)
        {
            m_sortlabel.alpha = 1.0f;
            // StopCoroutine with a name only stops coroutines that were started by name, which is
            // why Flash is started with StartCoroutine("Flash", sort) below.
            StopCoroutine("Flash");
            if (m_fade != null)
            {
                StopCoroutine(m_fade);
                m_fade = null;
            }
            m_sortlabel.color = Color.white;
            m_sortlabel.text = "Lv." + UnitData.GetCurrentLevel();
        }
        else
        {
            StopCoroutine("Flash");
            StartCoroutine("Flash", sort);
            m_sortlabel.alpha = 0.0f;
        }
    }

    /// <summary>
    /// data[0] is the unit and data[1] is the sort order. A null unit hides the visuals and
    /// disables the collider, so an empty cell cannot be tapped.
    /// </summary>
    public override void SetData(params object[] data)
    {
        gameObject.SetActive(true);
        if (data != null)
        {
            m_Unit = (Unit)data[0];
            if (m_Unit == null)
            {
                m_texture.enabled = false;
                m_box.enabled = false;
                m_frame.enabled = false;
                m_sortlabel.enabled = false;
                return;
            }

            m_box.enabled = true;
            m_texture.enabled = true;
            m_frame.enabled = true;
            m_sortlabel.enabled = true;
            LoadTexture();
            m_orderType = (OrderType)data[1];
            DisplaySort((OrderType)data[1]);

            if (m_handler.M_teamSetupListType == QTEDynamicListHandler.enumTeamSetupListType.eQuickTeamEditList)
            {
                // The selection comes from the static GetDataFromControlLayer delegate, which
                // QTEControlLayer supplies only while it is enabled. The matching refresh event
                // then numbers and greys this cell, or clears it.
                object[] param = GetDataFromControlLayer();
                Dictionary<uint, uint> selected = param[0] as Dictionary<uint, uint>;

                if (selected.ContainsValue(m_Unit.ID))
                {
                    RefreshToSelected.InvokeEvent(this);
                }
                else
                {
                    RefreshToUnselected.InvokeEvent(this);
                }
            }
        }
    }

    /// <summary>
    /// m_currID starts as the raw index, and UpdateItem later replaces it with the row. The
    /// selector is the "Target" child of the grandparent, which is the same space that LateUpdate
    /// measures in.
    /// </summary>
    public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool m_loop)
    {
        m_currID = index;
        base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);
        m_selectorObj = transform.parent.parent.FindChild("Target").gameObject;
    }


    public override void UpdateItem(int index)
    {
        // An index beyond the end of the list leaves this cell empty, so extra cells show as
        // blanks.
        m_Unit = (index < m_handler.ObjectList.Count) ? m_handler.ObjectList[index] : null;

        if (m_Unit != null && m_handler.M_teamSetupListType == QTEDynamicListHandler.enumTeamSetupListType.eQuickTeamEditList)
        {
            object[] param = GetDataFromControlLayer();
            Dictionary<uint, uint> selected = param[0] as Dictionary<uint, uint>;

            if (selected.ContainsValue(m_Unit.ID))
            {
                RefreshToSelected.InvokeEvent(this);
            }
            else
            {
                RefreshToUnselected.InvokeEvent(this);
            }
        }
        
        if(m_Unit == null)
        {
            m_texture.enabled = false;
            m_box.enabled = false;
            m_frame.enabled = false;
            m_sortlabel.enabled = false;
            return;
        }

        m_texture.enabled = true;
        m_box.enabled = true;
        m_frame.enabled = true;
        m_sortlabel.enabled = true;
        LoadTexture();
        if (m_orderType.HasValue)
        {
            DisplaySort(m_orderType.Value);
        }

        // Gives the row number: index 7 in a 3-column grid gives row 2.
        m_currID = index / m_maxCol;
    }

    public override void LateUpdate()
    {
        // Adds the parent's and the cell's own local positions to get the cell's position in the
        // grandparent's space, where the selector lives. This assumes the parent is neither
        // rotated nor scaled.
        m_worldPos = transform.parent.localPosition + transform.localPosition;
        IsSelected();
    }

    /// <summary>
    /// A cell counts as selected while its y is within m_distbtwobj of the selector, so with the
    /// selector at 0, a cell at -25 and the default of 40, the cell counts. The event fires only on
    /// entry, because m_selectedID keeps the current ID until the cell moves away and is reset to
    /// -1.
    /// </summary>
    private bool IsSelected()
    {
        if (Mathf.Abs(m_worldPos.y - m_selectorObj.transform.localPosition.y) < m_distbtwobj)
        {

            if (m_selectedID != m_currID)
            {
                // The reported offset uses the cell's own local y, not m_worldPos. A cell at local
                // y -120 with the selector at 0 sends 120, which QTEScrollDraggableMenu stores as
                // its constraint y.
                OnUnitScrollMenuSelected.InvokeEvent(gameObject, Mathf.Abs(-transform.localPosition.y + m_selectorObj.transform.localPosition.y));
            }
        
            m_selectedID = m_currID;
           
            return true;
        }

        m_selectedID = -1;
        return false;
    }
}
