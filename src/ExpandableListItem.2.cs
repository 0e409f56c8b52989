/*
 * Base for an item that can grow or shrink. ItemStartResize hands its GameObject name to the
 * ExpandableItemList on m_List, and subclasses override the two coroutines to animate.
 */
using UnityEngine;
using System.Collections;

public class ExpandableListItem : BaseDynamicSizeListItem
{
	// Use this for initialization
	void Start ()
    {
	}

    // Update is called once per frame
    void Update ()
    {
	}

    public void ItemStartResize(bool expand)
    {
        m_List.GetComponent<ExpandableItemList>().OnItemStartResize(this.gameObject.name, expand);
    }

    public virtual IEnumerator ExpandItemCoroutine()
    {
        yield return null;
    }

    public virtual IEnumerator CloseItemCoroutine()
    {
        yield return null;
    }
}
