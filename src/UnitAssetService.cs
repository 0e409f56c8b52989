/*
 * Keeps loaded unit assets in one UnitAssetCollection, looked up by unit id and asset type, and
 * builds coroutines that load missing ones through a UnitBundleLoader. Lookups return null, an
 * empty list or false until the collection exists. Loads can run one unit after another or be
 * wrapped in Task objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class UnitAssetService : CSingleton
{
#region members

	protected UnitAssetCollection m_unitAssets;
	[SerializeField]
	protected int m_parallelLoadingCnt = 10;
#endregion

	public UnitAssetService(){}
	
#region init_n_load	

	void Awake()
	{
		init();
	}
	public void init()
	{
		m_unitAssets = new UnitAssetCollection();
	}

	/// <summary>
	/// Returns null while the collection has not been created; otherwise the collection decides.
	/// </summary>
	public Object getAsset( uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB )
	{
		Object retVal = null;
		if( m_unitAssets != null )
		{
			retVal = m_unitAssets.getAsset( unitID, assetType );
		}
		return retVal;
	}

	public List<uint> getAssetKeys()
	{
		List<uint> retVal = new List<uint>(); 
		if( m_unitAssets != null )
		{
			retVal = m_unitAssets.getAssetKeys();
		}
		return retVal;
	}

	public bool isUnitLoaded( uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE assetType )
	{
		return m_unitAssets!= null && m_unitAssets.doesExist( unitID, assetType );
	}

	public bool isUnitLoaded( uint unitID )
	{
		return m_unitAssets != null && m_unitAssets.doesExist( unitID );
	}

	public bool isNotLoaded()
	{
		return m_unitAssets == null || m_unitAssets.getAssetCnt() == 0;
	}

	public void Clear()
	{
		if( m_unitAssets != null )
		{
			m_unitAssets.clear();
		}
	}
	public void Clear( uint unitId, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.ALL  )
	{
		m_unitAssets.remove( unitId, assetType );
	}

	/// <summary>
	/// Creates the collection if needed, then builds one Task per id in list order; a repeated id
	/// gets a Task of its own.
	/// </summary>
	public List<Task> generateListLoadTask( List<uint> unitList, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false )
	{
		if( null == m_unitAssets )
		{
			m_unitAssets = new UnitAssetCollection();
		}
		List<Task> retVal = new List<Task>();
		foreach( uint unitId in unitList )
		{
			retVal.Add( new Task( this, loadSingleUnitFlow( unitId, assetType , overWrite, isAsync ), false ) );
		}

		return retVal;
	}

	public Task generateSingleFlow( uint unitId, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false )
	{
		return new Task( this, loadSingleUnitFlow( unitId, assetType, overWrite, isAsync ), false );
	}

	/// <summary>
	/// Being an iterator, nothing here runs until the flow is first stepped, so the existence check
	/// sees the collection as it is then, and the collection must exist by that time. Each run uses
	/// a fresh loader writing into the shared collection.
	/// </summary>
	public IEnumerator loadSingleUnitFlow( uint munitId, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false )
	{
		UnitBundleLoader loader = new UnitBundleLoader( this, m_unitAssets );
		
		// An asset already present is never reloaded, even with overWrite set; overWrite reaches
		// the loader only when the asset is missing.
		if( !m_unitAssets.doesExist( munitId, assetType ) )
		{
			yield return this.StartTask( loader.loadUnitResource( munitId, (int)assetType, overWrite, isAsync ) ).UntilDone;
		}

		yield return null;
	}
	
	/// <summary>
	/// Loads one unit after another, each finished before the next starts.
	/// </summary>
	public IEnumerator loadMultipleUnits( List<uint> unitList, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false )
	{
		foreach( uint unitId in unitList )
		{
			yield return this.StartTask( loadSingleUnitFlow( unitId, assetType, overWrite, isAsync ) ).UntilDone;
		}
		
		yield return null;
	}
#endregion
}
