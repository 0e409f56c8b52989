/*
 * Loads Unity asset bundles through WWW and caches one loader per key. AssetService creates an
 * Asset for each AssetKey on the first request and returns that same Asset for later requests with
 * the key. Each Asset starts its download coroutine in its constructor, so the load is already
 * running when the caller receives it. Callers yield on UntilDone, which polls a done flag, and
 * then read Value (the bundle's main asset) or Values (the named assets). AssetGroup uses the same
 * URL and polling scheme but always loads a list of named assets. Every cached Asset is unloaded
 * and dropped after each scene load.
 */
using UnityEngine;
using EvbeDor;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Wraps one bundle download. m_done becomes true when the coroutine finishes, whether it succeeded
/// or failed, and Unload sets it back to false.
/// </summary>
public sealed class Asset
{
    /// <summary>
    /// Filled only when a list of asset names is given; otherwise it stays null.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> m_values;
    /// <summary>
    /// Holds the bundle's main asset when no name list is given; it is null after a failed load or
    /// after Unload.
    /// </summary>
    private UnityEngine.Object m_value;
    private bool m_done;
    /// <summary>
    /// Kept after a successful load so Unload can release the bundle; set to null when the load
    /// fails.
    /// </summary>
    private WWW m_www;
    private string m_extension = ".assetbundle";

    public Asset(AssetKey assetKey, bool fromStreamingAsset, List<string> specificAssets, GalnovoAction callback = null)
    {
        string filePath = assetKey.FilePath;
        string fileName = assetKey.FileName;

        // Appends a trailing slash so the path joins cleanly with the file name, e.g. "ui" becomes
        // "ui/". An empty path is left empty, which also avoids indexing position -1.
        if(filePath != string.Empty && filePath[filePath.Length-1] != '/')
            filePath += "/";

        string url = string.Empty;

        // Streaming assets are read through a jar URL into the application package; otherwise the
        // bundle is read from the local temp folder through a file URL.
        if(fromStreamingAsset) url = StreamingAssetFolder + "/" + filePath;
        else url = CacheFolder + filePath;

        // The check uses Contains rather than an ending match, so a name with the extension
        // anywhere in it is left as it is; "maps" becomes "maps.assetbundle".
        if(!fileName.Contains(m_extension))
            fileName += m_extension;

        // Building the object is enough to start the download.
        Task.Create(LoadAssetCoroutine(url + fileName, specificAssets));
    }

    public Coroutine UntilDone
    {
        // Each read starts a new polling task; yielding on it waits until the load coroutine sets
        // m_done.
        get { return Task.Create(Loading()).UntilDone; }
    }

    public UnityEngine.Object Value
    {
        get { return m_value; }
    }

    public Dictionary<string, UnityEngine.Object> Values
    {
        get { return m_values; }
    }

    private string StreamingAssetFolder
    {
        get { return "jar:file://" + Application.dataPath + "!/assets"; }
    }

    private string CacheFolder
    {
        get { return "file:///" + LocalPath.TempPath; }
    }

    /// <summary>
    /// Unload the asset
    /// </summary>
    public void Unload()
    {
        // Passing false frees the bundle data but keeps objects already loaded from it in memory.
        if(m_www != null && m_www.assetBundle != null)
        {
            m_www.assetBundle.Unload(false);
            m_www.Dispose();
            m_www = null;
        }

        m_value = null;

        if(m_values != null)
            m_values.Clear();

        m_done  = false;
    }

    //loading coroutine
    private System.Collections.IEnumerator Loading()
    {
        // Checks the flag once per frame.
        while(!m_done)
            yield return null;
    }

    private System.Collections.IEnumerator LoadAssetCoroutine(string url, List<string> specificAssets)
    {
        m_www = new WWW(url);
        // Suspends until the request finishes, whether it succeeds or fails.
        yield return m_www;

        if(string.IsNullOrEmpty(m_www.error))
        {
            D.Log("Load asset successfully from " + url + "!");

            // With no name list, only the main asset is taken. With a list, each listed name found
            // in the bundle is loaded by name.
            if(specificAssets == null)
                m_value = m_www.assetBundle.mainAsset;
            else
            {
                m_values = new Dictionary<string, UnityEngine.Object>();

                foreach(var asset in specificAssets)
                {
                    // Names missing from the bundle are logged and skipped. A name listed twice
                    // makes Add throw, because the dictionary already holds it.
                    if(m_www.assetBundle.Contains(asset))
                        m_values.Add(asset, m_www.assetBundle.Load(asset));
					else
						D.Warn("You are trying to load assets that not in the bundle: " + asset);
                }

            }

            m_done = true;
        }
        else
        {
			// On failure m_done is still set so waiters resume, and they find Value null.
			D.Error ("Load asset failed from " + url + "--->" + m_www.error);
            m_done = true;
            m_value = null;
            m_www.Dispose();
            m_www = null;
        }
    }
} // end Asset Class

/// <summary>
/// Uses the same download and polling scheme as Asset, but always loads a given list of named
/// assets into a map.
/// </summary>
public sealed class AssetGroup
{
    private Dictionary<string, UnityEngine.Object> m_assetsMap;
    private bool m_done;
    private WWW m_www;
    private string m_extension = ".assetbundle";

