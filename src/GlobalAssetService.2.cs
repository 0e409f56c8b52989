/*
 * Thin service over a GlobalAssetCollection, keyed by asset name and bundle item. Lookups and
 * checks treat a missing collection as empty. Loads run through a GlobalBundleLoader that fills
 * the same collection, and only entries not already present are loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class GlobalAssetService : CSingleton
{
    protected GlobalAssetCollection m_global_assets;

    public GlobalAssetService() : base()
    {
    }

    void Awake()
    {
        m_global_assets = new GlobalAssetCollection();
    }

    public UnityEngine.Object getAsset(string assetName, string bundleItem)
    {
        UnityEngine.Object retAsset = null;
        if(m_global_assets != null)
        {
            retAsset = m_global_assets.getAsset(assetName, bundleItem);
        }

        return retAsset;
    }

    public bool isAssetLoaded(string assetName, string bundleItem)
    {
        return (m_global_assets != null) && m_global_assets.doesExist(assetName, bundleItem);
    }

    public bool isNotLoaded()
    {
        // True before Awake has run or when the collection holds no assets.
        return ((m_global_assets == null) || (m_global_assets.getAssetCnt() == 0));
    }

    public void Clear()
    {
        if(m_global_assets != null)
        {
            m_global_assets.clear();
        }
    }

    public void Clear(string assetName, string bundleItem)
    {
        m_global_assets.remove(assetName, bundleItem);
    }

    public void Clear(string assetName)
    {
        m_global_assets.remove(assetName);
    }

    /// <summary>
    /// Generates an async root task to load a single asset.
    /// </summary>
    /// <returns>The single global asset flow.</returns>
    /// <param name="asssetName">Asssetname.</param>
    /// <param name="bundleItem">Bundlename.</param>
    public EvbeDor.Task generateSingleFlow(string asssetName, string bundleItem)
    {
        return new EvbeDor.Task(this, loadSingleAssetFlow(asssetName, bundleItem), false);
    }

    public IEnumerator loadSingleAssetFlow(string asssetName, string bundleItem)
    {
        // The loader shares this service's collection, so assets it loads become visible to
        // getAsset and isAssetLoaded.
        GlobalBundleLoader loader = new GlobalBundleLoader(this, m_global_assets);

        if(!m_global_assets.doesExist(asssetName, bundleItem))
            yield return this.StartTask(loader.loadGlobalResource(asssetName, bundleItem, false)).UntilDone;

        yield return null;
    }

}
