/*
 * Holds loaded unit assets in a UnitAssetCollection and fills it through UnitBundleLoader
 * coroutines, wrapped in Task objects or run with StartTask. The collection is created in Awake
 * through init, and again by generateListLoadTask if it is still null. The query methods treat a
 * null collection as empty, while removing by ID and loadSingleUnitFlow use it directly and need
 * it to exist.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class UnitAssetService : CSingleton {
	//------------------------------------
	protected UnitAssetCollection m_unitAssets;
	
	//------------------------------------
	[SerializeField] protected int m_parallelLoadingCnt = 10;
	
	//------------------------------------------------------------------

	void Awake() {
		init();
	}

	/// <summary>
	/// Replaces the collection, dropping every asset held before.
	/// </summary>
	public void init() {
		m_unitAssets = new UnitAssetCollection();
	}

	public Object getAsset(uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB) {
		Object asset = null;
		if (m_unitAssets != null) {
			asset = m_unitAssets.getAsset(unitID, assetType);
		}
		return asset;
	}

	public List<uint> getAssetKeys() {
		// Returns an empty list when no collection exists.
		List<uint> assetKeys = new List<uint>();;

		if (m_unitAssets != null) {
			assetKeys = m_unitAssets.getAssetKeys();
		}
		return assetKeys;
	}

	public bool isUnitLoaded(uint unitID, UnitBundleLoader.UNIT_ASSET_TYPE assetType) {
		return (m_unitAssets != null) && (m_unitAssets.doesExist(unitID, assetType)); 
	}

	public bool isUnitLoaded(uint unitID) {
		return (m_unitAssets != null) && (m_unitAssets.doesExist(unitID)); 
	}
	public bool isNotLoaded() {
		// True when no collection exists or it holds no assets.
		return (m_unitAssets == null) || (m_unitAssets.getAssetCnt() == 0);
	}
	
	public void Clear() {
		if (m_unitAssets != null) {
			m_unitAssets.clear();
		}
	}
	public void Clear(uint unitId, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.ALL) {
		// Has no null check, so init must have run first; by default it passes ALL as the asset
		// type.
		m_unitAssets.remove(unitId, assetType);
	}
	
	/// <summary>
	/// Creates the collection on demand so every flow has one to check, then builds one Task per
	/// unit ID in list order.
	/// </summary>
	public List<Task> generateListLoadTask(List<uint> unitList, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false) {
		if (m_unitAssets == null) {
			m_unitAssets = new UnitAssetCollection();
		}
		
		List<Task> taskList = new List<Task>();
		foreach(uint unit in unitList) {
			taskList.Add(new Task(this, loadSingleUnitFlow(unit, assetType, overWrite, isAsync)));			
		}
		
		return taskList;
	}
	
	public Task generateSingleFlow(uint unitId, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false)
	{
		return new Task(this, loadSingleUnitFlow(unitId, assetType, overWrite, isAsync));
	}

	/// <summary>
	/// Loads in multiple units one after another.
	/// </summary>
	public IEnumerator loadMultipleUnits(List<uint> unitList, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false) {
		foreach(uint unitId in unitList) {
			yield return this.StartTask(loadSingleUnitFlow(unitId, assetType, overWrite, isAsync)).UntilDone;
		}
	}
	
	public IEnumerator loadSingleUnitFlow(uint munitId, UnitBundleLoader.UNIT_ASSET_TYPE assetType = UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, bool overWrite = false, bool isAsync = false) {
		
		// A new loader for each call, given this service and the shared collection.
		UnitBundleLoader loader = new UnitBundleLoader(this, m_unitAssets);
		// The existence check runs before the loader sees overWrite, so an asset already held is
		// not reloaded even when overWrite is true.
		if (!m_unitAssets.doesExist(munitId, assetType)) {
			yield return this.StartTask(loader.loadUnitResource(munitId, (int)assetType, overWrite, isAsync)).UntilDone;
		}
		
		yield return null;
	}
	//------------------------------------------------------------------
}
