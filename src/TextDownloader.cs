/*
 * Downloads a newer localization file when the version embedded in its URL path is above the
 * locally recorded one. It then gunzips the file in place, records the version and reloads the
 * texts.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;
using Ionic.Zlib;
using UnityExtensions;
using EvbeDor;

public class TextDownloader : IDownloader {
	
	public IEnumerator CheckAndDownloadLocalization(string baseUrl, string urlSubPath)
	{
		// Parses the path after dropping its last four characters. For example, lang/strings.3.abc
		// becomes lang/strings.3, giving version 3 and file name strings. A non-numeric version
		// leaves 0.
		string m_urlSubPath = urlSubPath.Substring(0, urlSubPath.Length - 4);
		int version = 0;
		int.TryParse(m_urlSubPath.Substring(m_urlSubPath.LastIndexOf('.') + 1), out version);
		string fileName 	= m_urlSubPath.Substring(
			m_urlSubPath.LastIndexOf('/') + 1, 
			m_urlSubPath.LastIndexOf('.') - m_urlSubPath.LastIndexOf('/') - 1);

		string savePath 	= LocalPath.DLCPath;
		
		ResourceService m_resource_service = Service.Get<ResourceService>();
		
		if(m_resource_service.GetLocalAssetVersion(fileName) < version)
		{
			EvbeDor.Downloader downloader = new EvbeDor.Downloader(baseUrl+urlSubPath, savePath, fileName, version, this);
			yield return downloader.StartDownload(false).UntilDone;
		}
		
		yield return null;
	}
	
	public void DownloadSuccess(EvbeDor.Downloader downloader, WWW www, string path)
	{
		byte[] infoArray = System.IO.File.ReadAllBytes(path);
        string infoString = GZipStream.UncompressString(infoArray);
		
		// The compressed download is overwritten with plain text at the same path, and the version
		// is saved only after that write succeeds.
		System.IO.File.WriteAllText(path, infoString);
		
		ResourceService m_resource_service = Service.Get<ResourceService>();
		
		if(m_resource_service != null)
		{
			D.Log.Invoke("Saving " + downloader.GetFileName() + " " + downloader.GetTag());
			m_resource_service.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
		}
		Text.ReloadLocalizedTextFromDisk();
	}
	
	public void DownloadFailed(EvbeDor.Downloader Downloader, WWW www)
	{
		// Nothing is recorded on failure, so the locally recorded version stays as it was.
		D.Log.Invoke("---------------------------DownloadFailed "+www.url);
	}
}
