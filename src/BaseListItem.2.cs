/*
 * Recycles one pooled entry of a scrolling list. Each frame it adds its parent's offset to its own
 * position along the list axis. Once that sum passes a limit, the entry jumps one pool length to
 * the other end and takes a new data index. InitItem must run first to set those limits, and
 * subclasses supply the content through SetData, UpdateItem, UpdateClippingRange and
 * UpdateTransformPos.
 */
using UnityEngine;

public class BaseListItem : MonoBehaviour {
	protected ListType m_listType;

	protected int m_currentIndex;

	protected int m_totalCreatedItem;

	protected int m_totalRealItem;

	protected int m_itemSize;

	bool m_loop;

	/// <summary>
	/// The list's local position at setup; both limits are offset from it along the active axis.
	/// </summary>
	Vector3 m_parentStartPos;


	public virtual int GetIndex () {
		return m_currentIndex;
	}

	public virtual void SetData (params object[] data) {
	}

	public virtual void InitItem (Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType = ListType.Horizontal, bool loop = false) {
		m_parentStartPos = startPos;
		m_totalCreatedItem = totalCreatedItem;
		m_totalRealItem = totalRealItem;
		m_itemSize = itemSize;
		m_currentIndex = index;
		m_listType = listType;
		m_loop = loop;
	}

	public virtual void UpdateItem (int index) {
	}

	public virtual void UpdateClippingRange () {
	}

	public virtual void UpdateTransformPos () {
	}

	public virtual void LateUpdate () {
		UpdateClippingRange ();
	}
	
	void Update () {
		UpdateTransformPos();
		float parentStartPos = 0;
		float stepX = 0;
		float stepY = 0;
		float currentX = 0;
		if (m_listType == ListType.Horizontal) {
			currentX = transform.parent.localPosition.x + transform.localPosition.x;
			// With itemSize 100, 5 created items and start 0, an item jumps 500 units once it is
			// past 300, or once it is below -100 (-200 when looping).
			stepX = m_totalCreatedItem * m_itemSize;
			stepY = 0;
			parentStartPos = m_parentStartPos.x;
			float upperLimit = m_itemSize * (m_totalCreatedItem-2) + parentStartPos;				
			float lowerLimit = m_loop ? -(m_itemSize * 2) + parentStartPos : -m_itemSize + parentStartPos;
			
			if (currentX > upperLimit) {
				// Without looping, this guard and the one for the other direction keep the new
				// index between 0 and m_totalRealItem - 1.
				if (m_currentIndex >= m_totalCreatedItem || m_loop) {
					transform.localPosition -= new Vector3 (stepX, stepY, 0);
					m_currentIndex -= m_totalCreatedItem;
					// With 10 real and 4 created items, index 1 becomes -3 and wraps to 7; going
					// forward, 8 becomes 12 and then 2.
					if (m_loop && m_currentIndex < 0) {
						m_currentIndex = m_totalRealItem + m_currentIndex;					
					}
					
					UpdateItem(m_currentIndex);
				}
			} else if (currentX < lowerLimit) {
				if (m_currentIndex < m_totalRealItem - m_totalCreatedItem || m_loop) {
					transform.localPosition += new Vector3 (stepX, stepY, 0);
					m_currentIndex += m_totalCreatedItem;
					if (m_loop) {
						m_currentIndex = m_currentIndex % m_totalRealItem;
					}
					
					UpdateItem(m_currentIndex);
				}
			}
		} else {
			// Vertical lists grow downward, so the checks are mirrored: below upperLimit the item
			// moves up and its index drops, and at or past lowerLimit it moves down and its index
			// rises.
			currentX = transform.parent.localPosition.y + transform.localPosition.y;
			stepX = 0;
			stepY = m_totalCreatedItem * m_itemSize;
			parentStartPos = m_parentStartPos.y;
			float upperLimit = -m_itemSize * (m_totalCreatedItem - 2) + parentStartPos;				
			float lowerLimit = m_loop ? m_itemSize * 2 + parentStartPos : m_itemSize + parentStartPos;
			
			if (currentX < upperLimit) {
				if (m_currentIndex >= m_totalCreatedItem || m_loop) {
					transform.localPosition += new Vector3 (stepX, stepY, 0);
					m_currentIndex -= m_totalCreatedItem;
					if (m_loop && m_currentIndex < 0) {
						m_currentIndex = m_totalRealItem + m_currentIndex;					
					}
					
					UpdateItem(m_currentIndex);
				}
			} else if (currentX >= lowerLimit) {
				if (m_currentIndex < m_totalRealItem - m_totalCreatedItem || m_loop) {
					transform.localPosition -= new Vector3 (stepX, stepY, 0);
					m_currentIndex += m_totalCreatedItem;
					if (m_loop) {
						m_currentIndex = m_currentIndex % m_totalRealItem;
					}
					
					UpdateItem(m_currentIndex);
				}
			}
		}
	}
}
