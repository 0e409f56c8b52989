/*
 * Base for a pooled scrolling list. CreateList clamps the item count, then RefreshList reuses or
 * instantiates copies of the hidden template, lays them out in a row or column, and hands each one
 * its MXListItem setup. Surplus pooled copies are hidden. SetData must come before CreateList,
 * since RefreshListContent passes m_data to each item. Subclasses override Init,
 * RefreshListContent and SwitchItemTemplate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;

public class MXList : MonoBehaviour
{
	public GameObject M_listItemTemplate
	{
		get
		{
			return this.m_listItemTemplate;
		}
	}

	public List<GameObject> M_createdItems
	{
		get
		{
			return this.m_createdItems;
		}
	}
	
	[SerializeField]
	private GameObject m_listItemTemplate;

	protected ListType m_listType;

	protected int m_size;

	protected int m_count;

	protected int m_realCount;

	protected object[] m_data;

	protected bool m_loop;

	protected Vector3 m_startPos;

	protected List<GameObject> m_createdItems = new List<GameObject>();
	
	private void Awake()
	{
		// The template stays hidden, and RefreshList activates its copies one by one. The start
		// position is captured before any scrolling and passed to items as their reference.
		this.m_listItemTemplate.SetActive(false);
		this.m_startPos = base.transform.localPosition;
	}

	private void Start()
	{
		this.Init();
	}

	public void SetData(params object[] data)
	{
		this.m_data = data;
	}

	public void CreateList(int count, int realCount, int size, ListType listType = ListType.HorizontalRight, bool loop = false)
	{
		this.m_realCount = realCount;
		this.m_size = size;
		this.m_listType = listType;
		this.m_loop = loop;
		D.Warn("m_loop: " + this.m_loop, false);
		// Never more items than real entries. With loop, a count below 3 gets one extra item:
		// count 5 with realCount 2 gives 2, then 3.
		this.m_count = ((count <= realCount) ? count : realCount);
		if (loop)
		{
			this.m_count = ((this.m_count >= 3) ? this.m_count : (this.m_count + 1));
		}
		this.RefreshList(this.m_count);
	}

	public virtual void RefreshList(int count)
	{
		int i;
		for (i = 0; i < count; i++)
		{
			GameObject cur = null;
			// Lets subclasses pick a template per index before a new copy is instantiated; pooled
			// copies are reused as they are.
			this.SwitchItemTemplate(this.m_listItemTemplate, i);
			if (this.m_createdItems.Count > i)
			{
				cur = this.m_createdItems[i];
			}
			else
			{
				cur = (UnityEngine.Object.Instantiate(this.m_listItemTemplate) as GameObject);
				this.m_createdItems.Add(cur);
			}
			// HorizontalRight places item i at x = size * i; every other type stacks downward at y
			// = -size * i. For example, size 100 and i 2 give (200, 0) or (0, -200).
			float pos_x = (float)(this.m_size * i) * (float)((this.m_listType != ListType.HorizontalRight) ? 0 : 1);
			float pos_y = (-(float)this.m_size) * (float)i * (float)((this.m_listType != ListType.HorizontalRight) ? 1 : 0);
			cur.transform.parent = base.transform;
			cur.transform.localPosition = Vector3.zero;
			cur.transform.localPosition += new Vector3(pos_x, pos_y, 0f);
			cur.transform.localScale = Vector3.one;
			cur.SetActive(true);
			cur.name = i.ToString();
			this.RefreshListContent(i);
		}
		// Pooled items past the new count are hidden, not destroyed, so later refreshes can reuse
		// them.
		for (int j = i; j < this.m_createdItems.Count; j++)
		{
			this.m_createdItems[j].SetActive(false);
		}
	}

	public virtual void Init()
	{
	}

	public virtual void RefreshListContent(int index)
	{
		this.m_createdItems[index].GetComponent<MXListItem>().SetData(this.m_data);
		this.m_createdItems[index].GetComponent<MXListItem>().InitItem(this.m_startPos, index, this.m_count, this.m_realCount, this.m_size, this.m_listType, this.m_loop);
	}

	public virtual void SwitchItemTemplate(GameObject newItemTemplate, int curIndex)
	{
		this.m_listItemTemplate = newItemTemplate;
	}
}
