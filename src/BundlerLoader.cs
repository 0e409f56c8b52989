/*
 * Serves as the base for loaders that read Unity asset bundles from the device's DLC folder. A
 * subclass runs SetURL, then loadBundleFlow, then loadAssetFlow for each item, then
 * unloadAssetFlow, and these steps share the open bundle through m_www and m_url. The first time a
 * bundle is needed, SetURL copies the packaged bundle out of the APK's streaming assets and
 * LZMA-decompresses it. Loaded items reach the subclass through the saveResouce and saveMainAsset
 * hooks.
 */
using UnityEngine;
using System.Collections;

using SevenZip.Compression.LZMA;
using System.IO;



public class BundlerLoader 
{
	public static string StreamingAssetPath 
	{
		// The jar:file URL with !/assets/ addresses files inside the Android APK. File APIs cannot
		// open these directly, so WWW is used to read them.
		get { return "jar:file://" + Application.dataPath + "!/assets/"; }
	}
	
    protected string CacheFolder
	{
		get { return "file:///"+LocalPath.DLCPath; }
	}
	
	protected WWW m_www;
	
	protected string m_url;
	public string url
	{
		get { return m_url; }
		set { m_url = value; }
	}
	
	protected IEnumerator SetURL(string subPath)
	{
		// m_url is set before the copy, so it points at the cache even when the copy below fails,
		// and loadBundleFlow then reports the error.
		m_url = CacheFolder + subPath;
		
		string local_path = LocalPath.DLCPath + subPath;
		
		if(!File.Exists(local_path))
		{
			
			byte[] cc = null;
		    
			bool isOK = true;
			
			string load_path = StreamingAssetPath + subPath;
			
			WWW www = new WWW(load_path);
			
			yield return www;
			
			if (string.IsNullOrEmpty(www.error))
            {
				cc = www.bytes;
				isOK = true;
            }
            else
            {
				D.Warn.Invoke("www failed: " + www.error);
				isOK = false;
            }
			
			if(isOK)
			{
				string bytesPath = LocalPath.DLCPath + subPath;
				// WriteAllBytes needs the folder to exist.
				Directory.CreateDirectory(Path.GetDirectoryName(bytesPath));//create directory
				
				try
				{
					File.WriteAllBytes(bytesPath,SevenZipHelper.Decompress(cc));					
				}
				catch(IOException)  
				{
					// A partly written file would be taken as complete on later runs, so remove it.
					try { File.Delete(bytesPath); } catch(IOException) {}
					
					// An IOException here, such as a full disk, shows one popup, which is skipped
					// when another popup is already open.
					PopupService popupService = EvbeDor.Service.Get<PopupService>();
					
					if (!popupService.HasPopup())
					{
						string button = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
	
						popupService.ShowGeneralPopup(
							Text.Get("INSUFFICIENT_SPACE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR),
							Text.Get("INSUFFICIENT_SPACE_ERROR_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
							ErrorType.OtherErrors,
							button,    
							delegate (object[] action) 
							{
								EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
							}
						);
					}
				}
				finally
				{
					cc = null;
					bytesPath = null;
					// Drops the buffer and forces a collection so the bundle bytes do not stay in
					// memory.
					System.GC.Collect();
				}
			}
			
			www.Dispose();
		}
	}
	
	public IEnumerator loadBundleFlow()
	{
		
		m_www = new WWW(m_url);
		
		yield return m_www;
		
		if (string.IsNullOrEmpty(m_www.error))
        {
            D.Log.Invoke("Load asset successfully from " + m_url + "!");
			yield return null;
        }
        else
        {
			
            D.Warn.Invoke("Load asset failed from " + m_url + "!" + m_www.error);
			// On failure m_www is disposed and nulled, so the later loadMainAssetFlow and
			// loadAssetFlow calls load nothing.
			m_www.Dispose();
			m_www = null;
			yield return null;
        }
	}
	
	public IEnumerator loadMainAssetFlow(string key)
	{
		if(m_www == null || m_www.assetBundle == null || m_www.assetBundle.mainAsset == null)
			yield break;
		saveMainAsset(m_www.assetBundle.mainAsset);
		yield return null;
	}
	
	public IEnumerator loadAssetFlow(string key, bool isAsync = false)
	{
		if(m_www != null && m_www.assetBundle != null && m_www.assetBundle.Contains(key))
		{
			
			if(isAsync)
			{
				AssetBundleRequest request = m_www.assetBundle.LoadAsync(key, typeof(Object));
				yield return request;
				saveResouce(key, request.asset);
			}
			else
			{
				saveResouce(key, m_www.assetBundle.Load(key));
			}
			yield return null;
		}
		else
		{
			D.Warn.Invoke("You are trying to load assets that not in the bundle: " + key + " from " + m_url);
		}
	}
	
	public IEnumerator unloadAssetFlow()
	{
		if(m_www != null)
		{
			if(m_www.assetBundle != null)
			{
				// Unload(false) frees the bundle but keeps the objects already loaded from it,
				// which the hooks have stored.
				m_www.assetBundle.Unload(false);
			}
			m_www.Dispose();
		}
		yield return null;
	}
	public virtual bool isAssetLoaded(string key)
	{
        return false;
	}
	
	protected virtual void saveResouce(string key, UnityEngine.Object asset)
	{
		
	}
	
	protected virtual void saveMainAsset(UnityEngine.Object asset)
	{
		
	}
	
	public virtual void clear()
	{
		
	}
}
