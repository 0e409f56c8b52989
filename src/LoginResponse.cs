/*
 * Field-only data holder for server and account identifiers, last login, language, player and
 * session tokens, name, level, experience and linked social account.
 */
using System;
using EvbeDor;

public sealed class LoginResponse
{
	public String server_identifier;
	public Int32 last_login;
	public UInt32 account_type;
	public Byte language;

	public String player_key;
	public String player_token;
	public String session_token;
	public String name;
	public Int32 level;
	public Int32 exp;
	public String social_id;
	public TYPE_SOCIAL social_type;
	public LoginResponse ()
	{
	} 
}
