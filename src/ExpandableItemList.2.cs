/*
 * Queues expand and collapse requests for items of a dynamic-size list and plays them one at a
 * time in a single task. For each request it finds the item by name, nudges the panel for
 * expansions, and runs the item's own expand or close coroutine. Meanwhile, each frame it
 * re-measures the item, restacks all created items, adjusts the recorded list size, and refreshes
 * the panel bounds and scrollbars. Expanding a different item first queues a collapse of the last
 * item handled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

public sealed class ResizeQueueEntry
{
    public string m_ItemName;
    public bool m_Expand;

    public ResizeQueueEntry()
    {
    }

    public ResizeQueueEntry(string itemName, bool expand)
    {
        m_ItemName = itemName;
        m_Expand = expand;
    }
}

public class ExpandableItemList : BaseDynamicSizeList
{
    /// <summary>
    /// Number of frames the per-frame update keeps running after the item's animation stops, so
    /// late size changes are still measured.
    /// </summary>
    private readonly int m_WaitingFramesCnt = 3;

    private GameObject m_ResizingItem;
    private Vector3 m_preExtent;
    private int m_WaitingFramesLeft;
    private EvbeDor.Task m_ResizingCoroutine;
    private Queue<ResizeQueueEntry> m_ResizingQueue;

    public bool isResizing
    {
        get
        {
            return m_ResizingCoroutine != null && m_ResizingCoroutine.Running;
        }
    }

    public void OnItemStartResize(string ItemName, bool bExpand)
    {
        if (m_ResizingQueue == null)
        {
            m_ResizingQueue = new Queue<ResizeQueueEntry>();
        }

        // m_ResizingItem is the last item dequeued and is never cleared, so expanding any other
        // item first queues a collapse of that one.
        if (m_ResizingItem != null && bExpand && m_ResizingItem.name != ItemName)
        {
            m_ResizingQueue.Enqueue(new ResizeQueueEntry(m_ResizingItem.name, false));
        }

        m_ResizingQueue.Enqueue(new ResizeQueueEntry(ItemName, bExpand));
        m_WaitingFramesLeft = m_WaitingFramesCnt;

        // A new task starts only when none is running; otherwise the running loop picks the new
        // entries up from the queue.
        if (m_ResizingCoroutine == null)
        {
            m_ResizingCoroutine = this.StartTask(StartResizeProcess());
        }
        else if (!m_ResizingCoroutine.Running)
        {
            m_ResizingCoroutine = this.StartTask(StartResizeProcess());
        }
    }

    private IEnumerator StartResizeProcess()
    {
        while (m_ResizingQueue != null && m_ResizingQueue.Count > 0)
        {
            ResizeQueueEntry entry = m_ResizingQueue.Dequeue();
            m_ResizingItem = GetItem(entry.m_ItemName);

            PreItemResizing(entry.m_Expand);

            //
            // dummy wait for resizing component completed
            //
            yield return null;

            // The item's starting half-size, the baseline that UpdateItemResizing subtracts from.
            m_preExtent = NGUIMath.CalculateRelativeWidgetBounds(transform, m_ResizingItem.transform).extents;

            EvbeDor.Task animation;
            if (entry.m_Expand)
            {
                animation = this.StartTask(m_ResizingItem.GetComponent<ExpandableListItem>().ExpandItemCoroutine());
            }
            else
            {
                animation = this.StartTask(m_ResizingItem.GetComponent<ExpandableListItem>().CloseItemCoroutine());
            }

            // Waits for the animation plus the trailing frames before taking the next entry.
            yield return this.StartTask(UpdateItemResizing(animation)).UntilDone;

            //
            // dummy wait for controlling scrollbar
            //
            yield return null;
        }
    }

    private void PreItemResizing(bool bExpand)
    {
        if (!bExpand)
        {
            return;
        }

        Vector4 Clipping = gameObject.GetComponent<UIPanel>().clipRange;
        Vector3 Pos = GetItemPosRelativeToClipping(m_ResizingItem);

        if (m_listType == ListType.Horizontal)
        {
            if (Pos.x < 0)
            {
                m_panel.MoveRelative(new Vector3(-Pos.x, 0, 0));
            }
            else if (Pos.x + m_preExtent.x * 2 > Clipping.z)
            {
                m_panel.MoveRelative(new Vector3(Clipping.z - Pos.x - m_preExtent.x * 2, 0, 0));
            }
        }
        else
        {
            if (Pos.y < 0)
            {
                m_panel.MoveRelative(new Vector3(0, Pos.y, 0));
            }
            else if (Pos.y + m_preExtent.y * 2 > Clipping.w)
            {
                m_panel.MoveRelative(new Vector3(0, Pos.y + m_preExtent.y * 2 - Clipping.w, 0));
            }
        }
    }

    private void UpdateItemResizing()
    {
        Bounds Extent = NGUIMath.CalculateRelativeWidgetBounds(transform, m_ResizingItem.transform);
        Vector3 Pos = GetItemPosRelativeToClipping(m_ResizingItem);
        // How far the item's far corner lies beyond the clipping size; a positive value scrolls
        // the panel by that amount.
        Vector3 CornerDis = Pos + Extent.extents * 2 - m_ClippingSize;

        if (m_listType == ListType.Horizontal && CornerDis.x > 0)
        {
            m_panel.MoveRelative(new Vector3(-CornerDis.x, 0, 0));
        }
        else if (m_listType == ListType.Vertical && CornerDis.y > 0)
        {
            m_panel.MoveRelative(new Vector3(0, CornerDis.y, 0));
        }

        // Adds the change in full size: extents rising from 40 to 55 in y grow the list by 30.
        m_DataListSize = m_DataListSize + (Extent.extents - m_preExtent) * 2;
        m_panel.m_ListSize = m_listType == ListType.Horizontal ? m_DataListSize.x : m_DataListSize.y;
        // Stored so the next frame adds only the new change.
        m_preExtent = Extent.extents;
    }

    private IEnumerator UpdateItemResizing(EvbeDor.Task resizeAnimation)
    {
        m_WaitingFramesLeft = m_WaitingFramesCnt;
        // Keeps going while the animation runs, then for m_WaitingFramesCnt more frames.
        while (resizeAnimation.Running || m_WaitingFramesLeft > 0)
        {
            UpdateItemResizing();
            UpdateItemPosition();

            if (!resizeAnimation.Running)
            {
                --m_WaitingFramesLeft;
            }
            
            // 
            // update panel data list size
            // update scroll bar
            // 
            UpdatePanelSimBound(m_DataListSize);
            m_panel.UpdateScrollbars(true);

            yield return null;
        }

        // Reset once the entry is done. PreItemResizing for the next entry runs before the new
        // measurement, so it sees zero.
        m_preExtent = Vector3.zero;
    }

    private void UpdateItemPosition()
    {
        int i;
        // Items are named by their index. Layout starts at the item named m_FirstItemName and
        // wraps, so 5 items starting at 3 go in the order 3, 4, 0, 1, 2.
        int Indx = m_FirstItemName;
        float NextX = GetFirstItem().transform.localPosition.x;
        float NextY = GetFirstItem().transform.localPosition.y;

        for (i = 0; i < m_createdItemCnt; ++i)
        {
            GameObject obj = GetItem(Indx.ToString());
            obj.transform.parent = transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localPosition += new Vector3(NextX, NextY, 0);
            obj.transform.localScale = Vector3.one;

            Bounds ItemSize = NGUIMath.CalculateRelativeWidgetBounds(transform, obj.transform);
            NextX = m_listType == ListType.Horizontal ? NextX + ItemSize.extents.x * 2 : NextX;
            // Each item goes right after the previous one: right by its full width in horizontal
            // lists, or down by its full height in vertical ones.
            NextY = m_listType == ListType.Vertical ? NextY - ItemSize.extents.y * 2 : NextY;

            Indx = (Indx + 1) % m_createdItemCnt;
        }
    }
}
