/*
 * Caches asset bundle loads by a path-plus-name key, so repeated requests for one bundle share a
 * single Asset; it also loads directly from Resources. Cached bundles are unloaded one at a time
 * through UnLoadFromBundle. They are all unloaded at once whenever SceneService raises
 * OnPostSceneLoaded while this component is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class AssetService : EvbeDor.CSingleton
{
    private Dictionary<string, Asset> m_assetsMap = new Dictionary<string, Asset>();

    private void Awake()
    {

    }

    void OnEnable()
    {
        SceneService.OnPostSceneLoaded += UnLoadAllAssets;
    }

    void OnDisable()
    {
        SceneService.OnPostSceneLoaded -= UnLoadAllAssets;
    }

    public UnityEngine.Object LoadFromResource(string filePath, string fileName)
    {
        // A missing trailing slash is added, so "UI" and "UI/" resolve to the same Resources path;
        // an empty path loads from the Resources root.
        if (filePath != string.Empty && filePath[filePath.Length - 1] != '/')
        {
            filePath += "/";
        }

        return Resources.Load(filePath + fileName);
    }

    public Asset LoadFromBundle(string filePath, string fileName, bool fromStreamingAsset = false, List<string> specificAssets = null)
    {
        AssetKey assetKey = new AssetKey(filePath, fileName);
        return LoadFromBundle(assetKey, fromStreamingAsset, specificAssets);
    }

    public Asset LoadFromBundle(AssetKey assetKey, bool fromStreamingAsset = false, List<string> specificAssets = null)
    {
        // The key is built from the raw path with no slash added, so "UI"+"a" and "UI/"+"a" are
        // separate entries; a cache hit ignores fromStreamingAsset and specificAssets.
        if(m_assetsMap.ContainsKey(assetKey.GetKey()))
        {
            return m_assetsMap[assetKey.GetKey()];
        }
        else
        {
            Asset asset = new Asset(assetKey, fromStreamingAsset, specificAssets);
            m_assetsMap.Add(assetKey.GetKey(), asset);
            return asset;
        }
    }

    public void UnLoadFromBundle(string filePath, string fileName)
    {
        AssetKey assetKey = new AssetKey(filePath, fileName);
        UnLoadFromBundle(assetKey);
    }

    public void UnLoadFromBundle(AssetKey assetKey)
    {
        if(m_assetsMap.ContainsKey(assetKey.GetKey()))
        {
            Asset asset = m_assetsMap[assetKey.GetKey()];
            asset.Unload();
            m_assetsMap.Remove(assetKey.GetKey());
        }
        else
        {
            D.Warn("You try unload an asset that doesn't exist or has been unloaded already!");
        }
    }

    public void UnloadUnusedAssetsFromResource()
    {
        Resources.UnloadUnusedAssets();
    }

    private void UnLoadAllAssets(object[] param)
    {
        // The keys are copied first because removing entries while enumerating the dictionary
        // itself would throw.
        List<string> keys = m_assetsMap.Keys.ToList();
        foreach (string key in keys)
        {
            m_assetsMap[key].Unload();
            m_assetsMap.Remove(key);
        }
    }
}
