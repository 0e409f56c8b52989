/*
 * Lays out a pool of item views cloned from one template under this object, in a grid filled row
 * by row, and records where the first and last items sit. Awake must run before CreateList, since
 * it hides the template and stores m_startPos, which CreateList adds to the positions it keeps in
 * m_boundPos. A rebuild reuses clones already made and only instantiates the shortfall. Child
 * items read getBoundPos each frame to decide when to wrap.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DynamicList : MonoBehaviour
{
	[SerializeField]
	private GameObject m_listItemTemplate;
	
	protected ListType m_listType;
	
	[SerializeField]
	protected int m_maxCol;
	
	protected int m_size;
	protected int m_count;
	protected int m_displayCount;
	protected bool		m_loop;
	
	protected Vector3		m_startPos;
	protected List<GameObject>	m_createdItems = new List<GameObject>();
	
	/// <summary>
	/// Bounds of all widgets under this object, measured relative to itself; rebuilt by CreateList
	/// and by DynamicListHandler when an item wraps.
	/// </summary>
	public Bounds m_bound;
	protected Bounds m_TemplateBounds;
	
	/// <summary>
	/// Element 0 is the first created item's position and element 1 the last one's, both offset by
	/// m_startPos; left unchanged when a build creates fewer than two items.
	/// </summary>
	protected Vector3[] m_boundPos = new Vector3[2];
	public Vector3[] getBoundPos { get { return m_boundPos; } }
	
	private void Awake()
	{
		Init();
		m_listItemTemplate.SetActive(false);
		m_startPos = this.transform.localPosition;
	}
	
	public virtual void CreateList(int count, int displayCount, int size, int maxCol, ListType listType = ListType.Horizontal, bool loop = false)
	{		
		m_displayCount = displayCount;
		m_size = size;
		m_listType = listType;
		m_loop = loop;
		
		m_count = count;
		
		// Only as many views as can be shown are made: 50 entries with displayCount 12 gives 12
		// clones.
		int createCount = count <= displayCount ? count : displayCount;
		
		InitializeList( createCount, maxCol );
		
		// The template is inactive after Awake, so inactive widgets must be counted for its bounds
		// to be measured.
		m_TemplateBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_listItemTemplate.transform, true);
		m_bound = NGUIMath.CalculateRelativeWidgetBounds(this.transform, this.transform);
		
		if( createCount > 1 )
		{
			m_boundPos[0] = m_startPos + m_createdItems[0].transform.localPosition;
			m_boundPos[1] = m_startPos + m_createdItems[createCount-1].transform.localPosition;
		}
	}
	
	/// <summary>
	/// Same as the other overload but with separate column width and row height; m_size is not set
	/// here and keeps its earlier value.
	/// </summary>
	public virtual void CreateList(int count, int displayCount, int width, int height, int maxCol, ListType listType = ListType.Horizontal, bool loop = false)
	{
		m_displayCount = displayCount;
		m_listType = listType;
		m_loop = loop;
		
		m_count = count;
		
		int createCount = count <= displayCount ? count : displayCount;
		
		InitializeList( createCount, maxCol, width, height );
		
		m_TemplateBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_listItemTemplate.transform, true);
		m_bound = NGUIMath.CalculateRelativeWidgetBounds(this.transform, this.transform);
		if( createCount > 1 )
		{
			m_boundPos[0] = m_startPos + m_createdItems[0].transform.localPosition;
			m_boundPos[1] = m_startPos + m_createdItems[createCount-1].transform.localPosition;
		}
	}
	
	protected virtual void InitializeList(int count, int cols)
	{
		int i;
		int row = 0;
		int col = 0;
		
		// Items fill left to right, then wrap: with cols 3 and m_size 100, index 4 is row 1, col
		// 1, placed at (100, -100).
		for (i = 0; i < count; ++i)
		{
			row = i / cols;
			col = i % cols;
			
			GameObject gameObject		= null;
			
			// (Temporary) switch to different item template according to row
			SwitchItemTemplate(m_listItemTemplate, i);
			
			// Clones from an earlier build are reused by slot before any new one is instantiated.
			if (m_createdItems.Count > i)
			{
				gameObject				= m_createdItems[i];
			}
			else
			{
				gameObject				= UnityEngine.Object.Instantiate( m_listItemTemplate ) as GameObject;
				
				m_createdItems.Add(gameObject);
			}
			
			float col_bias = (float)m_size * col;
			float row_bias = (float)-m_size * row;
			
			gameObject.transform.parent	= this.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localPosition += new Vector3(col_bias , row_bias , 0);
			gameObject.transform.localScale	= Vector3.one;
			gameObject.SetActive(true);
			
			gameObject.name				= i.ToString();
		}
		// Surplus clones from a larger earlier build are hidden, not destroyed, so a later build
		// can reuse them.
		for (int j = i; j < m_createdItems.Count; ++j)
		{
			m_createdItems[j].SetActive(false);
		}
	}
	
	protected virtual void InitializeList(int count, int cols, int width, int height)
	{	
		D.Warn.Invoke("Created Item Count: " + count);
		int i;
		int row = 0;
		int col = 0;
		for (i = 0; i < count; ++i)
		{
			row = i / cols;
			col = i % cols;
			
			D.Log.Invoke("Row: " + row + "Col: " + col);
			
			GameObject gameObject		= null;
			
			// (Temporary) switch to different item template according to row
			SwitchItemTemplate(m_listItemTemplate, i);
			
			if (m_createdItems.Count > i)
			{
				gameObject				= m_createdItems[i];
			}
			else
			{
				gameObject				= UnityEngine.Object.Instantiate( m_listItemTemplate ) as GameObject;
				m_createdItems.Add(gameObject);
			}
			
			float col_bias = (float)width * col;
			float row_bias = (float)-height * row;
			
			gameObject.transform.parent	= this.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localPosition += new Vector3(col_bias , row_bias , 0);
			gameObject.transform.localScale	= Vector3.one;
			gameObject.SetActive(true);
			
			gameObject.name				= i.ToString();
		}
		for (int j = i; j < m_createdItems.Count; ++j)
		{
			m_createdItems[j].SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroys every clone and empties the pool, so the next CreateList instantiates all items
	/// anew.
	/// </summary>
	public void ClearList()
	{
		foreach(GameObject gameObject in m_createdItems)
		{
			GameObject.DestroyObject(gameObject);
		}
		m_createdItems.Clear();
	}
	
	/// <summary>
	/// Coroutine form of ClearList; m_createdItems still holds the objects until the loop has
	/// finished.
	/// </summary>
	public IEnumerator ClearListTask()
	{
		int buffer = 0;
		foreach(GameObject gameObject in m_createdItems)
		{
			GameObject.DestroyObject(gameObject);
			
			if (++buffer > 25)
			{
				buffer = 0;
				yield return null;
			}
		}
		m_createdItems.Clear();
	}
	
	public virtual void Init()
	{		
	}
	
	// (Optional) Switch item with new item template
	public virtual void SwitchItemTemplate(GameObject newItemTemplate, int curIndex)
	{
		// The assignment persists, so a subclass that swaps templates per index also changes which
		// template CreateList measures for m_TemplateBounds.
		m_listItemTemplate = newItemTemplate;
	}
}
