/*
 * Finds downloadable content files and tracks their versions. The version each asset had when
 * downloaded is kept in a name-to-version dictionary, loaded lazily from the loc-ver file in the
 * DLC folder and written back by a coroutine that checks a dirty flag every second. Asset paths
 * combine a category folder, a device type folder and the file name, and are looked up in the DLC
 * folder before streaming assets. GetMissingResources compares local and remote versions to build
 * download entries, and GetDownloaderForResources turns those entries into one MultiDownloader.
 */
using System;
using UnityEngine;
using UnityExtensions;

using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Ionic.Zlib;
using JsonFx.Json;

using EvbeDor;

public class ResourceService : EvbeDor.CSingleton
{
	// The key here is the asset name
	// The value is the asset version at the time they were downloaded
	// This is used to compare remote and local asset load
	private Dictionary<string, string> asset_local_versions = null;
	/// <summary>
	/// is_dirty marks version changes not yet saved; is_writing is true while an asynchronous write
	/// is in progress, so no second write starts over it.
	/// </summary>
	private bool is_dirty = false;
	private bool is_writing = false;
	
	void Awake()
	{
		is_writing = false;
		is_dirty = false;
		
		// Starts the save loop, which runs for the object's lifetime and checks once immediately.
		this.StartTask(CheckDirtyData());
	}
	
