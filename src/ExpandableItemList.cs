/*
 * Animates list entries opening and closing one at a time through a queue drained by a single
 * coroutine. For each entry it may first scroll the panel so an expanding item fits, then starts
 * the item's own coroutine. Every frame after that it restacks items by measured size, grows the
 * list by the change in extents, keeps the item clipped in view and refreshes scroll bounds and
 * scrollbars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

/// <summary>
/// One queued request: the item's object name and whether to open or close it.
/// </summary>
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

public class ExpandableItemList : BaseDynamicSizeList {

	private GameObject m_ResizingItem;
	private Vector3 m_preExtent;
	// Waiting for reflecting clipping range change.
	private int m_WaitingFramesLeft;
	/// <summary>
	/// Frames the per-frame update keeps running after an animation ends.
	/// </summary>
	private readonly int m_WaitingFramesCnt = 3;

	private Task m_ResizingCoroutine;
	private Queue<ResizeQueueEntry> m_ResizingQueue;

	public bool isResizing
	{
		get { return m_ResizingCoroutine != null && m_ResizingCoroutine.Running; }
	}

    public void OnItemStartResize(string ItemName, bool bExpand)
	{
		// More than 1 item request.
		if (m_ResizingQueue == null)
			m_ResizingQueue = new Queue<ResizeQueueEntry>();

		// Expanding a different item first queues a close for the item processed last;
		// m_ResizingItem is not cleared after processing, so this is whichever item ran most
		// recently.
		if (m_ResizingItem != null)
		{
			if (bExpand && m_ResizingItem.name != ItemName)
				m_ResizingQueue.Enqueue(new ResizeQueueEntry(m_ResizingItem.name, false));
		}
		m_ResizingQueue.Enqueue(new ResizeQueueEntry(ItemName, bExpand));
		// Resetting the counter also extends a running update loop by three frames.
		m_WaitingFramesLeft = m_WaitingFramesCnt;

		// A running coroutine picks up new entries from the queue itself, so a new one starts only
		// when none is running.
		if (m_ResizingCoroutine == null)
			m_ResizingCoroutine = CoroutineExtensions.StartTask( this, StartResizeProcess() );
		else
		{
			if (!m_ResizingCoroutine.Running)
				m_ResizingCoroutine = CoroutineExtensions.StartTask( this, StartResizeProcess() );
		}
	}

	IEnumerator StartResizeProcess()
	{
		while (m_ResizingQueue != null && m_ResizingQueue.Count > 0)
		{
			ResizeQueueEntry resizeEntry = m_ResizingQueue.Dequeue();
			m_ResizingItem = GetItem(resizeEntry.m_ItemName);
			
			PreItemResizing( resizeEntry.m_Expand );
			yield return null;
			
			// Extents before the animation, measured one frame after the pre-scroll; each frame's
			// growth is taken relative to this.
			m_preExtent = NGUIMath.CalculateRelativeWidgetBounds( transform, m_ResizingItem.transform ).extents;

			Task resizeAnimation = null;
			if (resizeEntry.m_Expand)
			{
				// Low wait Coroutine processing
				resizeAnimation = CoroutineExtensions.StartTask( this, m_ResizingItem.GetComponent<ExpandableListItem>().ExpandItemCoroutine() );
			}
			else
			{
				// Low wait Coroutine processing
				resizeAnimation = CoroutineExtensions.StartTask( this, m_ResizingItem.GetComponent<ExpandableListItem>().CloseItemCoroutine() );
			}

			// The next entry waits until the per-frame update loop has finished.
			yield return CoroutineExtensions.StartTask( this, UpdateItemResizing(resizeAnimation) ).UntilDone;
			yield return null;
		}
	}

	// Prior processing before Item resizing that pre-calibrate panel position so that it shows whole extended item
	// and provides room for resizing item to avoid immediate Item movement after resizing.
	private void PreItemResizing(bool bExpand)
	{
		if (!bExpand)
			return;

		UIPanel panel = gameObject.GetComponent<UIPanel>();
		Vector4 clipRange = panel.clipRange;	// Panel.clipRange returns (center.x, center.y, width, height) type data.
		Vector3 itemRelPos = GetItemPosRelativeToClipping(m_ResizingItem);

		// 1. Horizontal ListType : Move Panel so that right edge of resizing item be inside Panel clipping range.
		// 2. Vertical ListType : Move panel so that bottom edge of resizing item be inside Panel clipping range.
		if ( m_listType == ListType.Horizontal)
		{
			// Values below 0 or past the clip width count as outside: with clip width 600, an item
			// at x 500 with preExtent.x 100 moves the panel by 600 - 500 - 200 = -100.
			if (itemRelPos.x < 0)
				m_panel.MoveRelative( new Vector3( -itemRelPos.x, 0, 0) );
			else if (itemRelPos.x + m_preExtent.x * 2 > clipRange.z)
				m_panel.MoveRelative( new Vector3( clipRange.z - itemRelPos.x - m_preExtent.x * 2, 0, 0 ) );
		}
		else
		{
			if (itemRelPos.y < 0)
				m_panel.MoveRelative( new Vector3( 0, itemRelPos.y, 0 ) );
			else if (itemRelPos.y + m_preExtent.y * 2 > clipRange.w )
				m_panel.MoveRelative( new Vector3( 0, itemRelPos.y + m_preExtent.y * 2 - clipRange.w, 0 ) );
		}
	}

	private void UpdateItemResizing()
	{
		Bounds resizingBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_ResizingItem.transform);
		Vector3 itemRelPos = GetItemPosRelativeToClipping(m_ResizingItem);
		// A positive value is how far the item's far edge passes the clipping size, and it is
		// scrolled back.
		Vector3 itemExceedAmount = itemRelPos + resizingBounds.extents * 2 - m_ClippingSize;
		
		if (m_listType == ListType.Horizontal)
		{
			if (itemExceedAmount.x > 0)
			{
				m_panel.MoveRelative(new Vector3(-itemExceedAmount.x, 0, 0));
			}
		}
		else if (m_listType == ListType.Vertical)
		{
			if (itemExceedAmount.y > 0)
			{
				m_panel.MoveRelative(new Vector3(0, itemExceedAmount.y, 0));
			}
		}
		
		// Full size changes by twice the extent change: extents going from 50 to 80 grow the list
		// by 60.
		m_DataListSize += (resizingBounds.extents - m_preExtent) * 2;
		
		if ( m_listType == ListType.Horizontal )
			m_panel.m_ListSize = m_DataListSize.x;
		else
			m_panel.m_ListSize = m_DataListSize.y;
		
		m_preExtent = resizingBounds.extents;
	}

	private IEnumerator UpdateItemResizing(Task resizeAnimation)
	{
		m_WaitingFramesLeft = m_WaitingFramesCnt;
		// The counter only drops once the animation has stopped, so the loop runs three frames
		// past it.
		while( resizeAnimation.Running || m_WaitingFramesLeft > 0 )
		{
			UpdateItemResizing();
			UpdateItemPosition();
			
			if (!resizeAnimation.Running)
				m_WaitingFramesLeft--;

			UpdatePanelSimBound(m_DataListSize);
			m_panel.UpdateScrollbars(true);

			yield return null;
			
		}
		m_preExtent = Vector3.zero;
	}

	//Modify Item pos using Real Size
	private void UpdateItemPosition ()
	{
		int i;
		// Walks the pool by name from m_FirstItemName, wrapping: with 5 items and first name 3 the
		// order is 3, 4, 0, 1, 2. Each item is placed after the previous one's measured size, so
		// heights 100 and 160 give y 0, -100 and -260 from the first item's position.
		int floatingpoint = m_FirstItemName;
		float xPos, yPos;
		GameObject gameObject;
		
		Bounds bounds;
		
		xPos = GetFirstItem().transform.localPosition.x;
		yPos = GetFirstItem().transform.localPosition.y;
		
		for (i = 0; i < m_createdItemCnt; ++i)
		{
			gameObject = GetItem(floatingpoint.ToString());
			
			gameObject.transform.parent	= transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localPosition += new Vector3(xPos , yPos , 0);
			gameObject.transform.localScale	= Vector3.one;
			
			bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, gameObject.transform);
			xPos = ( m_listType == ListType.Horizontal ) ? (xPos + (bounds.extents.x*2)) : xPos;
			yPos = ( m_listType == ListType.Vertical ) ? (yPos - (bounds.extents.y*2)) : yPos;
			
			floatingpoint = (floatingpoint + 1) % m_createdItemCnt;
		}
	}

}
