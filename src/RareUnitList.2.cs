/*
 * Fills pooled thumbnail slots with the icons of selected units whose rarity tier exceeds 2, in
 * list order, and hides every leftover slot.
 */
using UnityEngine;
using UnityExtensions;

public class RareUnitList : UnitSelectedList
{
	private System.Collections.Generic.List<Unit> rareunitList;

	// Use this for initialization
	void Start()
	{
		DisplaySelectedList();
	}

	public override void DisplaySelectedList()
	{
		if (m_pool.Count > 0)
		{
			int index = 0;
			for (int i = 0; i < selectedList.Count; i++)
			{
				// Example: tiers 1, 3 and 4 fill slots 0 and 1, and slot 2 onward is hidden.
				if (selectedList[i].getMetaUnit().RarityTier > 2)
				{
					m_pool[index].SetActive(true);
					UITexture unitTexture = m_pool[index].GetComponentInChildren<UITexture>();
					if (unitTexture != null)
					{
						unitTexture.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(selectedList[i]));
					}
					index++;
				}
			}
			for (int j = index; j < m_pool.Count; j++)
			{
				m_pool[j].SetActive(false);
			}
		}
	}
}
