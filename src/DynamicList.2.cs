/*
 * Lays out a pool of item objects from a template as a grid, creating at most displayCount of them
 * even when the total count is larger. It then records the list's measured bounds and the
 * positions of its first and last items. The two CreateList overloads differ only in using one
 * square cell size or separate width and height. Both go through InitializeList, which reuses or
 * instantiates objects and hides leftovers, while ClearList and ClearListTask destroy the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class DynamicList : MonoBehaviour {

    #region Public Vars
    public UnityEngine.Bounds m_bound;
    #endregion

	[SerializeField]
    private GameObject m_listItemTemplate;
	
	protected ListType m_listType;

    [SerializeField]
    protected int m_maxCol;
		
	protected int m_size;
	 
	protected int m_count;
	
	protected int m_displayCount;
	
	protected bool m_loop;
	
	protected Vector3 m_startPos;
	
	
	protected Bounds m_TemplateBounds;


    /// <summary>
    /// Pooled item objects in creation order; index i is also the object's name and its grid slot.
    /// </summary>
    protected List<GameObject> m_createdItems = new List<GameObject>();

    /// <summary>
    /// Start positions of the first and last created items, offset by the list's starting position;
    /// they stay unchanged when one or no item is created.
    /// </summary>
    protected Vector3[] m_boundPos = new Vector3[2];

    public Vector3[] getBoundPos
    {
        // Returns the array itself, so callers see later updates made by CreateList.
        get { return this.m_boundPos; }
    }


	

	void Awake() {
		Init();
		m_listItemTemplate.SetActive(false);
		m_startPos = transform.localPosition;
    }

    public virtual void CreateList(int count, int displayCount, int size, int maxCol, ListType listType = ListType.Horizontal, bool loop = false) {
		m_displayCount = displayCount;
		m_size = size;
		m_listType = listType;
		m_loop = loop;
		m_count = count;
		// Only this many objects are built, while m_count keeps the full total.
		int refreshCount = count > displayCount ? displayCount : count;
		
        this.InitializeList(refreshCount, maxCol);


		
		// The template is inactive after Awake, so its bounds are measured with the flag that
		// includes inactive widgets.
		m_TemplateBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_listItemTemplate.transform, true);
        m_bound = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);


        if (refreshCount > 1)
        {
            m_boundPos[0] = m_startPos + m_createdItems[0].transform.localPosition;
            m_boundPos[1] = m_startPos + m_createdItems[refreshCount-1].transform.localPosition;
        }

    }

    /// <summary>
	/// Create a list with custom size for each item in the list
	/// </summary>
	/// <param name="count"> Number of items in total</param>
	/// <param name="displayCount">Number of items currently being displayed</param>
	/// <param name="width">Horizontal width for each item</param>
	/// <param name="height">Vertical height for each item</param>
	/// <param name="maxCol">Maximum number of columns in total</param>
	/// <param name="listType">Item ordering i.e arrangement of items in horizontal or vertical layout </param>
	/// <param name="loop">Infinite looping of the items going beyond the bounds</param>
	public virtual void CreateList(int count, int displayCount, int width, int height, int maxCol, ListType listType = ListType.Horizontal, bool loop = false) {
		// This overload leaves m_size as it was.
		m_displayCount = displayCount;
		m_listType = listType;
		m_loop = loop;
		m_count = count;
		int refreshCount = count > displayCount ? displayCount : count;
		
        this.InitializeList(refreshCount, maxCol, width, height);
		
		m_TemplateBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_listItemTemplate.transform, true);
        m_bound = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);


        if (refreshCount > 1)
        {
            m_boundPos[0] = m_startPos + m_createdItems[0].transform.localPosition;
            m_boundPos[1] = m_startPos + m_createdItems[refreshCount - 1].transform.localPosition;
        }


    }
	

    protected virtual void InitializeList (int count, int cols) {
		int i;
		int row = 0;
		int col = 0;

		for (i = 0; i < count; i++) {
            // Fills rows left to right: with cols 3, item 4 lands in row 1, column 1, at (size,
            // -size). cols must not be zero.
            row = i / cols;
            col = i % cols;


			GameObject obj = null;
			SwitchItemTemplate(m_listItemTemplate, i);

			if (m_createdItems.Count > i) {
				obj = m_createdItems[i];
			} else {
				obj = Instantiate(m_listItemTemplate) as GameObject;
				m_createdItems.Add(obj);
			}
			       
			float posX = m_size * col;
            float posY = -m_size * row;
			
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localPosition += new Vector3(posX, posY, 0);
			obj.transform.localScale = Vector3.one;
			obj.SetActive(true);
			obj.name = i + "";
		}
		// i equals count after the loop, so this hides every pooled object past those just placed.
		for (int j = i; j < m_createdItems.Count; ++j) {
			m_createdItems[j].SetActive(false);
		}
	}


    /// <summary>
	/// Initialize the list at specific location 
	/// with custom size to each item
	/// </summary>
	/// <param name="count">Count.</param>
	/// <param name="cols">Cols.</param>
	/// <param name="width">Width.</param>
	/// <param name="height">Height.</param>
	protected virtual void InitializeList (int count, int cols, int width, int height) {
        D.Warn("Created Item Count: " + count, false);
		int i;
		int row = 0;
		int col = 0;
		
		for (i = 0; i < count; i++) {
            row = i / cols;
            col = i % cols;
            D.Log("Row: " + row + "Col: " + col, false);

			GameObject obj = null;
			SwitchItemTemplate(m_listItemTemplate, i);
			
			if (m_createdItems.Count > i) {
				obj = m_createdItems[i];
			} else {
				obj = Instantiate(m_listItemTemplate) as GameObject;
				m_createdItems.Add(obj);
			}
			
			// Same grid rule with separate cell sides: width 100 and height 40 put item 4 of 3
			// columns at (100, -40).
			float posX = width * col;
            float posY = -height * row;

			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localPosition += new Vector3(posX, posY, 0);
			obj.transform.localScale = Vector3.one;
			obj.SetActive(true);
			obj.name = i + "";
		}
		for (int j = i; j < m_createdItems.Count; ++j) {
			m_createdItems[j].SetActive(false);
		}
	}

	public void ClearList () {
		foreach (GameObject obj in m_createdItems){
			DestroyObject(obj);
		}
		// Emptying the list lets the next InitializeList instantiate fresh objects instead of
		// reusing destroyed ones.
		m_createdItems.Clear();
	}
	
	/// <summary>
	/// Destroys 26 objects per frame before yielding and empties the list only at the end. Until
	/// then m_createdItems still holds the destroyed objects, and changing the list meanwhile would
	/// make the foreach throw.
	/// </summary>
	public IEnumerator ClearListTask () {
		int buffer = 0;
		foreach (GameObject obj in m_createdItems){
			DestroyObject(obj);
			buffer++;
			if(buffer > 25){
				buffer = 0;
				yield return null;
			}
			
		}
		m_createdItems.Clear();
	}
	
	public virtual void Init () {
	}

	/// <summary>
	/// Called before each item is placed, with its index; the base keeps the given template, and an
	/// override can swap m_listItemTemplate so later instantiations use another prefab.
	/// </summary>
	public virtual void SwitchItemTemplate (GameObject newItemTemplate, int curIndex) {
		m_listItemTemplate = newItemTemplate;
	}
}
