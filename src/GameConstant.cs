/// <summary>
/// Holds the string names of the game's data tables, the keys used for player and unit values, and
/// the UNIT_LEVEL_JUMP values 30, 60, 90 and 120 in rising order. The TABLE_ names and the player
/// KEY_ names are const, so their values are compiled into each caller and a change needs every
/// caller rebuilt. The unit KEY_ strings and UNIT_LEVEL_JUMP are plain static fields, so any code
/// can reassign them at run time or change the array's elements in place. KEY_BATTLE_ENERGY and
/// KEY_ENERGY are separate keys, and KEY_ENERGY holds energy.
/// </summary>
public static class GameConstant{
	
	// keys
	public const string TABLE_PLAYER = "player";
	public const string TABLE_SKILLS_SUB_GROUP = "skill_sub_group";
	public const string TABLE_UNIT_MASTER_SKILLS = "unit_master_skills";
	public const string TABLE_UNITS = "unit_stats";
	public const string TABLE_UNIT_GROWTH = "unit_growth";
	public const string TABLE_BATTLE_CONFIG = "battle_configs";
	public const string TABLE_BATTLE_PLACEMENT_BONUS = "battle_placement_bonus";
	public const string TABLE_BATTLE_HIDDEN_BONUS = "battle_hidden_bonus";
	public const string TABLE_BOSS_GROUP = "boss_group";
	public const string TABLE_ATTACK_TYPE = "attack_type";
	public const string TABLE_CLASS_TYPE = "class_type";
	public const string TABLE_ELEMENTS_MODS = "element_mods";
	public const string TABLE_LEVEL_REWARD = "level_rewards";
	public const string TABLE_FUSION_STATS = "fusion_stats";
	public const string TABLE_LEVEL_STATS = "level_stats";
	public const string TABLE_MOB_GROUP = "mob_group";
	public const string TABLE_PARENT_ZONE = "parent_zone";
	public const string TABLE_MATERIAL_LIST = "material_list";
	public const string TABLE_EVO_MATERIAL_LIST = "evo_material_list";
	public const string TABLE_ITEM_MAIN_GROUP = "items_main_group";
	public const string TABLE_ITEM_SUB_GROUP = "items_sub_group";
	public const string TABLE_MASTER_LOOT_LIST = "master_loot_list";
	public const string TABLE_RECIPE_LIST = "recipe_list";
	public const string TABLE_MOB_SPECIAL_COMPARISION = "mob_special_comparison";
	public const string TABLE_PLAYER_XP = "player_xp_revised";
	public const string TABLE_UNIT_XP = "unit_xp";
	public const string TABLE_EVOLUTION_MATERIAL_REQ = "evo_material_requirements";
	public const string TABLE_EVOLUTION_MATERIAL_MAPPING = "evo_material_element_mapping";
	public const string TABLE_DAILY_BONUS = "daily_login_thirty_day";
	public const string TABLE_DAILY_LOGIN_DAY = "daily_login_main_bonus_day";
	public const string TABLE_DAILY_LOGIN_MAIN = "daily_login_main_bonus";
	public const string TABLE_LEVEL_HERO = "level_hero";
	public const string TABLE_STORY = "story";
	public const string TABLE_SHOP_HERO_POWER = "shop_hero_power";
	public const string TABLE_SHOP_FRIEND_SLOT = "shop_friend_slots";
	public const string TABLE_SHOP_INVENTORY_SLOT = "shop_inventory_slots";
	public const string TABLE_GLOBAL = "dlc_global_assets";
	public const string TABLE_TALENT_LIST = "player_talent_main";
	public const string TABLE_TALENT_GOLD_COST = "player_talent_gold_cost";
	public const string TABLE_TALENT_POINT_COST = "player_talent_point_cost";
	
	// for player
	public const string KEY_BATTLE_ENERGY = "battle_energy"; // GC doesn't know this name. so use another key "energy"
	public const string KEY_ENERGY = "energy";
	public const string KEY_RESEARCH_POINT = "research_point";
	public const string KEY_RESOURCE_COINS = "resource1";
	
	public static int[] UNIT_LEVEL_JUMP = { 30 ,60, 90 ,120 };
	
	// for unit
	public static string KEY_DEFAULT_FORMATION = "def_formation";
	public static string KEY_CURRENT_FORMATION = "current_formation";
	public static string KEY_CURRENT_UNITS = "current_formation_units";
	public static string KEY_LEADER_ID = "leader_id";
}
