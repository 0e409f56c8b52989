/*
 * Shared string keys for request parameters, server replies and local file names, kept in one
 * static class so every caller uses the same spelling. Most are compile-time constants, the file
 * names are get-only properties that return fixed strings, and two static values are assigned at
 * runtime.
 */
namespace EvbeDor
{
  public static class EvbeDorConstants
  {
    public const string KEY_GALNOVO_ACCESS_TOKEN = "galnovoAccessToken";
    public const string KEY_GALNOVO_USER_ID = "game_user_id";
    public const string KEY_GALNOVO_LAST_BIND_NETWORK = "galnovoLastBindNetwork";
    /// <summary>
    /// Device fields use short keys of two to six letters, unlike the descriptive names of the
    /// other constants.
    /// </summary>
    public const string KEY_DEVICE_NAME = "dn";
    public const string KEY_DEVICE_MODEL = "v";
    public const string KEY_DEVICE_TYPE = "dp";
    public const string KEY_DEVICE_UUID = "vid";
    public const string KEY_DEVICE_UNIQUE_IDENTIFIER = "altvid";
    public const string KEY_CLIENT_APP_KEY = "ak";
    public const string KEY_GAME_SERVER_CLIENT_ID = "client_id";
    public const string KEY_TOKEN = "token";
    public const string KEY_REQUIRED_PARAM = "GB_REQUIRED_PARAM";
    public const string KEY_CHECKSUM = "GB_CHECKSUM";

    // GB_DEFAULT
    public const string KEY_GB_DEFAULT = "GB_DEFAULT";
    /// <summary>
    /// Field names grouped under KEY_GB_DEFAULT; GameStateManager holds a GB_DEFAULT instance as
    /// m_GB_DEFAULT.
    /// </summary>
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
    public const string KEY_GB_DEFAULT_CLIENT_VERSION = "client_version";

    //GB_API_PARAM
    public const string KEY_GB_API_PARAMS = "GB_API_PARAMS";
    public const string KEY_GB_FILES_VERSION = "GB_FILES_VERSION";
    public const string KEY_GB_PLAYER_INFO = "GB_PLAYER_INFO";
    public const string KEY_GB_PLAYER_INFO_NAME = "name";
    public const string KEY_GB_PLAYER_INFO_EXP = "exp";
    public const string KEY_GB_PLAYER_INFO_LEVEL = "level";
    /// <summary>
    /// These three keys and KEY_GB_PLAYER_SEQ_SPENDING_TRANS spell the same names as the
    /// PlayerSyncInfo fields, so renaming either side means renaming the other to keep them
    /// matching.
    /// </summary>
    public const string KEY_GB_PLAYER_INFO_PRIMARY_CURRENCY = "primary_currency";
    public const string KEY_GB_PLAYER_INFO_PRIMARY_CURRENCY_FREE = "primary_currency_free";
    public const string KEY_GB_PLAYER_INFO_PRIMARY_CURRENCY_PURCHASED = "primary_currency_purchased";
    public const string KEY_GB_PLAYER_INFO_RESOURCES = "resources";
    public const string KEY_GB_PLAYER_INFO_GL_ID = "galnovo_live_id";
    public const string KEY_GB_PLAYER_INFO_GL_TOKEN = "galnovo_live_token";
    public const string KEY_GB_PLAYER_SEQ_SPENDING_TRANS = "seq_spending_transaction";

    //Commmon
    public const string KEY_TABLE_HASH = "key";
    /// <summary>
    /// KEY_TABLE_HASH above is the literal string key, not hash; META_HASH_FILE_NAME is the one
    /// that holds hash.
    /// </summary>
    public const string KEY_TABLE_DATA = "data";
    public const string KEY_META_FILES = "files_data";
    public const string KEY_CALL_DATA = "call_data";
    
    //StatusInfo
    public const string KEY_STATUS_DATA = "status_data";
    public const string KEY_STATUS_MESSAGE = "status_message";
    public const string KEY_STATUS_NUMBER = "status_no";

    //TokenInfo
    public const string META_HASH_FILE_NAME = "hash";
    /// <summary>
    /// Each get-only property always returns the same file name.
    /// </summary>
    public static string TokenFileName
    {
      get
      {
        return "user.sss";
      }
    }

    // VERSION INFO
    public static string VersionInfoFileName
    {
      get
      {
        return "versionInfo.sss";
      }
    }

    public static string LocalizationVersionFileName
    {
      get
      {
        return "localizationVer.sss";
      }
    }

    // GAME STATE
    public const string GAME_STATE_FILE = "gameState";
    public const string DEFAULT_GAME_STATE_PATH = "DefaultState/";
    public const string TRANSACTION_HISTORY = "thistory";
    #region PrivateVariables
    /// <summary>
    /// Null until assigned through GameServerClientId; s_logType likewise stays null until LogType
    /// is set.
    /// </summary>
    private static string s_gameServerClientId;
    private static string s_logType;
    #endregion
    #region PublicVariables
    public static string LogType
    {
      set
      {
        s_logType = value;
      }
      get
      {
        return s_logType;
      }
    }

    public static string LogDeviceUrl
    {
      get
      {
        // Relative segment that already ends in a slash, so a further segment can be appended
        // directly.
        return "live_log/";
      }
    }
    public static string GameServerClientId
    {
      get
      {
        return s_gameServerClientId;
      }
      set
      {
        s_gameServerClientId = value;
      }
    }
    #endregion
  }
}
