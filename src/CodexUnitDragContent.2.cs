/*
 * Drag behaviour for one Codex unit list item. While enabled it listens to the parent
 * DraggablePanel's drag start. In a non-looping vertical list it stops the panel when the first or
 * last row would be pulled past the clip edge. Clicking a possessed unit loads its prefab if
 * needed and opens the unit detail view. The Codex UI stays hidden until that view's close
 * callback restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
using UnityEngine;

public class CodexUnitDragContent : DragContent {
    [SerializeField]
    private GameObject m_backButton = null;
    [SerializeField]
    private GameObject m_titleLabel = null;
    [SerializeField]
    private GameObject m_scrollPanel = null;
    [SerializeField]
    private GameObject m_background = null;

    /// <summary>
    /// Both the clip range and the parent position are captured once in Start. Later changes to the
    /// panel's clip or starting position are not seen by the border checks.
    /// </summary>
    private Vector4	m_clipRange;
    private int     m_currentRow;
    private int     m_size;
    private int     m_totalCreatedRowCol;
    private ListType  m_listtype;
    private bool    m_loop;
    private Vector3 m_parent;

    // MUnit Data
    public MUnit UnitData
    {
        get { return (MUnit)m_objectData; }
        set { m_objectData = value; }
    }

    public void OnEnable()
    {
        // The drag hook depends on this object being a direct child of the DraggablePanel; with
        // any other parent nothing is subscribed.
        m_draggablePanel = transform.parent.GetComponent< DraggablePanel >();
        if (m_draggablePanel)
        {
            m_draggablePanel.onDragStarted += OnDragStarted;
        }
    }

    public void OnDisable()
    {
        m_draggablePanel.onDragStarted -= OnDragStarted;
    }

    private void Start()
    {
        UIPanel panel = transform.parent.GetComponent< UIPanel >();
        if (panel)
        {
            m_clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, panel.clipRange.w);
        }
        // Unit data comes from the sibling CodexUnitScrollListItem, not from the base list code.
        CodexUnitScrollListItem obj = this.GetComponent<CodexUnitScrollListItem>();
        if (obj != null)
        {
            m_objectData = obj.m_MUnit;
        }
        // Stores the parent's resting position as a baseline. The border checks compare it with
        // the parent's live position during a drag.
        m_parent = transform.parent.localPosition;
    }

    /// <summary>
    /// Only the row, total row count, list type, loop flag and item size are kept. They feed the
    /// border checks in OnDragStarted.
    /// </summary>
    public void InitDragContent( int currentRow, int currentCol, int displayRowCol, int totalCreatedRowCol, int size, ListType type, bool loop)
    {
        m_currentRow = currentRow;
        m_totalCreatedRowCol = totalCreatedRowCol;
        m_listtype = type;
        m_loop = loop;
        m_size = size;
    }

    public void UpdateIndex( int currentRow, int currentCol)
    {
        m_currentRow = currentRow;
    }

    /// <summary>
    /// Whatever is passed in is not read. The data is pulled again from the sibling list item's
    /// m_MUnit.
    /// </summary>
    public void UpdateObjectData(params System.Object[] data)
    {
        CodexUnitScrollListItem item = GetComponent<CodexUnitScrollListItem>();
        if (item != null)
        {
            m_objectData = item.m_MUnit;
        }
    }

    // have to limit the movement on the top border and the bottom border
    void OnDragStarted()
    {
        // Looping lists and horizontal lists are never clamped, and rows other than the first and
        // last are never clamped.
        if (!m_loop && m_listtype == ListType.Vertical)
        {
            // dragging up
            if (UICamera.currentTouch.delta.y < 0 && m_currentRow == 0)
            {
                // Calc minimum border
                float minimum_border = m_clipRange.y + m_parent.y + (m_clipRange.w / 2) - (m_size / 2);
                float current_pos = transform.parent.localPosition.y + transform.localPosition.y;
                // Example: clip centre y 0, parent y 0, clip height 400 and size 100 give a border
                // of 0 + 0 + 200 - 50 = 150. m_size / 2 uses integer division, so a size of 101
                // also subtracts 50.
                if (current_pos < minimum_border)
                {
                    // Clearing m_ShouldMove stops the panel for this drag. A later drag start that
                    // passes the check sets it back to true.
                    m_draggablePanel.m_ShouldMove = false;
                }
                else
                {
                    m_draggablePanel.m_ShouldMove = true;
                }
            }
            // dragging down
            else if (UICamera.currentTouch.delta.y > 0 && m_currentRow == m_totalCreatedRowCol - 1)
            {
                // Calc maximum border
                float maximum_border = m_clipRange.y + m_parent.y - (m_clipRange.w / 2) + (m_size / 2);
                float current_pos = transform.parent.localPosition.y + transform.localPosition.y;
                // With the same numbers as above, the bottom border is 0 + 0 - 200 + 50 = -150.
                if (current_pos > maximum_border)
                {
                    m_draggablePanel.m_ShouldMove = false;
                }
                else
                {
                    m_draggablePanel.m_ShouldMove = true;
                }
            }
        }
    }

    private void OnClick()
    {
        // if not possess dont allow to press
        if ((UnitData != null) && GameUtility.GetGamePlayer().GetPlayerUnitKnowledge(UnitData.ID) == UnitKnowledgeType.Possess)
        {
            // The coroutine is started by its name, so that string must match the method name
            // LoadUnitPrefab exactly.
            StartCoroutine("LoadUnitPrefab");
        }
    }

    IEnumerator LoadUnitPrefab()
    {
        // Display polling
        Service.Get<PopupService>().ShowPolling(string.Empty);
        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        // The asset download runs only when the prefab is not cached. Otherwise the polling popup
        // is shown and hidden at once.
        if (unit_loader.isUnitLoaded(UnitData.ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB) == false)
        {
            // Waits until the load task finishes before hiding the polling popup and opening the
            // detail view.
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(UnitData.ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB)).UntilDone;
        }
        Service.Get<PopupService>().HidePolling();

        // hide other ui
        m_scrollPanel.SetActive(false);
        // The Codex scroll list, title, back button and background are hidden so that only the
        // detail view shows.
        m_titleLabel.SetActive(false);
        m_backButton.SetActive(false);
        m_background.SetActive(false);

        // prefab is processed, launch player detail
        GameUtility.LaunchUnitDetailDisplay(UnitData.ID, 1, new GalnovoAction((System.Object[] action) =>
        {
            // Runs when the detail view calls back. It shows the four hidden objects again and
            // then unloads other prefabs.
            m_scrollPanel.SetActive(true);
            m_titleLabel.SetActive(true);
            m_backButton.SetActive(true);
            m_background.SetActive(true);
            GameUtility.UnloadOtherPrefabs();
        }), true);

        yield return null;
    }
}
