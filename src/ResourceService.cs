/*
 * Keeps a record of installed asset versions and uses it, together with each game object's
 * resource list, to find asset files on disk and to decide which must be downloaded. The version
 * map is loaded lazily from a file under the DLC path on first lookup, changed in memory by
 * SaveAssetVersionLocally, and written back by a coroutine that checks a dirty flag every second.
 * On disk it is JSON, GZip-compressed, Base64-encoded, passed through the string Encrypt extension
 * and stored as UTF-8, and reading reverses these steps. Asset paths join a DLC or streaming root,
 * a folder chosen by resource key and device type, and the file name. GetMissingResources builds
 * entries that GetDownloaderForResources turns into one MultiDownloader.
 */
using EvbeDor;
using Ionic.Zlib;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityExtensions;

public class ResourceService : CSingleton<ResourceService> {
	/// <summary>
	/// Asset file name to version number, stored as a string; null until first loaded or saved.
	/// </summary>
	private Dictionary<string, string> asset_local_versions;
	/// <summary>
	/// Set by any version change and cleared when a save starts.
	/// </summary>
	private bool is_dirty;
	/// <summary>
	/// Blocks a new save while an asynchronous write is marked as in progress.
	/// </summary>
	private bool is_writing;

	private void Awake(){
		this.is_writing = false;
		this.is_dirty = false;
		this.StartTask(this.CheckDirtyData());
	}

	/// <summary>
	/// Runs for the object's lifetime at one-second intervals; PersistVersionData returns at once
	/// unless there are unsaved changes.
	/// </summary>
	private IEnumerator CheckDirtyData(){
		while(true)
		{
			this.PersistVersionData();
			yield return new WaitForSeconds(1f);
		}
	}

	public virtual void PersistVersionData(){
		if(this.is_dirty && !this.is_writing){
			// Cleared before writing, so a change made during the write sets it again and is saved
			// on a later tick.
			this.is_dirty = false;
			string local_path = LocalPath.DLCPath + "loc-ver";
			Directory.CreateDirectory(LocalPath.DLCPath);
			string json = JsonWriter.Serialize(this.asset_local_versions);
			byte[] dataToWrite = GZipStream.CompressString(json);
			string base64 = EvbeDorUtilities.EncodeBytesToBase64(dataToWrite);
			string encrypted = base64.Encrypt();
			byte[] fileBytes = Encoding.UTF8.GetBytes(encrypted);
			FileStream stream = new FileStream(local_path, FileMode.OpenOrCreate);
			{
				try
				{
					// OpenOrCreate alone would leave trailing bytes of a longer old file; setting
					// the length trims the file to the new content.
					stream.SetLength((long) fileBytes.Length);
					stream.Flush();
					this.is_writing = true;
					// is_writing is reset by the completion callback, or by the catch block if
					// starting the write throws.
					IAsyncResult ar = stream.BeginWrite(fileBytes, 0, fileBytes.Length, new AsyncCallback(this.OnWriteBytesComplete), stream);
				}
				catch(SystemException e)
				{
					D.Log("Exception occoured while writing verion file " + e.Message);
					this.is_writing = false;
					this.is_dirty = true;
					stream.Close();
				}
			}
		}
	}

	/// <summary>
	/// Clears is_writing before EndWrite, so an exception from EndWrite still leaves later saves
	/// unblocked.
	/// </summary>
	private void OnWriteBytesComplete(IAsyncResult AsyncResult)
	{
		this.is_writing = false;
		FileStream fs = (FileStream) AsyncResult.AsyncState;
		try
		{
			fs.EndWrite(AsyncResult);
		}
		finally
		{
			fs.Close();
		}
	}


	/// <summary>
	/// Keys not listed leave the folder empty, giving "/" plus the device key plus "/"; for
	/// example, "g" gives "global_assets/" plus the device key plus "/".
	/// </summary>
	private static string GetPathForKey(string key){
		string pathPiece = string.Empty;
		switch(key){
		case "u":
			pathPiece = "units";
			break;
			
		case "bbb":
		case "nbb":
			pathPiece = "sounds";
			break;
			
		case "btn":
			pathPiece = "terrain";
			break;
			
		case "g":
			pathPiece = "global_assets";
			break;
		}
		return (pathPiece + "/" + EvbeDorUtilities.GetDeviceTypeKey() + "/");
	}


	/// <summary>
	/// Has no trailing slash; callers add one through CheckURLValidity.
	/// </summary>
	public static string StreamingAssetPath()
	{
		return "jar:file://" + Application.dataPath + "!/assets";
	}

