/*
 * Shows thumbnails of the selected units whose rarity tier is above 2. They fill pooled slots in
 * order, and the slots left over are hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityExtensions;

public class RareUnitList : UnitSelectedList 
{
	List<Unit> rareunitList;
	
	void Start () 
	{
	   DisplaySelectedList();
	}

	public override void DisplaySelectedList()
	{
	    // With an empty pool there are no slots to fill.
	    if( m_pool.Count <= 0 )
		{
			return;
		}
		
		//unitの数だけ画像を表示
		int index=0;
		UITexture unitTexture=null;
		for(int i=0;i<UnitSelectedList.selectedList.Count;i++)
	    {
			if( UnitSelectedList.selectedList[i].getMetaUnit().RarityTier > 2 )
			{
		     m_pool[index].SetActive(true);
		     unitTexture = m_pool[index].GetComponentInChildren<UITexture>();
		     if(unitTexture != null)
			      unitTexture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(UnitSelectedList.selectedList[i]), false);       
		     // index advances only for matching units, so they pack into the first slots: tiers 1,
		     // 3, 5 fill slots 0 and 1 and hide the rest.
		     index++;
			}
		}
		for( int i = index ; i < m_pool.Count; i++)
			m_pool[i].SetActive(false);
	}
}
