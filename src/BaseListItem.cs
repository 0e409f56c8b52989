/*
 * One recycled list entry: each frame it adds its own local position to its parent's and checks
 * the sum against two edges measured from the parent's start position. An entry that passes an
 * edge jumps the whole pool length (pool count times item size) to the other end, moves its data
 * index by the pool count, and calls UpdateItem so a subclass can redraw it. InitItem must run
 * before the first Update, because all the fields stay zero until then. Clipping is refreshed in
 * LateUpdate, after that frame's jumps.
 */
using UnityEngine;

public class BaseListItem : MonoBehaviour{

    // Member Variables
    protected ListType m_listType;
    
    protected int m_currentIndex;

    protected int m_totalCreatedItem;

    protected int m_totalRealItem;

    protected int m_itemSize;

    private bool m_loop;
    
    private Vector3 m_parentStartPos;

    public virtual int GetIndex()
    {
        return m_currentIndex;
    }

    public virtual void SetData(params object[] data)
    {
    }

    /// <summary>
    /// The index is both the pool slot and the first data index shown. The start position is the
    /// panel's local position at Awake, and every edge is measured from it.
    /// </summary>
    public virtual void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType = ListType.Horizontal, bool loop = false)
    {
        m_parentStartPos = startPos;
        m_totalCreatedItem = totalCreatedItem;
        m_totalRealItem = totalRealItem;
        m_itemSize = itemSize;
        m_currentIndex = index;
        m_listType = listType;
        m_loop = loop;
    }
    
    public virtual void UpdateItem(int index)
    {
    }
    
    public virtual void UpdateClippingRange()
    {
    }

    public virtual void UpdateTransformPos()
    {
    }


    public virtual void LateUpdate()
    {
        // Runs in LateUpdate so that clipping sees the position Update may have just changed.
        UpdateClippingRange();
    }

    /// <summary>
    /// Horizontal example with size 100, 5 entries and start x 0: the right edge is 300, and the
    /// left edge is -100, or -200 when looping. An entry whose sum reaches 350 moves back by 500 to
    /// -150, and its index drops by 5.
    /// </summary>
    private void Update()
    {
        UpdateTransformPos();

        float parentStartPos = 0;
        float leftBoundary = 0;
        float rightBoundary;

        float xOffset = 0;
        float yOffset = 0;

        if( m_listType == ListType.Horizontal)
        {
            float itemLocalPos = transform.parent.localPosition.x + transform.localPosition.x;

            xOffset = m_totalCreatedItem * m_itemSize;
            yOffset = 0;

            parentStartPos = m_parentStartPos.x;
            rightBoundary = m_itemSize * (m_totalCreatedItem - 2) + parentStartPos;
            leftBoundary = m_loop ? (-m_itemSize * 2 + parentStartPos) : -m_itemSize + parentStartPos;
        
            if(itemLocalPos > rightBoundary)
            {
            // Without loop, an entry jumps back only when its index is at or above the pool count,
            // so the new index stays non-negative.
            if(m_currentIndex >= m_totalCreatedItem || m_loop)
                {
                    transform.localPosition -= new Vector3(xOffset, yOffset, 0.0f);
                    m_currentIndex -= m_totalCreatedItem;

                    if(m_loop == true && m_currentIndex < 0)
                    {
                        // Wraps a negative index from the end: with 10 items, index 2 minus 5
                        // gives -3, which becomes 7.
                        m_currentIndex = m_totalRealItem + m_currentIndex;
                    }

                    UpdateItem(m_currentIndex);
                }
            }
            else if(itemLocalPos < leftBoundary)
            {
                // Without loop, an entry jumps forward only while data remains beyond the pool,
                // that is, while index plus pool count is below the real count.
                if (m_currentIndex < m_totalRealItem - m_totalCreatedItem || m_loop)
                {
                    transform.localPosition += new Vector3(xOffset, yOffset, 0.0f);
                    m_currentIndex += m_totalCreatedItem;

                    if(m_loop == true )
                    {
                        // Wraps past the end: with 10 items, index 8 plus 5 gives 13, which
                        // becomes 3.
                        m_currentIndex %= m_totalRealItem;
                    }

                    UpdateItem(m_currentIndex);
                }
            }
        }
        else
        {
            // Vertical entries run downward in negative y, so here the lower edge is leftBoundary
            // and the upper edge is rightBoundary.
            float itemLocalPos = transform.parent.localPosition.y + transform.localPosition.y;

            xOffset = 0;
            yOffset = m_totalCreatedItem * m_itemSize;

            parentStartPos = m_parentStartPos.y;
            leftBoundary = -m_itemSize * (m_totalCreatedItem - 2) + parentStartPos;
            rightBoundary = m_loop ? (m_itemSize * 2 + parentStartPos) : (m_itemSize + parentStartPos);
        
            // An entry below the lower edge moves up by the pool length and shows an earlier
            // index.
            if( itemLocalPos < leftBoundary)
            {
            if(m_currentIndex >= m_totalCreatedItem || m_loop)
                {
                    transform.localPosition += new Vector3(xOffset, yOffset, 0.0f);
                    m_currentIndex -= m_totalCreatedItem;

                    if(m_loop == true && m_currentIndex < 0)
                    {
                        m_currentIndex = m_totalRealItem + m_currentIndex;
                    }
                    UpdateItem(m_currentIndex);
                }
            }
            else if(itemLocalPos >= rightBoundary)
            {
                if (m_currentIndex < m_totalRealItem - m_totalCreatedItem || m_loop)
                {
                    transform.localPosition -= new Vector3(xOffset, yOffset, 0.0f);
                    m_currentIndex += m_totalCreatedItem;

                    if(m_loop == true)
                    {
                        m_currentIndex %= m_totalRealItem;
                    }
                    UpdateItem(m_currentIndex);
                }
            }
        }
    }
}
