/*
 * Shows a long list using a small pool of item objects that are reused as the NGUI panel is
 * dragged. CreateList sizes the pool and lays the items out in a row or column through
 * InitializeList. It then stretches the panel's bounds to the length of the whole data set, so the
 * drag range and scrollbars match every entry. Each frame, UpdateWhenListDragging measures the
 * front item against the clip region. Once that item has scrolled far enough, the front item moves
 * to the back or the back item moves to the front, and its data index shifts by the pool size.
 * Items are found by name, which is their slot number, and m_FirstItemName tracks which slot is at
 * the front.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subclasses customise it through Init, RefreshListContent and UpdateList. Every pooled item needs
/// a BaseDynamicSizeListItem component, because the recycle handlers fetch it.
/// </summary>
public class BaseDynamicSizeList : MonoBehaviour
{
    
    [SerializeField]
    protected GameObject m_listItemTemplate;
    
    [SerializeField]
    protected DraggablePanel m_panel;
    
    protected ListType m_listType;
    
    protected int m_size;
    /// <summary>
    /// Number of pooled objects in use. The pool holds this many consecutive data indices, so a
    /// recycled item's index moves by this amount.
    /// </summary>
    protected int m_createdItemCnt;
    /// <summary>
    /// Total number of data entries. It bounds the data indices in non-loop mode and is the modulus
    /// in loop mode.
    /// </summary>
    protected int m_dataCount;
    /// <summary>
    /// Passed as it stands to every item in RefreshListContent, so SetData has to be called before
    /// CreateList for the items to receive it.
    /// </summary>
    private object[] m_data;
    /// <summary>
    /// In loop mode indices wrap with the modulo of the data count, and both directions
    /// always recycle.
    /// </summary>
    private bool m_loop;
    protected List<GameObject> m_createdItems = new List<GameObject>();
    /// <summary>
    /// Slot number, and so the child name, of the item now at the front. It changes as items are
    /// recycled.
    /// </summary>
    protected int m_FirstItemName;
    protected Vector3 m_ClippingPos;
    protected Vector3 m_ClippingSize;
    /// <summary>
    /// Clip centre captured in Awake. The clip's offset from it tells how far the list has been
    /// dragged.
    /// </summary>
    protected Vector3 m_ClippingStartPos;
    protected Bounds m_TemplateBounds;
    protected Vector3 m_DataListSize;
    private Bounds m_InitBound;
    /// <summary>
    /// First item's clip-relative position on the previous frame, compared each frame to find the
    /// drag direction.
    /// </summary>
    private Vector3 m_firstItemPos;
    protected bool m_ListGoingUpOrLeft;
    
    private void Awake()
    {
        Init();
        m_listItemTemplate.SetActive(false);
        // The clip range holds the centre in x,y and the size in z,w.
        Vector4 clipingRange = gameObject.GetComponent<UIPanel>().clipRange;
        m_ClippingPos = new Vector3(clipingRange.x, clipingRange.y, 0);
        m_ClippingStartPos = m_ClippingPos;
        m_ClippingSize = new Vector3(clipingRange.z, clipingRange.w, 0);
        m_firstItemPos = Vector3.zero;
        m_ListGoingUpOrLeft = true;
    }
    
    private void Update()
    {
        UpdateList();
    }
    
    public void SetData(params object[] data)
    {
        m_data = data;
    }
    
    /// <summary>
    /// count is the wanted pool size and realCount the number of entries. With count 6 and
    /// realCount 20, six items are made. With count 6 and realCount 2, two are made, and loop mode
    /// raises any pool below 3 by one, giving 3.
    /// </summary>
    public void CreateList(int count, int realCount, ListType listType = ListType.Horizontal, bool loop = false)
    {
        m_dataCount = realCount;
        m_listType = listType;
        m_loop = loop;
        m_createdItemCnt = count > realCount ? realCount : count;
        if (loop)
        {
            m_createdItemCnt = m_createdItemCnt < 3 ? m_createdItemCnt + 1 : m_createdItemCnt;
        }
        
        InitializeList(m_createdItemCnt);
        
        //update panel
        m_TemplateBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_listItemTemplate.transform, true);
        // Template length times the entry count: a 100-unit-wide template with 20 entries gives a
        // 2000-unit list along x.
        m_DataListSize = m_TemplateBounds.extents * 2 * realCount;
        // Measured after InitializeList, so it spans the items just placed. UpdatePanelSimBound
        // keeps its cross-axis extent and replaces its length.
        m_InitBound = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
        UpdatePanelSimBound(m_DataListSize);
        m_panel.m_ListSize = m_listType == ListType.Horizontal ? m_DataListSize.x : m_DataListSize.y;
        m_panel.UpdateScrollbars(false);
    }
    
    /// <summary>
    /// Reuses existing pool objects before instantiating new ones. Each item is placed end to end
    /// from the origin, rightwards or downwards, named by its slot number and bound to data index
    /// i.
    /// </summary>
    public void InitializeList(int count)
    {
        //plce buttons
        int i;
        float fieldX = 0;
        float fieldY = 0;
        
        for (i = 0; i < count; i++)
        {
            GameObject item = null;
            
            if (m_createdItems.Count > i)
            {
                item = m_createdItems[i];
            }
            else
            {
                item = Instantiate(m_listItemTemplate) as GameObject;
                m_createdItems.Add(item);
            }
            //reconstruct hierachy
            item.transform.parent = transform;
            item.transform.localPosition = Vector3.zero;
            item.transform.localPosition += new Vector3(fieldX, fieldY, 0);
            item.transform.localScale = Vector3.one;
            //re initialize
            item.SetActive(true);
            // GetItem finds items by this name, so the name has to stay equal to the slot number.
            item.name = i.ToString();
            RefreshListContent(i);            
            
            Bounds itemBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, item.transform);
            // Each step uses the placed item's own width or height, so items of different sizes
            // still sit edge to edge.
            fieldX = m_listType == ListType.Horizontal ? (fieldX + (itemBounds.extents.x * 2)) : fieldX;
            fieldY = m_listType == ListType.Vertical ? (fieldY - (itemBounds.extents.y * 2)) : fieldY;
        }
        
        //Hide left over created items
        for (int j = i; j < m_createdItems.Count; j++)
        {
            m_createdItems[j].SetActive(false);
        }
        // After a fresh layout slot 0 is at the front, matching the data index 0 given to it.
        m_FirstItemName = 0;
        
    }
    
    public virtual void Init()
    {
    }

    public virtual void RefreshListContent(int index)
    {
        m_createdItems[index].GetComponent<BaseDynamicSizeListItem>().SetData(m_data);
        m_createdItems[index].GetComponent<BaseDynamicSizeListItem>().InitItem(index);
    }
    
    protected virtual void UpdateList()
    {
       UpdateWhenListDragging();
    }
    
    protected GameObject GetItem(string itemName)
    {
        if (m_createdItemCnt <= 0)
        {
            return null;
        }
        
        return transform.FindChild(itemName).gameObject;
    }
    
    protected GameObject GetFirstItem()
    {
        if (m_createdItemCnt <= 0)
        {
            return null;
        }
        return GetItem(m_FirstItemName.ToString());
    }
    
    protected GameObject GetLastItem()
    {
        if (m_createdItemCnt <= 0)
        {
            return null;
        }
        // Slot just before the front one, wrapping: with 5 items and front slot 2 this gives (2 +
        // 4) % 5 = 1.
        int index = (m_FirstItemName + m_createdItemCnt - 1) % m_createdItemCnt;
        return GetItem(index.ToString());
    }
    
    protected Vector3 GetItemPosRelativeToClipping(GameObject item)
    {
        UpdateClippingPos();
        // Subtracts how far the clip centre has moved from its start, giving the item's position
        // within the scrolled view. The vertical form is negated because items are laid out at
        // decreasing y.
        Vector3 result = m_listType == ListType.Horizontal ? item.transform.localPosition - m_ClippingPos + m_ClippingStartPos : m_ClippingPos
                                                                                              - item.transform.localPosition - m_ClippingStartPos;
        
        return result;
    }
    
    protected void UpdateClippingPos ()
    {
        Vector4 clipRange = gameObject.GetComponent<UIPanel> ().clipRange;
        m_ClippingPos = new Vector3 (clipRange.x, clipRange.y, 0);
    }
    
    /// <summary>
    /// Keeps the initial bound's cross-axis extent and sets its length to the full data size. The
    /// bound is anchored at the left edge for horizontal lists and the top edge for vertical ones,
    /// so the panel scrolls as if every entry existed.
    /// </summary>
    protected void UpdatePanelSimBound(Vector3 dataListSize)
    {
        Bounds initPanelBound = m_InitBound;
        Vector3 sizeVector = dataListSize;
        Vector3 min, max;
        Bounds sizebound;
        sizebound = new Bounds();
        
        if (m_listType == ListType.Horizontal)
        {
            min = initPanelBound.min;
            max = new Vector3(initPanelBound.min.x + sizeVector.x, initPanelBound.max.y, initPanelBound.max.z);
        }
        else
        {
            max = initPanelBound.max;
            min = new Vector3(initPanelBound.min.x, initPanelBound.max.y - sizeVector.y, initPanelBound.min.z);
        }
        
        sizebound.SetMinMax(min, max);
        m_panel.bounds = sizebound;
    }
    
    private void UpdateWhenListDragging()
    {
        if (m_createdItemCnt <= 0)
        {
            return;
        }
        GameObject lastItem = GetLastItem();
        GameObject firstItem = GetFirstItem();
        
        //update focused item
        Bounds firstItemBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, firstItem.transform);
        Bounds lastItemBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, lastItem.transform);
        
        Vector3 firstItemPos = GetItemPosRelativeToClipping(firstItem);
        Vector3 deltaItemPos = m_firstItemPos - firstItemPos;
        if (m_listType == ListType.Horizontal)
        {
            m_ListGoingUpOrLeft = deltaItemPos.x > 0;
        }
        else
        {
            m_ListGoingUpOrLeft = deltaItemPos.y > 0;
        }
        
        int loopMultiplier = 1;
        if (m_loop)
        {
            loopMultiplier = 2;
        }
        
        bool hitTop, hitBottom;
        
        if (m_listType == ListType.Horizontal)
        {
            // The front item has passed the start by one item length, or two in loop mode: with
            // 100-unit items, -100 triggers a recycle outside loop mode and -200 inside it.
            hitTop = firstItemPos.x <= -lastItemBounds.extents.x * 2 * loopMultiplier;
            // A positive position means a gap has opened before the front item, so the back item
            // has to move in front of it.
            hitBottom = firstItemPos.x > 0;
        }
        else
        {
            hitTop = firstItemPos.y <= -firstItemBounds.extents.y * 2 * loopMultiplier;
            hitBottom = firstItemPos.y > 0;
        }

        // At most one item moves per frame.
        if (hitTop)
        {
            OnListHitTopOrLeft();
        }
        else if (hitBottom)
        {
            OnListHitBottomOrRight();
        }
        
        // Read again after a possible recycle, so the next frame compares against the new front
        // item rather than the one that just jumped.
        firstItem = GetFirstItem();
        firstItemPos = GetItemPosRelativeToClipping(firstItem);
        m_firstItemPos = firstItemPos;
    }
    
    private void OnListHitBottomOrRight()
    {
        BaseDynamicSizeListItem item = GetLastItem().GetComponent<BaseDynamicSizeListItem>();
        
        // An index of at least the pool size means entries remain before the front. With 5 items,
        // index 7 becomes 2. In loop mode with 20 entries, index 3 becomes -2 and wraps to 18.
        if (item.m_dataIndex >= m_createdItemCnt || m_loop)
        {
            item.m_dataIndex -= m_createdItemCnt;
            if (m_loop && item.m_dataIndex < 0)
            {
                item.m_dataIndex += m_dataCount;
            }
            item.UpdateItem();
            
            // Span of the pool's items, so moving by it puts the back item one row-length earlier.
            Bounds boundingBox = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            Vector3 jumpOffest;
            if (m_listType == ListType.Vertical)
            {
                jumpOffest = new Vector3(0, boundingBox.extents.y * 2, 0);
            }
            else
            {
                jumpOffest = new Vector3(-boundingBox.extents.x * 2, 0, 0);
            }
            item.gameObject.transform.localPosition += jumpOffest;
            
            // The moved item is now at the front, so its slot becomes the front slot.
            m_FirstItemName = int.Parse(item.gameObject.name);
        }
    }
    
    private void OnListHitTopOrLeft()
    {
        BaseDynamicSizeListItem item = GetFirstItem().GetComponent<BaseDynamicSizeListItem>();
        
        // The moved index must stay below m_dataCount. With 20 entries and 5 items, index 14 moves
        // to 19, while index 15 stays put, which stops the list at its end.
        if (item.m_dataIndex < (m_dataCount - m_createdItemCnt) || m_loop)
        {
            item.m_dataIndex += m_createdItemCnt;
            
            Bounds boundingBox = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            if (m_loop)
            {
                // Wraps past the end: 18 plus 5 is 23, and 23 % 20 is 3.
                item.m_dataIndex = item.m_dataIndex % m_dataCount;                
            }
            item.UpdateItem();
            
            Vector3 jumpOffest;
            if (m_listType == ListType.Vertical)
            {
                jumpOffest = new Vector3(0, -boundingBox.extents.y * 2, 0);
            }
            else
            {
                jumpOffest = new Vector3(boundingBox.extents.x * 2, 0, 0);
            }
            item.gameObject.transform.localPosition += jumpOffest;
            
            // The next slot becomes the front, wrapping from the last slot back to 0.
            m_FirstItemName = (m_FirstItemName + 1) % (m_createdItemCnt);
        }
        
    }
}
