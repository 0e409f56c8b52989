/*
 * Loads a list of named assets out of one packed bundle, always through the key list and always
 * adding the bundle extension. initialAsset picks the streaming assets location inside the app
 * package over the local cache folder. The load coroutine starts in the constructor. UntilDone
 * polls m_done, which is set on every path. Values then holds the loaded objects, or null if the
 * download or a lookup failed.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using System.IO;
using System.Collections.Generic;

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

            if (filePath != string.Empty && filePath[filePath.Length - 1] != '/')
            {
                filePath += "/";
            }

            string match = string.Empty;
            if (initialAsset)
            {
                match = StreamingAssetFolder + "/" + filePath;
            }
            else
            {
                match = CacheFolder + filePath;
            }

            // The extension is added without any check, so a name "pack.assetbundle" becomes
            // "pack.assetbundle.assetbundle".
            string packAllFileName = fileName + m_extension;

            Task.Create(LoadAssetCoroutine(match + packAllFileName, keys));
        }

        public Coroutine UntilDone
        {
            get
            {
                return Task.Create(Loading()).UntilDone;
            }
        }

        public Dictionary<string, UnityEngine.Object> Values
        {
            get{
                return m_assetsMap;
            }
        }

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

        public void Unload()
        {
            // After a failed load m_www is already null, so only the map is cleared and m_done
            // reset.
            if (m_www != null && m_www.assetBundle != null)
            {
                m_www.assetBundle.Unload(false);
                m_www.Dispose();
                m_www = null;
            }
            
            
            if (m_assetsMap != null)
            {
                m_assetsMap.Clear();
            }
            m_done = false;
        }

        private IEnumerator Loading()
        {
            while (!m_done)
            {
                yield return null;
            }
        }

        private IEnumerator LoadAssetCoroutine(string url, List<string> keys)
        {
            m_www = new WWW(url);
            yield return m_www;

            if (string.IsNullOrEmpty(m_www.error))
            {
                D.Log("Load asset successfully from " + url + "!");
                try
                {
                    m_assetsMap = new Dictionary<string, UnityEngine.Object>();
                    // Names missing from the bundle are logged and skipped, so Values may hold
                    // fewer entries than were asked for.
                    foreach (string key in keys)
                    {
                        if (m_www.assetBundle.Contains(key))
                        {
                            m_assetsMap.Add(key, m_www.assetBundle.Load(key));
                        }
                        else
                        {
                            D.Warn("You are trying to load assets that not in the bundle: " + key);
                        }
                    }   
                    // The caller's own list is emptied after a full pass; when a lookup throws,
                    // the list is left as it is.
                    keys.Clear();
                }
                catch (System.Exception e)
                {
                    D.Error("Load asset items failed from " + url + "!" + e);
                    // Any exception, including one from a null keys list, drops partial results
                    // and releases the download, while m_done is still set below so waiters are
                    // not left stuck.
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
    }