    public AssetGroup(AssetKey assetKey, List<string> keys, bool initialAsset = true, GalnovoAction callback = null)
    {
        string filePath = assetKey.FilePath;
        string fileName = assetKey.FileName;

        if(filePath != string.Empty && filePath[filePath.Length-1] != '/')
            filePath += "/";

        string url = string.Empty;

        if(initialAsset) url = StreamingAssetFolder + "/" + filePath;
        else url = CacheFolder + filePath;

        // Unlike Asset, the extension is appended without any check, so "maps" becomes
        // "maps.assetbundle".
        string name = fileName + m_extension;
        Task.Create(LoadAssetCoroutine(url + name, keys));
    }

    public Coroutine UntilDone
    {
        get { return Task.Create(Loading()).UntilDone; }
    }

    public Dictionary<string, UnityEngine.Object> Values
    {
        get { return m_assetsMap; }
    }

    private string StreamingAssetFolder
    {
        get { return "jar:file://" + Application.dataPath + "!/assets"; }
    }

    private string CacheFolder
    {
        get { return "file:///" + LocalPath.TempPath; }
    }

    /// <summary>
    /// Unload the asset
    /// </summary>
    public void Unload()
    {
        if(m_www != null)
        {
            m_www.assetBundle.Unload(false);
            m_www.Dispose();
            m_www = null;
        }
        if(m_assetsMap != null)
            m_assetsMap.Clear();

        m_done  = false;
    }

    //loading coroutine
    private System.Collections.IEnumerator Loading()
    {
        while(!m_done)
            yield return null;
    }

    private System.Collections.IEnumerator LoadAssetCoroutine(string url, List<string> keys)
    {
        m_www = new WWW(url);
        yield return m_www;

        if(string.IsNullOrEmpty(m_www.error))
        {
            D.Log("Load asset successfully from " + url + "!");
            // Any exception while loading the names, such as a null key list or a duplicate key,
            // sets the map to null and releases the request; m_done is set in both cases.
            try
            {
                m_assetsMap = new Dictionary<string, UnityEngine.Object>();

                foreach(var key in keys)
                    if(m_www.assetBundle.Contains(key))
                        m_assetsMap.Add(key, m_www.assetBundle.Load(key));
					else
						D.Warn("You are trying to load assets that not in the bundle: " + key);
                // Empties the caller's list, so that list instance must be refilled before it is
                // reused for another group.
                keys.Clear();
            }
            catch(Exception e)
            {
                D.Error("Load assets failed from " + url + "--->" + e);
                m_assetsMap = null;
                m_www.Dispose();
                m_www = null;
            }
            m_done = true;
        }
        else
        {
            m_done = true;
			D.Error("Load asset failed from " + url + "!" + m_www.error);
            m_www.Dispose();
            m_www = null;
        }
    }
} // end AssetGroup class

/// <summary>
/// Scene-lifetime cache of Asset loaders keyed by AssetKey.GetKey().
/// </summary>
public class AssetService : CSingleton
{
    private Dictionary<string, Asset> m_assetsMap = new Dictionary<string, Asset>();

    void Awake()
    {
    }

    void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable means a disabled service does not
        // unload anything on a scene change.
        SceneService.OnPostSceneLoaded += UnLoadAllAssets;
    }

    void OnDisable()
    {
        SceneService.OnPostSceneLoaded -= UnLoadAllAssets;
    }

    public UnityEngine.Object LoadFromResource(string filePath, string fileName)
    {
        // Uses the same slash normalization as Asset; Resources.Load returns null when nothing is
        // found at the joined path.
        if(filePath != string.Empty)
            if(filePath[filePath.Length-1] != '/')
                filePath += "/";

        return Resources.Load(filePath + fileName);
    }

    public Asset LoadFromBundle(string filePath, string fileName, bool fromStreamingAsset = false, List<string> specificAssets = null)
    {
        AssetKey assetKey = new AssetKey(filePath, fileName);
        return LoadFromBundle(assetKey, fromStreamingAsset, specificAssets);
    }

    public Asset LoadFromBundle(AssetKey assetKey, bool fromStreamingAsset = false, List<string> specificAssets = null)
    {
        // A cached Asset is returned whatever fromStreamingAsset and specificAssets are passed
        // now, so a later call asking for other names gets the loader made by the first call.
        if(m_assetsMap.ContainsKey(assetKey.GetKey())) return m_assetsMap[assetKey.GetKey()];

        var asset = new Asset(assetKey, fromStreamingAsset, specificAssets);
        m_assetsMap.Add(assetKey.GetKey(), asset);
        return asset;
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
            var asset = m_assetsMap[assetKey.GetKey()];
            asset.Unload();
            // Removing the entry lets the next LoadFromBundle with this key start a fresh
            // download.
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

    void UnLoadAllAssets(params object[] param)
    {
        // The keys are copied first because removing entries from a Dictionary while enumerating
        // its own Keys would throw.
        var keys = m_assetsMap.Keys.ToList();

        foreach(var key in keys)
        {
            m_assetsMap[key].Unload();
			m_assetsMap.Remove(key);
        }
    }
}
