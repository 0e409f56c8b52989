/*
 * Stores analytics rows as CSV files in a folder named for the current UTC date and uploads them
 * to S3. Save, Append and Modify build each file name from the date, a tracking name and the
 * player key, and write nothing when there is no player key. One persistent instance, created by
 * MakeAlive, starts the upload coroutine in Awake. Update restarts it each time the shared timer
 * passes _delay. Uploads need credentials from GetS3AuthenticationDetails. UploadComplete deletes
 * each posted file on success; on failure it lengthens the delay and fetches credentials again,
 * until MaxFailCount failures stop the restarts.
 */
using JsonFx.Json;
using Ionic.Zip;
using Ionic.Zlib;
using System.IO;
using System.Collections;
using System.Text;
using UnityEngine;
using System;

namespace EvbeDor.Analytics
{
	public sealed class AnalyticsFileManager : MonoBehaviour
	{
		private const float InitialDelay = 5.0f; //5 seconds 
		private const float MaxDelay = 600.0f; //10 minutes
		/// <summary>
		/// Once this many uploads in a row have failed, Update stops restarting the upload
		/// coroutine.
		/// </summary>
		private const int MaxFailCount = 16;
		
		/// <summary>
		/// Seconds between upload passes. It starts at 10, drops to InitialDelay after a success
		/// and grows after failures.
		/// </summary>
		private static float _delay = 10.0f;
		const string ArchiveFolder = "Archives/";
		static AnalyticsFileManager s_instance;
		static GameObject s_gameObject;
		static S3CredentialsResponse _credentials; 
		static int	_failCount;
		static float _timer = 0f;
		/// <summary>
		/// Set while a credentials request is outstanding, so overlapping calls send one request.
		/// getS3AuthDetails clears it.
		/// </summary>
		static bool _gettingCredentials;

        public static string getStringForTime()
        {
            return getStringForTime(DateTime.UtcNow);
        }

        private static string getStringForTime(long unixTimeStamp)
        {
            return getStringForTime(EvbeDorUtilities.ConvertFromUnixTimestamp(unixTimeStamp));
        }

        /// <summary>
        /// Converts to UTC first, so local and UTC inputs give the same text.
        /// </summary>
        private static string getStringForTime(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

		public static string getStringForDate()
		{
            return getStringForDate(DateTime.UtcNow);
		}

        /// <summary>
        /// Formats the value as given without converting. The public overload passes UTC now, so
        /// folders change at UTC midnight.
        /// </summary>
        private static string getStringForDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Returns null when no player key is available, which makes every writer skip its write.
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
                // CreateDirectory does nothing if the date folder already exists.
                string filePath = LocalPath.AnalyticsPath + getStringForDate() + "/" + fileName;
                Directory.CreateDirectory(LocalPath.AnalyticsPath + getStringForDate());

                // FileMode.Create replaces any existing file, so Save keeps only the latest data
                // for that tracking name and day.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    try
                    {
                        byte[] bytedata = Encoding.UTF8.GetBytes(data);
                        fileStream.Write(bytedata, 0, bytedata.Length);
                    }
                    catch (Exception)
                    {
                        D.Log("Exception occoured while writing Async");
                    }
                    finally
                    {
                        fileStream.Close();
                    }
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

                // Append mode creates the file if it is missing and writes at its end. WriteLine
                // adds the line break that separates rows.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                {
                    try
                    {
                        StreamWriter sw = new StreamWriter(fileStream);
                        sw.WriteLine(data);
                        sw.Close();
                    }
                    catch (Exception)
                    {
                        D.Log("Exception occured while appending");
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
            }         
        }

        /// <summary>
        /// Rewrites the whole file. The first line containing tag as a plain substring, in any
        /// column, is replaced by data, so tag "shop" would also match a "shop_open" row. If no
        /// line matches, data becomes the new last line.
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
                        using (File.Create(filePath))
                        {
                            // To note, Create() opens the file as well, so it must be closed before use.
                        }
                    }

                    bool instanceExists = false;
                    string[] fileText = File.ReadAllLines(filePath);
                    for (int i = 0; i < fileText.Length; ++i)
                    {
                        string line = fileText[i];
                        if (line.Contains(tag))
                        {
                            fileText[i] = data; // Replace with new, updated value
                            instanceExists = true;
                            break;
                        }
                    }

                    if (!instanceExists)
                    {
                        string[] temp = new string[fileText.Length + 1];
                        Array.Copy(fileText, 0, temp, 0, fileText.Length);
                        temp[fileText.Length] = data; // Append instance
                        fileText = temp;
                    }

