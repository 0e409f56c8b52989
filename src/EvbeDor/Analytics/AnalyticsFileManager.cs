/*
 * Stores analytics events as CSV files grouped into one folder per UTC day, then uploads the files
 * of finished days to S3. Tracking code writes through Save (overwrite), Append (one line per
 * event) or Modify (replace the line containing a tag). Each file name joins the date, the event
 * kind and the player key, so nothing is written while there is no player key. MakeAlive creates
 * one persistent component whose Update restarts the upload coroutine each time the shared timer
 * passes _delay. Uploads need credentials fetched from the game server first, each upload result
 * adjusts _delay and _failCount, and after 16 straight failures the timer stops.
 */
using Ionic.Zip;
using JsonFx.Json;
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

namespace EvbeDor.Analytics
{
	public sealed class AnalyticsFileManager : MonoBehaviour
	{
		private static AnalyticsFileManager s_instance;
		
		private static GameObject s_gameObject;
		
		/// <summary>
		/// Null until the server answers successfully; upload does nothing while it is null.
		/// </summary>
		private static S3CredentialsResponse _credentials;
		
		/// <summary>
		/// Consecutive upload failures, reset to zero by any success; once it reaches MaxFailCount,
		/// Update stops restarting uploads.
		/// </summary>
		private static int _failCount;
		
		private static float _timer;
		
		/// <summary>
		/// Seconds between upload passes: starts at 10, drops to 5 on any success and grows
		/// randomly on failure, capped at MaxDelay.
		/// </summary>
		private static float _delay = 10f;
		
		/// <summary>
		/// Keeps a second credential request from starting while one is pending; cleared when the
		/// response arrives.
		/// </summary>
		private static bool _gettingCredentials;

		private const float InitialDelay = 5f;
		
		private const float MaxDelay = 600f;
		
		private const int MaxFailCount = 16;
		
		private const string ArchiveFolder = "Archives/";
		
		public AnalyticsFileManager()
		{
		}
		
		public static string getStringForTime()
		{
			return getStringForTime(System.DateTime.UtcNow);
		}
		
		public static string getStringForTime(long unixTimeStamp)
		{
			System.DateTime time = EvbeDorUtilities.ConvertFromUnixTimestamp(unixTimeStamp);
			return getStringForTime(time);
		}
		
		/// <summary>
		/// Always converted to UTC and printed as a 24-hour timestamp with seconds, the first
		/// column of most event rows.
		/// </summary>
		private static string getStringForTime(System.DateTime time)
		{
			return time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}
		
		public static string getStringForDate()
		{
			return getStringForDate(System.DateTime.UtcNow);
		}
		
		/// <summary>
		/// No UTC conversion here; the public overload passes UtcNow, so folder and file names
		/// follow the UTC day.
		/// </summary>
		private static string getStringForDate(System.DateTime date)
		{
			return date.ToString("yyyy-MM-dd");
		}
		
		/// <summary>
		/// Builds date#kind#playerKey.csv and returns null when the player key is missing, which
		/// makes every writer skip the event.
		/// </summary>
		private static string getFileName(string trackingConstant)
		{
			string playerKey = EvbeDorUtilities.getPlayerKey();
			
			if (string.IsNullOrEmpty(playerKey))
			{
				return null;
			}
			
			return (getStringForDate() + "#" + trackingConstant + "#" + playerKey + ".csv");
		}
		
		public static void Save(string trackingConstant, string data)
		{
			string fileName = getFileName(trackingConstant);
			if (!string.IsNullOrEmpty(fileName))
			{
				// Files go under a folder named for the current UTC day; upload treats every other
				// day folder as finished.
				string filePath = LocalPath.AnalyticsPath + getStringForDate() + "/" + fileName;
				Directory.CreateDirectory(LocalPath.AnalyticsPath + getStringForDate());
				// FileMode.Create truncates, so Save replaces the whole file; it suits one-row
				// files such as the install record.
				FileStream fs = new FileStream(filePath, FileMode.Create);
				try
				{
					byte[] fileData = Encoding.UTF8.GetBytes(data);
					fs.Write(fileData, 0, fileData.Length);
				}
				catch (Exception ex)
				{
					D.Log("Exception occoured while writing Async");
				}
				finally
				{
					fs.Close();
				}
			}
		}
		
