/*
 * Builds a list of child items from one template, laid out in a row or column, and hands each item
 * its data and layout so MXListItem can recycle it while scrolling. Callers set data with SetData
 * and then call CreateList. RefreshList reuses items already created and instantiates only the
 * missing ones. Subclasses hook Init, RefreshListContent and SwitchItemTemplate.
 */
using System.Collections.Generic;
using UnityEngine;

public class MXList : MonoBehaviour {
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

  public GameObject M_listItemTemplate {
    get { return m_listItemTemplate; }
  }

  public List<GameObject> M_createdItems {
    get { return m_createdItems; }
  }

  /// <summary>
  /// The template is switched off so it stays hidden, and the start position is captured before any
  /// scrolling moves this transform.
  /// </summary>
  private void Awake() {
    m_listItemTemplate.SetActive(false);
    m_startPos = transform.localPosition;
  }

  private void Start() {
    Init();
  }

  public void SetData(params object[] data) {
    m_data = data;
  }

  public void CreateList(int count, int realCount, int size, ListType listType = ListType.Horizontal, bool loop = false) {
    m_realCount = realCount;
    m_size = size;
    m_listType = listType;
    m_loop = loop;

    D.Warn("m_loop: " + m_loop);

    // Count is clamped to realCount, and loop mode adds one item when there are fewer than three.
    // For example, count 5 with realCount 2 gives 2, then 3.
    m_count = count <= realCount ? count : realCount;
    if (loop) {
      //  m_count must >=3 in order to fully display the loop.
      m_count = m_count >= 3 ? m_count : (m_count + 1);
    }

    RefreshList(m_count);
  }

  public virtual void RefreshList(int count) {
    int realIndex = 0;
    for (; realIndex < count; ++realIndex) {
      GameObject cur = null;
      // Called before any instantiation so a subclass can swap the template per index. The base
      // version stores the template, so a swap also applies to later indices.
      SwitchItemTemplate(m_listItemTemplate, realIndex);

      if (m_createdItems.Count > realIndex) {
        cur = m_createdItems[realIndex];
      }
      else {
        cur = Instantiate(m_listItemTemplate) as GameObject;
        m_createdItems.Add(cur);
      }

      //Change to horizontal or vertical display.
      float pos_x = m_size * realIndex * (m_listType == ListType.Horizontal ? 1 : 0);
      var offset = -m_size * realIndex;
      var verticalFactor = m_listType == ListType.Horizontal ? 0 : 1;
      float pos_y = offset * verticalFactor;

      cur.transform.parent = transform;
      cur.transform.localPosition = Vector3.zero;
      cur.transform.localPosition += new Vector3(pos_x, pos_y, 0);
      cur.transform.localScale = Vector3.one;
      cur.SetActive(true);
      cur.name = realIndex.ToString();

      RefreshListContent(realIndex);
    }

    //Make the rest of items inactive
    for (int index = realIndex; index < m_createdItems.Count; ++index) {
      m_createdItems[index].SetActive(false);
    }
  }

  public virtual void Init() {
  }

  /// <summary>
  /// The template must carry an MXListItem. That component receives the shared data array plus the
  /// clamped and real counts it needs for recycling.
  /// </summary>
  public virtual void RefreshListContent(int index) {
    m_createdItems[index].GetComponent<MXListItem>().SetData(m_data);
    m_createdItems[index].GetComponent<MXListItem>().InitItem(m_startPos, index, m_count, m_realCount, m_size, m_listType, m_loop);
  }

  public virtual void SwitchItemTemplate(GameObject newItemTemplate, int curIndex) {
    m_listItemTemplate = newItemTemplate;
  }
}
