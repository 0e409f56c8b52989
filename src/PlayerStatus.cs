/*
 * Static, process-wide storage for the session id and a flag marking it invalid.
 */
using UnityEngine;

public static class PlayerStatus
{
	public static string SessionId{
		get;
		set;
	}
	
	public static bool SessionInvalid{
		get;
		set;
	}
	
}
