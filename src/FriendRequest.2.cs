/*
 * Pairs a SocialPlayer with an expiry and round-trips both through a dictionary, with the player
 * nested as its own dictionary; SocialData stores these by the player's key.
 */
using System.Collections.Generic;
using EvbeDor;

/// <summary>
/// A pending friend request; expiry is compared against EvbeDorUtilities.CurrentTimeStamp, so
/// both use the same time unit.
/// </summary>
public class FriendRequest
{
	public SocialPlayer player;
	public long expiry;
		
	public FriendRequest()
	{			
	}

	public FriendRequest(SocialPlayer player, long expiry)
	{
		this.player = player;
	    this.expiry = expiry;
	}
		
	public FriendRequest(Dictionary<string, object> dictionary)
	: this(new DictionaryExtended(dictionary))
	{}
	public FriendRequest(DictionaryExtended info)
	{
		player = new SocialPlayer(info.Get<Dictionary<string, object>>("player"));
	    // Convert.ToInt64 accepts whichever boxed numeric type the dictionary holds for "expiry",
	    // where a direct unboxing cast would need the exact type.
	    expiry = System.Convert.ToInt64(info.Get<object>("expiry"));
	}

	/// <summary>
	/// friend_info and expire_time read and write the same fields as player and expiry.
	/// </summary>
	public SocialPlayer friend_info
	{
		get { return player; }
		set { player = value; }
	}

	public long expire_time
	{
		get { return (long)expiry; }
		set { expiry = value; }
	}

	/// <summary>
	/// Nests player.ToDict() under "player" to match the DictionaryExtended constructor, so player
	/// must be set before this is called.
	/// </summary>
	public virtual Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("player", player.ToDict());
		dict.Add("expiry", expiry);
		return dict;
	}
}
