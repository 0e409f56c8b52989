/*
 * Lays team menu items out in a row or column, reusing item objects already created and hiding any
 * surplus. CreateList sets the spacing to m_displayW + m_gapW, 382 + 20 = 402.
 */
using UnityEngine;
using UnityExtensions;

public class TeamMenuListHandler : DList
{
    [SerializeField] 
    private int m_displayW = 382 * 1;
    
    [SerializeField] 
    private int m_gapW = 20;

    /// <summary>
    /// The item index placed at offset zero.
    /// </summary>
    private int m_startIndex;

    /// <summary>
    /// Left empty so this handler's own creation path through CreateList is used.
    /// </summary>
    public override void Init()
    {
        
    }

    public override void RefreshList(int count)
    {
        int i = 0;
        for (; i < count; ++i)
        {
            GameObject itemObj = null;
            SwitchItemTemplate(m_listItemTemplate, i);
            if (m_createdItems.Count > i)
            {
                itemObj = m_createdItems[i];
            }
            else
            {
                itemObj = Instantiate(m_listItemTemplate) as GameObject;
                m_createdItems.Add(itemObj);
            }
            
			// Positions are relative to the start index: with startIndex 2 and a horizontal list
			// of size 402, item 0 sits at x = -804 and item 2 at x = 0.
			int idx = i - m_startIndex;
            float x = m_size * idx * (m_listType == ListType.ListType_Horizontal ? 1 : 0);
            float y = -m_size * idx * (m_listType == ListType.ListType_Horizontal ? 0 : 1);
            
            itemObj.transform.parent = this.transform;
            itemObj.transform.localPosition = Vector3.zero;
            itemObj.transform.localPosition += new Vector3(x, y, 0);
            itemObj.transform.localScale = Vector3.one;
            itemObj.SetActive(true);

            itemObj.name = i.ToString();
            
            RefreshListContent(i);
        }

        // Items beyond count stay created for reuse but are hidden.
        for (int j = i ; j < m_createdItems.Count ; ++j)
        {
            m_createdItems[j].SetActive(false);
        }
        
    }

    /// <summary>
    /// m_startIndex is stored before base.CreateList so later RefreshList calls place items around
    /// it.
    /// </summary>
    public void CreateList(int displayCount, int realCount, ListType listType , bool isloop, int startIndex = 0)
	{
        m_startIndex = startIndex;
		base.CreateList(displayCount, realCount, m_displayW + m_gapW, listType, isloop);
	}
}
