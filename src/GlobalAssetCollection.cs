/*
 * Keeps loaded objects in two levels, mapping each asset name to a map of item key to object. A
 * name mapped to null is a placeholder for an asset known to be empty. isEmpty(name) and
 * doesExist(name) report a placeholder as present, while doesExist(name, item) returns false and
 * getAsset returns null for it.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalAssetCollection {
	
	private Dictionary<string, Dictionary<string, Object>> m_collection;
	/// <summary>
	/// These are the asset names used as the outer key.
	/// </summary>
	public const string SPLASH_ASSETS = "g1";
	public const string HUD_ASSETS = "g2";
	public const string OTHER_ASSETS = "g3";
	public const string LOCALIZATION = "g4";
	
	public GlobalAssetCollection() 
	{
		m_collection = new Dictionary<string, Dictionary<string, Object>>();
	}
	
	public Object getAsset(string assetName, string bundleItem) 
	{
		if(m_collection.ContainsKey(assetName))
		{
			if(m_collection[assetName] == null) return null;
			if(!m_collection[assetName].ContainsKey(bundleItem))  return null;
			
			return m_collection[assetName][bundleItem];
		}
		else 
		{
			return null;
		}
	}
	
	/// <summary>
	/// Counts asset names, placeholders included.
	/// </summary>
	public int getAssetCnt()
	{
		if(m_collection == null) return 0;
		return m_collection.Count;
	}
	
	public int getAssetCnt(string assetName)
	{
		if(m_collection == null) return 0;
		if(!m_collection.ContainsKey(assetName)) return 0;
		if(m_collection[assetName] == null) return 0;
		return m_collection[assetName].Count;
	}
	
	public void remove(string assetName, string bundleItem) 
	{
		if(m_collection.ContainsKey(assetName))
		{
			if(m_collection[assetName] != null)
			{
				if(m_collection[assetName].ContainsKey(bundleItem))
				{
					D.Log.Invoke("removing type " + assetName + " " + bundleItem);
					// Removing the last item also drops the asset name, so an emptied entry never
					// lingers; a placeholder name is left untouched.
					m_collection[assetName][bundleItem] = null;
					m_collection[assetName].Remove(bundleItem);
				}
				if(m_collection[assetName].Count <= 0)
				{
					D.Log.Invoke("removing unit " + assetName);
					m_collection[assetName] = null;
					m_collection.Remove(assetName);
				}
			}
		}
	}
	
	public void remove(string assetName) 
	{
		if(m_collection.ContainsKey(assetName))
		{
			m_collection[assetName] = null;
			m_collection.Remove(assetName);
		}
	}

	/// <summary>
	/// Marks a name as empty, replacing any items it already held.
	/// </summary>
	public void setAssetEmpty(string assetName)
	{
		if(!m_collection.ContainsKey(assetName))
		{
			m_collection.Add(assetName, null);
		}
		else 
		{
			if(m_collection[assetName] != null)
				m_collection[assetName] = null;
		}
	}
	
	public void setAsset(string assetName, string bundleItem, UnityEngine.Object asset)
	{
		// Null objects are ignored, so a failed load never creates an entry. Unity's null check
		// also treats destroyed objects as null.
		if(asset == null)
			return;
		
		if(!m_collection.ContainsKey(assetName))
		{
			Dictionary<string, Object> unit = new Dictionary<string, Object>();
			unit.Add(bundleItem, asset);
			m_collection.Add(assetName, unit);
		}
		else 
		{
			// A placeholder is replaced by a new map holding this item, so setting an asset clears
			// the empty mark.
			if(m_collection[assetName] == null)  
			{
				Dictionary<string, Object> unit = new Dictionary<string, Object>();
				unit.Add(bundleItem, asset);
				m_collection[assetName] = unit;
			}
			else 
			{
				if(m_collection[assetName].ContainsKey(bundleItem))
				{
					m_collection[assetName][bundleItem] = asset;
				}
				else 
				{
					m_collection[assetName].Add(bundleItem, asset);
				}
			}
			
		}
	}
	
	public bool isEmpty(string assetName)
	{
		if(m_collection.ContainsKey(assetName) && m_collection[assetName] == null) return true;
		return false;
	}
	
	public bool doesExist(string assetName, string bundleItem)
	{
		if(m_collection.ContainsKey(assetName))
		{
			if(m_collection[assetName] != null)
			{
				if(m_collection[assetName].ContainsKey(bundleItem))
				{
					return true;
				}  
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns true for placeholders too, unlike the two-argument overload.
	/// </summary>
	public bool doesExist(string assetName)
	{
		if(m_collection.ContainsKey(assetName))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns true only when there are no names at all; a placeholder counts as a name.
	/// </summary>
	public bool isEmpty() 
	{
		if (m_collection == null || m_collection.Count <= 0) return true;
		return false;
	}
	
	public void clear()
	{
		if(m_collection != null) m_collection.Clear();
	}
}
