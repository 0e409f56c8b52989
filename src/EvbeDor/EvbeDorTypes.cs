/*
 * The framework's small shared types: the status codes of server replies, which server a request
 * goes to, the request method, the social networks an account binds to and the languages the
 * server is told about.
 */
namespace EvbeDor
{
	/// <summary>
	/// status_no of a reply; the server sends it by name. Forbidden is also the HTTP code of an
	/// expired session, read from the HTTP_CODE header.
	/// </summary>
	public enum StatusCode
	{
		UNKNOWN = -1,
		Success = 0,
		SUCCESS = Success,
		OK = Success,
		UNKNOW_ERROR = 1,
		MAINTANCE_MODE = 2,
		PLAYING_FROM_OTHER_DEVICE = 3,
		SOCIAL_ALREADY_BOUND = 4,
		NOT_ENOUGH_GEMS = 5,
		ALREADY_VERIFIED = 6,
		PAYMENT_ALREADY_CLAIMED = 7,
		PAYMENT_VERIFY_FAILED = 8,
		GALNOVO_LIVE_PAYMENT_ALREADY_CLAIMED = 9,
		GALNOVO_LIVE_AUTHENTICATION_ERROR = 10,
		GALNOVO_LIVE_GENERAL_ERROR = 11,
		Forbidden = 403
	}

	/// <summary>
	/// EvbeDor is the game server's checksummed API, GameServer its plain time call and
	/// GalnovoLive the account server.
	/// </summary>
	public enum ServerType
	{
		EvbeDor,
		GalnovoLive,
		GameServer
	}

	public enum RequestType
	{
		GET,
		POST
	}

	/// <summary>
	/// Sent to the server as a byte.
	/// </summary>
	public enum TYPE_SOCIAL
	{
		FACEBOOK = 1
	}

	/// <summary>
	/// Sent to the server as a byte in GB_DEFAULT.language.
	/// </summary>
	public enum Language
	{
		EN,
		FR,
		IT,
		DE,
		ES,
		KO,
		JA,
		ZH_HANS,
		ZH_HANT,
		PR,
		RU
	}
}
