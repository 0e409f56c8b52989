/*
 * Downloads remote images with WWW inside coroutines started through StartTask and caches them in
 * textureDict by URL, so each address is fetched once per run. LoadImageAsynch puts the picture
 * into an NGUI UITexture and can show a loading sprite while it waits. GetImageFromUrl only fills
 * the cache, then raises OnImageGotForUrl and calls the callback. A texture loaded from the
 * SocialBar resources in Awake stands in when a download yields an unusable image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Image service.
/// </summary>
public class ImageService : CSingleton
{
    public static event GalnovoAction OnImageGotForUrl;
    private readonly static string m_defaultScreenShotFileName = LocalPath.DataPath + "currentScreenshot.png";
    private Texture m_defaultTexture;
    /// <summary>
    /// IconCoroutine stores entries under the absolute URL and DownLoadImageCoroutine under the raw
    /// url, so the two paths share an entry only when those strings are equal.
    /// </summary>
    private Dictionary<string, Texture2D> textureDict = new Dictionary<string, Texture2D>();

    public Texture DefaultIcon { get { return m_defaultTexture; } }
    public Dictionary<string, Texture2D> TextureDict { get { return textureDict; } }

    // The delegate function for ImageService.
    public delegate void ADImageUtilEventHandler(string imagePath);
    public delegate void ADImageUtilErrorEventHandler(string error);

    // Use this for initialization
    private void Awake()
    {
        // The default icon is loaded only here, so DefaultIcon returns whatever this call
        // produced.
        AssetService asserService = Service.Get<AssetService>();
        m_defaultTexture = asserService.LoadFromResource("SocialBar", "friend_icon") as Texture;
    }

    public string GetDefaultScreenShotPath()
    {
        return m_defaultScreenShotFileName;
    }

    public void GetImageFromUrl(string url, GalnovoAction callback = null)
    {
        this.StartTask(DownLoadImageCoroutine(url, callback));
    }

    public void LoadImageAsynch(string iconUri, string iconVersion, UITexture texture, GameObject loadingSprite = null, bool setPixelPerfect = false, GalnovoAction callback = null)
    {
        // A null or empty uri skips loading entirely and invokes the callback at once, leaving the
        // target texture unchanged.
        if (!string.IsNullOrEmpty(iconUri)) {

            if (loadingSprite != null) {
                loadingSprite.SetActive (true);
            }

            this.StartTask (IconCoroutine (iconUri, iconVersion, texture, loadingSprite, setPixelPerfect, callback));
        } else if (callback != null) {
            callback.InvokeEvent ();
        }
    }
    
    public void LoadImageAsynch(string iconUri, UITexture texture, GameObject loadingSprite = null, bool setPixelPerfect = false, GalnovoAction callback = null)
    {
        LoadImageAsynch(iconUri, "NONE", texture, loadingSprite, setPixelPerfect, callback);
    }
    
    private IEnumerator IconCoroutine(string url, string iconVersion, UITexture texture, GameObject loadingSprite, bool setPixelPerfect, GalnovoAction callback)
    {
        D.Log ("Loading New Image.....");
        // A url starting with "/" counts as server-relative: the slash is dropped and the rest is
        // appended to the live server base URL. For example, "/a/b.png" becomes that base followed
        // by "a/b.png", and any other url is used as given.
        string absoluteUrl = url.IndexOf ("/") != 0 ? url : EvbeDorDomain.UrlGalnovoLiveServer + url.Substring (1, url.Length - 1);
        // On a cache hit the texture is applied right away, with no download.
        if (textureDict.Count != 0 && textureDict.ContainsKey(absoluteUrl)) {
            texture.SetTexture(textureDict[absoluteUrl], setPixelPerfect);
            if (loadingSprite != null) {
                loadingSprite.SetActive (false);
            }
            if (callback != null) {
                callback.InvokeEvent ();
            }
            yield break;
        }
        
        WWW www = new WWW(absoluteUrl);
        yield return www;
        if (www.texture != null) {
            if (www.texture.isBogus()) {
                texture.SetTexture(DefaultIcon, false);
                if (loadingSprite != null) {
                    loadingSprite.SetActive (false);
                }
                if (callback != null) {
                    callback.InvokeEvent ();
                }
                yield break;
            }

            // Checked again after the download because another coroutine for the same address may
            // have cached it during the yield, and Dictionary.Add would throw on the duplicate
            // key.
            if (textureDict.Count != 0 && textureDict.ContainsKey (absoluteUrl)) {
                texture.SetTexture (textureDict[absoluteUrl], setPixelPerfect);
                if (loadingSprite != null) {
                    loadingSprite.SetActive (false);
                }
            } else {
                textureDict.Add (absoluteUrl, www.texture);
                texture.SetTexture (www.texture, setPixelPerfect);
                if (loadingSprite != null) {
                    loadingSprite.SetActive (false);
                }
            }
        }
        
        // Reached after every download that is not rejected as bogus, including one where WWW
        // produced no texture, so callers are notified even when nothing was applied.
        if (callback != null) {
            callback.InvokeEvent ();
        }
    }
    
    private IEnumerator IconCoroutine(string url, UITexture texture, GameObject loadingSprite, bool setPixelPerfect, GalnovoAction callback)
    {
        // This overload passes an empty version and runs the main IconCoroutine as a nested task.
        yield return this.StartTask (IconCoroutine(url, string.Empty, texture, loadingSprite, setPixelPerfect, callback));
    }

    private IEnumerator DownLoadImageCoroutine(string url, GalnovoAction callback)
    {
        D.Log("Loading New Image.....");
        if (url == null) {
            url = string.Empty;
        }

        // A cached url is answered at once, without waiting a frame.
        if (textureDict.Count !=0 && textureDict.ContainsKey(url)) {
            OnImageGotForUrl.InvokeEvent(url);
            if (callback != null) {
                callback.InvokeEvent();
            }
            yield break;
        }

        // Starting from the default icon means a failed or skipped download still caches a
        // texture, so later requests for the same url hit the cache instead of retrying.
        Texture2D tex = DefaultIcon as Texture2D;

        if (!string.IsNullOrEmpty(url)) {
            WWW www = new WWW(url);
            yield return www;
            if(www.texture != null && !www.texture.isBogus()) {
                tex = www.texture;
            }
        }
        // Re-checked because another download of the same url may have finished during the yield.
        // Assigning overwrites that entry instead of throwing on the duplicate key.
        if (textureDict.Count !=0 && textureDict.ContainsKey(url)) {
            textureDict[url] = tex;
        } else {
            textureDict.Add(url, tex);
        }

        // The texture itself is not passed on; listeners read it from TextureDict using the url
        // the event carries.
        if (OnImageGotForUrl != null) {
            OnImageGotForUrl.InvokeEvent(url);
        }

        if (callback != null) {
            callback.InvokeEvent();
        }
    }
}
