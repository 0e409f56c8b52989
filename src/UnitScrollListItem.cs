/*
 * Drives one cell of a recycled unit list. SetData fills the cell from a parameter array.
 * UpdateItem and RefreshItemData instead read the unit from the parent DynamicListHandler's
 * ObjectList by index, and the disabled state from m_disableList, which only SetData assigns, so
 * SetData must run first. Every path ends in one of three looks: the add button, a fully hidden
 * cell, or a unit thumbnail with level, lock, squad and new marks, greyed when disabled.
 * DisplaySort decides whether the sort label shows the level steadily or runs the Flash coroutine.
 * After each refresh the selection state goes out through the static RefreshToSelected or
 * RefreshToUnselected event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

public class UnitScrollListItem : DynamicListItem<Unit>
{
    [SerializeField]
    Vector3 m_worldPos;

    [SerializeField]
    UILabel m_label;

    [SerializeField]
    UITexture m_marker;

    [SerializeField]
    UILabel m_sortlabel;

    [SerializeField]
    UILabel m_insquad;

    [SerializeField]
    UITexture m_texture;

    [SerializeField]
    UITexture m_frame;

    [SerializeField]
    BoxCollider m_box;

    [SerializeField]
    UISprite m_lockdisp;

    [SerializeField]
    UILabel m_new;

    /// <summary>
    /// Timings in seconds used by Flash. With the defaults, each phase waits 0.25 + 0.25 = 0.5 s
    /// and then another 0.25 + 0.25 + 0.5 = 1.0 s, so the sort value and the level each hold the
    /// label for 1.5 s.
    /// </summary>
    [SerializeField]
    float m_fadeout = 0.5f;
    [SerializeField]
    float m_fadein = 0.25f;
    [SerializeField]
    float m_holdTime = 0.25f;

    /// <summary>
    /// Tint given back to m_insquad when SetDisableObject(false) re-enables a cell. A new Color is
    /// built on every read.
    /// </summary>
    public Color SKY_BLUE
    {
        get
        {
            return new Color(0,0.753f,1f);
        }
    }
    /// <summary>
    /// When true, the cell whose index equals ObjectList.Count - 1 draws the add button. m_Unit and
    /// the drag input still receive the unit at that index.
    /// </summary>
    [SerializeField]
    bool m_displayAdd = true;

    
    private DynamicListHandler<Unit> m_handler;
    
    /// <summary>
    /// Per-index disabled flags taken from data[3] in SetData. UpdateItem indexes it with its index
    /// argument, and the other paths use m_currentIndex.
    /// </summary>
    private List<bool> m_disableList;

    private UnitDragContent m_draginput;
    
    private Unit m_Unit;

    /// <summary>
    /// Chooses the next Flash phase: false shows the sort value in green, true shows the level in
    /// white.
    /// </summary>
    private bool m_displayflag;

    /// <summary>
    /// Sort value text built by DisplaySort or UpdateText and shown by Flash. It stays empty when
    /// there is no unit or the order has no case.
    /// </summary>
    private string m_text;

    public Unit UnitData
    {
        get
        {
            return m_Unit;
        }
    }

    /// <summary>
    /// Last order passed to DisplaySort. UpdateItem reuses it through UpdateText because it
    /// receives no order of its own.
    /// </summary>
    private OrderType m_sortType;
    
    /// <summary>
    /// Static events shared by every cell. UpdateSelectionIndex raises RefreshToSelected or
    /// RefreshToUnselected on each refresh.
    /// </summary>
    public static GalnovoAction OnUnitScrollMenuSelected;
    public static GalnovoAction OnUnitScrollMenuUnSelected;
    public static GalnovoAction OnUnitScrollOver;

    public static GalnovoAction RefreshToSelected;
    public static GalnovoAction RefreshToUnselected;

    protected override void OnEnable()
    {
        base.OnEnable();
        
        m_box = GetComponent<BoxCollider>();
        // The handler must sit on the direct parent. Without it, UpdateItem and RefreshItemData
        // return at once and only SetData can fill the cell.
        m_handler = transform.parent.GetComponent<DynamicListHandler<Unit>>();
        m_draginput = GetComponent<UnitDragContent>();

        if(m_handler == null)
        {
            D.Error("No Handler");
        }
    }

    /// <summary>
    /// If the unit returns no thumbnail, the texture already on the cell stays in place.
    /// </summary>
    private void LoadTexture()
    {
        Texture newTexture = m_Unit.GetIconThumbnailTexture();
        if(newTexture)
        {
            m_texture.SetTexture(newTexture);
        }
    }

    /// <summary>
    /// Rebuilds m_text for the given order and resets the label to the level text, but neither
    /// starts nor stops Flash. A Flash loop that is already running shows the new m_text in its
    /// next sort phase.
    /// </summary>
    void UpdateText(OrderType type)
    {
        m_text = string.Empty;
        if (UnitData == null)
            return;

        switch (type)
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

        if (UnitData == null)
            return;

        //update level
        if (UnitData.GetCurrentLevel() == (UnitData.getMetaUnit().MaxLevel))
        {
            m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
        }
        else
        {
            m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
        }
        m_sortlabel.ConstraintSize();
    }

    /// <summary>
    /// Stores the order before the null check, so a later UpdateItem reuses it even if this cell
    /// had no unit.
    /// </summary>
    void DisplaySort(OrderType type)
    {
        m_text = string.Empty;
        m_sortType = type;
        if (UnitData == null)
            return;

        switch (type)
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

        // LEVEL, NEW and ELEMENT show the level steadily; every other order flashes. Flash is
        // stopped by name before it is restarted, so only one loop drives the label. Alpha 0 lets
        // the first fade-in start from invisible.
        if (type != OrderType.LEVEL && type != OrderType.NEW && type != OrderType.ELEMENT)
        {
            StopCoroutine("Flash");
            StartCoroutine("Flash");
            m_sortlabel.alpha = 0;
        }
        else
        {
            m_sortlabel.alpha = 1;
            StopCoroutine("Flash");
            m_sortlabel.color = Color.white;

            //update level
            if (UnitData.GetCurrentLevel() == (UnitData.getMetaUnit().MaxLevel))
            {
                m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
            }
            else
            {
                m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
            }
            m_sortlabel.ConstraintSize();
        }
    }

    /// <summary>
    /// GetDataFromControlLayer must return an array whose first element is a Dictionary&lt;uint,
    /// uint&gt;, with the selected unit IDs as its values. One of the two events fires on every
    /// call.
    /// </summary>
    void UpdateSelectionIndex()
    {
        if (GetDataFromControlLayer != null && m_Unit != null)
        {
            object[] param = GetDataFromControlLayer();
            Dictionary<uint, uint> t = param[0] as Dictionary<uint,uint>;

            if (t.ContainsValue(m_Unit.ID))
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
    /// The flags are positional, and the defaults leave lock, squad, label and marker hidden.
    /// Whenever a unit is set, the sort label's text is reset to the level, even when the label is
    /// disabled.
    /// </summary>
    void SetDisplayObjects(bool texture, bool collider, bool sortlabel, bool frame, bool lockdisp = false, bool insquad = false, bool label = false, bool marker = false)
    {
        if (m_texture != null)
        {
            m_texture.enabled = texture;
        }
        // The collider is written only when its state changes. A disabled cell turns it off so the
        // cell can't be tapped.
        if (m_box != null && m_box.enabled != collider)
        {
            m_box.enabled = collider;
        }

        if (m_sortlabel != null)
        {
            m_sortlabel.enabled = sortlabel;
            //update level
            if (m_Unit != null)
            {
                if (m_Unit.GetCurrentLevel() == m_Unit.getMetaUnit().MaxLevel)
                {
                    m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
                }
                else
                {
                    m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + m_Unit.GetCurrentLevel();
                }
                m_sortlabel.ConstraintSize();
            }
        }

        if(m_frame != null)
        {
            m_frame.enabled = frame;
        }
        if (m_insquad != null)
        {
            m_insquad.enabled = insquad;

            GamePlayer player = GameUtility.GetGamePlayer();
            // The leader is the first entry of the player's selected formation, so this expects
            // that formation to have at least one entry.
            if (UnitData != null && player.GetSelectedFormation()[0].ID == UnitData.ID)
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
        // Label and marker are toggled by their GameObject's active state; the other parts by the
        // component's enabled flag.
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
    /// Disabling tints texture, frame, squad label and lock grey. Re-enabling sets them back to
    /// white, except the squad label, which gets SKY_BLUE. The collider and sort label are left
    /// alone.
    /// </summary>
    void SetDisableObject(bool disable = true)
    {
        if (disable)
        {
            if(m_texture != null)
            {
                m_texture.color = Color.grey;
            }
            if (m_frame != null)
            {
                m_frame.color = Color.grey;
            }
            if (m_insquad != null)
            {
                m_insquad.color = Color.grey;
            }
            if (m_lockdisp != null)
            {
                m_lockdisp.color = Color.grey;
            }
        }else{
            if (m_texture != null)
            {
                m_texture.color = Color.white;
            }
            if (m_frame != null)
            {
                m_frame.color = Color.white;
            }
            if (m_insquad != null)
            {
                m_insquad.color = SKY_BLUE;
            }
            if (m_lockdisp != null)
            {
                m_lockdisp.color = Color.white;
            }
        }

     
    }

    /// <summary>
    /// Loops until DisplaySort stops it by name, or until the level phase finds the label or unit
    /// null. The fades run as separate coroutines, so stopping Flash does not stop a fade already
    /// under way.
    /// </summary>
    IEnumerator Flash()
    {
        while(true)
        {
            if (!m_displayflag)
            {
                m_sortlabel.color = Color.green;
                m_sortlabel.text = m_text;
                this.StartCoroutine(GameGUIUtility.FadeIn(m_fadein,m_sortlabel));
                yield return new WaitForSeconds(m_holdTime + m_fadein);
                this.StartCoroutine(GameGUIUtility.FadeOut(m_fadeout, m_sortlabel));
                m_displayflag = true;
            }
            else
            {
                if (m_sortlabel == null || UnitData == null)
                    yield break;

                m_sortlabel.color = Color.white;
                //update level
                if (UnitData.GetCurrentLevel() == (UnitData.getMetaUnit().MaxLevel))
                {
                    m_sortlabel.SetLocalizedText("THUMB_MAXLEVEL");
                }
                else
                {
                    m_sortlabel.text = Text.Get("QUEST_PB_SQUAD_LEVEL") + UnitData.GetCurrentLevel();
                }

                this.StartCoroutine(GameGUIUtility.FadeIn(m_fadein, m_sortlabel));
                yield return new WaitForSeconds(m_holdTime + m_fadein);
                this.StartCoroutine(GameGUIUtility.FadeOut(m_fadeout, m_sortlabel));
                m_displayflag = false;
            }
            m_sortlabel.ConstraintSize();
            yield return new WaitForSeconds(m_holdTime + m_fadein + m_fadeout);
        }
    }

    /// <summary>
    /// Expects data[0] to be a Unit or null, data[1] a boxed int that is cast to OrderType, data[2]
    /// a bool for disabled, and data[3] a List&lt;bool&gt;. A null unit shows the add button and
    /// returns before data[3] is read, so m_disableList keeps its earlier value.
    /// </summary>
    public override void SetData(params object[] data)
    {
        gameObject.SetActive(true);

        if (data == null)
            return;

        m_Unit = (Unit)data[0];

        if (m_Unit == null)
        {
            SetDisplayObjects(true, true, false, false);

            Texture addUnitTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
            if (addUnitTexture == null)
            {
                D.Warn("Add Button Not found");
            }
            else
            {
                m_texture.SetTexture(addUnitTexture);
            }
   

            if ((bool)data[2])
            {
                SetDisableObject();
            }
            return;
        }

        // The texture, frame, squad and lock tints are reset here.
        SetDisableObject(false); //Reset the disable flag.
        SetDisplayObjects(true, true, true, true, true, true);

        LoadTexture();
        DisplaySort((OrderType)(int)data[1]);

        // Replaces the lock and squad flags that SetDisplayObjects just forced on with the unit's
        // real state.
        if (m_insquad != null)
        {
            m_insquad.enabled = m_Unit.isInSquad ? true : false;

        }
        if (m_lockdisp != null)
        {
            m_lockdisp.enabled = m_Unit.is_locked ? true : false;

        }

        UpdateSelectionIndex();

        // The drag input's Disable flag follows the disabled state.
        if (m_draginput != null)
        {
            m_draginput.Disable = (bool)data[2];
        }
        if ((bool)data[2])//disable
        {
            D.Log("Setting Data: " + (bool)data[2]);
            SetDisableObject();
            if (m_draginput != null)
            {
                m_draginput.Disable = (bool)data[2];
            }
        }
        m_disableList = (List<bool>)data[3];

        //enable new display
        if (m_new != null && m_Unit != null)
        {
            m_new.enabled = (m_Unit.isNew);
            m_new.text = Text.Get("BM_UDD_NEW");
        }
    }
    public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool loop)
    {
        // The base and the drag content both receive the loop argument.
        base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, loop);
        if (m_draginput != null)
            m_draginput.InitDragContent(m_currentRow, m_currentCol, m_totalRealRowCol, m_totalCreatedRowCol, itemSize, listType, loop);
    }

    /// <summary>
    /// With ten units and m_displayAdd set, index 9 draws the add button and index 10 or higher
    /// hides everything. The hidden case returns early, skipping text, selection and the new mark.
    /// </summary>
    public override void UpdateItem(int index)
    {
        if(m_handler == null)
        {
            return;
        }


        if(index < m_handler.ObjectList.Count)
        {
            m_Unit = m_handler.ObjectList[index];       
        }
        else
        {
            m_Unit = null;//Add Button

        }

        if(m_draginput != null)
        {
            m_draginput.UpdateIndex(m_currentRow, m_currentCol);
            m_draginput.UnitData = m_Unit;
        }

        if (index == m_handler.ObjectList.Count - 1 && m_displayAdd)
        {
            SetDisplayObjects(true, true, false, false);

            Texture addUnitTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
            if(addUnitTexture == null)
            {
                D.Warn("Add Button Not found");
            }

            if(m_texture != null)
                m_texture.SetTexture(addUnitTexture);

            

        }else{

            if (m_Unit != null)
            {
                // The disabled branch passes false for the collider so the cell can't be tapped.
                // Both branches set the drag flag from m_currentIndex rather than index.
                if (m_disableList[index])
                {
                    SetDisableObject();
                    SetDisplayObjects(true, false, true, true, m_Unit.is_locked, m_Unit.isInSquad);
                    LoadTexture();
                    if (m_draginput != null)
                    {
                        m_draginput.Disable = m_disableList[m_currentIndex];
                    }
                }
                else
                {
                    SetDisableObject(false);    
                    SetDisplayObjects(true, true, true, true, m_Unit.is_locked, m_Unit.isInSquad);
                    LoadTexture();
                    if (m_draginput != null)
                    {
                        m_draginput.Disable = m_disableList[m_currentIndex];
                    }
                }
            }
            else
            {
                SetDisplayObjects(false, false, false, false);
                return;
            }      
        }

        
        D.Warn("SortType: " + m_sortType);
        // UpdateText keeps a running Flash going rather than restarting it.
        UpdateText(m_sortType);
        UpdateSelectionIndex();
        //enable new display
        if (m_new != null && m_Unit != null)
        {
            m_new.enabled = (m_Unit.isNew);
            m_new.text = Text.Get("BM_UDD_NEW");
        }
    }
    /// <summary>
    /// Hides the new mark only until the next refresh, which re-reads isNew.
    /// </summary>
    public void DisableNew()
    {
        if (m_new)
        {
            m_new.enabled = false;
        }
    }
    /// <summary>
    /// Works like UpdateItem but uses m_currentIndex. It calls DisplaySort with the given order,
    /// which stores that order and restarts or stops Flash.
    /// </summary>
    public void RefreshItemData(OrderType lastchoice)
    {
        if (m_handler == null)
        {
            return;
        }


        if (m_currentIndex < m_handler.ObjectList.Count)
        {
            m_Unit = m_handler.ObjectList[m_currentIndex];
        }
        else
        {
            m_Unit = null;//Add Button

        }

       


        if (m_draginput != null)
        {
            m_draginput.UpdateIndex(m_currentRow, m_currentCol);
            m_draginput.UnitData = m_Unit;
        }

        if (m_currentIndex == m_handler.ObjectList.Count - 1 && m_displayAdd)
        {
            SetDisplayObjects(true, true, false, false);

            Texture addUnitTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
            if(addUnitTexture == null)
            {
                D.Warn("Add Button Not found");
            }

            if (m_texture != null)
                m_texture.SetTexture(addUnitTexture);


        } else {

            if (m_Unit != null)
            {
                if (m_disableList[m_currentIndex])
                {
                    SetDisableObject();
                    SetDisplayObjects(true, false, true, true, m_Unit.is_locked, m_Unit.isInSquad);
                    if (m_draginput != null)
                    {
                        m_draginput.Disable = m_disableList[m_currentIndex];
                    }
                    LoadTexture();
                }
                else
                {
                    SetDisableObject(false);
                    SetDisplayObjects(true, true, true, true, m_Unit.is_locked, m_Unit.isInSquad);
                    if (m_draginput != null)
                    {
                        m_draginput.Disable = m_disableList[m_currentIndex];
                    }
                    LoadTexture();
                }
            }
            else
            {
                SetDisplayObjects(false, false, false, false);
                return;
            }
        }

        DisplaySort(lastchoice);

        UpdateSelectionIndex();
        //enable new display
        if (m_new != null && m_Unit != null)
        {
            m_new.enabled = (m_Unit.isNew);
            m_new.text = Text.Get("BM_UDD_NEW");
        }
    }
}
