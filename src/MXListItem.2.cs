/*
 * Recycles one pooled list item. Each frame, Update measures the item's position along the list
 * axis; once it passes a threshold at either end, the item jumps by the whole created-item span,
 * shifts its data index by the created count, and calls UpdateItem so a subclass can rebind its
 * content. MXList must call InitItem first to supply the size, the counts and the parent's start
 * position. The subclass hooks UpdateTransformPos and UpdateClippingRange run in Update and
 * LateUpdate.
 */
using UnityEngine;

public class MXListItem : MonoBehaviour
{
	protected ListType m_listType;

	protected int m_currentIndex;

	protected int m_totalCreatedItem;

	protected int m_totalRealItem;

	protected int m_itemSize;

	private Vector3 m_parentStartPos;
	
	private bool m_loop;

	public virtual int GetIndex()
	{
		return this.m_currentIndex;
	}

	public virtual void SetData(params object[] data)
	{
	}

	public virtual void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType = ListType.HorizontalRight, bool loop = false)
	{
		this.m_parentStartPos = startPos;
		this.m_totalCreatedItem = totalCreatedItem;
		this.m_totalRealItem = totalRealItem;
		this.m_itemSize = itemSize;
		this.m_currentIndex = index;
		this.m_listType = listType;
		this.m_loop = loop;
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
		this.UpdateClippingRange();
	}
	
	private void Update()
	{
		this.UpdateTransformPos();
		float parentStartPos = 0f;
		float offset_x = 0f;
		float offset_y = 0f;
		float curParentPos = 0f;
		if (this.m_listType == ListType.HorizontalRight)
		{
			// The item's position in the grandparent's space: the parent offset plus its own
			// offset. With 5 created items of size 100 and start 0, the thresholds are 300 and
			// -100, or -200 when looping.
			curParentPos = base.transform.parent.localPosition.x + base.transform.localPosition.x;
			offset_x = (float)this.m_totalCreatedItem * this.m_itemSize;
			offset_y = 0f;
			parentStartPos = this.m_parentStartPos.x;
			float large_measurement = this.m_itemSize * (float)(this.m_totalCreatedItem - 2) + parentStartPos;
			float small_measurement = (!this.m_loop) ? (-this.m_itemSize + parentStartPos) : (-(float)(this.m_itemSize * 2) + parentStartPos);
			if (curParentPos > large_measurement)
			{
				// Without looping, the index may step back only while it stays non-negative.
				// Looping wraps below zero: with 7 real and 3 created items, index 1 becomes -2,
				// then 5.
				if (this.m_currentIndex >= this.m_totalCreatedItem || this.m_loop)
				{
					base.transform.localPosition -= new Vector3(offset_x, offset_y, 0f);
					this.m_currentIndex -= this.m_totalCreatedItem;
					if (this.m_loop && this.m_currentIndex < 0)
					{
						this.m_currentIndex = this.m_totalRealItem + this.m_currentIndex;
					}
					this.UpdateItem(this.m_currentIndex);
				}
			}
			else if (curParentPos < small_measurement && (this.m_currentIndex < this.m_totalRealItem - this.m_totalCreatedItem || this.m_loop))
			{
				base.transform.localPosition += new Vector3(offset_x, offset_y, 0f);
				this.m_currentIndex += this.m_totalCreatedItem;
				if (this.m_loop)
				{
					this.m_currentIndex %= this.m_totalRealItem;
				}
				this.UpdateItem(this.m_currentIndex);
			}
		}
		else
		{
			// Vertical lists mirror the horizontal case on y, where items below the start have
			// negative positions.
			curParentPos = base.transform.parent.localPosition.y + base.transform.localPosition.y;
			offset_x = 0f;
			offset_y = (float)this.m_totalCreatedItem * this.m_itemSize;
			parentStartPos = this.m_parentStartPos.y;
			float small_measurement = -this.m_itemSize * (float)(this.m_totalCreatedItem - 2) + parentStartPos;
			float large_measurement = (!this.m_loop) ? (this.m_itemSize + parentStartPos) : ((float)this.m_itemSize * 2f + parentStartPos);
			if (curParentPos < small_measurement)
			{
				if (this.m_currentIndex >= this.m_totalCreatedItem || this.m_loop)
				{
					base.transform.localPosition += new Vector3(offset_x, offset_y, 0f);
					this.m_currentIndex -= this.m_totalCreatedItem;
					if (this.m_loop && this.m_currentIndex < 0)
					{
						this.m_currentIndex = this.m_totalRealItem + this.m_currentIndex;
					}
					this.UpdateItem(this.m_currentIndex);
				}
			}
			else if (curParentPos >= large_measurement && (this.m_currentIndex < this.m_totalRealItem - this.m_totalCreatedItem || this.m_loop))
			{
				base.transform.localPosition -= new Vector3(offset_x, offset_y, 0f);
				this.m_currentIndex += this.m_totalCreatedItem;
				if (this.m_loop)
				{
					this.m_currentIndex %= this.m_totalRealItem;
				}
				this.UpdateItem(this.m_currentIndex);
			}
		}
	}
}
