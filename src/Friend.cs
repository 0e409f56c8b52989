/*
 * Extends SocialPlayer with a sync status, which is UNSYNCED when built from a player alone, and
 * stores the status as an int under the key status in dictionaries.
 */
using System.Collections.Generic;
using EvbeDor;

public class Friend : SocialPlayer
{
	public enum SYNC_STATUS
	{
		SYNCED,   // User is synced with the server.
		UNSYNCED,
		DELETED,  // User was marked as deleted, previously synced.
	}
	
	public SYNC_STATUS status;
	
	public Friend(SocialPlayer player, SYNC_STATUS status) : base(player)
	{
		this.status = status;
	}
	
	public Friend(SocialPlayer player) : this(player, SYNC_STATUS.UNSYNCED) { }
	
	public Friend(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
	public Friend(DictionaryExtended info) : base(info)
	{
		// An int with no matching member still casts without error and gives an unnamed enum
		// value.
		status = (SYNC_STATUS) info.Get<int>("status");
	}
	
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = base.ToDict();
		dict.Add("status", (int) status);
		return dict;
	}
}
