/*
 * Builds a pool of list items from a template, lays them out in a line along one axis, and gives
 * each its data and place through BaseListItem.InitItem. After that the items recycle themselves
 * while scrolling. SetData should come before CreateList, because the stored data is handed to
 * each item while the list is built.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseScrollList : MonoBehaviour {
	[SerializeField]
	protected GameObject m_listItemTemplate;

	protected ListType m_listType;
	
	protected int m_size;
	 
	protected int m_count;
	
	protected int m_realCount;
	
	protected object[] m_data;
	
	protected bool m_loop;
	
	protected Vector3 m_startPos;
	
	protected List<GameObject> m_createdItems = new List<GameObject>();

	void Awake() {
		Init();
		m_listItemTemplate.SetActive(false);
		m_startPos = transform.localPosition;
	}

	public void SetData (params object[] data) {
		m_data = data;
	}

	public void CreateList(int count, int realCount, int size, ListType listType = ListType.Horizontal, bool loop = false) {
		m_realCount = realCount;
		m_size = size;
		m_listType = listType;
		m_loop = loop;
		
		// The pool never has more objects than data entries, and a looping list with fewer than
		// three gets one extra, so 2 becomes 3.
		m_count = count > realCount ? realCount : count;
		
		if (loop) {
			m_count = m_count < 3 ? m_count + 1 : m_count;
		}
		RefreshList(m_count);
	}
	
	public virtual void RefreshList (int count) {
		for (int i = 0; i < count; i++) {
			GameObject obj = null;
			SwitchItemTemplate(m_listItemTemplate, i);

			if (m_createdItems.Count > i) {
				obj = m_createdItems[i];
			} else {
				obj = Instantiate(m_listItemTemplate) as GameObject;
				m_createdItems.Add(obj);
			}
			
			int posStep = m_size * i;
			int stepX = 0;

			if (m_listType == ListType.Horizontal) {
				stepX = posStep;
			}
			
			float posX = stepX * (m_listType == ListType.Horizontal ? 1 : 0);
			// Horizontal items go right by size per index and vertical ones go down: with size 80,
			// index 2 sits at x 160 or at y -160.
			float posY = -m_size * i * (m_listType == ListType.Horizontal ? 0 : 1);
			
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localPosition += new Vector3(posX, posY, 0);
			obj.transform.localScale = Vector3.one;
			obj.SetActive(true);
			obj.name = i + "";
			RefreshListContent(i);
		}
		// Pooled objects beyond count are kept but hidden, so a later, larger refresh reuses them.
		for (int i = count; i < m_createdItems.Count; ++i) {
			m_createdItems[i].SetActive(false);
		}
	}
	
	public virtual void Init () {
	}

	public virtual void RefreshListContent (int index) {
		// The template must carry a BaseListItem; data is set before InitItem gives the item its
		// index and limits.
		m_createdItems[index].GetComponent<BaseListItem>().SetData(m_data);
		m_createdItems[index].GetComponent<BaseListItem>().InitItem(m_startPos, index, m_count, m_realCount, m_size, m_listType, m_loop);
	}
	
	public virtual void SwitchItemTemplate(GameObject newItemTemplate, int curIndex) {
		m_listItemTemplate = newItemTemplate;
	}
}
