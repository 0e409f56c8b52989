/*
 * Keeps the static list of units picked as materials, shared by every instance and subclass, and
 * draws it into a grid of pooled thumbnail objects. Each enable builds the pool once and then
 * redraws. The static rareUnit flag stays true while any selected unit has a rarity tier above 2.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;

public class UnitSelectedList : MonoBehaviour
{
	public GameObject m_unit;
	public Transform m_startpos;
	public Transform m_parent;

	public float m_gap;
	public float m_hgap;

	public int m_width = 5;
	public int m_height = 5;

	protected List<GameObject> m_pool = new List<GameObject>();
	public static List<Unit> selectedList = new List<Unit>();

	public static bool rareUnit = false;
	
	protected virtual void OnEnable()
	{		
		if(m_unit != null)
		{
			// The template is hidden so only its clones appear.
			m_unit.SetActive(false);
		}
		
		Init();
		DisplaySelectedList();
	}
	
	/// <summary>
	/// Adds width * height pooled visuals on the first enable and reuses them afterwards, e.g. 5 * 5
	/// adds 25 once.
	/// </summary>
	public virtual void Init()
	{
		if(m_pool.Count > 0)
		{
			return;
		}
		for(int h = 0; h < m_height; h++)
		{
			for(int w = 0; w < m_width; w++)
			{
				GameObject newUnit = CreateUnitVisual();								
				newUnit.transform.localPosition = m_startpos.localPosition + new Vector3(w*m_gap, -(h*m_hgap),0);
				m_pool.Add(newUnit);
			}
		}
	}	
	
	/// <summary>
	/// Clones start inactive. The scale is reset because reparenting keeps the world scale.
	/// </summary>
	protected GameObject CreateUnitVisual()
	{
		GameObject newUnit = (GameObject)Object.Instantiate(m_unit);
		newUnit.transform.parent = m_parent;
		newUnit.transform.localScale = Vector3.one;
		newUnit.SetActive(false);
		return newUnit;
	}

	/// <summary>
	/// Does not check for duplicates; tier 3 and above marks the selection as rare.
	/// </summary>
	public static void AddUnitToList(Unit data)
	{
		if(data.getMetaUnit().RarityTier > 2)
		{
			rareUnit = true;
		}

		selectedList.Add(data);
	}
	
	public static void RemoveUnitFromList(Unit data)
	{
		if(selectedList.Count < 1)
		{
			return;
		}
			
		selectedList.Remove(data);
		
		// The flag is recomputed from the remaining units rather than simply cleared.
		rareUnit = false;
		
		for(int i = 0; i < selectedList.Count; ++i)
		{
			if(selectedList[i].getMetaUnit().RarityTier > 2)
			{
				rareUnit = true;
			}
		}
	}
	
	public static void ClearList()
	{
		rareUnit = false;
		
		selectedList.Clear();
	}

	/// <summary>
	/// Shows one pool slot per selected unit, in order, and hides the rest. The selection is
	/// therefore expected to fit within m_width * m_height slots.
	/// </summary>
	public virtual void DisplaySelectedList()
	{
		if(m_pool.Count <= 0)
		{
			return;
		}

		for(int i = 0; i < selectedList.Count; ++i)
		{
			m_pool[i].SetActive(true);
			
			UITexture unitTexture = m_pool[i].GetComponentInChildren<UITexture>();
			if ( unitTexture != null )
			{
				unitTexture.SetTexture( 
				                       GameUtility.GetIconThumbnailTextureForUnit(selectedList[i]) );
			}
		}
		for(int i = selectedList.Count; i <  m_pool.Count; ++i)
		{
			m_pool[i].SetActive(false);
		}	
	}
}
