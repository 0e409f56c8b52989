/*
 * Caches loaded Unity objects per unit id and asset type in a two-level dictionary. A unit key can
 * map to null, which marks the unit empty. setAssetEmpty(unitID) creates that state and
 * isEmpty(unitID) reports it, while doesExist(unitID) still returns true; setAsset replaces the
 * null with a fresh inner dictionary. getAsset and the counters treat missing and null entries
 * alike, returning null or 0.
 */
using System;
using System.Collections.Generic;

public class UnitAssetCollection
{
	#region member

	/// <summary>
	/// Outer key is the unit id, and the inner dictionary maps asset type to object; an inner value
	/// can be null after setAssetEmpty(unitID, type).
	/// </summary>
	private Dictionary<uint, Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object>> m_collection;

	#endregion

	public UnitAssetCollection ()
	{
		m_collection = new Dictionary<uint, Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object>>();
	}

	public UnityEngine.Object getAsset (uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE type)
	{	
		
		if (m_collection.ContainsKey(unitID))
		{
			if (m_collection[unitID] == null)
			{
				return null;
			}
			
			if ( ! m_collection[unitID].ContainsKey(type))
			{
				return null;
			}
				
			return m_collection[unitID][type];
		}		
		return null;
	}
	
	public List<uint> getAssetKeys()
	{
		// Returns a copy, so the collection can change while the caller walks the list.
		return new List<uint>(m_collection.Keys);
	}

	//
	// Count
	//
	public int getAssetCnt()
	{
		if(m_collection == null) return 0;
		return m_collection.Count;
	}
	
	 
	public int getAssetCnt(uint unitID)
	{
		if(m_collection == null) return 0;
		if(!m_collection.ContainsKey(unitID)) return 0;
		if(m_collection[unitID] == null) return 0;
		// Counts type keys, including ones whose object setAssetEmpty has nulled.
		return m_collection[unitID].Count;
	}
	
	//
	// remove
	//
	public void remove(uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE type)
	{
		if(m_collection.ContainsKey(unitID))
		{
			if(m_collection[unitID] != null && m_collection[unitID].ContainsKey(type))
			{
				D.Log ("removing type " + unitID + " " + type);
				m_collection[unitID][type] = null;
				m_collection[unitID].Remove(type);
			}
			
			
			// Also drops a unit that was marked empty with null, or whose last type was just
			// removed: after setAsset(5, A, x), calling remove(5, A) removes unit 5 entirely.
			if(m_collection[unitID] == null || m_collection[unitID].Count <= 0)
			{
				D.Log ("removing unit " + unitID);
				m_collection[unitID] = null;
				m_collection.Remove(unitID);
			}
		}
	}
	
	
	public void remove(uint unitID)
	{
		if(m_collection.ContainsKey(unitID))
		{
			m_collection[unitID] = null;
			m_collection.Remove(unitID);	
		}
	}

	public void setAssetEmpty(uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE type)
	{
		if(m_collection == null) return;
		// The type key stays with a null value, so doesExist(unitID, type) remains true while
		// getAsset returns null.
		if(m_collection.ContainsKey(unitID) && m_collection[unitID] != null && m_collection[unitID].ContainsKey(type) && m_collection[unitID][type] != null) m_collection[unitID][type] = null;
	}
	
	public void setAssetEmpty(uint unitID)
	{
		// Marking a unit empty discards its inner dictionary, and every asset in it, but keeps the
		// unit key.
		if(!m_collection.ContainsKey(unitID)) m_collection.Add(unitID, null);
		else if(m_collection[unitID] != null) m_collection[unitID] = null;
	}
	
	public void setAsset (uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE type, UnityEngine.Object asset)
	{		
		// Unity's null check also rejects destroyed objects, so they are never stored.
		if(asset == null) return;		
		if(!m_collection.ContainsKey(unitID))
		{
			Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object> tmp = new Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object>();
			tmp.Add(type, asset);
			
			m_collection.Add(unitID, tmp);
		}
		else if((m_collection[unitID]) == null) 
		{
			Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object> tmp = new Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object>();
			tmp.Add(type, asset);
			
			m_collection[unitID] = tmp;
		}
		else if((m_collection[unitID]).ContainsKey(type))
		{
			m_collection[unitID][type] = asset;
		}
		else m_collection[unitID].Add(type, asset);
	}
	
	public bool isEmpty (uint unitID)
	{
		return m_collection.ContainsKey(unitID) && (m_collection[unitID] == null);
	}
	
	public bool doesExist (uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE type)
	{
		if (m_collection.ContainsKey(unitID) && (m_collection[unitID] != null) && m_collection[unitID].ContainsKey(type) ) return true;
		return false;
	}
	
	public bool doesExist (uint unitID)
	{
		if (m_collection.ContainsKey(unitID) ) return true;
		return false;
	}
	
	public bool isEmpty()
	{
		// Empty-marked units still count, so this stays false while only null entries remain.
		return m_collection == null || (m_collection.Count <= 0);
	}
	
	public void clear()
	{
		// Empties each non-null inner dictionary first, then the outer one.
		if(m_collection != null)
		{
			foreach(KeyValuePair<uint, Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object>> kvp in m_collection)
			{
				Dictionary<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object> dict = kvp.Value;
				if(dict == null) continue;
				foreach(KeyValuePair<UnitBundleLoader.UNIT_ASSET_TYPE, UnityEngine.Object> kvp2 in dict)
				{
					UnityEngine.Object obj = kvp2.Value;
					obj = null;
				}			
				dict.Clear();
				dict = null;
			}
			m_collection.Clear();
		}		
	}

}