                    File.WriteAllLines(filePath, fileText);
                }
                catch (Exception e)
                {
                    D.Log("Exception occurred modifying : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Zips the folder for the current date into Archives/&lt;date&gt;.zip at best compression,
        /// then deletes that folder. A zip error is logged and ends the method.
        /// </summary>
        public static void Archive()
		{
			Directory.CreateDirectory (LocalPath.AnalyticsPath + ArchiveFolder);
			
			using (ZipFile zip = new ZipFile ()) {
				try {
					zip.AddDirectory (LocalPath.AnalyticsPath + getStringForDate ());
					zip.CompressionLevel = CompressionLevel.BestCompression;
					zip.Save (LocalPath.AnalyticsPath + ArchiveFolder + getStringForDate () + ".zip");
				} catch (Exception ex) {
					D.Log ("Exception occured while saving zip");
					D.Log (ex.ToString ());
					return;
				} finally {
					zip.Dispose ();
				}
			}

			// This runs only when the zip was saved, so the day's files are never deleted
			// without an archive.
			Directory.Delete (LocalPath.AnalyticsPath + getStringForDate (), true);
		}

        private static void OnWriteBytesComplete(IAsyncResult AsyncResult)
        {
            D.Log("OnWriteBytesComplete: " + AsyncResult.IsCompleted + " " + getStringForTime());
            FileStream fs = (FileStream)AsyncResult.AsyncState;
            fs.EndWrite(AsyncResult);
        }

        private IEnumerator UploadFilesToS3()
        {
            // Removing before adding leaves a single subscription of this handler, even though
            // Update restarts this coroutine repeatedly.
            AmazonS3Binding.OnFilePosted -= UploadComplete;
            AmazonS3Binding.OnFilePosted += UploadComplete;

            yield return StartCoroutine(upload());

        }

        static IEnumerator upload()
        {
            DirectoryInfo analyticsFolder = new DirectoryInfo(LocalPath.AnalyticsPath);
            // Without credentials the pass does nothing, and the next restart tries again.
            if (analyticsFolder.Exists && _credentials != null)
            {
                DirectoryInfo[] folderInfo = analyticsFolder.GetDirectories();
                
                foreach (DirectoryInfo folder in folderInfo)
                {
                    // Waits five seconds before each folder, including the first.
                    yield return new WaitForSeconds(5f);
                    
                    // Folders for past dates upload every file, while today's folder uploads only
                    // paths containing new_install. The Archives folder's name is not today's
                    // date, so its zip files are posted like a past day's.
                    if (!Path.GetFileName(folder.ToString()).Equals(getStringForDate()))
                    {
                        DirectoryInfo dateFolder = new DirectoryInfo(folder.ToString());
                        FileInfo[] fileInfo = dateFolder.GetFiles();

                        foreach (FileInfo file in fileInfo)
                        {
                            // Posting does not wait for a result. Each outcome arrives through
                            // UploadComplete, and files left after a failure are posted again on a
                            // later pass.
                            AmazonS3Binding.postFileonS3(_credentials, Path.GetFileName(file.ToString()), file.ToString());
                        }                        
                    }
					else {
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
        /// On success the local file is deleted and the back-off resets. On failure the delay is
        /// drawn from between itself and double itself, then capped at 600 seconds: 10 may become
        /// 14, then up to 28, and so on. Credentials are also fetched again without forcing a
        /// refresh.
        /// </summary>
        private static void UploadComplete(string filePath, bool success)
        {
            if (success)
            {
                D.Log("Upload Success: " + filePath);
                _delay = InitialDelay;
                _failCount = 0;
                System.IO.File.Delete(filePath);
            }
            else
            {
                D.Log("Upload Failed: " + filePath);
                _failCount++;

                if (_failCount < MaxFailCount)
                {
                    if (_delay < MaxDelay)
                    {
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

		public static void GetS3AuthenticationDetails(bool forceRefresh)
		{
			if(!_gettingCredentials)
			{
				_gettingCredentials = true;
				Service.Get<ServerService>().GetS3CMSAuthenticationDetails(forceRefresh, new GalnovoAction(getS3AuthDetails));
			}
		}

		private static void getS3AuthDetails(object[] data)
		{
			_gettingCredentials = false;
			// If the request failed, the previous credentials, which may be null, are kept.
			HttpResponse response = data[0] as HttpResponse;
			if (response.IsSuccess())
			{
				_credentials = JsonReader.Deserialize<S3CredentialsResponse>(response.GetDecodedResponse());
			}
		}

		/// <summary>
		/// Reuses an instance already in the scene if there is one, otherwise creates a GameObject
		/// to hold it.
		/// </summary>
		public static void MakeAlive()
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType (typeof(AnalyticsFileManager)) as AnalyticsFileManager;
				
				if (s_instance == null)
				{
					s_gameObject = new GameObject ("AnalyticsFileManager");
					s_instance = s_gameObject.AddComponent<AnalyticsFileManager> ();
				}
			}
		}
		
		void Awake ()
		{
			// Keeps the uploader alive across scene loads. The first upload pass starts here,
			// before the timer runs.
			DontDestroyOnLoad (this);
			StartCoroutine ("UploadFilesToS3");
		}
		
		void Update ()
		{
            // The timer adds up frame time and restarts the coroutine by name once it passes
            // _delay, matching the name used by StopCoroutine.
            if (_failCount < MaxFailCount)
            {
                _timer += Time.deltaTime;
                
                if (_timer > _delay)
                {
                    StopCoroutine("UploadFilesToS3");
                    StartCoroutine("UploadFilesToS3");
                    _timer = 0;
                }
            }
		}
	}
}
