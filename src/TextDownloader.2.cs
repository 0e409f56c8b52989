/*
 * Downloads a localization file only when the version in its URL is higher than the locally saved
 * one. On success it unpacks the file in place, records the new version and reloads the game's
 * text.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using System;
using EvbeDor;

public class TextDownloader : IDownloader
{
	public TextDownloader()
	{
	}

	public IEnumerator CheckAndDownloadLocalization(string baseUrl, string urlSubPath)
	{
		// For example, "dir/strings.7.dat" loses its last four characters to become
		// "dir/strings.7", giving version 7 and file name "strings"; a non-numeric version makes
		// int.Parse throw FormatException.
		string m_urlSubPath = urlSubPath.Substring(0, urlSubPath.Length - 4);
		int version = int.Parse(m_urlSubPath.Substring(m_urlSubPath.LastIndexOf('.') + 1));
		string fileName = m_urlSubPath.Substring(m_urlSubPath.LastIndexOf('/') + 1, m_urlSubPath.LastIndexOf('.') - m_urlSubPath.LastIndexOf('/') - 1);
		string savePath = LocalPath.DLCPath;

		ResourceService m_resource_service = Service.Get<ResourceService>();
		if (m_resource_service.GetLocalAssetVersion(fileName) < version)
		{
			Downloader downloader = new Downloader(baseUrl + urlSubPath, savePath, fileName, version, this);
			yield return downloader.StartDownload().UntilDone;
		}
		yield return null;
	}

	public void DownloadSuccess(Downloader downloader, WWW www, string path)
	{
		// The downloaded file is gzip data, and it is replaced on disk by its decompressed text
		// before the version is saved.
		byte[] dataContent = System.IO.File.ReadAllBytes(path);
		string content = Ionic.Zlib.GZipStream.UncompressString(dataContent);
		System.IO.File.WriteAllText(path, content);

		ResourceService m_resource_service = Service.Get<ResourceService>();
		if (m_resource_service != null)
		{
			D.Log("Saving " + downloader.GetFileName() + " " + downloader.GetTag());
			m_resource_service.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
		}

		Text.ReloadLocalizedTextFromDisk();
	}

	public void DownloadFailed(Downloader Downloader, WWW www)
	{
		D.Log("---------------------------DownloadFailed " + www.url);
	}

}
