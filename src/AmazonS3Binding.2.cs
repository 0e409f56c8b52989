/*
 * Connects Amazon S3 uploads and platform-side status reports to static C# events that game code
 * subscribes to. MakeAlive makes sure one AmazonS3Binding component exists, and Awake keeps it
 * alive across scene loads so its instance handlers stay reachable. postFileonS3 uploads a local
 * file with temporary session credentials and raises OnFilePosted with the result. Each instance
 * handler logs any error text it gets and raises its event with true or false.
 */
using System;
using UnityEngine;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using EvbeDor;

public sealed class AmazonS3Binding : MonoBehaviour
{

    public delegate void OnGameStatePostedToS3(bool success);
    public delegate void OnGameStateRestoredFromS3(bool success);
    public delegate void OnGameStateFetchedFromS3(bool success);
    public delegate void OnPostFileOnS3(string filePath, bool success);

    private static GameObject s_gameObject;
    private static AmazonS3Binding s_instance = null;

    public static event OnGameStatePostedToS3 OnStatePosted;
    public static event OnGameStateRestoredFromS3 OnStateRestored;
    public static event OnGameStateFetchedFromS3 OnStateFetched;
    public static event OnPostFileOnS3 OnFilePosted;

    #region Methods

    private void Awake()
    {
        // Passing the component keeps its whole GameObject across scene loads, so the handlers
        // below stay alive.
        DontDestroyOnLoad(this);
    }

    public static void MakeAlive()
    {
        if (s_instance == null)
        {
            // An instance already in the scene is reused before a new GameObject is created, so
            // repeated calls add no duplicates.
            s_instance = FindObjectOfType(typeof(AmazonS3Binding)) as AmazonS3Binding;
            if (s_instance == null)
            {
                s_gameObject = new GameObject("AmazonS3Binding");
                s_instance = s_gameObject.AddComponent<AmazonS3Binding>();
            }
        }
    }

    public static void configureAmazonS3(S3CredentialsResponse credentials, string gamestatePath)
    {
    }

    public static void postGameStateOnS3(string playerKey)
    {
    }

    public static void restoreGameStateFromS3(string playerKey)
    {
    }

    public static void fetchGameStateFromS3(string playerKey)
    {
    }

    public static void postFileonS3(S3CredentialsResponse credentials, string keyName, string filePath)
    {
        // Session credentials need the session token along with the key pair.
        SessionAWSCredentials aws_credentials = new SessionAWSCredentials(credentials.access_key, credentials.secret_key, credentials.session_token);

        using (var client = AWSClientFactory.CreateAmazonS3Client(aws_credentials, RegionEndpoint.GetBySystemName(credentials.region)))
        {
            PutObjectRequest putObjectRequest = new PutObjectRequest();
            putObjectRequest.BucketName = credentials.bucket_name;
            // The key is the credentials' save path joined to keyName, for example "saves" and
            // "p1.dat" give "saves/p1.dat".
            putObjectRequest.Key = credentials.save_path + "/" + keyName;
            putObjectRequest.FilePath = filePath;

            try
            {
                // PutObject blocks until the upload ends. Any exception, including one thrown by
                // an OnFilePosted handler during the success call, reaches the catch below and
                // reports false. The using block disposes the client either way.
                PutObjectResponse inputPutResponse = client.PutObject(putObjectRequest);
				// The event is null when nothing is subscribed, so each raise is guarded.
				if (OnFilePosted != null)
				{
					OnFilePosted(filePath, true);
				}
            }
            catch (System.Exception)
            {
				if (OnFilePosted != null)
				{
					OnFilePosted(filePath, false);
				}
            }
        }
    }

    public static void OnFileUploadCompleted(IAsyncResult asyncResult)
    {
        try
        {
            AmazonS3Client client = (AmazonS3Client)asyncResult.AsyncState;

        }
        catch (AmazonS3Exception ex)
        {
            D.Log(ex.ToString());
        }

        D.Log("OnFileUploadCompleted");
    }

    #endregion 

    /// <summary>
    /// Lets C# code report a posting result through the same OnStatePosted event that the handlers
    /// below use.
    /// </summary>
    public static void PostReportStatus(bool status)
    {
        if (OnStatePosted != null)
        {
            OnStatePosted(status);
        }
    }

    //--------------------------------
    // Callbacks from Objective C to Unity
    //--------------------------------
    public void OnGameStatePostSuccess()
    {
        if (OnStatePosted != null)
        {
            OnStatePosted(true);
        }
    }

    /// <summary>
    /// The failure handlers log the error text before reporting false.
    /// </summary>
    public void OnGameStatePostFailed(string error)
    {
        D.Log(error);
        if (OnStatePosted != null)
        {
            OnStatePosted(false);
        }
    }

    public void OnGameStateRestoreSuccess()
    {
        if (OnStateRestored != null)
        {
            OnStateRestored(true);
        }
    }

    public void OnGameStateRestoreFailed(string error)
    {
        D.Log(error);
        if (OnStateRestored != null)
        {
            OnStateRestored(false);
        }
    }

    public void OnFetchGameStateOnS3Success()
    {
        if (OnStateFetched != null)
        {
            OnStateFetched(true);
        }
    }

    public void OnFetchGameStateOnS3Failed(string error)
    {
        D.Log(error);
        if (OnStateFetched != null)
        {
            OnStateFetched(false);
        }
    }

	public void OnFileUploadCompleted(string filePath)
	{
		if (OnFilePosted != null)
		{
			OnFilePosted(filePath, true);
		}
	}

	public void OnFileUploadFailed(string filePath)
	{
		if (OnFilePosted != null)
		{
			OnFilePosted(filePath, false);
		}
	}

}
