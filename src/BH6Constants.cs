/*
 * Holds the game's fixed settings in one static class: layer numbers, server and store addresses,
 * limits for squads and friends, resource folder paths, time spans in seconds, and short keys that
 * build bundle and item names. It keeps no state except the few static fields without const or
 * readonly, which any code can reassign at runtime.
 */
using UnityEngine;

public static class BH6Constants
{
	/// <summary>
	/// Each layer has an explicit number, so reordering or inserting entries leaves existing values
	/// unchanged. The numbers between 13 and 20 are unassigned.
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
		UnitDetail = 23
	}
	
	public static string GAME_SERVER_URL
	{
		get
		{	    
            return System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8642/";
		}
	}


	public static string GALNOVO_LIVE_APP_KEY
	{
	    get
        {
		    return "YOUR_APP_KEY";
        }
	}


	public static string GameServerClientId
	{
		get
		{
            return "android_com.example.botfight";
		}
	}


	/// <summary>
	/// Opens the listing through the Android store app's market scheme. AppUrlHttp gives the same
	/// listing as a web address.
	/// </summary>
	public static string AppUrl
	{
	    get
        {
		    return @"market://details?id=com.example.botfight";
        }
	}
	
	public static string AppUrlHttp
	{
	    get
        {
		    return @"https://play.google.com/store/apps/details?id=com.example.botfight";
        }
	}
	
	public static string GameStateFileName
	{
		get
		{
			return "gameState";
		}
	}
	
	
	public static string PatchInfoFileName
	{
		get
		{
			return "patchInfo";
		}
	}
	
	
	public static readonly uint[] STARTER_UNITS = new uint[]{ 61, 94, 79 };
	
	public const uint PLAYER_SQUAD_SIZE = 5; // The maximum number of units that can be assigned to the squad.
	
	/// <summary>
	/// One more than the player squad: 5 + 1 = 6.
	/// </summary>
	public const uint BATTLE_SQUAD_SIZE = PLAYER_SQUAD_SIZE + 1;
	
	public const int FORMATION_SIZE = 5;
	
	public const uint PLAYER_MAX_LEVEL = 200;
	
	public const uint INITIAL_FRIEND_LIMIT = 10;
	public const uint MAX_FRIEND_PURCHASE = 25;
	
	public const uint MAX_FRIENDS_AS_ALLIES = 20;
	public const uint MAX_STRANGERS_AS_ALLIES = 3;
	
	/// <summary>
	/// These boss sizing values are plain static fields rather than const, so any code can change
	/// them at runtime.
	/// </summary>
	public static float WIDE_SCREEN_BOSS_MAX_SCALE = 1.5f;
	public static float WIDE_SCREEN_BOSS_MIN_SCALE = 1.2f;
	public static float MAX_BOSS_HEIGHT = 700;
	public static float MIN_BOSS_HEIGHT = 300;
	
	public const string SECURITY_SALT = "YOUR_SECURITY_SALT";
	public const string ENCRYPTION_SALT = "YOUR_ENCRYPTION_SALT";
	
	public const string SECRET = "YOUR_LICENSE_PUBLIC_KEY";
		
	public const string PLAYER_AGE = "PLAYER_AGE";
	
	public static int QUEST_FAIL_LIMIT = 3;
	
	public const string FB_ID = "FB";
	
	public const uint AGE_GATE = 13;

	public const uint MAX_UNIT_INVENTORY_CAPACITY = 500;

	// Resource Directory
	public const string BH6_UNIT_THUMBNAILS_DIRECTORY 		= "Textures/UnitThumbNails/";
	public const string BH6_UNIT_FULL_DIRECTORY 			= "Textures/UnitFull/";
	public const string BH6_UNIT_PREFAB_DIRECTORY 			= "Prefabs/UnitFull/RobotUnits/";
	public const string BH6_UNIT_FRAME_DIRECTORY 			= "Textures/UnitUIFrame/";
	public const string BH6_DAILY_UI_DIRECTORY 				= "Textures/DailyUI/";
	
	/// <summary>
	/// Points at the same folder as BH6_UNIT_FRAME_DIRECTORY.
	/// </summary>
	public const string BH6_UNIT_TEAM_DIRECTORY 			= "Textures/UnitUIFrame/";
	
	public const string BH6_EVOLVE_MATERIAL_THUMBNAILS_DIRECTORY = "Textures/EvolveMatThumbnails/";
	
	public const string BH6_HERO_DIRECTORY					= "Textures/HeroThumbNails/";
	
	public const string BH6_GENERIC_DIRECTORY	 			= "Textures/Generic/";
	public const string BH6_INFO_DIRECTORY					= "Textures/Info/";
	public const string BH6_SHOP_DIRECTORY					= "Textures/Shop/";
	public const string BH6_INFORMATION_DIRECTORY			= "Textures/Information/";
	public const string BH6_SPLASH_DIRECTORY				= "Textures/Splash/";
	public const string BH6_BANNER_DIRECTORY				= "Textures/Banner/";
	
	public const string BH6_FONTSREPLACE_DIRECTORY 			= "Persistent/FontReplacers/";
	
	public const string DEFAULT_UNIT_PORTRAIT 				= "btn_add";
	public const string DEFAULT_UNIT_EMPTY_PORTRAIT			= "avatar_empty";
	
