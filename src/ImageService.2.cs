/*
 * Loads images from URLs into an in-memory texture cache keyed by URL, then applies them to UI
 * textures or announces them to listeners. LoadImageAsynch starts IconCoroutine, which resolves
 * the URL and uses a cached texture if one exists. Otherwise it downloads the image, caches it and
 * applies it, and shows the default icon for bogus results. GetImageFromUrl runs
 * DownLoadImageCoroutine, which caches the download or the default icon and then raises
 * OnImageGotForUrl with the URL. DefaultIcon is only set in Awake.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class ImageService : CSingleton
{
	public delegate void ADImageUtilEventHandler (string imagePath);
	public delegate void ADImageUtilErrorEventHandler (string error);
	
	public static event GalnovoAction OnImageGotForUrl;
	
	readonly static string m_defaultScreenShotFileName = LocalPath.DataPath + "currentScreenshot.png";
	/// <summary>
	/// Shared by both coroutines and exposed through TextureDict. IconCoroutine keys it by resolved
	/// absolute URL, while DownLoadImageCoroutine keys it by the URL exactly as passed.
	/// </summary>
	Dictionary<String, Texture2D> textureDict = new Dictionary<string,Texture2D>();
	Texture m_defaultTexture;
	
	public Texture DefaultIcon {
		get {
			return m_defaultTexture;	
		}
	}
	public Dictionary<String, Texture2D> TextureDict {
		get {
			return textureDict;
		}
	}

	void Awake()
	{
		m_defaultTexture = Service.Get<AssetService>().LoadFromResource("SocialBar", "friend_icon") as Texture;
	}

	public string GetDefaultScreenShotPath()
	{
		return m_defaultScreenShotFileName;
	}

	public void GetImageFromUrl(String url, GalnovoAction callback = null){
		this.StartTask(DownLoadImageCoroutine(url, callback));
	}
	
	public void LoadImageAsynch(string iconUri, string iconVersion, UITexture texture, GameObject loadingSprite = null, bool setPixelPerfect = false, GalnovoAction callback = null) {

		// A null or empty URI skips loading and leaves loadingSprite untouched, but the callback
		// still fires.
		if (!string.IsNullOrEmpty(iconUri)) {
			if(loadingSprite != null) {
				loadingSprite.SetActive(true);
			}

			this.StartTask(IconCoroutine(iconUri, iconVersion, texture, loadingSprite, setPixelPerfect, callback));
		}
		else if (callback != null) {
			callback.InvokeEvent();
		}
	}
	
	public void LoadImageAsynch(string iconUri, UITexture texture, GameObject loadingSprite = null, bool setPixelPerfect = false, GalnovoAction callback = null) {

		LoadImageAsynch(iconUri, "NONE", texture, loadingSprite, setPixelPerfect, callback);
	}
		                                                                
	IEnumerator IconCoroutine(string url, string iconVersion, UITexture texture, GameObject loadingSprite, bool setPixelPerfect, GalnovoAction callback) {

		D.Log("Loading New Image.....");

		// For example, "/img/a.png" becomes UrlGalnovoLiveServer + "img/a.png", while a URL not
		// starting with "/" is used unchanged.
		string absoluteUrl = url.IndexOf ("/") == 0 ? EvbeDorDomain.UrlGalnovoLiveServer + url.Substring(1, url.Length - 1): url;
		if (textureDict.Count != 0 && textureDict.ContainsKey(absoluteUrl))
			{
				texture.SetTexture(textureDict[absoluteUrl], setPixelPerfect);
				if(loadingSprite != null) {
					loadingSprite.SetActive(false);
				}
				if (callback != null) {
					callback.InvokeEvent();
				}
				yield break;
			}
		
		var www = new WWW(absoluteUrl);
		yield return www;
		
		// If the download yields no texture, nothing is applied and loadingSprite stays active,
		// yet the callback below still runs.
		if (www.texture != null)
		{
			// Bogus textures are not cached, so a later call for the same URL downloads again.
			if (www.texture.isBogus()) {
				texture.SetTexture(DefaultIcon);
				if(loadingSprite != null) {
					loadingSprite.SetActive(false);
				}
				if (callback != null) {
					callback.InvokeEvent();
				}
				yield break;
			}
				
			// Checked again after the yield because another coroutine may have cached this URL
			// meanwhile, and Add would throw on a duplicate key.
			if (textureDict.Count != 0 && textureDict.ContainsKey(absoluteUrl))
			{
				texture.SetTexture(textureDict[absoluteUrl], setPixelPerfect);
				if(loadingSprite != null) {
					loadingSprite.SetActive(false);
				}
			}
			else
			{
				textureDict.Add(absoluteUrl, www.texture);
				texture.SetTexture(www.texture, setPixelPerfect);
				if(loadingSprite != null) {
					loadingSprite.SetActive(false);
				}
			}
		
		}
		if (callback != null) {
				callback.InvokeEvent();
		}
	}
	
	IEnumerator IconCoroutine(string url, UITexture texture, GameObject loadingSprite, bool setPixelPerfect, GalnovoAction callback) {
		yield return this.StartTask(IconCoroutine(url, string.Empty, texture, loadingSprite, setPixelPerfect, callback));
	}
	
	
	IEnumerator DownLoadImageCoroutine (string url, GalnovoAction callback) {
		D.Log("Loading New Image.....");
		// Null becomes an empty URL so it can serve as a dictionary key. An empty URL skips the
		// download and caches the default icon.
		if (url == null) {
			url = string.Empty;
		}

		if (textureDict.Count != 0 && textureDict.ContainsKey(url))
		{
			if(OnImageGotForUrl != null) {
				OnImageGotForUrl.InvokeEvent(url);
			}
			
			if(callback != null) {
				callback.InvokeEvent();
			}
			yield break;
		}
		
		// Null if the icon loaded in Awake is not a Texture2D.
		Texture2D tex = DefaultIcon as Texture2D;
		if (!string.IsNullOrEmpty(url))
		{
			WWW www = new WWW(url);
			yield return www;
			
			if (null != www.texture && !www.texture.isBogus())
			{
				tex = www.texture;
			}
		}

		// Cache texture
		if (textureDict.Count != 0 && textureDict.ContainsKey(url))
		{
			// Overwrites an entry added by another download during the yield instead of throwing.
			textureDict[url] = tex;
		}
		else
		{
			textureDict.Add(url, tex);
		}

		if(OnImageGotForUrl != null) {
			OnImageGotForUrl.InvokeEvent(url);
		}

		if (callback != null) {
				callback.InvokeEvent();
		}
	}
}
