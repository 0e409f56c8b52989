/*
 * Holds the string keys, file names and relative log path shared by the EvbeDor code, plus two
 * mutable static settings, the log type and the game server client id, which any code can read or
 * overwrite. The keys are grouped so that a section name such as KEY_GB_DEFAULT or
 * KEY_GB_PLAYER_INFO sits just above the short field keys stored under that section.
 */
using UnityEngine;

namespace EvbeDor
{
	public static class EvbeDorConstants
	{
		/// <summary>
		/// Backing field for GameServerClientId; it stays null until a caller assigns it.
		/// </summary>
		private static string s_gameServerClientId;
		public const string KEY_GALNOVO_ACCESS_TOKEN = "galnovoAccessToken";
		public const string KEY_GALNOVO_USER_ID = "game_user_id";
        public const string KEY_GALNOVO_LAST_BIND_NETWORK = "galnovoLastBindNetwork";
		public const string KEY_DEVICE_NAME = "dn";
		public const string KEY_DEVICE_MODEL = "v";
		public const string KEY_DEVICE_TYPE = "dp";
		public const string KEY_DEVICE_UUID = "vid";
		public const string KEY_DEVICE_UNIQUE_IDENTIFIER = "altvid";
		public const string KEY_CLIENT_APP_KEY = "ak";
		public const string KEY_GAME_SERVER_CLIENT_ID = "client_id";
		public const string KEY_TOKEN = "token";
		
		/// <summary>
		/// Top-level section keys; the lowercase constants after each are the field names stored
		/// inside that section.
		/// </summary>
		public const string KEY_REQUIRED_PARAM = "GB_REQUIRED_PARAM";
		public const string KEY_CHECKSUM = "GB_CHECKSUM";
		
		public const string KEY_GB_DEFAULT = "GB_DEFAULT";
		public const string KEY_GB_DEFAULT_SERVER_ID = "server_identifier";
		public const string KEY_GB_DEFAULT_PLAYER_KEY = "player_key";
		public const string KEY_GB_DEFAULT_DEVICE_TOKEN = "device_token";
		public const string KEY_GB_DEFAULT_DEVICE_TYPE = "device_type";
		public const string KEY_GB_DEFAULT_LANGUAGE = "language";
		public const string KEY_GB_DEFAULT_CLIENT_TIME = "client_time";
		public const string KEY_GB_DEFAULT_GAME_CONFIGS = "game_configs";
		public const string KEY_GB_DEFAULT_PUBLISHER_ID = "publisher_id";
		public const string KEY_GB_DEFAULT_SESSION_TOKEN = "session_token";
		public const string KEY_GB_DEFAULT_ACCOUNT_TYPE = "account_type";
		
		public const string KEY_GB_API_PARAMS = "GB_API_PARAMS";
		
		public const string KEY_GB_FILES_VERSION = "GB_FILES_VERSION";
		
		public const string KEY_GB_PLAYER_INFO = "GB_PLAYER_INFO";
		public const string KEY_GB_PLAYER_INFO_NAME = "name";
		public const string KEY_GB_PLAYER_INFO_EXP = "exp";
		public const string KEY_GB_PLAYER_INFO_LEVEL = "level";
		public const string KEY_GB_PLAYER_INFO_PRIMARY_CURRENCY = "primary_currency";
		public const string KEY_GB_PLAYER_INFO_RESOURCES = "resources";
		public const string KEY_GB_PLAYER_INFO_GL_ID = "galnovo_live_id";
		public const string KEY_GB_PLAYER_INFO_GL_TOKEN = "galnovo_live_token";
		
		/// <summary>
		/// Keys shared by table, meta-file, call and status payloads rather than by one section.
		/// </summary>
		public const string KEY_TABLE_HASH = "key";
		public const string KEY_TABLE_DATA = "data";
		public const string KEY_META_FILES = "files_data";
		public const string KEY_CALL_DATA = "call_data";
		public const string KEY_STATUS_DATA = "status_data";
		
		
		public const string KEY_STATUS_MESSAGE = "status_message";
		public const string KEY_STATUS_NUMBER = "status_no";	
		
		/// <summary>
		/// Local file and folder names. DEFAULT_GAME_STATE_PATH ends in a slash so a file name can
		/// be appended directly.
		/// </summary>
		public const string META_HASH_FILE_NAME = "hash";
		public const string GAME_STATE_FILE = "gameState";
		public const string DEFAULT_GAME_STATE_PATH = "DefaultState/";
		public const string TRANSACTION_HISTORY="thistory";
		
		/// <summary>
		/// Backing field for LogType; it is null until a caller sets it, and the setter accepts any
		/// value, null included.
		/// </summary>
		private static string s_logType;
	
		public static string LogType
		{
			get{ return s_logType; }
			set{ s_logType = value; }
		}
		
		public static string GameServerClientId
		{
			get{ return s_gameServerClientId; }
			set{
				s_gameServerClientId = value;
			}
		}
		
		/// <summary>
		/// These file names are computed getters rather than constants, but each returns the same
		/// literal on every call.
		/// </summary>
		public static string  TokenFileName
		{
			get{
				return "user.sss";	
			}
		}
		public static string VersionInfoFileName
		{
			get{
				return "versionInfo.sss";
			}
		}
		public static string  LocalizationVersionFileName
		{
			get{
				return "localizationVer.sss";
			}
		}
		
		/// <summary>
		/// A relative path that ends in a slash, unlike the server paths in EvbeDorDomain, which
		/// mostly end in "?".
		/// </summary>
		public static string LogDeviceUrl
		{
			get{
				return "live_log/";
			}
		}
    }
}
