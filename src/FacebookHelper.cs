/*
 * Holds social network friend records and static helpers that query the network's Graph API.
 * FacebookFriend keeps an ID, name, picture URL and score and round-trips them through
 * dictionaries and ISerializable under the same four keys. It links to the game's SocialPlayer by
 * looking in the local player list first and asking the server second, then fires
 * socialPlayerFetched. FacebookHelper sends requests only while the user is logged in, and it
 * keeps a shared friend cache.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook;
using JsonFx.Json;
using EvbeDor;



public class FacebookFriend : System.Runtime.Serialization.ISerializable
{
	public readonly string FbID;
	public readonly string FbName;
	public string pictureURL;
	public int score;
	
	/// <summary>
	/// Once set, FetchFriendForSocialID skips both lookups; this link and socialPlayerFetched are
	/// not written by ToDict or GetObjectData.
	/// </summary>
	public SocialPlayer socialPlayer;
	public GalnovoAction socialPlayerFetched;
	
	public FacebookFriend(string fb_id, string name)
	{
		FbID = fb_id;
		FbName = name;
	}
	
	public FacebookFriend(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
	public FacebookFriend(DictionaryExtended info)
	{
		FbID = info.Get<string>("FbID");
		FbName = info.Get<string>("FbName");
		pictureURL = info.Get<string>("pictureURL");
		score = info.Get<int>("score");
	}

	/// <summary>
	/// Deserialization constructor used through ISerializable; it reads the keys that GetObjectData
	/// writes.
	/// </summary>
	protected FacebookFriend(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		: this(new SerializationInfoExtended(info), context) {}
	protected FacebookFriend(SerializationInfoExtended info, System.Runtime.Serialization.StreamingContext context)
	{
		FbID = info.Get<string>("FbID");
		FbName = info.Get<string>("FbName");
		pictureURL = info.Get<string>("pictureURL");
		score = info.Get<int>("score");
	}
	
	public virtual Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("FbID", FbID);
		dict.Add("FbName", FbName);
		dict.Add("pictureURL", pictureURL);
		dict.Add("score", score);
		return dict;
	}

	public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		info.AddValue("FbID", FbID);
		info.AddValue("FbName", FbName);
		info.AddValue("pictureURL", pictureURL);
		info.AddValue("score", score);
	}
	
	/// <summary>
	/// Checks three places in turn: the cached link, then the local player list by social_id, then
	/// a server search shown behind a polling screen.
	/// </summary>
	public void FetchFriendForSocialID()
	{
		if(socialPlayer != null)
		{
			this.OnFetchFriendForSocialIDComplete();
			return;
		}
		
		List<SocialPlayer> everyone = GameUtility.GetGamePlayer().getEveryone(false);
		foreach(SocialPlayer player in everyone)
		{
			if(player.social_id == this.FbID)
			{
				socialPlayer = player;
				this.OnFetchFriendForSocialIDComplete();
				return;
			}
		}
		Service.Get<PopupService>().ShowPolling(string.Empty);
		// The reply comes back through the object[] overload, which hides polling and then runs
		// the shared completion step.
		Service.Get<ServerService>().SearchFriendBySocialID(this.FbID, TYPE_SOCIAL.FACEBOOK, 0, OnFetchFriendForSocialIDComplete);
	}
	public void OnFetchFriendForSocialIDComplete(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;
		// On a failed request or an empty body the link stays null, so the completion step shows
		// the error popup.
		if(response.IsSuccess())
		{
			D.Log("SearchFriendBySocialID success");
			D.Log(response.GetDecodedResponse());
			string decodedString = response.GetDecodedResponse();
			D.Log(decodedString);
			if(!string.IsNullOrEmpty(decodedString))
			{
				// This local hides the field of the same name, so the explicit this is what stores
				// the result.
				SocialPlayer socialPlayer = JsonReader.Deserialize<SocialPlayer>(decodedString);
				this.socialPlayer = socialPlayer;
			}
		}
		this.OnFetchFriendForSocialIDComplete();
	}
	/// <summary>
	/// With no linked player an error popup is shown and socialPlayerFetched is not raised;
	/// otherwise listeners receive the player as element 0.
	/// </summary>
	public void OnFetchFriendForSocialIDComplete()
	{
		if(socialPlayer == null)
		{
			D.Log("SearchFriendBySocialKeyResponse failed");
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("FRIEND_DIFF_VER_TITLE"),
			                                           Text.Get("FRIEND_DIFF_VER_BODY"),
			                                           ErrorType.OtherErrors,
			                                           Text.Get("BUTTON_OK"),
			                                           null,
			                                           true,
			                                           false);
			return;
		}
		if(this.socialPlayerFetched != null)
		{
			this.socialPlayerFetched(new object[]{socialPlayer});
		}
	}
}

public static class FacebookHelper
{
	/// <summary>
	/// A shared cache keyed by string; nothing here fills it, and clearFriendsData empties it.
	/// </summary>
	public static Dictionary<string, FacebookFriend> fbFriends = new Dictionary<string, FacebookFriend>();

	/// <summary>
	/// Requests ID, first name and a 320×320 square picture; when not logged in the callback is
	/// never called.
	/// </summary>
	public static void GetBasicFBData(FacebookDelegate callback)
	{
		if(FB.IsLoggedIn)
		{
			FB.API("/me?fields=id,first_name,picture.width(320).height(320).type(square)", Facebook.HttpMethod.GET, callback);
		}
	}
	public static void GetFBFriendsData(FacebookDelegate callback)
	{
		if(FB.IsLoggedIn)
		{
			// Adds friend scores and asks for at most 100 friends; only that first response
			// reaches the callback, and no further pages are requested.
			FB.API("/me/friends?fields=id,first_name,picture.width(320).height(320).type(square),scores&limit=100", Facebook.HttpMethod.GET, callback);
		}
	}
	public static void PostScoreToFB(int score, FacebookDelegate callback = null)
	{
		if(FB.IsLoggedIn)
		{
			Dictionary<string, string> formData = new Dictionary<string, string>();
			formData.Add("score", score.ToString());
			// Sends the score as a form field in a POST; as with the other helpers, nothing
			// happens when not logged in.
			FB.API("/me/scores", Facebook.HttpMethod.POST, callback, formData);
		}
	}
	public static void GetPermissions(FacebookDelegate callback)
	{
		if(FB.IsLoggedIn)
		{
			FB.API("/me/permissions", Facebook.HttpMethod.GET, callback);
		}
	}
	public static void clearFriendsData()
	{
		fbFriends.Clear();
	}
}
