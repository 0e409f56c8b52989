/*
 * Base component for pooled list items: InitItem stores the data index, which the list later
 * shifts before calling UpdateItem.
 */
using UnityEngine;

public class BaseDynamicSizeListItem : MonoBehaviour
{
    [SerializeField]
    protected GameObject m_List;

    public int m_dataIndex;
    
    public virtual void SetData(params object[] data)
    {
    }

    public virtual void InitItem(int index)
    {
        m_dataIndex = index;
    }
    
    public virtual void UpdateItem()
    {
        
    }
}
