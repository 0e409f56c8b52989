/*
 * Wraps FB.API calls for the current user's profile, friends and score post; when FB.IsLoggedIn is
 * false each call does nothing and its callback never fires.
 */
using Facebook;

public static class FacebookHelper
{
	/// <summary>
	/// Static friend cache keyed by string; nothing in this class adds to it, and clearFriendsData
	/// empties it.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, FacebookFriend> fbFriends = new System.Collections.Generic.Dictionary<string, FacebookFriend>();

	public static void GetBasicFBData(FacebookDelegate callback)
	{
		if (FB.IsLoggedIn)
		{
			FB.API(
				"/me?fields=id,first_name,picture.width(320).height(320).type(square)",
				HttpMethod.GET,
				callback);
		}
	}

	public static void GetFBFriendsData(FacebookDelegate callback)
	{
		if (FB.IsLoggedIn)
		{
			// Asks for at most 100 friends in one response, each with a 320x320 square picture and
			// scores.
			FB.API(
				"/me/friends?fields=id,first_name,picture.width(320).height(320).type(square),scores&limit=100",
				HttpMethod.GET,
				callback);
		}
	}

	public static void PostScoreToFB(int score, FacebookDelegate callback)
	{
		if (FB.IsLoggedIn)
		{
			FB.API("/me/scores", HttpMethod.POST, callback, new System.Collections.Generic.Dictionary<string, string>() {{"score", score.ToString()}});
		}
	}
	
	public static void clearFriendsData()
	{
		fbFriends.Clear();
	}

}
