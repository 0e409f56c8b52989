/*
 * A recycled cell in the unit scroll list that shows a unit's portrait, element frame and sort
 * label, and reports when it lines up with the selector object. The handler supplies data through
 * SetData and UpdateItem. Both hide the cell when no unit is bound. In the quick team edit list,
 * both also read the control layer's selection and raise RefreshToSelected or RefreshToUnselected
 * so the layer restyles the cell. Each LateUpdate compares the cell's position with the selector;
 * on reaching a new row it raises OnUnitScrollMenuSelected so the scroll menu can snap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class QTEScrollListItem : DynamicListItem<Unit>
{
    /// <summary>
    /// Vertical distance within which the cell counts as lined up with the selector.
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
    /// Row of this cell. It is compared with m_selectedID so selection fires once per new row.
    /// </summary>
    [SerializeField]
    private int m_currID;

    [SerializeField]
    private int m_selectedID;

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

    private QTEDynamicListHandler m_handler;

    private Unit m_Unit;

    private OrderType m_orderType;

    /// <summary>
    /// Latest fade coroutine started by Flash, kept so DisplaySort can stop it.
    /// </summary>
    private IEnumerator m_fade;

    public Unit UnitData
    {
        get
        {
            return m_Unit;
        }
    }

    public static GalnovoAction OnUnitScrollMenuSelected;
    public static GalnovoAction OnUnitScrollMenuUnSelected;

    public static GalnovoAction RefreshToSelected;
    public static GalnovoAction RefreshToUnselected;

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

    private void LoadTexture()
    {
        Texture Tframe = null;

        // Units with no element use the blue frame. An element matched by no case leaves the frame
        // texture null.
        switch (m_Unit.getMetaUnit().UnitElement)
        {
            case MUnit.enumUnitElement.eBLUE:
                Tframe = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                break;
            case MUnit.enumUnitElement.eGREEN:
                Tframe = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green");
                break;
            case MUnit.enumUnitElement.ePURPLE:
                Tframe = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple");
                break;
            case MUnit.enumUnitElement.eRED:
                Tframe = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red");
                break;
            case MUnit.enumUnitElement.eYELLOW:
                Tframe = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow");
                break;
            case MUnit.enumUnitElement.eNoElement:
                Tframe = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                break;
        }

        m_frame.SetTexture(Tframe);
        m_texture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(m_Unit));
    }

    /// <summary>
    /// Alternates the label between the stat text in green and the level in white. Each pass fades
    /// in, holds, fades out, then waits. With the defaults (fade-in 0.25, hold 0.25, fade-out 0.5),
    /// the fade-out starts 0.5 s after the fade-in and the next pass starts 1 s after that.
    /// </summary>
    private IEnumerator Flash(string text)
    {
        bool m_displayflag = false;
        while (true)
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

    private void DisplaySort(OrderType type)
    {
        string extrainfo = string.Empty;;
        switch (type)
        {
            case OrderType.HP:
                extrainfo = UnitData.GetTotalHP().ToString();
                break;
            case OrderType.RARITY:
                extrainfo = UnitData.getMetaUnit().RarityTier.ToString();
                break;
            case OrderType.COST:
                extrainfo = UnitData.getMetaUnit().Cost.ToString();
                break;
            case OrderType.ATK:
                extrainfo = UnitData.GetTotalAttack().ToString();
                break;
            case OrderType.RECOVERY:
                extrainfo = UnitData.GetTotalRecovery().ToString();
                break;
        }
        // Level and New orders show the level steadily; every other order flashes its stat.
        if (type != OrderType.LEVEL && type != OrderType.NEW)
        {
            // Flash is started by name so the string form of StopCoroutine can stop the previous
            // run. Setting alpha to 0 lets the first fade-in start from invisible.
            StopCoroutine("Flash");
            StartCoroutine("Flash", extrainfo);
            m_sortlabel.alpha = 0;
        }
        else
        {
            m_sortlabel.alpha = 1;
            // Stops both the loop and any fade it left running, so the label stays at full alpha.
            StopCoroutine("Flash");
            if (m_fade != null)
            {
                StopCoroutine(m_fade);
                m_fade = null;
            }
            m_sortlabel.color = Color.white;
            m_sortlabel.text = "Lv." + UnitData.GetCurrentLevel();
        }

    }

    public override void SetData(params object[] data)
    {
        gameObject.SetActive(true);
        if (data != null)
        {
            m_Unit = (Unit)data[0];

            // Without a unit, the cell is hidden and its collider is off so it cannot be clicked.
            if (m_Unit == null)
            {
                m_texture.enabled = false;
                m_box.enabled = false;
                m_frame.enabled = false;
                m_sortlabel.enabled = false;
            }
            else
            {
                m_box.enabled = true;
                m_texture.enabled = true;
                m_frame.enabled = true;
                m_sortlabel.enabled = true;

                LoadTexture();
                // A boxed int from the handler's sort choice, read here as OrderType. UpdateItem
                // reuses it later.
                m_orderType = (OrderType)data[1];
                DisplaySort(m_orderType);

                if (m_handler.M_teamSetupListType == QTEDynamicListHandler.enumTeamSetupListType.eQuickTeamEditList)
                {
                    // Returns the control layer's live slot dictionary. The raised event makes the
                    // layer gray and number the cell if its unit holds a slot, or reset the cell
                    // otherwise.
                    object[] param = GetDataFromControlLayer();
                    Dictionary<uint, uint> dict = param[0] as Dictionary<uint, uint>;

                    if (dict.ContainsValue(m_Unit.ID))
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
    }

    public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol,
                                  int itemSize, ListType listType, bool m_loop)
    {
        m_currID = index;
        base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType,
                      m_loop);
        // The selector is the "Target" child of the grandparent, and LateUpdate compares it
        // against m_worldPos.
        m_selectorObj = transform.parent.parent.FindChild("Target").gameObject;
    }


    /// <summary>
    /// Called as the list recycles cells while scrolling. An index past the end of the handler's
    /// list binds no unit.
    /// </summary>
    public override void UpdateItem(int index)
    {
        m_Unit = (index >= m_handler.ObjectList.Count) ? null : m_handler.ObjectList[index];

        if (m_Unit != null && m_handler.M_teamSetupListType == QTEDynamicListHandler.enumTeamSetupListType.eQuickTeamEditList)
        {
            object[] param = GetDataFromControlLayer();
            Dictionary<uint, uint> dict = param[0] as Dictionary<uint, uint>;

            if (dict.ContainsValue(m_Unit.ID))
            {
                RefreshToSelected.InvokeEvent(this);
            }
            else
            {
                RefreshToUnselected.InvokeEvent(this);
            }
        }

        if (m_Unit == null)
        {
            m_texture.enabled = false;
            m_box.enabled = false;
            m_frame.enabled = false;
            m_sortlabel.enabled = false;
        }
        else
        {
            m_texture.enabled = true;
            m_box.enabled = true;
            m_frame.enabled = true;
            m_sortlabel.enabled = true;

            LoadTexture();
            DisplaySort(m_orderType);

            // Stores the row, not the index: with m_maxCol 4, index 9 gives row 2.
            m_currID = index / m_maxCol;
        }
    }

    public override void LateUpdate()
    {
        // Adds parent and own local positions so the result can be compared with the selector's
        // local position under the same grandparent.
        m_worldPos = transform.parent.localPosition + transform.localPosition;
        IsSelected();
    }

    private bool IsSelected()
    {
        // Example: with selector y 0, parent y 0 and cell local y -30, the distance of 30 is
        // within the default 40. The cell is selected and sends offset 30.
        if (Mathf.Abs(m_worldPos.y - m_selectorObj.transform.localPosition.y) < m_distbtwobj)
        {
            if (m_selectedID != m_currID)
            {
                // Raised only when the row changes. Leaving the range resets m_selectedID to -1,
                // so coming back raises it again.
                OnUnitScrollMenuSelected.InvokeEvent(gameObject, Mathf.Abs(-transform.localPosition.y + m_selectorObj.transform.localPosition.y));
            }
            m_selectedID = m_currID;

            return true;
        }
        else
        {
            m_selectedID = -1;
            return false;
        }
    }
}
