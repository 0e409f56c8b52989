/*
 * Holds game-wide values that other code reads directly: squad and limit sizes, shop prices and
 * increments, layer numbers, resource folders, time spans, asset and patch keys, and boss scaling
 * bounds. Most are const or readonly. The boss scale and height values and QUEST_FAIL_LIMIT are
 * plain static fields, so any code can change them at runtime and every later reader sees the new
 * value.
 */
using UnityEngine;
using System.Collections.Generic;

public static class BH6Constants
{
	#region Constants
	public const uint PLAYER_SQUAD_SIZE = 5;
	public const uint BATTLE_SQUAD_SIZE = 6;

	/// <summary>
	/// The explicit numbers sit in Unity's 0–31 layer range, all at 8 or above, past the built-in
	/// layers 0–7; values 14 to 19 are left unassigned.
	/// </summary>
	public enum GameLayer
	{
		HUD = 8,
		Gem = 9,
		Board = 10,
		Popup = 11,
		Popup1 = 12,
		Popup2 = 13,
		Fade = 20,
		SquadFrame = 21,
		Scene = 22,
		UnitDetail = 23,
	}

	/// <summary>
	/// This is declared int, unlike the uint squad sizes above, so assigning one to the other needs
	/// an explicit cast.
	/// </summary>
	public const int FORMATION_SIZE = 5;
	public const uint PLAYER_MAX_LEVEL = 200;
	public const uint INITIAL_FRIEND_LIMIT = 10;
	public const uint MAX_FRIEND_LIMIT = 25;
	public const uint MAX_FRIENDS_AS_ALLIES = 20;
	public const uint MAX_STRANGERS_AS_ALLIES = 3;
	public const uint AGE_GATE = 13;
	public const uint MAX_UNIT_INVENTORY_CAPACITY = 500;

	public const int SHOP_PRICE_RESTORE_ENERGY = 1;
	public const int SHOP_PRICE_RESTORE_BATTLE_ENERGY = 1;
	public const int SHOP_PRICE_PURCHASE_UNIT_INVENTORY_CAPACITY = 1;
	public const int SHOP_PRICE_PURCHASE_FRIEND_CAPACITY = 1;

	/// <summary>
	/// With INITIAL_FRIEND_LIMIT at 10 and steps of 5, MAX_FRIEND_LIMIT of 25 is reached after
	/// three steps.
	/// </summary>
	public const int SHOP_INCREASE_UNIT_INVENTORY_CAPACITY = 5;
	public const int SHOP_INCREASE_FRIEND_CAPACITY = 5;

	/// <summary>
	/// This is a read-only property rather than a const, so the string is returned on each access
	/// and is not inlined into callers at compile time.
	/// </summary>
	public static string GAME_SERVER_URL
	{
		get { return "https://api.game.example/"; }
	}

	public static string GALNOVO_LIVE_APP_KEY
	{
		get { return "YOUR_APP_KEY"; }
	}

	public const string SECURITY_SALT = "YOUR_SECURITY_SALT";
	public const string ENCRYPTION_SALT = "YOUR_ENCRYPTION_SALT";

	public static string GameServerClientId
	{
		get { return "android_com.example.botgame_goo"; }
	}

	public const string SECRET = "YOUR_LICENSE_PUBLIC_KEY";

	public static string AppUrl
	{
		get
		{
			return "market://details?id=com.example.botgame_goo";
		}
	}

	public static string AppUrlHttp
	{
		get
		{
			return "https://play.google.com/store/apps/details?id=com.example.botgame_goo";
		}
	}

	public const string PLAYER_AGE = "PLAYER_AGE";
	public const string FB_ID = "FB";

	/// <summary>
	/// Each folder path ends with a slash, so a file name can be appended directly;
	/// BH6_UNIT_TEAM_DIRECTORY holds the same folder as BH6_UNIT_FRAME_DIRECTORY.
	/// </summary>
	public const string BH6_UNIT_THUMBNAILS_DIRECTORY = "Textures/UnitThumbNails/";

	public const string BH6_UNIT_FULL_DIRECTORY = "Textures/UnitFull/";


	public const string BH6_UNIT_PREFAB_DIRECTORY = "Prefabs/UnitFull/RobotUnits/";

	public const string BH6_UNIT_FRAME_DIRECTORY = "Textures/UnitUIFrame/";