	IEnumerator CheckDirtyData()
	{
		while(true)
		{
			PersistVersionData();
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	public virtual void PersistVersionData()
	{
		// is_dirty is cleared before serialising, so a version saved during the write sets it
		// again and is written on a later tick.
		if(is_dirty && !is_writing)
		{
			is_dirty = false;
			string wrkPath = LocalPath.DLCPath + "loc-ver";
			Directory.CreateDirectory(LocalPath.DLCPath);
			// The file holds JSON that is gzip compressed, base64 encoded, passed through the
			// Encrypt extension and stored as UTF-8; GetLocalAssetVersion reverses these steps in
			// the opposite order.
			string str = JsonWriter.Serialize(asset_local_versions);
			byte[] data = Ionic.Zlib.GZipStream.CompressString(str);
			string base64 = EvbeDor.EvbeDorUtilities.EncodeBytesToBase64(data);
			string encStr = base64.Encrypt();
			byte[] bytes = Encoding.UTF8.GetBytes(encStr);

			FileStream fs = new FileStream(wrkPath, FileMode.OpenOrCreate);
			{
				try
				{
					// OpenOrCreate keeps existing content, so the length is set to the new size to
					// drop trailing bytes left by a longer earlier file.
					fs.SetLength(bytes.Length);
					fs.Flush();
					// The flag is set before BeginWrite so it is already on if the callback runs
					// quickly; the callback closes the stream and clears it.
					is_writing = true;
					var result = fs.BeginWrite(bytes, 0, bytes.Length, OnWriteBytesComplete, fs);
				}
				catch(System.SystemException systemException)
				{
					// On failure the data is marked dirty again, so the next one-second tick
					// retries the write.
					D.Log("Exception occoured while writing verion file " + systemException.Message);
					is_writing = false;
					is_dirty = true;
					fs.Close();
				}
			}
		}
	}
	
	private void OnWriteBytesComplete(IAsyncResult AsyncResult)
	{
		FileStream fs = (FileStream)AsyncResult.AsyncState;
		try
		{
			fs.EndWrite(AsyncResult);
		}
		finally
		{
			// Closing and clearing is_writing sit in finally, so a failed EndWrite still releases
			// the stream and allows the next save.
			fs.Close();
			is_writing = false;
		}
	}
	
	private static string GetPathForKey(string key)
	{
		string pathPiece = string.Empty;
		// Unknown keys give an empty folder name, so key "u" gives "units/" plus the device key
		// plus "/", while an unknown key gives just "/" plus the device key plus "/".
		switch (key)
		{
		case "u": pathPiece = "units"; break;
		case "bbb": pathPiece = "sounds"; break;
		case "nbb": pathPiece = "sounds"; break;
		case "btn": pathPiece = "terrain"; break;
		case "g": pathPiece = "global_assets"; break;
		default: break;
		}
		
		pathPiece = pathPiece + "/" + EvbeDorUtilities.GetDeviceTypeKey() + "/";

		return pathPiece;
	}
	
	public static string StreamingAssetPath()
	{
		// Builds a jar URL pointing at the assets folder inside the application package.
		return "jar:file://" + Application.dataPath + "!/assets";
	}
	
	public int GetLocalAssetVersion(string key)
	{
		// The first call loads the dictionary from disk; any read or decode failure is logged and
		// leaves an empty dictionary, so every version then reads as 0.
		if(asset_local_versions == null)
		{
			//read from file
			string wrkPath = LocalPath.DLCPath + "loc-ver";
			if(System.IO.File.Exists(wrkPath))
			{
				try
				{
					byte[] bytes = File.ReadAllBytes(wrkPath);
					if(bytes != null && bytes.Length > 0)
					{
						string str = System.Text.Encoding.UTF8.GetString(bytes);
						string decStr = str.Decrypt();
						byte[] base64 = EvbeDor.EvbeDorUtilities.DecodeBase64String(decStr);
						string strStr = Ionic.Zlib.GZipStream.UncompressString(base64);
						asset_local_versions = JsonReader.Deserialize<Dictionary<string, string>>(strStr);
					}
				}
				catch(ZlibException zException)
				{
					D.Error("Exception while getting data from Version file" + zException.Message);
				}
				catch(System.Exception exception)
				{
					D.Error("Exception while getting data from Version file" + exception.Message);
				}
			}
			if(asset_local_versions == null)
			{
				asset_local_versions = new Dictionary<string, string>();
			}
		}
		
		// Names not in the dictionary return 0, which any positive remote version exceeds.
		if(asset_local_versions.ContainsKey(key))
		{
			return Convert.ToInt32(asset_local_versions[key]);
		}
		
		return 0;
	}
	
	public void SaveAssetVersionLocally(string assetName, int version)
	{
		if(asset_local_versions == null)
		{
			asset_local_versions = new Dictionary<string, string>();
		}
		
		if(asset_local_versions.ContainsKey(assetName))
		{
			asset_local_versions[assetName] = version.ToString();
		}
		else
		{
			asset_local_versions.Add(assetName, version.ToString());
		}
		// Setting is_dirty lets the save loop write the file within about a second.
		is_dirty = true;
	}
	
	public string GetAssetPathForObject(MBaseObject obj, string key, string innerKey = "k")
	{
		Dictionary<string, Dictionary<string, int>> readResourceDictionary = obj.GetResourceListAndVersions();
		if(readResourceDictionary != null)
		{
			if(readResourceDictionary.ContainsKey(key))
			{
				Dictionary<string, int> tmp;
				tmp = readResourceDictionary[key];
				if(tmp != null)
				{
					// Returns the first file under the key that exists, checking the DLC folder
					// before streaming assets, and an empty string when none exists or the key is
					// absent.
					foreach (KeyValuePair<string, int> item in tmp) 
	                {
						string pathName = GetPathForKey(key);
						string filepath = LocalPath.DLCPath + pathName + item.Key;
						bool isDLCExist = System.IO.File.Exists(filepath);
						if(isDLCExist) {return filepath; }
						
						if(!isDLCExist)
						{
							string streamingAssetPath = CheckURLValidity(StreamingAssetPath()) + pathName + item.Key;
							bool isSAExist = System.IO.File.Exists(streamingAssetPath);
							if(isSAExist) {return streamingAssetPath; }
						}
					}
				}
			}
		}
		return string.Empty;
	}

	public int GetAssetVersion(MBaseObject obj, string key)
	{
		return obj.GetAssetVersionForKey(key, EvbeDorUtilities.GetDeviceTypeKey());
	}
	
	public bool IsAssetExistForObject(MBaseObject obj, string key, string innerKey = "k")
	{
		Dictionary<string, Dictionary<string, int>> readResourceDictionary = obj.GetResourceListAndVersions();
		if(readResourceDictionary != null)
		{
			if(readResourceDictionary.ContainsKey(key))
			{
				Dictionary<string, int> tmp;
				tmp = readResourceDictionary[key];
				if(tmp != null)
				{
					foreach (KeyValuePair<string, int> item in tmp) 
					{
						string pathName = GetPathForKey(key);
						string filepath = LocalPath.DLCPath + pathName + item.Key;
						bool isDLCExist = System.IO.File.Exists(filepath);
						if(isDLCExist) {return true; }
						
						if(!isDLCExist)
						{
							string streamingAssetPath = CheckURLValidity(StreamingAssetPath()) + pathName + item.Key;
							bool isSAExist = System.IO.File.Exists(streamingAssetPath);
							if(isSAExist) {return true; }
						}
					}
				}
				return false;
			}
		}
		// An object with no resource list, or without this key, counts as present; the result is
		// false only when the key is listed but its file list is null or none of its files exist.
		return true;
	}
	
	public MultiDownloader GetDownloaderForResources(List<Dictionary<string,object>> downloadList, IMultiDownloader d = null) 
	{
		MultiDownloader mDownloader = null;
		List<string> subPaths = new List<string>();
		// Returns null when the list is null or empty or there is no config data.
		if( downloadList != null && downloadList.Count > 0 && EvbeDorUtilities.getConfigData() != null)
		{
			string baseUrl = CheckURLValidity(EvbeDorUtilities.getConfigData().dlc_base_url);
			
			List<Downloader>downloaderList = new List<Downloader> (downloadList.Count);
			foreach(Dictionary<string,object> downloadInfo in downloadList)
            {
				string subPath 	= (string)downloadInfo["DLC_SUB_PATH"];
                string savePath = (string)downloadInfo["DLC_SAVE_PATH"];
				string fileName = (string)downloadInfo["DLC_FILE_NAME"];
				int version 	= Convert.ToInt32(downloadInfo["DLC_VERSION"]);
				
				// Entries whose sub path was already seen are skipped, so each remote file gets
				// one downloader even if several objects list it.
				if(subPaths.Contains(subPath) == true)
				{
					continue;
				}
				subPaths.Add(subPath);
				Downloader dd = new Downloader(baseUrl + subPath, savePath, fileName, version);
				downloaderList.Add(dd);
				
            }
			mDownloader = new MultiDownloader(downloaderList, d);
			
		}
		return mDownloader;
	}

	/// <summary>
	/// Gets the missing resources.
	/// </summary>
	/// <returns>
	/// The missing resources.
	/// </returns>
	/// <param name='list'>
	/// This will pass the localised list of the resources that are present in the device so that it can be removed from downloadlist
	/// </param>
	public List<Dictionary<string,object>> GetMissingResources(List<MBaseObject> list)
	{
		if(list != null && list.Count > 0)
		{
			List<Dictionary<string,object>> returnList = new List<Dictionary<string, object>>();
			foreach(MBaseObject base_obj in list)
			{
				Dictionary<string, Dictionary<string,int>> rdict = base_obj.GetResourceListAndVersions();
				if(rdict == null)
				{
					continue;
				}
				foreach(var item in rdict)
				{
					foreach (var fileEntry in item.Value) 
		            {
						int versionLocal = GetLocalAssetVersion(fileEntry.Key);
						int versionRemote = fileEntry.Value;
						bool isDownload = false;
						
						string pathName = GetPathForKey(item.Key);
						string filepath = LocalPath.DLCPath + pathName + fileEntry.Key;
						bool isDLCExist = System.IO.File.Exists(filepath);
						// A file in the DLC folder is fetched only when the remote version is
						// newer than the saved one, a file only in streaming assets likewise, and
						// a file in neither place always; local 2 and remote 3 downloads, 3 and 3
						// does not.
						if(isDLCExist && versionRemote > versionLocal){ isDownload = true; }
						else if(!isDLCExist)
						{
							string streamingAssetPath = CheckURLValidity(StreamingAssetPath()) + pathName + fileEntry.Key;
							bool isSAExist = System.IO.File.Exists(streamingAssetPath);
							if(!isSAExist || (isSAExist && versionRemote > versionLocal)){ isDownload = true; }
						}
						
						if(isDownload)
						{	
							Dictionary<string,object> dItem = new Dictionary<string, object>();
							string subpath = pathName + fileEntry.Key;
							// A positive version is appended to the remote sub path, so a file
							// named hero at version 4 is requested as its folder path plus
							// "hero.4", while the file name and save path stay without it.
							if(fileEntry.Value > 0)
							{
								subpath += "." + fileEntry.Value;
							}
							dItem.Add("DLC_SUB_PATH", subpath);
							dItem.Add("DLC_FILE_NAME", fileEntry.Key);
							dItem.Add("DLC_SAVE_PATH", CheckURLValidity(LocalPath.DLCPath) + pathName);
							dItem.Add("DLC_VERSION", fileEntry.Value.ToString());
							// DLC_REF carries the owning object; GetDownloaderForResources reads
							// only the path, file name and version entries.
							dItem.Add("DLC_REF", base_obj);
							returnList.Add(dItem);
						}
		            }
				}
			}
			return returnList;
		}
		// A null or empty input gives null rather than an empty list.
		return null;
	}

	/// <summary>
	/// Collects every unit, level and global asset row from the meta tables, in that order, as the
	/// full set to pass to GetMissingResources.
	/// </summary>
	public List<MBaseObject> GetFullPackage()
	{
		List<MBaseObject> list = new List<MBaseObject>();
		MetaTable<MUnit> unitTable = (MetaTable<MUnit>)GameUtility.GetMetaManager().GetMetaTable("unit_stats");
        foreach (KeyValuePair<string, MUnit> kvp in unitTable.data)
        {
            list.Add(kvp.Value);
        }

        MetaTable<MLevelStats> levelTable = (MetaTable<MLevelStats>)GameUtility.GetMetaManager().GetMetaTable("level_stats");
        foreach (KeyValuePair<string, MLevelStats> kvp in levelTable.data)
        {
            list.Add(kvp.Value);
        }
		
		MetaTable<MGlobal> globalTable = (MetaTable<MGlobal>)GameUtility.GetMetaManager().GetMetaTable("dlc_global_assets");
        foreach (KeyValuePair<string, MGlobal> kvp in globalTable.data)
        {
            list.Add(kvp.Value);
        }
		return list;
	}

    public static string CheckURLValidity(string url)
	{
		// Appends a trailing slash to a non-empty string that lacks one, e.g. "a/b" becomes
		// "a/b/"; an empty string is returned unchanged.
		if(url != string.Empty)
		{
			if(url[url.Length - 1] != '/')
			{
				url += "/";
			}
		}
		
		return url;
	}
}
