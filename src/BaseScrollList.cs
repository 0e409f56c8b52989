/*
 * Creates and reuses the pool of list entries. Awake hides the template and records the panel's
 * start position, which every entry later uses as the origin of its edges. CreateList limits the
 * pool size, then RefreshList places each entry one item size apart and hands it the shared data
 * set earlier by SetData. Entries beyond the pool size are turned off rather than destroyed, so a
 * later refresh can reuse them.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseScrollList : MonoBehaviour
{
    // Member Variables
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

    private void Awake()
    {
        Init();
        m_listItemTemplate.SetActive( false );

        m_startPos = transform.localPosition;
    }

    public void SetData(params object[] data)
    {
        m_data = data;
    }

    public void CreateList(int count, int realCount, int size, ListType listType = ListType.Horizontal, bool loop = false)
    {
        m_realCount = realCount;
        m_size = size;
        m_listType = listType;
        m_loop = loop;

        // The pool never exceeds the data count: a request for 8 entries with 5 real items gives
        // 5.
        m_count = count <= realCount ? count : realCount;
        if (loop)
        {
            // When looping, a pool below 3 entries gains one, so 2 becomes 3. The pool can then
            // exceed realCount.
            m_count = m_count >= 3 ? m_count : m_count + 1;
        }

        RefreshList(m_count);
    }

    public virtual void RefreshList(int count)
    {
        int i = 0;
        for( ; i < count; ++i)
        {
            GameObject obj = null;
            // Called before each entry is reused or created, so a subclass can pick a template for
            // each index. The base version only stores the template it is given.
            SwitchItemTemplate(m_listItemTemplate, i);
            if(m_createdItems.Count > i)
            {
                obj = m_createdItems[i];
            }
            else
            {
                obj = Instantiate(m_listItemTemplate) as GameObject;
                m_createdItems.Add(obj);
            }
            // With size 100 and i = 3, a horizontal entry sits at (300, 0) and a vertical one at
            // (0, -300).
            float xOffset = m_size * i * (m_listType == ListType.Horizontal ? 1 : 0);
            int yOffset = (-m_size) * i;
            yOffset *= m_listType == ListType.Horizontal ? 0 : 1; 
            obj.transform.parent = this.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localPosition += new Vector3(xOffset, yOffset, 0);
            obj.transform.localScale = Vector3.one;
            obj.SetActive( true );

            obj.name = i.ToString();

            RefreshListContent(i);

        }

        // Pool entries left over from an earlier, larger refresh are turned off.
        for( int j = i ; j < m_createdItems.Count ; ++j)
        {
            m_createdItems[j].SetActive(false);
        }
    }

    public virtual void Init()
    {
    }

    public virtual void RefreshListContent( int index )
    {
        // Every entry gets the full data array and the clamped pool count, and it picks its own
        // part by index.
        m_createdItems[index].GetComponent<BaseListItem>().SetData( m_data );
        m_createdItems[index].GetComponent<BaseListItem>().InitItem(m_startPos, index, m_count, m_realCount, m_size, m_listType, m_loop);
    }

    public virtual void SwitchItemTemplate(GameObject newItemTemplate, int curIndex)
    {
        m_listItemTemplate = newItemTemplate;
    }
}
