/*
 * Adds to SocialPlayer a sync status that marks whether a friend-list change still has to reach
 * the server; ToDict and the DictionaryExtended constructor store it as an int under "status".
 */
using System.Collections.Generic;
using EvbeDor;

public class Friend : SocialPlayer
{
	/// <summary>
	/// Saved as an int, so renumbering these values would misread stored data.
	/// </summary>
	public enum SYNC_STATUS
	{
		SYNCED = 0,
		UNSYNCED = 1,
		DELETED = 2,
	}

    public SYNC_STATUS status;

	public Friend(SocialPlayer player, SYNC_STATUS status) : base(player)
	{
		this.status = status;
	}
	/// <summary>
	/// A friend created without a status starts UNSYNCED and is reported as added on the next sync.
	/// </summary>
	public Friend(SocialPlayer player) : this (player, SYNC_STATUS.UNSYNCED) {}

	public Friend(Dictionary<string, object> dictionary)
	: this(new DictionaryExtended(dictionary))
	{}
	public Friend(DictionaryExtended info)
	: base(info)
	{
		status = (SYNC_STATUS)info.Get<int>("status");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = base.ToDict ();
		dict.Add("status", (int)status);
		return dict;
	}
}