	/// <summary>
	/// Loads the map on first call. If the file is missing or empty, or reading it throws, an
	/// empty map is used so later calls do not reread the file. Unknown keys give version 0.
	/// </summary>
	public int GetLocalAssetVersion(string key){
		if(this.asset_local_versions == null)
		{
			string local_path = LocalPath.DLCPath + "loc-ver";
			if(File.Exists(local_path))
			{
				try
				{
					byte[] buffer = File.ReadAllBytes(local_path);
					if((buffer != null) && (buffer.Length > 0))
					{
						string encrypted = Encoding.UTF8.GetString(buffer);
						string inString = encrypted.Decrypt();
						byte[] compressed = EvbeDorUtilities.DecodeBase64String(inString);
						string inputString = GZipStream.UncompressString(compressed);
						this.asset_local_versions = JsonReader.Deserialize<Dictionary<string, string>>(inputString);
					}
				}
				catch(ZlibException exception)
				{
					D.Error("Exception while getting data from Version file" + exception.Message);
				}
				catch(Exception exception)
				{
					D.Error("Exception while getting data from Version file" + exception.Message);
				}
			}
			if(this.asset_local_versions == null)
			{
				this.asset_local_versions = new Dictionary<string, string>();
			}
		}
		if(this.asset_local_versions.ContainsKey(key))
		{
			// Values are stored as strings, so "3" is parsed to 3.
			return Convert.ToInt32(this.asset_local_versions[key]);
		}
		return 0;
	}

	/// <summary>
	/// If no lookup has loaded the map yet, this starts a fresh one, and the next save writes only
	/// what that map holds.
	/// </summary>
	public void SaveAssetVersionLocally(string assetName, int version){
		if(this.asset_local_versions == null)
		{
			this.asset_local_versions = new Dictionary<string, string>();
		}
		if(this.asset_local_versions.ContainsKey(assetName))
		{
			this.asset_local_versions[assetName] = version.ToString();
		}
		else
		{
			this.asset_local_versions.Add(assetName, version.ToString());
		}
		this.is_dirty = true;
	}

