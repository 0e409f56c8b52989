/*
 * Caches globally shared assets in one collection, keyed by asset name and bundle item, and
 * creates that collection when the component wakes. Lookups and removals read and change that
 * collection directly. Loading one asset runs as a coroutine task that gives the same collection
 * to a bundle loader, and it loads only when the pair is not already cached.
 */
using System;
using System.Collections;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class GlobalAssetService : CSingleton
{
    protected GlobalAssetCollection m_global_assets;

    public GlobalAssetService(){}

    private void
    Awake()
    {
        m_global_assets = new GlobalAssetCollection();
    }

    public UnityEngine.Object
    getAsset(string assetName, string bundleItem)
    {
        UnityEngine.Object object_return = null;
        if( m_global_assets != null ) {
            object_return = m_global_assets.getAsset( assetName, bundleItem );
        }
        
        return object_return;
    }

    public bool
    isAssetLoaded(string assetName, string bundleItem)
    {
        return m_global_assets != null && m_global_assets.doesExist( assetName, bundleItem );
    }

    public bool
    isNotLoaded()
    {
        // Reports not loaded both before Awake has created the collection and when the collection
        // is empty.
        return m_global_assets == null || m_global_assets.getAssetCnt() == 0;
    }

    public void
    Clear()
    {
        if( m_global_assets != null ) {
            m_global_assets.clear();    
        }
    }

    public void
    Clear(string assetName, string bundleItem)
    {
        m_global_assets.remove( assetName, bundleItem );
    }

    public void
    Clear(string assetName)
    {
        m_global_assets.remove( assetName );
    }

    public Task
    generateSingleFlow(string asssetName, string bundleItem)
    {
        return new Task( this, loadSingleAssetFlow( asssetName, bundleItem ), false );
    }

    public IEnumerator       
    loadSingleAssetFlow(string asssetName, string bundleItem)
    {
        var loader = new GlobalBundleLoader(this, m_global_assets);
        // Only a missing name and item pair starts a load; an asset that is already cached skips
        // straight to the final yield.
        if( !m_global_assets.doesExist( asssetName, bundleItem ) )
        {
            yield return this.StartTask( loader.loadGlobalResource( asssetName, bundleItem, false ) ).UntilDone;
        }
        yield return null;
    }
}
