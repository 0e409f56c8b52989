/*
 * Loads Unity asset bundles from a local download cache, filling that cache from packaged
 * streaming assets on first use. Subclasses call SetURL to point m_url at the cached file, then
 * loadBundleFlow to open it into m_www, then loadAssetFlow or loadMainAssetFlow, and finally
 * unloadAssetFlow. The asset steps pass each loaded object to the overridable save hooks. Every
 * step is a coroutine that reads the shared m_url and m_www, so the steps must run in that order
 * on one instance, one load at a time.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.IO;

public class BundlerLoader
{
	public static string StreamingAssetPath
	{
		get { return "jar:file://" + Application.dataPath + "!/assets/"; }
	}

	protected string CacheFolder
	{ 
		get { return ("file:///" + LocalPath.DLCPath); }
	}

	public BundlerLoader()
	{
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
		// m_url points at the cache even when the copy below fails, so loadBundleFlow then reports
		// the error.
		m_url = CacheFolder + subPath;
			
        if (false == File.Exists(LocalPath.DLCPath + subPath))
		{
			byte[] dataContent = null;
			bool successfulRead = true;
			string streamingPath = StreamingAssetPath + subPath;
			WWW www = new WWW(streamingPath);

			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				dataContent = www.bytes;
				successfulRead = true;
			}
			else
			{
				D.Warn("www failed: " + www.error);
				successfulRead = false;
			}

			if (successfulRead)
			{
				string path = LocalPath.DLCPath + subPath;
				Directory.CreateDirectory( Path.GetDirectoryName(path) );

				try
				{
					// The packaged copy is LZMA-compressed, and only the decompressed bytes are
					// written to the cache.
					File.WriteAllBytes(path, SevenZip.Compression.LZMA.SevenZipHelper.Decompress(dataContent));
				}
				catch (IOException)
				{
					// Removes any partly written file so that a later call retries the copy
					// instead of loading a broken bundle.
					try { File.Delete(path); } catch (IOException) {}

					if (Service.Get<PopupService>().HasPopup() == false)
					{
						PopupService popupService = Service.Get<PopupService>();

						string okButtonText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
						popupService.ShowGeneralPopup(Text.Get("INSUFFICIENT_SPACE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR)
							, Text.Get("INSUFFICIENT_SPACE_ERROR_MESSAGE", TextSubjectVerbAgreement.SINGULAR)
							, ErrorType.OtherErrors, okButtonText
							, (action) => { Service.Get<PopupService>().CloseTopestPopup(); });
					}

				}
				finally
				{
					// Drops the buffers and forces a collection so the decompressed bundle's
					// memory is freed at once.
					dataContent = null;
					path = null;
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
            D.Log("Load asset successfully from " + m_url + "!");
			yield return null;
		}
		else
		{
            D.Warn("Load asset failed from " + m_url + "!" + m_www.error);
            // On failure m_www is nulled, so the later asset steps skip or warn instead of reading
            // a failed request.
            m_www.Dispose();
            m_www = null;
			yield return null;
		}
	}

    public IEnumerator loadMainAssetFlow(string key)
    {
        if (m_www == null || m_www.assetBundle == null || m_www.assetBundle.mainAsset == null)
            yield break;

        saveMainAsset(m_www.assetBundle.mainAsset);
        yield return null;
    }

	public IEnumerator loadAssetFlow(string key, bool isAsync=false)
	{
		if ((null != m_www) && (null != m_www.assetBundle) && (m_www.assetBundle.Contains(key)))
		{
			if (isAsync)
			{
				AssetBundleRequest request = m_www.assetBundle.LoadAsync(key, typeof(UnityEngine.Object));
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
            D.Warn("You are trying to load assets that not in the bundle: " + key + " from " + m_url);
		}
	}

	public IEnumerator unloadAssetFlow()
	{
		if (m_www != null)
		{
			if (m_www.assetBundle != null)
			{
				// Passing false unloads the bundle but keeps objects already loaded from it, which
				// the save hooks still hold.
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
