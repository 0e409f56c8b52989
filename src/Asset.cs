/*
 * Wraps one asset bundle download. The constructor builds a file URL, either inside the app
 * package's streaming assets or under the local cache folder, and at once starts a coroutine that
 * fetches it. When loading ends, with or without success, m_done is set, which releases anyone
 * waiting on UntilDone. Then either Value holds the bundle's main asset or Values holds the named
 * assets that were found. Unload releases the bundle and resets the object so that it reads as not
 * loaded.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using System.Collections.Generic;
using System.IO;

public sealed class Asset
{
    private Dictionary<string, UnityEngine.Object> m_values;
    private UnityEngine.Object m_value;

    private bool m_done;
    private WWW m_www;

    private string m_extension = ".assetbundle";

    public Asset(AssetKey assetKey, bool fromStreamingAsset, List<string> specificAssets, GalnovoAction callback = null)
    {
        string filePath = assetKey.FilePath;
        string fileName = assetKey.FileName;

        if (filePath != string.Empty && filePath[filePath.Length - 1] != '/')
        {
            filePath += "/";
        }

        string match = string.Empty;
        if(fromStreamingAsset)
        {
            match = StreamingAssetFolder + "/" + filePath;
        }
        else
        {
            match = CacheFolder + filePath;
        }

        // Contains, not EndsWith, decides whether the extension is added: "map" becomes
        // "map.assetbundle", while a name holding ".assetbundle" anywhere is left as it is.
        if(!fileName.Contains(m_extension))
        {
            fileName += m_extension;
        }

        Task.Create(LoadAssetCoroutine(match + fileName, specificAssets));
    }

    #region Public Properties

    public Coroutine UntilDone
    {
        get
        {
            // Each read starts a fresh polling task, so callers can yield on it any number of
            // times; it completes once m_done is true.
            return Task.Create(Loading()).UntilDone;
        }
    }

    public UnityEngine.Object Value
    {
        get {
            return m_value;
        }
    }

    public Dictionary<string, UnityEngine.Object> Values
    {
        get{
            return m_values;
        }
    }

    #endregion


    #region Private Properties

    private string StreamingAssetFolder
    {
        get
        {
            return "jar:file://" + Application.dataPath + "!/assets";
        }
    }
    
    private string CacheFolder
    {
        get
        {
            return "file:///" + LocalPath.TempPath;       
        }
    }

    #endregion

    #region Pulic Methods

    public void Unload()
    {
        if (m_www != null && m_www.assetBundle != null)
        {
            // Unload(false) frees the bundle's own data but keeps objects already loaded from it,
            // so references held elsewhere stay usable.
            m_www.assetBundle.Unload(false);
            m_www.Dispose();
            m_www = null;
        }
        
        m_value = null;
        if (m_values != null)
        {
            m_values.Clear();
        }   
        m_done = false;
    }

    #endregion

    #region Private Methods

    private IEnumerator Loading()
    {
        while (!m_done)
        {
            yield return null;
        }
    }

    private IEnumerator LoadAssetCoroutine(string url, List<string> specificAssets)
    {
        m_www = new WWW(url);
        yield return m_www;

        if (string.IsNullOrEmpty(m_www.error))
        {
            D.Log("Load asset successfully from " + url + "!");

            if(specificAssets == null)
            {
                // Without a name list only mainAsset is read and Values stays null; with a list,
                // Value stays null.
                m_value = m_www.assetBundle.mainAsset;
            }
            else
            {
                m_values = new Dictionary<string, UnityEngine.Object>();

                foreach(string asset in specificAssets)
                {
                    if(m_www.assetBundle.Contains(asset))
                    {
                        m_values.Add(asset, m_www.assetBundle.Load(asset));
                    }
                    else
                    {
                        D.Warn("You are trying to load assets that not in the bundle: " + asset);
                    }
                }
            }
            
            m_done = true;
        }
        else
        {
            D.Error("Load asset failed from " + url + "--->" + m_www.error);
            m_done = true;
            m_value = null;
            m_www.Dispose();
            m_www = null;
        }
    }

    #endregion

}
