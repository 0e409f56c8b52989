/*
 * Stores loaded objects in two levels: an asset name maps to a table of bundle items. A name
 * mapped to null instead of a table marks it as empty. setAssetEmpty creates that mark,
 * isEmpty(name) detects it, and setAsset replaces it with a fresh table. Name-only checks and
 * counts include names that carry the mark.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalAssetCollection
{
	public const string SPLASH_ASSETS = "g1";
	public const string HUD_ASSETS = "g2";
	public const string OTHER_ASSETS = "g3";
	public const string LOCALIZATION = "g4";

	private Dictionary<string, Dictionary<string, Object>> m_collection;

	public GlobalAssetCollection()
	{
		m_collection = new Dictionary<string, Dictionary<string, Object>>();
	}
	
	/// <summary>
	/// Returns null alike for an unknown name, an empty-marked name or a missing item.
	/// </summary>
	public Object getAsset(string assetName, string bundleItem)
	{
		if (m_collection.ContainsKey(assetName))
		{
			if (m_collection[assetName] == null)
			{
				return null;
			}
			
			if (false == m_collection[assetName].ContainsKey(bundleItem))
			{
				return null;
			}
			
			return m_collection[assetName][bundleItem];
		}

		return null;
	}

	public int getAssetCnt()
	{
		if (m_collection == null) return 0;

		return m_collection.Count;
	}
	
	/// <summary>
	/// Returns 0 both for unknown names and for empty-marked names.
	/// </summary>
	public int getAssetCnt(string assetName)
	{
		if (m_collection == null) return 0;

		if (m_collection.ContainsKey(assetName) == false) return 0;

		if (m_collection[assetName] == null) return 0;

		return m_collection[assetName].Count;
	}

	/// <summary>
	/// Drops the name too once its table is empty or null, so this also clears an empty mark; for
	/// example, after setAsset("g1","a",x), remove("g1","a") leaves no "g1" entry.
	/// </summary>
	public void remove(string assetName, string bundleItem)
	{
		if (m_collection.ContainsKey(assetName) == false) return;
		
		if (m_collection[assetName] != null && m_collection[assetName].ContainsKey(bundleItem))
		{
			D.Log("removing type " + assetName + " " + bundleItem);
			m_collection[assetName][bundleItem] = null;
			m_collection[assetName].Remove(bundleItem);
		}
		if (m_collection[assetName] == null || m_collection[assetName].Count <= 0)
		{
			D.Log("removing unit " + assetName);
			m_collection[assetName] = null;
			m_collection.Remove(assetName);
		}
	}

	public void remove(string assetName)
	{
		if (m_collection.ContainsKey(assetName) == false) return;
		
		m_collection[assetName] = null;
		
		m_collection.Remove(assetName);
	}

	/// <summary>
	/// Marks the name as empty and discards any items already stored under it.
	/// </summary>
	public void setAssetEmpty(string assetName)
	{
		if (m_collection.ContainsKey(assetName) == false)
		{
			m_collection.Add(assetName, null);
		}
		else
		{
			if (m_collection[assetName] != null)
			{
				m_collection[assetName] = null;
			}
		}
	}

	public void setAsset(string assetName, string bundleItem, Object asset)
	{
		// Unity's overloaded == also treats destroyed objects as null, so those are skipped too.
		if (asset == null)
		{
			return;
		}
		
		if (m_collection.ContainsKey(assetName) == false)
		{
			Dictionary<string, Object> newType = new Dictionary<string, Object>();
			newType.Add(bundleItem, asset);
			m_collection.Add(assetName, newType);
		}
		else
		{
			if (m_collection[assetName] == null)
			{
				Dictionary<string, Object> newType = new Dictionary<string, Object>();
				newType.Add(bundleItem, asset);
				m_collection[assetName] = newType;
			}
			else
			{
				if (m_collection[assetName].ContainsKey(bundleItem))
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
		// True only for the null mark, not for a name whose table exists but holds no items.
		return (m_collection.ContainsKey(assetName) && (m_collection[assetName] == null));
	}

	public bool doesExist(string assetName, string bundleItem)
	{
		if (m_collection.ContainsKey(assetName) && 
            (m_collection[assetName] != null) && 
		    (m_collection[assetName].ContainsKey(bundleItem)))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// True for empty-marked names as well as for loaded ones.
	/// </summary>
	public bool doesExist(string assetName)
	{
		if (m_collection.ContainsKey(assetName))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public bool isEmpty()
	{
		return !((m_collection != null) && (m_collection.Count > 0));
	}

	public void clear()
	{
		if (m_collection != null)
		{
			m_collection.Clear();
		}
	}
}
