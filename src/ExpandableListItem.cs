/*
 * Forwards an item's own name and open or close request to the ExpandableItemList on m_List; the
 * two coroutines are overridable animations whose base versions end after one frame.
 */
using UnityEngine;
using System.Collections;

public class ExpandableListItem : BaseDynamicSizeListItem {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void ItemStartResize(bool expand)
	{
		m_List.GetComponent<ExpandableItemList>().OnItemStartResize( gameObject.name, expand );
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
