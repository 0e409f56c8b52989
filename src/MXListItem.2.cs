using UnityEngine;

/// <summary>
/// A recycled list item. When it scrolls past one edge, it jumps by the whole pooled length to the
/// other edge and takes on a new data index.
/// </summary>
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
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		float num4 = 0f;
		if (this.m_listType == ListType.HorizontalRight)
		{
			num4 = base.transform.parent.localPosition.x + base.transform.localPosition.x;
			// The jump distance is the span of all created items. For example, 5 items of size 100
			// jump 500.
			num2 = (float)this.m_totalCreatedItem * this.m_itemSize;
			num3 = 0f;
			num = this.m_parentStartPos.x;
			// Upper bound: size*(created-2) from the start position. A looping list also allows a
			// second item of slack on the lower side.
			float num5 = this.m_itemSize * (float)(this.m_totalCreatedItem - 2) + num;
			float num6 = (!this.m_loop) ? (-this.m_itemSize + num) : ((float)(-(float)(this.m_itemSize * 2)) + num);
			if (num4 > num5)
			{
				if (this.m_currentIndex >= this.m_totalCreatedItem || this.m_loop)
				{
					base.transform.localPosition -= new Vector3(num2, num3, 0f);
					// The index moves back by one pool length. When looping, a negative result
					// wraps to the end of the real data, so -2 with 10 real items becomes 8.
					this.m_currentIndex -= this.m_totalCreatedItem;
					if (this.m_loop && this.m_currentIndex < 0)
					{
						this.m_currentIndex = this.m_totalRealItem + this.m_currentIndex;
					}
					this.UpdateItem(this.m_currentIndex);
				}
			}
			else if (num4 < num6 && (this.m_currentIndex < this.m_totalRealItem - this.m_totalCreatedItem || this.m_loop))
			{
				base.transform.localPosition += new Vector3(num2, num3, 0f);
				this.m_currentIndex += this.m_totalCreatedItem;
				if (this.m_loop)
				{
					// The modulo keeps a looping index inside 0 to realCount-1. A realCount of
					// zero would throw here.
					this.m_currentIndex %= this.m_totalRealItem;
				}
				this.UpdateItem(this.m_currentIndex);
			}
		}
		else
		{
			num4 = base.transform.parent.localPosition.y + base.transform.localPosition.y;
			num2 = 0f;
			num3 = (float)this.m_totalCreatedItem * this.m_itemSize;
			num = this.m_parentStartPos.y;
			// The vertical version mirrors the horizontal logic, with signs reversed because items
			// stack downwards on y.
			float num7 = -this.m_itemSize * (float)(this.m_totalCreatedItem - 2) + num;
			float num8 = (!this.m_loop) ? (this.m_itemSize + num) : ((float)this.m_itemSize * 2f + num);
			if (num4 < num7)
			{
				if (this.m_currentIndex >= this.m_totalCreatedItem || this.m_loop)
				{
					base.transform.localPosition += new Vector3(num2, num3, 0f);
					this.m_currentIndex -= this.m_totalCreatedItem;
					if (this.m_loop && this.m_currentIndex < 0)
					{
						this.m_currentIndex = this.m_totalRealItem + this.m_currentIndex;
					}
					this.UpdateItem(this.m_currentIndex);
				}
			}
			else if (num4 >= num8 && (this.m_currentIndex < this.m_totalRealItem - this.m_totalCreatedItem || this.m_loop))
			{
				base.transform.localPosition -= new Vector3(num2, num3, 0f);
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
