/*
 * Keeps the player's game state saved to a local file and copies that file to and from Amazon S3.
 * Assigning GamePlayer starts a once-per-second loop that calls PersistData. When the player is
 * dirty, PersistData serialises it to JSON, gzips it, base64-encodes it, encrypts it and
 * overwrites the local file with the result. The upload, restore and fetch operations need
 * temporary credentials from ServerService; when those are missing, each operation adds itself to
 * onAuthenticationDone and requests them, and the handlers run once with the outcome. Results go
 * out through OnStatePosted for uploads, GameLoader for restores and the OnGameStateFetchedFromS3
 * callback for fetches. Pausing, quitting or destroying the object triggers an upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityExtensions;
using System.Collections;
using Ionic.Zlib;
using System.Text;

using JsonFx.Json;
using Amazon;
using Amazon.S3;
using Amazon.Runtime;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace EvbeDor
{
    /// <summary>
    /// Lifecycle callbacks such as Awake, OnApplicationPause and OnDestroy are Unity messages, so
    /// the methods below run on Unity's main thread.
    /// </summary>
    public class GameStateManager : CSingleton {

		public delegate void OnGameStatePostedToS3(bool success);
		/// <summary>
		/// Static, so subscribers hear every upload result; it is raised only through
		/// PostReportStatus.
		/// </summary>
		public static event OnGameStatePostedToS3 OnStatePosted;
		/// <summary>
		/// When set, PostGameStateOnS3 calls this delegate instead of uploading, and the delegate
		/// decides whether to call PostGameStateOnS3WithoutAdditionalConditions.
		/// </summary>
		public PostingToS3RestrictionCheck postingToS3RestrictionCheck;
		public delegate void PostingToS3RestrictionCheck();
		
		/// <summary>
		/// The player.
		/// </summary>
		Player player;
		/// <summary>
		/// Each assignment starts another CheckDirtyData loop; earlier loops keep running and read
		/// the same player field.
		/// </summary>
		public Player GamePlayer
		{
			get
			{
				return player;
			}
			set
			{
				player = value;
				this.StartTask(CheckDirtyData());
			}
		}
		
		// temp will be set false once eevrything finishes off.
		bool is_writing = false;
		public GB_DEFAULT m_GB_DEFAULT;


		/// <summary>
		/// When true, a 404 from S3 during a restore or fetch deletes the local save file and
		/// clears this flag.
		/// </summary>
		bool is_corrupt = false;
		public bool IsCorrupt
		{
			get
			{
				return is_corrupt;
			}
			set
			{
				is_corrupt = value;
			}
		}

		#region NEW S3 POSTING
		bool m_tokenSent = false;
		IAmazonS3 	 		_amazonClient;
		/// <summary>
		/// Null until the first successful credential response. Its game_user_id is stamped with
		/// the player key so FetchGameStateOnS3 can detect a change of player.
		/// </summary>
		S3CredentialsResponse 	_credentials;
		/// <summary>
		/// Keeps at most one credential request in flight; the completion handler clears it.
		/// </summary>
		bool 				 	_gettingCredentials = false;
		/// <summary>
		/// Set in OnDestroy so that an upload without credentials returns instead of starting a
		/// credential request.
		/// </summary>
		bool 					_isDestroying = false;
		TransferUtility			_transferUtility;

		/// <summary>
		/// Helper Actions
		/// </summary>
		private delegate void OnAuthenticationDone (bool success);
		/// <summary>
		/// Multicast: every operation waiting on credentials adds its handler here. It is invoked
		/// once and then set to null, so each waiting operation retries at most once per credential
		/// response.
		/// </summary>
		private OnAuthenticationDone onAuthenticationDone;
		private GalnovoAction OnGameStateFetchedFromS3;
		#endregion

        #region Game Methods
        #region Override Base Methods
        
        void Awake()
		{
			is_writing = false;
			m_GB_DEFAULT = new GB_DEFAULT();
		}

		void OnApplicationPause(bool paused)
		{
			// Uploads only when the app is going into the background and a player key exists;
			// resuming does nothing.
			if(paused && !String.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
			{
				PostGameStateOnS3();
			}
		}

		void OnApplicationQuit()
		{
			if(!String.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
			{
				PostGameStateOnS3();
			}
		}

		void OnDestroy()
		{
			// Set before the upload so the upload path skips requesting credentials while the
			// object is being torn down.
			_isDestroying = true;
			PostGameStateOnS3();
		}
		
		#endregion
		
		/// <summary>
		/// Checks for dirty data.
		/// </summary>
		/// <returns>The dirty data.</returns>
		IEnumerator CheckDirtyData()
		{
			// Runs until the coroutine is stopped; each pass writes at most once and only when the
			// player is dirty.
			while(true){
				PersistData();
				yield return new WaitForSeconds(1);
			}
		}
		
		/// <summary>
		/// Gets the game state path.
		/// </summary>
		/// <value>The game state path.</value>
		string GameStatePath
		{
			get
			{
				string GAME_STATE_PATH = LocalPath.GameStatePath + EvbeDorUtilities.GameStateFileName();
				return GAME_STATE_PATH;
			}
		}
		
		/// <summary>
		/// Pushes the game state to the file system, if data is dirty.
		/// </summary>
		public virtual void PersistData()
		{
			// The dirty flag is cleared before the write begins and set again if the write fails,
			// so a failed write is retried on the next check.
			if(player.IsDirty && !is_writing)
			{
				player.IsDirty = false;
			   	string PATH =  GameStatePath;

				Directory.CreateDirectory(LocalPath.GameStatePath);
				D.Log("final path for saving stream data is" + PATH);
				Dictionary<string, object> dict = player.ToDict();
				string  json =  JsonWriter.Serialize(dict);
				// The bytes are layered JSON, then gzip, then base64, then encryption, then UTF-8,
				// so a reader must undo these steps in reverse order to get the player dictionary
				// back.
				byte[] gzip_data = GZipStream.CompressString(json);
				string base64_data = EvbeDorUtilities.EncodeBytesToBase64(gzip_data);
				string encrypted_data = EncryptionExtensions.Encrypt(base64_data);
				byte[] data_to_encode = Encoding.UTF8.GetBytes(encrypted_data);
				// OpenOrCreate does not truncate the file. SetLength trims it to the new size; for
				// example, an old 500-byte save followed by a 300-byte one would otherwise keep
				// bytes 300 to 499 from the old data.
				using(FileStream fs = new FileStream(PATH, FileMode.OpenOrCreate))
				{
					try
					{
						fs.SetLength(data_to_encode.Length);
						fs.Flush();
						// Set while the write runs so the next one-second check skips saving while
						// this write is still pending.
						is_writing = true;
						fs.Write(data_to_encode, 0, data_to_encode.Length);
						is_writing = false;
					}
               		catch (SystemException ex)
               		{
					   // Only SystemException is caught; restoring the dirty flag makes the next
					   // one-second pass try the save again.
					   D.Log("Exception occoured while writing" + ex.Message);
					   is_writing = false;
					   player.IsDirty = true;
               		}
					finally
					{
						fs.Close();				
					}
				}
			}
		}
		
		/// <summary>
		/// Raises the write bytes complete event.
		/// </summary>
		/// <param name="AsyncResult">Async result.</param>
		void OnWriteBytesComplete(IAsyncResult AsyncResult)
		{
			is_writing = false;
			FileStream fs = (FileStream)AsyncResult.AsyncState;
			fs.EndWrite(AsyncResult);
		}
		#region NEW S3 CONFIGURATION

		/// <summary>
		/// Gets the S3 authentication details.
		/// </summary>
		public void GetS3AuthenticationDetails(bool forceRefresh)
		{
			// While a request is pending, further calls are ignored; their handlers already added
			// to onAuthenticationDone still run when that pending request completes.
			if (!_gettingCredentials) 
			{
				_gettingCredentials = true;
				Service.Get<ServerService>().GetS3GameStateAuthenticationDetails(forceRefresh,getS3AuthDetailsCompleted);
			}
		}

		private void getS3AuthDetailsCompleted(System.Object[] data)
		{
			_gettingCredentials = false;
			// The first element of data is expected to be an HttpResponse.
			HttpResponse httpResponse = data[0] as HttpResponse;
			if(httpResponse.IsSuccess())
			{
				S3CredentialsResponse r = JsonReader.Deserialize<S3CredentialsResponse>(httpResponse.GetDecodedResponse());
				ConfigureAmazonS3(r);
			}  
			else if (onAuthenticationDone != null)
			{
				onAuthenticationDone(false);
				onAuthenticationDone = null;
			}
		}

		void ConfigureAmazonS3(S3CredentialsResponse credentials)
		{
			_credentials = credentials;
			// Stamps the credentials with the current player key; FetchGameStateOnS3 compares this
			// value to decide whether to fetch credentials again.
			_credentials.game_user_id = EvbeDorUtilities.getPlayerKey();
			var cred = new SessionAWSCredentials(credentials.access_key, credentials.secret_key, credentials.session_token);
			// The region comes from the server response and is looked up by its system name.
			_amazonClient = AWSClientFactory.CreateAmazonS3Client(cred, Amazon.RegionEndpoint.GetBySystemName(credentials.region));
			_transferUtility = new TransferUtility (_amazonClient);
			if (onAuthenticationDone != null)
			{
				onAuthenticationDone(true);
				onAuthenticationDone = null;
			}
		}

		public void PostGameStateOnS3WithoutAdditionalConditions()
		{
			// With no network, failure is reported at once and no credential request is made.
			if(EvbeDorUtilities.IsNetworkNotAvailable())
			{
				PostReportStatus(false);
				return;
			}
			if (_credentials == null) 
			{
				// The handler added here is the PostGameStateOnS3(bool) overload. If the object is
				// being destroyed or there is no player key, the method returns without reporting
				// any status.
				if (!_isDestroying && !(String.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))) 
				{
					onAuthenticationDone += PostGameStateOnS3;
					GetS3AuthenticationDetails(false);
				}
				return;
			}
			// This callback is set on ServicePointManager, so it applies to every HTTPS connection
			// in the process, not just S3; it accepts a certificate only when there are no SSL
			// policy errors.
			ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) =>
			{
				D.Log("ServicePointManager.ServerCertificateValidationCallback");
				return sslPolicyErrors == SslPolicyErrors.None;
			};
			// With no player or no game_user_id, nothing is uploaded and no status is reported.
			if(player!=null&&player.game_user_id!=null)
			{
				string tokenString = UtilityBinding.getPlayerToken(player.game_user_id);
				
				// Builds the S3 key from the save path and the token, which appears twice.
				// Example: save_path "saves" and token "abc" give "saves/abc/abc".
				String s3FileName = _credentials.save_path + "/" + tokenString + "/" + tokenString;

				if (_amazonClient != null) 
				{
					D.Log("Going to make PutObjectRequest");
					var request = new PutObjectRequest();
					request.BucketName = _credentials.bucket_name;
					request.Key = s3FileName;
					// Uploads the file last written by PersistData, not the in-memory player, so
					// any changes not yet saved to disk are not included.
					request.FilePath = GameStatePath;
					try
					{
						PutObjectResponse response = _amazonClient.PutObject(request);
						D.Log("Amazon S3 post successful. Status code = " + response.HttpStatusCode);
						PostReportStatus(true);
					}
					catch (AmazonS3Exception e)
					{
						D.Error("Amazon AmazonS3Exception catched = " + e);
						int statusCode = (int)e.StatusCode;
						// A 401 or 403 starts a credential refresh for later attempts, but this
						// attempt still reports failure and is not retried here.
						if(statusCode == 401 || statusCode == 403)
						{
							GetS3AuthenticationDetails(false);
						}
						PostReportStatus(false);
					}
					catch(Exception e)
					{
						D.Error("Amazon Exception catched = " + e.Message);
						PostReportStatus(false);
					}
				}
			}
		}
		/// <summary>
		/// Has the OnAuthenticationDone signature so it can be queued while credentials load: true
		/// retries the upload and false reports failure.
		/// </summary>
		public void PostGameStateOnS3(bool success)
		{
			if(success)
			{
				PostGameStateOnS3();
			}else
			{
				PostReportStatus(false);
			}
		}
		/// <summary>
		/// Posts the game state on S3 for current user.
		/// </summary>
		public void PostGameStateOnS3()
		{
			// The restriction delegate takes full control of the upload; when it is set, the
			// unconditional upload runs only if the delegate calls it.
			if (postingToS3RestrictionCheck == null)
			{
					PostGameStateOnS3WithoutAdditionalConditions();
			}
			else
			{
				postingToS3RestrictionCheck();
			}
			return;
		}
		
		
		/// <summary>
		/// Restores the game state from S3 for current user.
		/// </summary>
		public void RestoreGameStateFromS3(bool success)
		{
			if(success)
			{
				RestoreGameStateFromS3();
			}
		}
		public void RestoreGameStateFromS3()
		{
			// Unlike the upload path, this does not check _isDestroying before requesting
			// credentials.
			if (_credentials == null) 
			{
				if (!String.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey())) 
				{
					onAuthenticationDone += RestoreGameStateFromS3;
					GetS3AuthenticationDetails(false);
				}
				return;
			}
			if(player!=null)
			{
				string tokenString = UtilityBinding.getPlayerToken(player.game_user_id);
				
				String s3FileName = _credentials.save_path + "/" + tokenString + "/" + tokenString;
				
				var request = new GetObjectRequest();
				request.BucketName = _credentials.bucket_name;
				request.Key = s3FileName;
				try
				{
					GetObjectResponse response = _amazonClient.GetObject(request);
						
					string P_Key = GameStatePath;
					// ".rs" holds the fresh download and ".bk" receives the replaced save.
					string p_reserve_key = P_Key + ".rs";
					string p_backup_key = P_Key + ".bk";
					using (response)
					{
						Directory.CreateDirectory(LocalPath.GameStatePath);
						// The download goes to a separate file first, then it is swapped in,
						// keeping any previous save as the backup, so a broken download never
						// overwrites the current save.
						response.WriteResponseStreamToFile(p_reserve_key);
					}
					if (File.Exists(P_Key))
					{
						// File.Replace moves the current save to the .bk path, overwriting any
						// earlier backup, and puts the download in its place.
						File.Replace(p_reserve_key, P_Key, p_backup_key);
					}
					else
					{
						File.Move(p_reserve_key, P_Key);
					}
					GameLoader.Instance.RestoreGameStateRequestCompleted(true);
				}
				catch(AmazonS3Exception exc)
				{
					// isRemove becomes true only when S3 returns 404 and a corrupt local file was
					// deleted; it is passed to GameLoader as the success flag.
					bool isRemove = false;
					D.Warn("AmazonS3Exception is " + exc.Message + " and code is " + exc.ErrorCode);
					int statusCode = (int)exc.StatusCode;
					switch(statusCode)
            		{
						case 401: // Credentials expired
						case 403: // Invalid access to Cloud Front
							GetS3AuthenticationDetails(false);
						break;
						case 404: // Path not found
							D.Log("Fetching failed from Amazon S3 because user don't exist on Amazon S3");
							if(is_corrupt)
							{
								EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath,EvbeDorUtilities.GameStateFileName());
								is_corrupt = false;
								isRemove = true;
							}
						break;
            		}
					GameLoader.Instance.RestoreGameStateRequestCompleted(isRemove);
				}
				catch(Exception exc)
				{
					D.Warn("Exception while restoring game state: " + exc.Message);
					GameLoader.Instance.RestoreGameStateRequestCompleted(false);
				}
			}
			else if (is_corrupt)
            {
                EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
                is_corrupt = false;
				GameLoader.Instance.RestoreGameStateRequestCompleted(true);
            }
		}

		public void RestoreComplete(bool isSuccess)
		{
			// Unsubscribing first means this handler runs once for each subscription.
			AmazonS3Binding.OnStateRestored -= RestoreComplete;
			GameLoader.Instance.RestoreGameStateRequestCompleted(isSuccess);
		}

		/// <summary>
		/// Reports to the same callback as FetchGameStateOnS3, using the same ".temp" file name.
		/// </summary>
		public void FetchComplete(bool isSuccess)
		{
			AmazonS3Binding.OnStateFetched -= FetchComplete;
			string TEMP_PATH = ".temp";

			OnGameStateFetchedFromS3.
				InvokeEvent(isSuccess, LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + TEMP_PATH);
		}
		
		public void FetchGameStateOnS3(bool success)
		{
			if(success)
			{
				FetchGameStateOnS3();
			}
		}

		/// <summary>
		/// Fetch game state on S3 for current user with temp_path.
		/// </summary>
		public void FetchGameStateOnS3()
		{
			// Credentials are also fetched again when the player key has changed since they were
			// issued, because the stamp set in ConfigureAmazonS3 no longer matches.
			if (_credentials == null || _credentials.game_user_id != EvbeDorUtilities.getPlayerKey()) 
			{
				if (!String.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey())) 
				{
					onAuthenticationDone += FetchGameStateOnS3;
					GetS3AuthenticationDetails(false);
				}
				return;
			}
			// The download goes to GAME_STATE_FILE plus ".temp", a separate file from the save
			// PersistData writes, so a fetch never replaces the live save.
			string TEMP_PATH = ".temp";
			if(player == null)
			{
				if(OnGameStateFetchedFromS3!=null)
				{
					OnGameStateFetchedFromS3.InvokeEvent(false, LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + TEMP_PATH);
				}
				return;
			}
			string tokenString = UtilityBinding.getPlayerToken(player.game_user_id);
			
			String s3FileName = _credentials.save_path + "/" + tokenString + "/" + tokenString;
			
			var request = new GetObjectRequest();
			request.BucketName = _credentials.bucket_name;
			request.Key = s3FileName;
			try
			{
				GetObjectResponse response = _amazonClient.GetObject(request);
				string P_Key = LocalPath.GameStatePath + EvbeDorConstants.GAME_STATE_FILE;
				string temp_key = P_Key + TEMP_PATH;

				using (response)
				{
					Directory.CreateDirectory(LocalPath.GameStatePath);
					response.WriteResponseStreamToFile(temp_key);
				}
				if(OnGameStateFetchedFromS3!=null)
				{
					OnGameStateFetchedFromS3.InvokeEvent(true, LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + TEMP_PATH);
				}
			}
			catch(AmazonS3Exception exc)
			{
				bool isRemove = false;
				D.Warn("AmazonS3Exception is " + exc.Message + " and code is " + exc.ErrorCode);
				int statusCode = (int)exc.StatusCode;
				switch(statusCode)
            	{
					case 401: // Credentials expired
					case 403: // Invalid access to Cloud Front
						GetS3AuthenticationDetails(false);
					break;
					case 404: // Path not found
						D.Log("Fetching failed from Amazon S3 because user don't exist on Amazon S3");
						if(is_corrupt)
						{
							EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath,EvbeDorUtilities.GameStateFileName());
							is_corrupt = false;
							isRemove = true;
						}
					break;
            	}
				if(OnGameStateFetchedFromS3!=null)
				{
					// As in the restore path, true is reported only when a 404 led to deleting a
					// corrupt local file; other S3 errors report false.
					OnGameStateFetchedFromS3.InvokeEvent(isRemove, LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + TEMP_PATH);
				}
			}
		}
		/// <summary>
		/// Replaces any earlier callback, so only the most recent caller is notified.
		/// </summary>
		public void FetchGameStateOnS3(GalnovoAction callback)
		{
			OnGameStateFetchedFromS3 = callback;
			FetchGameStateOnS3();

		}
		/// <summary>
		/// Raises the static event only when it has subscribers.
		/// </summary>
		public void PostReportStatus(bool isStatus)
		{
			if(OnStatePosted!=null)
			{
				OnStatePosted(isStatus);	
			}
		}
		
		/// <summary>
		/// Lists every bucket the current credentials can see to the debug log; without a client it
		/// does nothing.
		/// </summary>
		public void GetBucketList()
		{
			// Lists the current bucket
			if (_amazonClient != null) {
				var response = _amazonClient.ListBuckets();
				foreach (var bucket in response.Buckets) {
					D.Log(String.Format("{0}\t{1}", bucket.BucketName, bucket.CreationDate));
				}
			}
		}

		/// <summary>
		/// Writes each object's key, size and last-modified time in the given bucket to the debug
		/// log.
		/// </summary>
		public void GetBucketContent(string bucket_name)
		{
			if (_amazonClient != null) {
				var request = new ListObjectsRequest ();
				request.BucketName = bucket_name;
				var response = _amazonClient.ListObjects(request);
				foreach (var s3Object in response.S3Objects) {
					D.Log(String.Format("{0}\t{1}\t{2}", s3Object.Key, s3Object.Size, s3Object.LastModified));
				}
			}
		}
		
		#endregion
    }
#endregion
}