	/// <summary>
	/// Returns the first file in the key's resource list found under the DLC path, checking the
	/// streaming path per file as a fallback, so a DLC copy wins. Returns an empty string when the
	/// key is absent or no file exists.
	/// </summary>
	public string GetAssetPathForObject(MBaseObject obj, string key, string innerKey = "k")
	{
		Dictionary<string, Dictionary<string, int>> resourceListAndVersions = obj.GetResourceListAndVersions();
		if((resourceListAndVersions != null) && resourceListAndVersions.ContainsKey(key))
		{
			Dictionary<string, int> resourceVersions = resourceListAndVersions[key];
			if(resourceVersions != null)
			{
				foreach(KeyValuePair<string, int> pair in resourceVersions)
				{
					string pathForKey = GetPathForKey(key);
					string path = LocalPath.DLCPath + pathForKey + pair.Key;
					bool isDLCExist = File.Exists(path);
					if(isDLCExist)
					{
						return path;
					}
					if(!isDLCExist)
					{
						string streamingAssetPath = CheckURLValidity(StreamingAssetPath()) + pathForKey + pair.Key;
						bool isSAExist = File.Exists(streamingAssetPath);
						if(isSAExist)
						{
							return streamingAssetPath;
						}
						continue;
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

	/// <summary>
	/// Same search as GetAssetPathForObject. An object with no resource map or no entry for the key
	/// counts as having its asset, while a null or empty list, or files not found, count as
	/// missing.
	/// </summary>
	public bool IsAssetExistForObject(MBaseObject obj, string key, string innerKey = "k")
	{
		Dictionary<string, Dictionary<string, int>> resourceListAndVersions = obj.GetResourceListAndVersions();
		if((resourceListAndVersions != null) && resourceListAndVersions.ContainsKey(key))
		{
			Dictionary<string, int> resourceVersions = resourceListAndVersions[key];
			if(resourceVersions != null)
			{
				foreach(KeyValuePair<string, int> pair in resourceVersions)
				{
					string pathForKey = GetPathForKey(key);
					string path = LocalPath.DLCPath + pathForKey + pair.Key;
					bool isDLCExist = File.Exists(path);
					if(isDLCExist)
					{
						return true;
					}
					if(!isDLCExist)
					{
						string streamingAssetPath = CheckURLValidity(StreamingAssetPath()) + pathForKey + pair.Key;
						bool isSAExist = File.Exists(streamingAssetPath);
						if(isSAExist)
						{
							return true;
						}
						continue;
					}
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Builds one Downloader per distinct DLC_SUB_PATH against the configured base URL, with a
	/// trailing slash ensured, and skips later entries repeating a sub-path. Returns null for a
	/// null or empty list or missing config data.
	/// </summary>
	public MultiDownloader GetDownloaderForResources(List<Dictionary<string, object>> downloadList, IMultiDownloader d = null)
	{
		MultiDownloader downloader = null;
		List<string> subPaths = new List<string>();
		if(((downloadList != null) && (downloadList.Count > 0)) && (EvbeDorUtilities.getConfigData() != null))
		{
			string baseUrl = CheckURLValidity(EvbeDorUtilities.getConfigData().dlc_base_url);
			List<Downloader> downloaders = new List<Downloader>(downloadList.Count);
			foreach(Dictionary<string, object> downloadInfo in downloadList)
			{
				string subURL = (string) downloadInfo["DLC_SUB_PATH"];
				string savePath = (string) downloadInfo["DLC_SAVE_PATH"];
				string fileName = (string) downloadInfo["DLC_FILE_NAME"];
				// GetMissingResources stores the version as a string, so it is converted here.
				int version = Convert.ToInt32(downloadInfo["DLC_VERSION"]);
				if(subPaths.Contains(subURL))
				{
					continue;
				}
				subPaths.Add(subURL);
				Downloader downloader2 = new Downloader(baseUrl + subURL, savePath, fileName, version, null);
				downloaders.Add(downloader2);
			}
			downloader = new MultiDownloader(downloaders, d);
		}
		return downloader;
	}

	/// <summary>
	/// Marks a resource for download when its DLC file exists but the object's version is newer
	/// than the recorded one, or when the DLC file is absent and the streaming copy is either
	/// absent or older. Example: with version 2 recorded and 3 required and the DLC file present,
	/// it is downloaded; with 2 required, it is not.
	/// </summary>
	public List<Dictionary<string, object>> GetMissingResources(List<MBaseObject> list)
	{
		if((list != null) && (list.Count > 0))
		{
			List<Dictionary<string, object>> missingList = new List<Dictionary<string, object>>();
			foreach(MBaseObject baseObj in list)
			{
				Dictionary<string, Dictionary<string, int>> resourceListAndVersions = baseObj.GetResourceListAndVersions();
				if(resourceListAndVersions == null)
				{
					continue;
				}
				foreach(KeyValuePair<string, Dictionary<string, int>> pair in resourceListAndVersions)
				{
					foreach(KeyValuePair<string, int> pair2 in pair.Value)
					{
						// Versions are looked up by file name alone, so the same name under two
						// keys shares one record.
						int localAssetVersion = this.GetLocalAssetVersion(pair2.Key);
						int remoteVersion = pair2.Value;
						bool isDownload = false;
						string pathForKey = GetPathForKey(pair.Key);
						string path = LocalPath.DLCPath + pathForKey + pair2.Key;
						bool isDLCExist = File.Exists(path);
						if(isDLCExist)
						{
							if(remoteVersion > localAssetVersion)
							{
								isDownload = true;
							}
						}
						else if(!isDLCExist)
						{
							string url = CheckURLValidity(StreamingAssetPath()) + pathForKey + pair2.Key;
							bool isSAExist = File.Exists(url);
							if(!isSAExist || (isSAExist && (remoteVersion > localAssetVersion)))
							{
								isDownload = true;
							}
						}
						if(isDownload)
						{
							Dictionary<string, object> entry = new Dictionary<string, object>();
							string subpath = pathForKey + pair2.Key;
							// A positive version is appended to the server sub-path, so a file
							// "hero" at version 4 is fetched as "hero.4" but saved under its plain
							// name.
							if(pair2.Value > 0)
							{
								subpath = subpath + "." + pair2.Value;
							}
							entry.Add("DLC_SUB_PATH", subpath);
							entry.Add("DLC_FILE_NAME", pair2.Key);
							entry.Add("DLC_SAVE_PATH", CheckURLValidity(LocalPath.DLCPath) + pathForKey);
							entry.Add("DLC_VERSION", pair2.Value.ToString());
							entry.Add("DLC_REF", baseObj);
							missingList.Add(entry);
						}
					}
				}
			}
			return missingList;
		}
		// Returns null, not an empty list, for a null or empty input.
		return null;
	}

	/// <summary>
	/// Gathers every unit, level and global asset entry from their meta tables into one list, in
	/// the form GetMissingResources takes.
	/// </summary>
	public List<MBaseObject> GetFullPackage()
	{
		List<MBaseObject> list = new List<MBaseObject>();
		MetaTable<MUnit> unitTable = GameUtility.GetMetaManager().GetMetaTable<MUnit>("unit_stats");
		foreach(KeyValuePair<string, MUnit> pair in unitTable.data)
		{
			list.Add(pair.Value);
		}
		MetaTable<MLevelStats> levelTable = GameUtility.GetMetaManager().GetMetaTable<MLevelStats>("level_stats");
		foreach(KeyValuePair<string, MLevelStats> pair2 in levelTable.data)
		{
			list.Add(pair2.Value);
		}
		MetaTable<MGlobal> globalTable = GameUtility.GetMetaManager().GetMetaTable<MGlobal>("dlc_global_assets");
		foreach(KeyValuePair<string, MGlobal> pair3 in globalTable.data)
		{
			list.Add(pair3.Value);
		}
		return list;
	}

	/// <summary>
	/// Adds a trailing slash unless the string is empty or already ends with one, so "a/b" becomes
	/// "a/b/".
	/// </summary>
	public static string CheckURLValidity(string url)
	{
		if(url != string.Empty)
		{
			char lastChar = url[url.Length - 1];
			if(lastChar != '/')
			{
				url = url + "/";
			}
		}
		return url;
	}
}
