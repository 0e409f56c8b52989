/*
 * Loads a unit's prefab, thumbnail and circle thumbnail from the bundle units/<device
 * key>/u<unitID> into a UnitAssetCollection. The option mask picks which kinds to read, and each
 * kind is read only when the collection lacks it. saveResouce maps an item key back to its kind by
 * its first letter. The last requested unit ID is kept, so getUnitResource returns assets of that
 * unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitBundleLoader : BundlerLoader {
	
	/// <summary>
	/// These are bit flags: NB is 2 | 4 = 6, meaning prefab and thumbnail, and ALL is 2 | 4 | 8 =
	/// 14.
	/// </summary>
	public enum UNIT_ASSET_TYPE
	{
		PREFAB = 2,
		THUMB = 4,
		NB = PREFAB | THUMB,
		CIRCLE = 8,
		ALL = PREFAB | THUMB | CIRCLE
	}
	
	public UnitBundleLoader()
	{
		m_unitAssets = new UnitAssetCollection();
	}	
	public UnitBundleLoader(MonoBehaviour mono, UnitAssetCollection unitAssets)
	{
		this.m_mono = mono;
		this.m_unitAssets = unitAssets;
	}
	
	public static readonly string PREFAB = "p"; 
	public static readonly string ATLAS = "a";
	public static readonly string ATLAS_MAT = "m";
	public static readonly string ATLAS_TEX = "at";
	public static readonly string THUMBNAIL = "t";
	public static readonly string CIRCLE = "c";
	protected UnitAssetCollection m_unitAssets;
	protected MonoBehaviour m_mono;
	
	protected uint m_unitID;
	
	private static readonly string m_folder = "units/" + EvbeDor.EvbeDorUtilities.GetDeviceTypeKey() + "/";
	
	protected override void saveResouce(string key, UnityEngine.Object asset)
	{
		m_unitAssets.setAsset(m_unitID, getTypeFromKey(key), asset);
	}
	
	public override void clear()
	{
		// After clear, getUnitResource looks up unit 0.
		m_unitID = 0;
		
		m_url = string.Empty;
		
		m_unitAssets.clear();
	}

	public IEnumerator loadUnitResource(uint unitID, int unitBundleOption = (int)UNIT_ASSET_TYPE.ALL
	                                    , bool overWrite = false
	                                    , bool isAsync = false
	                                    )
	{
		overWrite = false;
		
		m_unitID = unitID;
		// Unit 61 gives units/<device key>/u61; the ID is not padded here, unlike the item keys
		// below.
		string subPath = m_folder + BH6Constants.KEY_UNIT + m_unitID.ToString();
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, SetURL(subPath)).UntilDone;
		D.Log.Invoke("===load unit---- bundle from "+m_url);
		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadBundleFlow()).UntilDone;
				
		// The mask is tested per flag, so NB (6) reads the prefab and thumbnail but skips the
		// circle.
		if( (unitBundleOption & (int)UNIT_ASSET_TYPE.PREFAB) != 0)
		{
			if(overWrite || !m_unitAssets.doesExist(unitID, UNIT_ASSET_TYPE.PREFAB))
			{
			    // Item keys pad the ID to four digits, so unit 61 reads p0061, t0061 and c0061.
			    yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadAssetFlow(PREFAB + unitID.ToString("D4"), isAsync)).UntilDone;
				D.Log.Invoke("Loading prefab "+unitID);
			}
		}
		
		if( (unitBundleOption & (int)UNIT_ASSET_TYPE.THUMB) != 0)
		{
			if(overWrite || !m_unitAssets.doesExist(unitID, UNIT_ASSET_TYPE.THUMB))
			{
			    yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadAssetFlow(THUMBNAIL + unitID.ToString("D4"), isAsync)).UntilDone;
				D.Log.Invoke("Loading thumbnail"+unitID);
			}
		}
		
		if( (unitBundleOption & (int)UNIT_ASSET_TYPE.CIRCLE) != 0)
		{
			if(overWrite || !m_unitAssets.doesExist(unitID, UNIT_ASSET_TYPE.CIRCLE))
			{
				yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, loadAssetFlow(CIRCLE + unitID.ToString("D4"), isAsync)).UntilDone;
				D.Log.Invoke("Loading circle thumbnail"+unitID);
			}
		}

		
		yield return UnityExtensions.CoroutineExtensions.StartTask(m_mono, unloadAssetFlow()).UntilDone;
		yield return null;
	}

	/// <summary>
	/// Returns null when the collection is missing; otherwise returns what the collection holds for
	/// m_unitID.
	/// </summary>
	public UnityEngine.Object getUnitResource(UNIT_ASSET_TYPE type)
	{
		if(m_unitAssets == null)
			return null;
		return m_unitAssets.getAsset(m_unitID, type);
	}
	
	/// <summary>
	/// Keys whose first letter is none of p, t or c are filed as PREFAB.
	/// </summary>
	private UNIT_ASSET_TYPE getTypeFromKey(string key) 
	{
		switch(key[0])
		{
		case 'p':
			return UNIT_ASSET_TYPE.PREFAB;
		case 't':
			return UNIT_ASSET_TYPE.THUMB;
		case 'c':
			return UNIT_ASSET_TYPE.CIRCLE;
		}
		
		return UNIT_ASSET_TYPE.PREFAB;
	}
}
