/*
 * Models a Facebook friend (ID, name, picture URL, score) and resolves it to a game SocialPlayer.
 * The four stored fields round-trip through two matching paths: the Dictionary constructors read
 * what ToDict writes, and the SerializationInfo constructors read what GetObjectData writes, all
 * under the same keys. socialPlayer and socialPlayerFetched are never stored.
 * FetchFriendForSocialID tries the cached socialPlayer, then a local scan, then a server search,
 * and every path ends in the parameterless OnFetchFriendForSocialIDComplete, which shows an error
 * popup or fires socialPlayerFetched.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvbeDor;
using Facebook;

public class FacebookFriend : ISerializable
{
	public readonly string FbID;
	public readonly string FbName;
	
	public string pictureURL;
	public int score;
	public SocialPlayer socialPlayer;
	/// <summary>
	/// Called with a one-element array holding the resolved SocialPlayer; when it is null, a
	/// successful lookup raises nothing.
	/// </summary>
	public GalnovoAction socialPlayerFetched;
	
	public FacebookFriend(
		string fb_id,
		string name)
	{
		FbID = fb_id;
		FbName = name;
	}

	public FacebookFriend(Dictionary<string, object> dictionary)
	: this(new DictionaryExtended(dictionary))
	{}
	public FacebookFriend(DictionaryExtended info)
	{
		// These keys must match the ones ToDict writes, and the ones read at 42 must match
		// GetObjectData.
		FbID = info.Get<string>("FbID");
		FbName = info.Get<string>("FbName");
		pictureURL = info.Get<string>("pictureURL");
		score = info.Get<int>("score");
	}

	//convert a serialized object into a FacebookFriend object
	protected FacebookFriend(SerializationInfo info, StreamingContext context)
	: this(new SerializationInfoExtended(info), context)
	{}
	protected FacebookFriend(SerializationInfoExtended info, StreamingContext context)
	{
		FbID = info.Get<string>("FbID");
		FbName = info.Get<string>("FbName");
		pictureURL = info.Get<string>("pictureURL");
		score = info.Get<int>("score");
	}
	
	//convert a FacebookFriend object into a dictionary that can be serialized
	public virtual Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("FbID", FbID);
		dict.Add("FbName", FbName);
		dict.Add("pictureURL", pictureURL);
		dict.Add("score", score);
		return dict;
	}

	// Used by ISerializable
	public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("FbID", FbID);
		info.AddValue("FbName", FbName);
		info.AddValue("pictureURL", pictureURL);
		info.AddValue("score", score);
	}
	
	/// <summary>
	/// The local scan caches the first player whose social_id equals FbID, so later calls skip both
	/// the scan and the server request.
	/// </summary>
	public void FetchFriendForSocialID()
	{
		if (socialPlayer != null)
		{
			this.OnFetchFriendForSocialIDComplete();
		}
		else
		{
			//Check friends
			List<SocialPlayer> friends = GameUtility.GetGamePlayer().getEveryone(false);
			foreach(SocialPlayer friend in friends)
			{
				if (friend.social_id == this.FbID)
				{
					socialPlayer = friend;
					this.OnFetchFriendForSocialIDComplete();
					return;
				}
			}			
			// The polling popup shown here is hidden only in the object[] callback, which is the
			// path the server reply takes.
			Service.Get<PopupService>().ShowPolling("");
			Service.Get<ServerService>().SearchFriendBySocialID(FbID, TYPE_SOCIAL.FACEBOOK, 0, OnFetchFriendForSocialIDComplete);
		}
	}
	
	public void OnFetchFriendForSocialIDComplete(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		
		// On a failed response or an empty body, socialPlayer is left unchanged, so a lookup that
		// started with no cached player ends in the error popup.
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			D.Log("SearchFriendBySocialID success", false);
			D.Log(response.GetDecodedResponse(), false);
			
			string responseStr = response.GetDecodedResponse();
			D.Log(responseStr, false);
			if (!string.IsNullOrEmpty(responseStr))
			{
				SocialPlayer player = JsonFx.Json.JsonReader.Deserialize<SocialPlayer>(responseStr);
				this.socialPlayer = player;
			}
		}
		this.OnFetchFriendForSocialIDComplete();
	}
	
	/// <summary>
	/// Final step of every lookup path, whether the player came from the cache, the local scan or
	/// the server.
	/// </summary>
	public void OnFetchFriendForSocialIDComplete()
	{
		if (this.socialPlayer == null)
		{
			D.Log("SearchFriendBySocialKeyResponse failed", false);
			//Using the same message as in FriendSearch
			Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("FRIEND_DIFF_VER_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("FRIEND_DIFF_VER_BODY", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				null, true, false);
		}
		else
		{
			if (this.socialPlayerFetched != null)
				this.socialPlayerFetched(new object[] { socialPlayer });
		}
	}

}
