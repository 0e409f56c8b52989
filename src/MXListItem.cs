/*
 * Keeps one recycled list item in view. Each Update adds the item's position to the parent's
 * scroll offset. Once the item has scrolled past one end, it jumps a full span of created items to
 * the other end and its data index shifts by the same count. InitItem must run first, because the
 * thresholds use its size, counts and start position. Subclasses implement UpdateItem to redraw
 * for the new index.
 */
using UnityEngine;

public class MXListItem : MonoBehaviour {
  protected ListType m_listType;

  protected int m_currentIndex;

  protected int m_totalCreatedItem; //we create totalCreatedItem items to show them rotatively.

  protected int m_totalRealItem;

  protected int m_itemSize;

  private bool m_loop;

  private Vector3 m_parentStartPos;

  /// <summary>
  /// Returns the data index, which after recycling differs from the child's creation order.
  /// </summary>
  public virtual int GetIndex() {
    return m_currentIndex;
  }

  public virtual void SetData(params object[] data) {
  }

  public virtual void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType = ListType.Horizontal, bool loop = false) {
    m_parentStartPos = startPos;
    m_totalCreatedItem = totalCreatedItem;
    m_totalRealItem = totalRealItem;
    m_itemSize = itemSize;
    m_currentIndex = index;
    m_listType = listType;
    m_loop = loop;
  }

  public virtual void UpdateItem(int index) {
  }

  public virtual void UpdateClippingRange() {
  }

  public virtual void UpdateTransformPos() {
  }

  //UpdateClippingRange will normally used with UIPanel. Because UIPanel.LateUpdate has to occur after UpdateTransformPos.
  public virtual void LateUpdate() {
    UpdateClippingRange();
  }

  private void Update() {
    UpdateTransformPos();

    #region Code for looping items.

    float parentStartPos = 0;
    float offset_x = 0;
    float offset_y = 0;
    float curParentPos = 0;
    if (m_listType == ListType.Horizontal) {
      Vector3 parentPos = transform.parent.localPosition;
      curParentPos = parentPos.x + transform.localPosition.x;
      offset_x = m_totalCreatedItem * m_itemSize;
      offset_y = 0;
      parentStartPos = m_parentStartPos.x;
      // With size 100, five created items and start 0, an item past 300 jumps back by 500. An item
      // below -100 (or -200 in loop mode) jumps forward by 500.
      float large_measurement = m_itemSize * (m_totalCreatedItem - 2) + parentStartPos;
      float small_measurement = m_loop ? (-(m_itemSize * 2) + parentStartPos) : (-m_itemSize + parentStartPos);
      if (curParentPos > large_measurement) {
        // Without looping, an item moves only while its index can shift a full span and stay in
        // range. In loop mode the index wraps instead; index 4 minus 5 with ten real items becomes
        // 9.
        if (m_currentIndex >= m_totalCreatedItem || m_loop) {
          transform.localPosition -= new Vector3(offset_x, offset_y, 0);
          m_currentIndex -= m_totalCreatedItem;
          if (m_loop && (m_currentIndex < 0)) {
            m_currentIndex = (m_totalRealItem + m_currentIndex);
          }

          UpdateItem(m_currentIndex);
        }
      }
      else if (curParentPos < small_measurement) {
        if (m_currentIndex < (m_totalRealItem - m_totalCreatedItem) || m_loop) {
          transform.localPosition += new Vector3(offset_x, offset_y, 0);
          // Loop mode wraps forward by modulo; index 7 plus 5 with ten real items becomes 2.
          m_currentIndex += m_totalCreatedItem;
          if (m_loop) {
            m_currentIndex = m_currentIndex % (m_totalRealItem);
          }

          UpdateItem(m_currentIndex);
        }
      }
    }
    else {
      Vector3 parentPos = transform.parent.localPosition;
      curParentPos = parentPos.y + transform.localPosition.y;
      offset_x = 0;
      offset_y = m_totalCreatedItem * m_itemSize;
      parentStartPos = m_parentStartPos.y;

      // Mirrors the horizontal case with y growing upward. Scrolling far below moves the item up a
      // span and lowers its index; scrolling above moves it down and raises its index.
      float small_measurement = -m_itemSize * (m_totalCreatedItem - 2) + parentStartPos;
      float large_measurement = m_loop ? (m_itemSize * 2 + parentStartPos) : (m_itemSize + parentStartPos);

      if (curParentPos < small_measurement) {
        if (m_currentIndex >= m_totalCreatedItem || m_loop) {
          transform.localPosition += new Vector3(offset_x, offset_y, 0);
          m_currentIndex -= m_totalCreatedItem;

          if (m_loop && (m_currentIndex < 0)) {
            m_currentIndex = (m_totalRealItem + m_currentIndex);
          }

          UpdateItem(m_currentIndex);
        }
      }
      else if (curParentPos >= large_measurement) {
        if (m_currentIndex < (m_totalRealItem - m_totalCreatedItem) || m_loop) {
          transform.localPosition -= new Vector3(offset_x, offset_y, 0);
          m_currentIndex += m_totalCreatedItem;

          if (m_loop) {
            m_currentIndex = m_currentIndex % (m_totalRealItem);
          }

          UpdateItem(m_currentIndex);
        }
      }
    }

    #endregion
  }
}
