/*
 * Pairs a SocialPlayer with an expiry value and converts both to and from a dictionary under the
 * keys player and expiry; the empty constructor supports JSON deserialization.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public class FriendRequest
{
	public SocialPlayer player;
	public long expiry;

	// Keeping this default constructor because it's required by JSON deserialize.
	public FriendRequest() { }
	
	public FriendRequest(SocialPlayer player, long expiry)
	{
		this.player = player;
		this.expiry = expiry;
	}
	
	public FriendRequest(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
	public FriendRequest(DictionaryExtended info)
	{
		player = new SocialPlayer(info.Get<Dictionary<string, object>>("player"));
		// Convert.ToInt64 accepts any boxed numeric type, so an int or a double from parsed JSON
		// both work.
		expiry = Convert.ToInt64(info.Get<object>("expiry"));
	}
	
	/// <summary>
	/// These properties are aliases that read and write the same two fields.
	/// </summary>
	public SocialPlayer friend_info
	{
		get { return player; }
		set { player = value; }
	}
	
	public long expire_time
	{
		get { return expiry; }
		set { expiry = value; }
	}
	
	public virtual Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// A null player throws here, because its ToDict is called directly.
		dict.Add("player", player.ToDict());
		dict.Add("expiry", expiry);
		return dict;
	}
}
