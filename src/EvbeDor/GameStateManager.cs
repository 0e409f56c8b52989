/*
 * Keeps the player's saved progress in step between memory, a local file and an S3 bucket. Once
 * GamePlayer is assigned, a once-a-second loop writes the player to disk whenever it is marked
 * dirty, and pausing, quitting or destroying the component uploads that file. Every S3 call needs
 * temporary credentials from the game server. When none are held, the requested operation is
 * queued on onAuthenticationDone and replayed with true or false once the credential request
 * finishes. Restore downloads the saved object over the local file and keeps the old one as a
 * backup, while fetch downloads it to a separate temp file and passes its location to a
 * caller-supplied callback.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.Runtime;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

namespace EvbeDor
{
	/// <summary>
	/// Plain data holder whose field names spell the same strings as the player-info keys in
	/// EvbeDorConstants, such as primary_currency and seq_spending_transaction.
	/// </summary>
	public class PlayerSyncInfo
	{
		public int primary_currency;
  		public uint seq_spending_transaction;
		public int primary_currency_free;
		public int primary_currency_purchased;
	}
  public class GameStateManager :  CSingleton
  {
    // ----------------------------------------------------
    // Events
    private delegate void OnAuthenticationDone(bool success);
    public delegate void OnGameStatePostedToS3(bool success);
     /// <summary>
     /// Static, so subscribers hear every upload result whichever instance produced it; it is
     /// raised only through PostReportStatus.
     /// </summary>
     public static event OnGameStatePostedToS3 OnStatePosted;
     public delegate void PostingToS3RestrictionCheck();
     /// <summary>
     /// When set, PostGameStateOnS3 calls this delegate instead of uploading, and nothing is
     /// uploaded by that call.
     /// </summary>
     public  PostingToS3RestrictionCheck postingToS3RestrictionCheck;

    // Local Variables
    private Player player;
    private LoginResponse gamestateCorruptedData = new LoginResponse();
    private bool is_writing;
    public GB_DEFAULT m_GB_DEFAULT;
    private bool is_corrupt;
    private bool m_tokenSent = false;

    private IAmazonS3 _amazonClient;
    private S3CredentialsResponse _credentials;
    /// <summary>
    /// True while a credential request is outstanding; further GetS3AuthenticationDetails calls are
    /// dropped, but continuations added to onAuthenticationDone meanwhile still run when that
    /// request completes.
    /// </summary>
    private bool _gettingCredentials = false;
    /// <summary>
    /// Set in OnDestroy so that a post during teardown does not start a new credential request when
    /// none are held.
    /// </summary>
    private bool _isDestroying = false;
    private TransferUtility _transferUtility;
    private bool isGameStateCorrupted;
    /// <summary>
    /// Multicast list of operations waiting for credentials; it is invoked once with the outcome
    /// and then cleared, so each queued operation runs at most once per request.
    /// </summary>
    private OnAuthenticationDone onAuthenticationDone;
	/// <summary>
	/// Receives fetch results; each FetchGameStateOnS3(callback) call replaces it.
	/// </summary>
	GalnovoAction OnGameStateFetchedFromS3 ;

    void Awake()
    {
      is_writing = false;
      m_GB_DEFAULT = new GB_DEFAULT();
    }

    void OnApplicationPause(bool paused)
    {
      // Going to the background counts as a save point; resuming (paused false) does nothing.
      if (paused && !string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
      {
        PostGameStateOnS3();
      }
    }

    void OnApplicationQuit()
    {
      if (!string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
      {
        PostGameStateOnS3();
      }
    }

    void OnDestroy()
    {
      _isDestroying = true;
      // There is no player-key check here; when no credentials are held, the post does nothing
      // because _isDestroying is already set.
      PostGameStateOnS3();
    }

    public Player GamePlayer
    {
      set
      {
        player = value;
        // Each assignment starts a new CheckDirtyData loop for the player that was given.
        this.StartTask(CheckDirtyData());
      }

      get
      {
        return player;
      }
    }

    public bool IsCorrupt
    {
      set
      {
        is_corrupt = value;
      }

      get
      {
        return is_corrupt;
      }
    }

    private IEnumerator CheckDirtyData()
    {
      // Polls instead of reacting to changes, so up to a second can pass before a save starts, and
      // several changes within that second produce a single write.
      while (true)
      {
        PersistData();
        yield return new WaitForSeconds(1);
      }
    }

    string GameStatePath
    {
      get
      {
        string path = LocalPath.GameStatePath + EvbeDorUtilities.GameStateFileName();
        return path;
      }
    }

    public virtual void PersistData()
    {
      // Skips while an earlier asynchronous write is pending; IsDirty stays set in that case, so
      // the next tick tries again.
      if (player.IsDirty && !is_writing)
      {
        // Cleared before serializing, so changes made during this save set it again and get their
        // own write.
        player.IsDirty = false;

        String filePath = GameStatePath;
        Directory.CreateDirectory(LocalPath.GameStatePath);
        D.Log("final path for saving stream data is" + filePath);

        Dictionary<string, object> packet = player.ToDict();

        // The encoding pipeline is JSON text, gzip compression, Base64, the Encrypt string
        // extension and then UTF-8 bytes; reading the file back has to undo these steps in reverse
        // order.
        string serializedString = JsonWriter.Serialize(packet);
        Byte[] byteArray = Ionic.Zlib.GZipStream.CompressString(serializedString);
        String encodedString = EvbeDorUtilities.EncodeBytesToBase64(byteArray);
        string encryptedJson = encodedString.Encrypt();
        var encryptedByte = System.Text.Encoding.UTF8.GetBytes(encryptedJson);

        // OpenOrCreate keeps the old contents, so SetLength below trims the file to the new size;
        // without it a shorter save would leave trailing bytes of the previous one.
        using (FileStream fileStream = new FileStream(filePath, FileMode.OpenOrCreate))
        {
          try
          {
            fileStream.SetLength(encryptedByte.Length);
            fileStream.Flush();
            // Set around the write so PersistData skips while it is in flight. The write ends
            // before the stream is closed below: a write still in flight would meet a closed file.
            is_writing = true;
            OnWriteBytesComplete(fileStream.BeginWrite(encryptedByte, 0, encryptedByte.Length, null, fileStream));
          }
          catch (System.SystemException exc)
          {
            D.Log("Exception occoured while writing" + exc.Message);
            // Reset so that a failed start does not block all later saves.
            is_writing = false;
            player.IsDirty = true;
          }
          finally
          {
            fileStream.Close();
          }
        }
      }
    }

    /// <summary>
    /// Completion callback for BeginWrite; it gets the FileStream back through AsyncState in order
    /// to end the write.
    /// </summary>
    private void OnWriteBytesComplete(IAsyncResult AsyncResult)
    {
      is_writing = false;
      FileStream stream = (FileStream)AsyncResult.AsyncState;
      stream.EndWrite(AsyncResult);
    }

    // S3 operations
    public void GetS3AuthenticationDetails(bool forceRefresh)
    {
      // Asks the server for temporary S3 credentials and passes forceRefresh through unchanged;
      // the reply arrives in getS3AuthDetailsCompleted.
      if (!_gettingCredentials)
      {
        _gettingCredentials = true;
        ServerService server_service = Service.Get<ServerService>();
        if (null != server_service)
        {
          Service.Get<ServerService>().GetS3GameStateAuthenticationDetails(forceRefresh,
                                                                           getS3AuthDetailsCompleted);
        }
        else
        {
          _gettingCredentials = false;
          OnAuthenticationDone done = onAuthenticationDone;
          onAuthenticationDone = null;
          if (null != done)
          {
            done(false);
          }
        }
      }
    }

    void getS3AuthDetailsCompleted(object[] data)
    {
      _gettingCredentials = false;
      // The first element of the reply array carries the HTTP response.
      HttpResponse response = data[0] as HttpResponse;

      if (response.IsSuccess())
      {
        // These credentials supply the access_key, secret_key, session_token, region, bucket_name
        // and save_path that every S3 operation below reads.
        S3CredentialsResponse credentials =
          JsonReader.Deserialize<S3CredentialsResponse>(response.GetDecodedResponse());
        ConfigureAmazonS3(credentials);
      }
      else if (null != onAuthenticationDone)
      {
        onAuthenticationDone(false);
        onAuthenticationDone = null;
      }
    }

    void ConfigureAmazonS3(S3CredentialsResponse credentials)
    {
      _credentials = credentials;
      // Records which player the credentials belong to; FetchGameStateOnS3 compares this with the
      // current key and requests new credentials when they differ.
      _credentials.game_user_id = EvbeDorUtilities.getPlayerKey();
      SessionAWSCredentials awsCredentials = new SessionAWSCredentials(credentials.access_key,
                                                                       credentials.secret_key,
                                                                       credentials.session_token);
      // A new client replaces any earlier one, so operations after a refresh use the new session
      // credentials.
      _amazonClient = AWSClientFactory.CreateAmazonS3Client(
        awsCredentials,
        RegionEndpoint.GetBySystemName(credentials.region));

      _transferUtility = new TransferUtility(_amazonClient);
      // Queued operations run only after the client exists, because they read _credentials and
      // _amazonClient.
      if (null != onAuthenticationDone)
      {
        onAuthenticationDone(true);
        onAuthenticationDone = null;
      }
    }

    public void PostGameStateOnS3WithoutAdditionalConditions()
    {
      D.Log("PostGameStateOnS3WithoutAdditionalConditions");
      // When offline, failure is reported at once and neither credentials nor S3 are touched.
      if (EvbeDorUtilities.IsNetworkNotAvailable())
      {
        PostReportStatus(false);
        return;
      }

      else if (_credentials == null)
      {
        // Without credentials the upload is deferred: PostGameStateOnS3(bool) is queued, and when
        // credentials arrive it reruns the whole post path, including the restriction check, or
        // reports failure.
        if (!_isDestroying && !string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
        {
          onAuthenticationDone += PostGameStateOnS3;
          GetS3AuthenticationDetails(false);
        }
      }
      else if (null != player && null != player.game_user_id)
      {
        string encodedPlayerKey = UtilityBinding.getPlayerToken(player.game_user_id);
        // The object key is save_path/token/token, with the token derived from game_user_id; for
        // example, save path saves and token abc give saves/abc/abc. Restore and fetch build the
        // same key.
        string key = _credentials.save_path + "/" + encodedPlayerKey + "/" + encodedPlayerKey;

        // Replaces the process-wide certificate callback; a server certificate is accepted only
        // when no SSL policy errors are reported.
        ServicePointManager.ServerCertificateValidationCallback = delegate(
          object s,
          System.Security.Cryptography.X509Certificates.X509Certificate certificate,
          System.Security.Cryptography.X509Certificates.X509Chain chain,
          SslPolicyErrors sslPolicyErrors)
         {
          UnityEngine.Debug.Log("ServicePointManager.ServerCertificateValidationCallback");
          return sslPolicyErrors == SslPolicyErrors.None;
        };


        if (null != _amazonClient)
        {
		  D.Log("Going to make PutObjectRequest");
          PutObjectRequest req = new PutObjectRequest();
          req.BucketName = _credentials.bucket_name;
          req.Key = key;
          // Uploads the file exactly as PersistData wrote it, with a Content-MD5 header computed
          // from the same bytes so that S3 rejects a body that does not match.
          req.FilePath = GameStatePath;
          try
          {
            req.Headers.ContentMD5 = EvbeDorUtilities.calculateMD5Checksum(File.ReadAllBytes(GameStatePath));
            PutObjectResponse resp = _amazonClient.PutObject(req);
            D.Log("Amazon S3 post successful. Status code = " + resp.HttpStatusCode);
            PostReportStatus(true);
          }
          catch (AmazonS3Exception exception)
          {
            D.Error(exception);
            int statusCode = (int)(exception.StatusCode);
            // Expired or rejected credentials trigger a new credential request so a later post can
            // succeed; this post still reports failure.
            if (statusCode == 401 || statusCode == 403)
            {
              GetS3AuthenticationDetails(false);
            }

            PostReportStatus(false);
          }
          catch (Exception exception)
          {
            D.Error("Amazon Exception catched = " + exception.Message);
            PostReportStatus(false);
          }

          // The uploaded object is then copied to the same key plus an underscore and the UTC date
          // as eight yyyyMMdd digits, so later posts on the same day replace that day's copy; copy
          // errors are only logged.
          CopyObjectRequest copyReq = new CopyObjectRequest();
          copyReq.SourceBucket = _credentials.bucket_name;
          copyReq.DestinationBucket = _credentials.bucket_name;
          copyReq.SourceKey = key;
          copyReq.DestinationKey = key + "_" + DateTime.UtcNow.ToString("yyyyMMdd");
          try
          {
            CopyObjectResponse copyResp = _amazonClient.CopyObject(copyReq);
          }
          catch (AmazonS3Exception exception)
          {
            D.Error(exception);
          }
          catch (Exception exception)
          {
            D.Error(exception);
          }
        }
      }
    }

    public void PostGameStateOnS3(bool success)
    {
      // Continuation queued on onAuthenticationDone: true retries the post now that credentials
      // exist, and false reports failure to OnStatePosted.
      if (success)
      {
        PostGameStateOnS3();
      }
      else
      {
        PostReportStatus(false);
      }
    }

    public void PostGameStateOnS3()
    {
      if(null == postingToS3RestrictionCheck)
      {
        PostGameStateOnS3WithoutAdditionalConditions();
      }
      else
      {
        postingToS3RestrictionCheck ();
        return;
      }
    }
    public void RestoreGameStateFromS3(bool success)
    {
      // A failed credential request ends the restore here, and GameLoader is not notified.
      if (success)
      {
        RestoreGameStateFromS3();
      }
    }

    public void RestoreGameStateFromS3()
    {
      // Without credentials this method is queued and credentials are requested; with no player
      // key nothing happens.
      if (_credentials == null)
      {
        if (!string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
        {
          onAuthenticationDone += RestoreGameStateFromS3;
          GetS3AuthenticationDetails(false);
        }
      }
      else if (null != player)
      {
        string encodedPlayerKey = UtilityBinding.getPlayerToken(player.game_user_id);
        string key = _credentials.save_path + "/" + encodedPlayerKey + "/" + encodedPlayerKey;
        try
        {
          ServicePointManager.ServerCertificateValidationCallback = delegate(
            object s,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            SslPolicyErrors sslPolicyErrors) {
            UnityEngine.Debug.Log("ServicePointManager.ServerCertificateValidationCallback");
            return sslPolicyErrors == SslPolicyErrors.None;
          };

          GetObjectRequest getObjReq = new GetObjectRequest();
          getObjReq.BucketName = _credentials.bucket_name;
          getObjReq.Key = key;

          GetObjectResponse response = _amazonClient.GetObject(getObjReq);

          // The object is downloaded to a .rs file first, and File.Replace then swaps it in and
          // moves the previous save to .bk, so the live file changes only after the whole object
          // is on disk.
          string localSavedFile = GameStatePath;
          string restoreFile = localSavedFile + ".rs";
          string backupFile = localSavedFile + ".bk";

          using (response)
          {
            Directory.CreateDirectory(LocalPath.GameStatePath);
            response.WriteResponseStreamToFile(restoreFile);
          }
          // File.Replace needs an existing destination, so an empty file is created when there is
          // no local save yet.
          if( !File.Exists(localSavedFile))
          {
            File.Create(localSavedFile).Close();
          }
          File.Replace(restoreFile, localSavedFile, backupFile);
          GameLoader.Instance.RestoreGameStateRequestCompleted(true);
        }
        catch (AmazonS3Exception exception)
        {
          bool status_to_return = false;
          D.Warn("AmazonS3Exception is " + exception.Message + " and code is " + exception.ErrorCode);
          // A 401 or 403 requests fresh credentials and reports failure. A 404 means no saved
          // object exists; if the local save is flagged corrupt, it is deleted and the restore is
          // reported as successful.
          switch ((int)(exception.StatusCode))
          {
            case 401:
            case 403:
              GetS3AuthenticationDetails(false);
            break;

            case 404:
              D.Log("Fetching failed from Amazon S3 because user don't exist on Amazon S3");
              if (IsCorrupt)
              {
                EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
                IsCorrupt = false;
                status_to_return = true;
              }

            break;
          }

          GameLoader.Instance.RestoreGameStateRequestCompleted(status_to_return);
        }
        catch (Exception exception)
        {
          D.Log("Fetching failed from Amazon S3 because user don't exist on Amazon S3" + exception.ToString() +
                exception.Message + (exception.InnerException != null ? exception.InnerException.Message : string.Empty));
          // Any other error also deletes a local save that is flagged as corrupt.
          if (IsCorrupt)
          {
            EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
            IsCorrupt = false;
          }
          GameLoader.Instance.RestoreGameStateRequestCompleted(false);
        }
      }
      // Here we are handling the case where we are trying to restore game state from S3 after user has been logged into the game.
      else if (!string.IsNullOrEmpty(UtilityBinding.getPlayerToken(UtilityBinding.getPlayerKey())))
      {
        // Assigns the field directly instead of going through GamePlayer, so no save loop starts;
        // the recursive call then takes the player branch above.
        player = new GamePlayer();
        player.game_user_id = UtilityBinding.getPlayerKey();
        RestoreGameStateFromS3();
      }
      // Here we are handling the case where we were trying to restore game state from S3, but
      // user had not even logged into the game before we got the corrupted game state.
      else if (IsCorrupt)
      {
        // Once the corrupt file is gone, GameLoader is told that the restore succeeded.
        EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
        IsCorrupt = false;
        GameLoader.Instance.RestoreGameStateRequestCompleted(true);
      }
    }

    public void RestoreComplete(bool isSuccess)
    {
      // Unsubscribes first, so each subscription delivers exactly one completion.
      AmazonS3Binding.OnStateRestored -= RestoreComplete;
      GameLoader.Instance.RestoreGameStateRequestCompleted(isSuccess);
    }

	public void FetchComplete(bool isSuccess)
    {
      AmazonS3Binding.OnStateFetched -= FetchComplete;
	  // The callback receives the state directory and the temp file name, which match what
	  // FetchGameStateOnS3 writes.
	  const string tempFileExtension=".temp";
      OnGameStateFetchedFromS3.InvokeEvent(isSuccess, LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + tempFileExtension);
    }

    public void FetchGameStateOnS3(bool success)
    {
      if (success)
      {
        FetchGameStateOnS3();
      }
    }

    public void FetchGameStateOnS3()
    {
      // Credentials are also requested again when they were issued for a different player key than
      // the current one.
      if (_credentials == null || _credentials.game_user_id != EvbeDorUtilities.getPlayerKey())
      {
        if (!string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
        {
          onAuthenticationDone += FetchGameStateOnS3;
          GetS3AuthenticationDetails(false);
        }
        return;
      }
		const string tempFileExtension=".temp";

      if (null == player)
      {
        if (null != OnGameStateFetchedFromS3)
        {
          OnGameStateFetchedFromS3.InvokeEvent(false, LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + tempFileExtension);
        }
        return;
      }
      string encodedPlayerKey = UtilityBinding.getPlayerToken(player.game_user_id);
      string key = _credentials.save_path + "/" + encodedPlayerKey + "/" + encodedPlayerKey;
      try
      {
        GetObjectRequest getObjReq = new GetObjectRequest();
        getObjReq.BucketName = _credentials.bucket_name;
        getObjReq.Key = key;

        GetObjectResponse response = _amazonClient.GetObject(getObjReq);
        // Unlike restore, the download goes to GAME_STATE_FILE plus .temp and leaves the live save
        // untouched; the callback decides what to do with the file.
        string localPathName = LocalPath.GameStatePath + EvbeDorConstants.GAME_STATE_FILE;
        string speShapeStatePath = localPathName + tempFileExtension;

        using (response)
        {
          Directory.CreateDirectory(LocalPath.GameStatePath);
          response.WriteResponseStreamToFile(speShapeStatePath);
        }
        if (null != OnGameStateFetchedFromS3)
        {
		 OnGameStateFetchedFromS3.InvokeEvent(true,LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + tempFileExtension);
        }

      }
      catch (AmazonS3Exception exception)
      {
        bool status_to_return = false;
        D.Warn("AmazonS3Exception is " + exception.Message + " and code is " + exception.ErrorCode);
        // Handles errors the same way as restore: a 404 with IsCorrupt deletes the corrupt save.
        switch ((int)(exception.StatusCode))
        {
          case 401:
          case 403:
            GetS3AuthenticationDetails(false);
          break;

          case 404:
            D.Log("Fetching failed from Amazon S3 because user don't exist on Amazon S3");
            if (IsCorrupt)
            {
              EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath,EvbeDorUtilities.GameStateFileName());
              IsCorrupt = false;
              status_to_return = true;
            }

          break;
        }
        if (null != OnGameStateFetchedFromS3)
        {
		 OnGameStateFetchedFromS3.InvokeEvent(status_to_return,LocalPath.GameStatePath, EvbeDorConstants.GAME_STATE_FILE + tempFileExtension);
        }

      }
    }

    public void FetchGameStateOnS3(GalnovoAction callback)
    {
      // Replaces any earlier callback, so only the latest caller is notified.
      OnGameStateFetchedFromS3 = callback;
      FetchGameStateOnS3();
    }
    public void PostReportStatus(bool isStatus)
    {
      if (OnStatePosted != null)
      {
        OnStatePosted(isStatus);
      }
    }

    public void GetBucketList()
    {
      // Diagnostic helper that logs each bucket's name and creation date; it does nothing before
      // credentials are configured.
      if (null != _amazonClient)
      {
        ListBucketsResponse buckets = _amazonClient.ListBuckets();
        foreach (S3Bucket bucket in buckets.Buckets)
        {
          D.Log(string.Format("{0}\t{1}", bucket.BucketName, bucket.CreationDate));
        }
      }
    }

    public void GetBucketContent(string bucket_name)
    {
      if (null != _amazonClient)
      {
        var request = new ListObjectsRequest();
        request.BucketName = bucket_name;
        ListObjectsResponse objects = _amazonClient.ListObjects(request);
        foreach (S3Object data in objects.S3Objects)
        {
          D.Log(string.Format("{0}\t{1}\t{2}", data.Key, data.Size, data.LastModified));
        }
      }
    }
  }
}
