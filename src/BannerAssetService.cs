/*
 * Shows banner textures on UITexture widgets and keeps a versioned local copy of each downloaded
 * banner. The version is the number after the last dot of the remote file name, compared with the
 * version ResourceService stored for the key. SetBannerTexture first shows what is already at
 * hand: the local copy, a bundled Resources texture or a default. It then starts a download
 * tracked in downloadTasks, whose Downloader calls back into DownloadSuccess or DownloadFailed to
 * apply the texture, fire the callback and drop the task.
 */
using System;
using UnityEngine;
using System.Collections;
using EvbeDor;
using System.IO;
using System.Collections.Generic;
using UnityExtensions;
public class BannerAssetService : EvbeDor.CSingleton, IDownloader
{
    /// <summary>
    /// Maps each running download to the widget and callback waiting on it; entries are removed on
    /// success or failure.
    /// </summary>
    private Dictionary<EvbeDor.Downloader, Banner> downloadTasks;

    private ResourceService m_service;
    private readonly string BANNER_DEFAULT = "banner_default";
    private string base_url = string.Empty;
    private HashSet<Texture> localTextures = new HashSet<Texture>();

    private void Awake()
    {
        downloadTasks = new Dictionary<EvbeDor.Downloader, Banner>();
        if (EvbeDorUtilities.getConfigData() != null)
        {
            // Without config data base_url stays empty and every download request below is skipped
            // silently.
            base_url = EvbeDorUtilities.getConfigData().dlc_base_url + "/";
        }
        m_service = EvbeDor.Service.Get<ResourceService>();
    }

    #region IDownloader implementation

    public void DownloadSuccess(EvbeDor.Downloader downloader, WWW www, string path)
    {
        Banner banner = null;
        if (downloadTasks.TryGetValue(downloader, out banner))
        {
            if (banner != null && banner.banner_tex != null)
            {
                banner.banner_tex.mainTexture = www.texture;
                if (banner.callback != null)
                {
                    banner.callback.InvokeEvent(new object[0]);
                }
            }
            downloadTasks.Remove(downloader);
        }

        // The version is stored even when no Banner was registered, as with downloads started by
        // DownloadBanner.
        m_service.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
    }

    public void DownloadFailed(EvbeDor.Downloader downloader, WWW www)
    {
        D.Warn("Image download fail : " + www.url);
        if (downloadTasks.ContainsKey(downloader))
        {
            downloadTasks.Remove(downloader);
        }
    }

    #endregion

    public void DownloadBanner(string key, string url_extension, string filename)
    {
        int current_version = m_service.GetLocalAssetVersion(key);
        int next_version = -1;
        // Example: "spring.12" gives 12; a name with no dot is parsed whole, and text that is not
        // a number leaves next_version at 0, since TryParse sets zero on failure.
        int.TryParse(filename.Substring(filename.LastIndexOf('.') + 1), out next_version);

        if (current_version == next_version)
        {
            return;
        }
        if (!String.IsNullOrEmpty(base_url))
        {
            string url = base_url + url_extension + "/" + filename;
            EvbeDor.Downloader downloader = new EvbeDor.Downloader(url, LocalPath.BannerPath, key, next_version, this);
            downloader.StartDownload();
        }
    }

    public void SetBannerTexture(UITexture banner, string key, string url_extension, string filename, bool bUseBackup = true, string default_banner = "", GalnovoAction callback = null)
    {
        string path = LocalPath.BannerPath + key;
        int current_version = m_service.GetLocalAssetVersion(key);
        int next_version = -1;
        int.TryParse(filename.Substring(filename.LastIndexOf('.') + 1), out next_version);

        // File local already and It's latest version
        if (current_version == next_version && next_version > 0)
        {
            // This is reached only when the local version equals a positive remote version; the
            // callback fires at once while the texture is still loading from disk.
            D.Log(current_version + " " + next_version);
            this.StartTask(LoadSameBanner(banner, path));
            if (callback != null)
            {
                callback.InvokeEvent(new object[0]);
            }
            return;
        }

        // An older local copy is shown while the newer one downloads; otherwise, with bUseBackup,
        // a bundled texture named after the remote file or default_banner stands in.
        if (File.Exists(path))
        {
            this.StartTask(LoadSameBanner(banner, path));
        }
        else if (bUseBackup)
        {
            if (String.IsNullOrEmpty(default_banner))
            {
                SetBannerTextureLocally(banner, filename, true);
            }
            else
            {
                SetBannerTextureLocally(banner, default_banner, true);
            }
        }


        // Prepare for download new texture
        if (!String.IsNullOrEmpty(base_url))
        {
            string url = base_url + url_extension + "/" + filename;
            EvbeDor.Downloader downloader = new EvbeDor.Downloader(url, LocalPath.BannerPath, key, next_version, this);
            // An entry already registered under an equal downloader is replaced, so the newest
            // widget and callback are the ones served.
            if (downloadTasks.ContainsKey(downloader))
            {
                downloadTasks.Remove(downloader);
            }

            Banner banner_info = new Banner(key, banner, next_version);
            downloadTasks.Add(downloader, banner_info);

            if (callback != null)
            {
                banner_info.SetCallback(callback);
            }
            downloader.StartDownload();
        }
    }

    private IEnumerator LoadSameBanner(UITexture banner, string path)
    {
        WWW localWWW = new WWW("file://" + path);
        // The load is polled rather than yielded on, and the texture is applied only if the widget
        // still exists.
        while (!localWWW.isDone)
        {
            yield return null;
        }

        if (banner != null)
        {
            Texture old_texture = banner.mainTexture;
            banner.mainTexture = localWWW.texture;
            if (old_texture != null && localTextures.Remove(old_texture))
            {
                UnityEngine.Object.Destroy(old_texture);
            }
            localTextures.Add(banner.mainTexture);
        }
        localWWW.Dispose();
    }

    public void SetBannerTextureLocally(UITexture banner, string filename, bool skipDLC = false)
    {
        if (banner == null)
        {
            return;
        }

        string path = LocalPath.BannerPath + filename;
        // skipDLC forces the bundled Resources copy even when a downloaded file of that name
        // exists; failing that, banner_default is used, and if it is missing too the widget keeps
        // its current texture.
        if (File.Exists(path) && !skipDLC)
        {
            this.StartTask(LoadSameBanner(banner, path));
        }
        else
        {
            path = "Textures/Banner/" + filename;
            Texture banner_texture = Resources.Load<Texture>(path);
            if (banner_texture == null)
            {
                path = "Textures/Banner/" + BANNER_DEFAULT;
                banner_texture = Resources.Load<Texture>(path);
            }

            if (banner_texture != null)
            {
                banner.mainTexture = banner_texture;
            }
        }
    }
}

/// <summary>
/// Holds a pending download: the key, the widget to receive the texture, the expected version and
/// an optional callback fired after the texture is applied.
/// </summary>
public sealed class Banner
{
    public string key;
    public UITexture banner_tex;
    public int version;

    public GalnovoAction callback;

    public Banner(string _key, UITexture _banner, int _version)
    {
        key = _key;
        banner_tex = _banner;
        version = _version;
    }

    public void SetCallback(GalnovoAction _callback)
    {
        callback = _callback;
    }
}