	public const string BH6_DAILY_UI_DIRECTORY = "Textures/DailyUI/";

	public const string BH6_UNIT_TEAM_DIRECTORY = "Textures/UnitUIFrame/";

	public const string BH6_EVOLVE_MATERIAL_THUMBNAILS_DIRECTORY = "Textures/EvolveMatThumbnails/";

	public const string BH6_HERO_DIRECTORY = "Textures/HeroThumbNails/";

	public const string BH6_GENERIC_DIRECTORY = "Textures/Generic/";

	public const string BH6_INFO_DIRECTORY = "Textures/Info/";

	public const string BH6_SHOP_DIRECTORY = "Textures/Shop/";

	public const string BH6_SPLASH_DIRECTORY = "Textures/Splash/";

	public const string BH6_BANNER_DIRECTORY = "Textures/Banner/";

	public const string DEFAULT_UNIT_PORTRAIT = "btn_add";
	public const string DEFAULT_UNIT_EMPTY_PORTRAIT = "avatar_empty";

	// Time Constants

	// Time in seconds
	/// The number of seconds in a year.
	public const long YEAR_IN_SECONDS = 31536000;
													/// The number of seconds in a month.
	public const long MONTH_IN_SECONDS = 2628000;
													 /// The number of seconds in a week.
	public const long WEEK_IN_SECONDS = 604800;    // 60 * 60 * 24 * 7
												   /// The number of seconds in a day.
	public const long DAY_IN_SECONDS = 86400;    // 60 * 60 * 24
												 /// The number of seconds in an hour.
	public const long HOUR_IN_SECONDS = 3600;    // 60 * 60
												 /// The number of seconds in a minute.
	public const long MINUTE_IN_SECONDS = 60;

	/// <summary>
	/// static readonly fixes only the array reference; any caller can still overwrite its elements.
	/// </summary>
	public static readonly uint[] STARTER_UNITS = { 61, 94, 79 };

	/// <summary>
	/// Only keys 1, 3, 7 and 14 exist, mapping to 1, 2, 3 and 5; reading any other key through the
	/// indexer throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<int, int> SHOP_HERO_POWER_PRICE_LIST = new Dictionary<int, int>()
	{
		{1, 1},
		{3, 2},
		{7, 3},
		{14, 5},
	};

	#endregion

	/// <summary>
	/// The scale range is 1.2 to 1.5 and the height range is 300 to 700, each pair declared with
	/// the maximum first.
	/// </summary>
	public static float WIDE_SCREEN_BOSS_MAX_SCALE = 1.5f;
	public static float WIDE_SCREEN_BOSS_MIN_SCALE = 1.2f;

	public static float MAX_BOSS_HEIGHT = 700;
	public static float MIN_BOSS_HEIGHT = 300;

	public static string GameStateFileName
	{
		get { return "gameState"; }
	}

	public static string PatchInfoFileName
	{
		get { return "patchInfo"; }
	}

	public static int QUEST_FAIL_LIMIT = 3;

	#region Battle Points
	public const int STRANGER_POINTS = 5;
	public const int FRIEND_POINTS = 10;
	#endregion

	#region Loot

	public const int UNIT_EXP_GAIN = 10;
	public const int HERO_UNLOCK_REWARD = 2;

	public const string LOOT_UNIT = "Unit Chance";

	#endregion

	#region Game Asset Service

	/// <summary>
	/// KEY_UNIT "u" matches the bundle file prefix UnitBundleLoader builds, and KEY_MODEL shares
	/// the value "m" with UnitBundleLoader.ATLAS_MAT.
	/// </summary>
	public const string KEY_UNIT = "u";
	public const string KEY_NORMAL_SOUND = "nbb";
	public const string KEY_BOSS_SOUND = "bbb";
	public const string KEY_TERRAIN = "btn";
	public const string KEY_MODEL = "m";
	public const string KEY_GLOBAL = "g";

	public const string KEY_ASSET_INNER_KEY = "k";
	#endregion

	#region Patch Patcher

	public const string RESOURCE_URL_SUB_PATH = "DLC_SUB_PATH";
	public const string RESOURCE_FILE_NAME = "DLC_FILE_NAME";
	public const string RESOURCE_SAVE_PATH = "DLC_SAVE_PATH";
	public const string RESOURCE_VERSION = "DLC_VERSION";
	public const string RESOURCE_REFERENCE = "DLC_REF"; 
	#endregion
}