		public static void Append(string trackingConstant, string data)
		{
			string fileName = getFileName(trackingConstant);
			if (!string.IsNullOrEmpty(fileName))
			{
				string filePath = LocalPath.AnalyticsPath + getStringForDate() + "/" + fileName;
				Directory.CreateDirectory(LocalPath.AnalyticsPath + getStringForDate());
				// Append mode creates the file if needed and writes at the end; WriteLine ends
				// each row so the next call starts a new line.
				FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
				try
				{
					StreamWriter myWriter = new StreamWriter(fs);
					myWriter.WriteLine(data);
					myWriter.Close();
				}
				catch (Exception ex)
				{
					D.Log("Exception occured while appending");
				}
				finally
				{
					fs.Close();
				}
			}
		}
		
		/// <summary>
		/// Upserts one row: the first line containing tag is replaced by data, otherwise data is
		/// added at the end. The test is a substring match, so the tag is matched anywhere in a
		/// line.
		/// </summary>
		public static void Modify(string trackingConstant, string tag, string data)
		{
			string fileName = getFileName(trackingConstant);
			if (!string.IsNullOrEmpty(fileName))
			{
				string filePath = LocalPath.AnalyticsPath + getStringForDate() + "/" + fileName;
				Directory.CreateDirectory(LocalPath.AnalyticsPath + getStringForDate());
				try
				{
					if (!File.Exists(filePath))
					{
						// An empty file makes ReadAllLines return no lines, so the row is simply
						// added.
						using (File.Create(filePath))
						{
						}
					}
						
					bool keyExists = false;
					string[] allLines = File.ReadAllLines(filePath);
					for (int i = 0; i < allLines.Length; i++)
					{
						string line = allLines[i];
						if (line.Contains(tag))
						{
							allLines[i] = data;
							keyExists = true;
							break;
						}
					}
						
					if (!keyExists)
					{
						// Grows the array by one, e.g. three existing lines become four with data
						// last.
						string[] tempAllLines = new string[allLines.Length + 1];
						Array.Copy(allLines, 0, tempAllLines, 0, allLines.Length);
						tempAllLines[allLines.Length] = data;
						allLines = tempAllLines;
					}
						
					File.WriteAllLines(filePath, allLines);
				}
				catch (Exception ex)
				{
					D.Log("Exception occurred modifying : " + ex.ToString());
				}
			}
		}
		
		/// <summary>
		/// Zips today's day folder into Archives/ under today's date with best compression, then
		/// deletes the folder and its files.
		/// </summary>
		public static void Archive()
		{
			Directory.CreateDirectory(LocalPath.AnalyticsPath + ArchiveFolder);
			using (ZipFile zipArchive = new ZipFile())
			{
				try
				{
					zipArchive.AddDirectory(LocalPath.AnalyticsPath + getStringForDate());
					zipArchive.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
					zipArchive.Save(LocalPath.AnalyticsPath + ArchiveFolder + getStringForDate() + ".zip");
					Directory.Delete(LocalPath.AnalyticsPath + getStringForDate(), true);
				}
				catch (Exception ex)
				{
					D.Log("Exception occured while saving zip");
					D.Log(ex.ToString());
				}
				finally
				{
					zipArchive.Dispose();
				}
			}
		}
		
		private static void OnWriteBytesComplete(IAsyncResult AsyncResult)
		{
			D.Log("OnWriteBytesComplete: " + AsyncResult.IsCompleted + " " + getStringForTime());
			FileStream fs = (FileStream)AsyncResult.AsyncState;
			fs.EndWrite(AsyncResult);
		}
		
		/// <summary>
		/// Subscribes UploadComplete to the post-finished event and runs one upload pass.
		/// </summary>
		private IEnumerator UploadFilesToS3()
		{
			// Taken off first: Update restarts this coroutine every _delay, and one handler per restart would count
			// one failed upload many times.
			AmazonS3Binding.OnFilePosted -= new AmazonS3Binding.OnPostFileOnS3(UploadComplete);
			AmazonS3Binding.OnFilePosted += new AmazonS3Binding.OnPostFileOnS3(UploadComplete);
			yield return base.StartCoroutine(upload());
		}
		
