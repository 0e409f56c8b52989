/*
 * Keeps one persistent component alive across scene loads and fans upload, restore and fetch
 * outcomes out to static event subscribers. postFileonS3 does the real work on the calling thread:
 * it builds a client from temporary session credentials, puts the file under the credentials' save
 * path with an MD5 header, and raises OnFilePosted with the result. The instance On... methods
 * raise the matching events, and the failure variants log the error first. Because the delegates
 * are static, subscribers are kept whichever instance exists, and events fire even before
 * MakeAlive has created one.
 */
using UnityEngine;
using System;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;



public sealed class AmazonS3Binding : MonoBehaviour
{	
	
	// To keep the instance across the game - we extend MonoBehaviour so that we can attack this code to a GameObject
	private static AmazonS3Binding s_instance = null;
	private static GameObject s_gameObject = null;
	
	

	/// <summary>
	/// Static backing delegates for the custom event accessors below, invoked directly by both
	/// static and instance methods; each is null while it has no subscriber, hence the null checks
	/// before every call.
	/// </summary>
	private static OnGameStatePostedToS3 s_onStatePosted;
	private static OnGameStateRestoredFromS3 s_onStateRestored;
	private static OnGameStateFetchedFromS3 s_onStateFetched;
	private static OnPostFileOnS3 s_onFilePosted;


	public delegate void OnGameStatePostedToS3(bool success);
	public delegate void OnGameStateRestoredFromS3(bool success);
	public delegate void OnGameStateFetchedFromS3(bool success);
	public delegate void OnPostFileOnS3(string filePath, bool success);

	public static event OnGameStatePostedToS3 OnStatePosted
	{
		add {s_onStatePosted += value;}
		remove {s_onStatePosted -= value;}
	}
	public static event OnGameStateRestoredFromS3 OnStateRestored
	{
		add {s_onStateRestored += value;}
		remove {s_onStateRestored -= value;}
	}

	public static event OnGameStateFetchedFromS3 OnStateFetched
	{
		add {s_onStateFetched += value;}
		remove {s_onStateFetched -= value;}
	}
	public static event OnPostFileOnS3 OnFilePosted
	{
		add {s_onFilePosted += value;}
		remove {s_onFilePosted -= value;}
	}



	void Awake()
	{
		// Keeps this component alive across scene loads, so callbacks sent to it later still find
		// it.
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Reuses a component already in the scene before creating a new GameObject, so repeated calls
	/// never add a second one; once s_instance is cached, FindObjectOfType is not run again.
	/// </summary>
	public static void MakeAlive()
	{
		if(s_instance == null)
		{
			s_instance = FindObjectOfType(typeof(AmazonS3Binding)) as AmazonS3Binding;
			if(s_instance == null)
			{
				s_gameObject = new GameObject("AmazonS3Binding");
				s_instance = s_gameObject.AddComponent<AmazonS3Binding>();
			}
		}
	}


	/*
	 *	Amazon S3 START
	 */

		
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

	public static void postFileonS3(S3CredentialsResponse credentials, string keyName, string filePath){

		// The access key, secret and session token all come from the server response, so the
		// upload only works while that session is valid.
		SessionAWSCredentials awsCredentials = new SessionAWSCredentials(credentials.access_key, credentials.secret_key, credentials.session_token);

	 	// The region is resolved by its system name, for example "us-east-1"; the client is
	 	// disposed at the end of the block, after the blocking PutObject returns.
	 	using (Amazon.S3.IAmazonS3 client = Amazon.AWSClientFactory.CreateAmazonS3Client(
				awsCredentials, Amazon.RegionEndpoint.GetBySystemName(credentials.region)))
		{
			PutObjectRequest putRequest = new PutObjectRequest
			{
				BucketName = credentials.bucket_name,
				Key = credentials.save_path + "/" + keyName,
				FilePath = filePath
			};
	    	// The whole file is read into memory for the checksum; S3 rejects a body that does not
	    	// match Content-MD5. A missing or unreadable file throws here, before the try, so no
	    	// OnFilePosted event is raised.
	    	string contentMD5 = EvbeDor.EvbeDorUtilities.calculateMD5Checksum(System.IO.File.ReadAllBytes(filePath));
		    putRequest.Headers.ContentMD5 = contentMD5;

			// Any exception from PutObject counts as failure and is reported with the same file
			// path; the response itself is not inspected.
			try{
				Amazon.S3.Model.PutObjectResponse response = client.PutObject(putRequest);
				if(s_onFilePosted != null)
					s_onFilePosted(filePath, true);
			}catch{
				if(s_onFilePosted != null)
					s_onFilePosted(filePath, false);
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
	/*
	 *	Amazon S3 END
	 */


	/*
	 *	S3 Post Event Trigger START
	 */

	public static void PostReportStatus(bool status)
	{
		if(s_onStatePosted != null)
			s_onStatePosted(status);
    }


	public void OnGameStatePostSuccess ()
	{
		if (s_onStatePosted != null)
			s_onStatePosted (true);
	}

	/// <summary>
	/// Failure callbacks log the error text, then raise their event with false; the success
	/// callbacks raise it with true.
	/// </summary>
	public void OnGameStatePostFailed (string error)
	{
		D.Log(error);
		if (s_onStatePosted != null)
			s_onStatePosted (false);
	}
	public void OnGameStateRestoreSuccess ()
	{
		if (s_onStateRestored != null)
			s_onStateRestored (true);
	}

	public void OnGameStateRestoreFailed (string error)
	{
		D.Log(error);
		if (s_onStateRestored != null)
			s_onStateRestored (false);

	}


	public void OnFetchGameStateOnS3Success ()
	{
		if (s_onStateFetched != null)
			s_onStateFetched(true);
	}

	public void OnFetchGameStateOnS3Failed (string error)
	{
		D.Log(error);
		if (s_onStateFetched != null)
			s_onStateFetched(false);

	}

	/// <summary>
	/// This string overload raises OnFilePosted; the static IAsyncResult overload above only logs.
	/// </summary>
	public void OnFileUploadCompleted (string filePath)
	{
		if (s_onFilePosted != null)
			s_onFilePosted(filePath, true);
    }
	public void OnFileUploadFailed (string filePath)
	{
		if (s_onFilePosted != null)
			s_onFilePosted(filePath, false);
    }
	/*
	 *	S3 Post Event Trigger END
	 */
}