#region TIME_DEFINES
	/// <summary>
	/// 365 days times 86400 gives 31536000. The type is long because spans such as 100 years, which
	/// is 3153600000 seconds, exceed the int maximum of 2147483647.
	/// </summary>
	public const long YEAR_IN_SECONDS		= 31536000;
	/// <summary>
	/// A twelfth of the 365-day year: 31536000 / 12 = 2628000, about 30.4 days.
	/// </summary>
	public const long MONTH_IN_SECONDS 		= 2628000;
	public const long WEEK_IN_SECONDS 		= 604800;
	public const long DAY_IN_SECONDS 		= 86400;
	public const long HOUR_IN_SECONDS 		= 3600;
	public const long MINUTE_IN_SECONDS 	= 60;
#endregion
	
	public const int STRANGER_POINTS 		= 5;
	public const int FRIEND_POINTS 			= 10;
	public const int UNIT_EXP_GAIN			= 10;
	public const int HERO_UNLOCK_REWARD		= 2;
	public const int SHOP_PRICE_RESTORE_ENERGY = 1;
	public const int SHOP_PRICE_RESTORE_BATTLE_ENERGY = 1;
	public const int SHOP_PRICE_RESTORE_RESEARCH_POINTS = 1;

	public const string LOOT_UNIT			= "Unit Chance";

	//KEY_SETS
	public const string KEY_UNIT 			= "u";

	/// <summary>
	/// These short codes form the key set together with KEY_UNIT above. UnitBundleLoader names a
	/// unit's bundle as KEY_UNIT plus the unit ID, so unit 61 reads from units/&lt;device
	/// key&gt;/u61.
	/// </summary>
	public const string KEY_NORMAL_SOUND 	= "nbb";
	public const string KEY_BOSS_SOUND 		= "bbb";

	public const string KEY_TERRAIN 		= "btn";

	public const string KEY_MODEL 			= "m";

	public const string KEY_GLOBAL 			= "g";

	public const string KEY_ASSET_INNER_KEY = "k";
	
	/// <summary>
	/// These are the names used to store player progress. Each _GET twin adds the x-amz-meta-
	/// prefix that Amazon S3 puts on the user-defined metadata headers it returns.
	/// </summary>
	public static string PLAYER_LAST_EXP = "p_exp";
	public static string PLAYER_LAST_EXP_GET = "x-amz-meta-p_exp";
	public static string PLAYER_LAST_LEVEL = "p_level";
	public static string PLAYER_LAST_LEVEL_GET = "x-amz-meta-p_level";
	public static string PLAYER_LAST_LOGIN = "last_login";
	public static string PLAYER_LAST_LOGIN_GET = "x-amz-meta-last_login";
	public static string PLAYER_CURRENT_PROGRESS = "quest_reached";
	public static string PLAYER_CURRENT_PROGRESS_GET = "x-amz-meta-quest_reached";
	
	/// <summary>
	/// Vector3 is a struct, so reading this field hands out a copy; only assigning the field itself
	/// changes it.
	/// </summary>
	public static Vector3 STAR_TEXTURE_SCALE = new Vector3(48, 49, 1);

#region APP_CONFIG_KEYS
	/// <summary>
	/// These are the names of configuration entries for the downloadable content, not their values.
	/// </summary>
	public const string RESOURCE_URL_SUB_PATH 	= "DLC_SUB_PATH";
	public const string RESOURCE_FILE_NAME 		= "DLC_FILE_NAME";
	public const string RESOURCE_SAVE_PATH 		= "DLC_SAVE_PATH";
	public const string RESOURCE_VERSION 		= "DLC_VERSION";
	public const string RESOURCE_REFERENCE		= "DLC_REF";
#endregion
}