		/// <summary>
		/// Walks each day folder, waiting five seconds before each. Past days send every file;
		/// today's folder sends only the install file, since its other files may still receive
		/// rows.
		/// </summary>
		private static IEnumerator upload()
		{
			DirectoryInfo analyticsFolder = new DirectoryInfo(LocalPath.AnalyticsPath);
			if (analyticsFolder.Exists && _credentials != null)
			{
				DirectoryInfo[] folderInfo = analyticsFolder.GetDirectories();
				foreach (DirectoryInfo folder in folderInfo)
				{
					yield return new WaitForSeconds(5f);
					// Folder names are compared with today's date string to tell finished days
					// from the current one.
					if (!Path.GetFileName(folder.ToString()).Equals(getStringForDate()))
					{
						DirectoryInfo dateFolder = new DirectoryInfo(folder.ToString());
						FileInfo[] fileInfo = dateFolder.GetFiles();
						foreach (FileInfo file in fileInfo)
						{
							// The bare file name is the upload key and the full path the source;
							// the result arrives later through UploadComplete.
							AmazonS3Binding.postFileonS3(_credentials, Path.GetFileName(file.ToString()), file.ToString());
						}
					}
					else
					{
						DirectoryInfo dateFolder = new DirectoryInfo(folder.ToString());
						FileInfo[] fileInfo = dateFolder.GetFiles();
						foreach (FileInfo file in fileInfo)
						{
							if (file.ToString().Contains("new_install"))
							{
								AmazonS3Binding.postFileonS3(_credentials, Path.GetFileName(file.ToString()), file.ToString());
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Success deletes the local file so it is not sent again. Failure counts up, raises the
		/// delay and asks for fresh credentials, while fewer than 16 failures have occurred.
		/// </summary>
		private static void UploadComplete(string filePath, bool success)
		{
			if (success)
			{
				D.Log("Upload Success: " + filePath);
				_delay = 5f;
				_failCount = 0;
				File.Delete(filePath);
			}
			else
			{
				D.Log("Upload Failed: " + filePath);
				_failCount++;
				if (_failCount < MaxFailCount)
				{
					if (_delay < MaxDelay)
					{
						// Picks a random value between the current delay and double it, e.g. 10
						// becomes something from 10 to 20; the next check clamps it to 600.
						_delay = UnityEngine.Random.Range(_delay, _delay * 2f);
					}
					if (_delay > MaxDelay)
					{
						_delay = MaxDelay;
					}
					GetS3AuthenticationDetails(false);
				}
			}
		}
		
		/// <summary>
		/// forceRefresh is passed to the server call unchanged; while a request is pending this
		/// call does nothing.
		/// </summary>
		public static void GetS3AuthenticationDetails(bool forceRefresh = false)
		{
			if (!_gettingCredentials)
			{
				_gettingCredentials = true;
				Service.Get<ServerService>().GetS3CMSAuthenticationDetails(forceRefresh, new GalnovoAction(getS3AuthDetails));
			}
		}
		
		/// <summary>
		/// The first argument is read as the HTTP response; on failure the previous credentials
		/// stay in place.
		/// </summary>
		private static void getS3AuthDetails(params object[] data)
		{
			_gettingCredentials = false;
			HttpResponse response = data[0] as HttpResponse;
			if (response.IsSuccess())
			{
				_credentials = JsonReader.Deserialize<S3CredentialsResponse>(response.GetDecodedResponse());
			}
		}
		
		/// <summary>
		/// Reuses a component already in the scene or creates a new GameObject holding one, so at
		/// most one is made here.
		/// </summary>
		public static void MakeAlive()
		{
			if (s_instance == null)
			{
				s_instance = (FindObjectOfType(typeof(AnalyticsFileManager)) as AnalyticsFileManager);
				if (s_instance == null)
				{
					s_gameObject = new GameObject("AnalyticsFileManager");
					s_instance = s_gameObject.AddComponent<AnalyticsFileManager>();
				}
			}
		}
		
		private void Awake()
		{
			UnityEngine.Object.DontDestroyOnLoad(this);
			// Started by name so Update can stop and restart it with StopCoroutine.
			base.StartCoroutine("UploadFilesToS3");
		}
		
		/// <summary>
		/// Adds frame time; when it passes _delay, the running pass is stopped and a new one starts
		/// from the first folder.
		/// </summary>
		private void Update()
		{
			if (_failCount < MaxFailCount)
			{
				_timer += Time.deltaTime;
				if (_timer > _delay)
				{
					base.StopCoroutine("UploadFilesToS3");
					base.StartCoroutine("UploadFilesToS3");
					_timer = 0f;
				}
			}
		}
	}
}
