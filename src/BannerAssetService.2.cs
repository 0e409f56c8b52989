/*
 * Keeps UI banner textures current by comparing a version parsed from the server file name with
 * the version stored locally. SetBannerTexture shows a cached or bundled image at once and, when
 * the versions differ, starts a download. The pending Downloader is mapped to its banner so
 * DownloadSuccess can swap in the new texture and record the version through ResourceService.
 * DownloadBanner only fetches the file and records its version. Textures loaded from disk are
 * tracked so the previous one can be destroyed when it is replaced.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

using UnityExtensions;
using System.IO;
using JsonFx.Json;


public sealed class Banner
{
	public string key;
	public UITexture banner_tex;
	public int version;
	
	public Banner (string _key, UITexture _banner, int _version)
	{
		key = _key;
		banner_tex = _banner;
		version = _version;
	}
}
public class BannerAssetService : CSingleton, IDownloader
{
	/// <summary>
	/// Maps each in-flight download to the banner waiting for it; an entry is removed on success or
	/// failure.
	/// </summary>
	private Dictionary<Downloader, Banner> downloadTasks;
	
	private ResourceService m_service;
	string base_url = "http://content-dev.example/assets_test_1/";
	/// <summary>
	/// Holds textures this service created from local files. Only these are destroyed on
	/// replacement, so textures from Resources are left alone.
	/// </summary>
	HashSet<Texture> localTextures = new HashSet<Texture>();

	/// <summary>
	/// Default banner filename
	/// </summary>
	readonly string BANNER_DEFAULT = "banner_default";

	public BannerAssetService() : base()
	{
	}

	void Awake()
	{
		downloadTasks = new Dictionary<Downloader, Banner>();
		// Replaces the field's default with the configured download root.
		base_url = EvbeDorUtilities.getConfigData().dlc_base_url + "/";
		m_service = Service.Get<ResourceService>();
	}	

	public void DownloadSuccess (Downloader downloader, WWW www, string path)
	{
		Banner task = null;
		if(downloadTasks.TryGetValue(downloader, out task))
		{
			if(task != null && task.banner_tex != null)
			{
				task.banner_tex.mainTexture = www.texture;
			}

			downloadTasks.Remove(downloader);
		}

		// The version is saved even when no banner is waiting, so a download started by
		// DownloadBanner also updates the stored version.
		m_service.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
	}

	public void DownloadFailed (Downloader downloader, WWW www)
	{
		D.Warn("Image download fail : " + www.url);

		if(downloadTasks.ContainsKey(downloader))
			downloadTasks.Remove(downloader);
	}

	public void DownloadBanner(string key, string url_extension, string filename)
	{
		int local_assetID = m_service.GetLocalAssetVersion(key);
		int server_assetID = -1;
		// The version is the text after the last dot, so "banner.12" parses to 12. With no dot the
		// whole name is parsed, and if the text is not a number TryParse sets the value to 0.
		int.TryParse(filename.Substring(filename.LastIndexOf('.') + 1), out server_assetID);
		// Skips the download when the local copy already has this version.
		if(local_assetID == server_assetID) return;

		string url = base_url + url_extension + "/" + filename;
		
		Downloader downloader = new Downloader(url, LocalPath.BannerPath, key, server_assetID, this);
		downloader.StartDownload(false);
	}

	/// <summary>
	/// Sets the banner texture from key
	/// </summary>
	/// <param name="banner">Banner.</param>
	/// <param name="key">name of banner in convention. (Event banner, fixed banner) </param>
	/// <param name="url_extension">Base url that banner is situated at</param>
	/// <param name="filename">Filename.</param>
	public void SetBannerTexture(UITexture banner, string key, string url_extension, string filename, bool bUseBackup = true)
	{
		string path = LocalPath.BannerPath + key;
		int local_assetID = m_service.GetLocalAssetVersion(key);
		int server_assetID = -1;
		
		int.TryParse(filename.Substring(filename.LastIndexOf('.')+1), out server_assetID);

		// Requires a positive server version, so a name that did not parse (0) always takes the
		// download path.
		if(local_assetID == server_assetID && server_assetID > 0)
		{
			D.Log(local_assetID + " " + server_assetID);
			this.StartTask(LoadSameBanner(banner, path));
		}
		else
		{
			// While the new version downloads, an older file on disk is shown; if there is none, a
			// bundled texture is used when backup is allowed.
			if(File.Exists(path))
			{
				this.StartTask(LoadSameBanner(banner, path));
			}
			else if(bUseBackup)
			{
				SetBannerTextureLocally(banner, filename, true);
			}

			string url = base_url + url_extension + "/" + filename;
			
			Downloader downloader = new Downloader(url, LocalPath.BannerPath, key, server_assetID, this);
			
			// Removing any existing equal key first keeps Add from throwing, and the newest banner
			// then receives the texture.
			if(downloadTasks.ContainsKey(downloader))
				downloadTasks.Remove(downloader);
			downloadTasks.Add(downloader, new Banner(key, banner, server_assetID));
			downloader.StartDownload(false);
		}
	}

	IEnumerator LoadSameBanner(UITexture banner, string path)
	{
		WWW localWWW = new WWW("file://" + path);
		while (!localWWW.isDone) yield return null;

		if(localWWW != null)
		{
			Texture old_texture = banner.mainTexture;
			banner.mainTexture = localWWW.texture;
			// The old texture is destroyed only if this service created it.
			if(old_texture != null && localTextures.Remove(old_texture))
				UnityEngine.Object.Destroy(old_texture);
			localTextures.Add(banner.mainTexture);
		}
		localWWW.Dispose();
	}

	public void SetBannerTextureLocally(UITexture banner, string filename, bool skipDLC = false)
	{
		if(banner == null) return;

		string path = LocalPath.BannerPath + filename;
		// skipDLC forces the bundled Resources copy even when a downloaded file exists.
		if(File.Exists(path) && !skipDLC)
		{
			this.StartTask(LoadSameBanner(banner, path));
		}
		else
		{
			path = "Textures/Banner/" + filename;
			Texture texture = Resources.Load<Texture>(path);
			
			// Falls back to the default banner; if that also fails, the banner keeps its current
			// texture.
			if(texture == null)
			{
				// load default banner asset
				path = "Textures/Banner/" + BANNER_DEFAULT;
				texture = Resources.Load<Texture>(path);	
			}

			if(texture != null)
				banner.mainTexture = texture;
		}
	}
	
	//end
}
