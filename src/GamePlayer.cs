/*
 * Keeps the player's saved game state on top of the Player base class and moves it to and from a
 * string-keyed dictionary for storage. A new profile comes from the parameterless constructor with
 * fixed starting values. A saved profile is rebuilt by the DictionaryExtended constructor and
 * written back by ToDict, so the two must stay key-for-key in step. The remaining methods change
 * that state in place (units, formations, items, star rewards, energy and research timers, inbox
 * and mission flags, talents, starter-pack flags) and set IsDirty so the change gets saved. Social
 * data travels through the device keychain instead of the saved dictionary, and all level maths
 * reads the "player_xp_revised" meta table.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;

public class GamePlayer : Player
{
	/// <summary>
	/// Rejection counts keyed by cash bundle id; saved as a string-to-int map and rebuilt the same
	/// way when loading.
	/// </summary>
	public Dictionary<string, int> cashBundleRejected;

	/// <summary>
	/// Cash bundle ids the player has bought, saved as a plain string list.
	/// </summary>
	public List<string> cashBundlePurchased;

	/// <summary>
	/// Int keys and values; ToDict stores the map as it is, and loading reads keys back with
	/// Convert.ToInt32 and treats a null value as 0.
	/// </summary>
	public Dictionary<int, int> pending_subscription_purchases;

	/// <summary>
	/// Regenerating counters looked up by the keys "energy", "battle_energy" and "research_point".
	/// The accessors below use the indexer, so a missing key throws KeyNotFoundException before
	/// their null checks are reached.
	/// </summary>
	public Dictionary<string, TimeBasedResource> time_based_resources;

	public Dictionary<string, int> settings;

	/// <summary>
	/// Keyed by each unit's instance ID written as a decimal string, the same form GetUnit and
	/// GetActiveFormation build from a numeric ID.
	/// </summary>
	public Dictionary<string, Unit> units;

	/// <summary>
	/// Teams of unit instance IDs, one inner list per team. An ID of 0, or an ID with no matching
	/// unit, stands for an empty slot. The constructor creates five teams, and curr_formation_id is
	/// kept within 0 to 4 to index them.
	/// </summary>
	public List<List<int>> formations;

	/// <summary>
	/// Saved and loaded as an instance ID. GetCustomData does not read it; it takes the leader from
	/// the first slot of the current team.
	/// </summary>
	public int curr_leader_unit;

	public int curr_formation_id;

	/// <summary>
	/// Keyed by world ID written as a decimal string; GetParentZone and NewZoneUnlocked build keys
	/// the same way.
	/// </summary>
	public Dictionary<string, ParentZone> zones;

	public Dictionary<string, EvolutionItem> evolve_item_inventory;

	public Dictionary<string, Item> item_inventory;

	/// <summary>
	/// Read and written only through CurrentParentZoneID, and never included in ToDict.
	/// </summary>
	private string curr_parent_zone_id;

	/// <summary>
	/// The battle being played or the one last set up. Reward and star methods that take no
	/// location read its qid, so one of the GetBattle calls must have run first.
	/// </summary>
	public BattleData battleData;

	/// <summary>
	/// Written to the keychain by ToDict and read back from there by the loading constructor, never
	/// through the saved dictionary.
	/// </summary>
	public SocialData socialData;

	/// <summary>
	/// Star records keyed by quest or location ID; saved with the keys turned into strings.
	/// </summary>
	public Dictionary<uint, Rewards> node_rewards;

	/// <summary>
	/// Star records keyed by the node ID taken from the current battle's level stats.
	/// </summary>
	public Dictionary<int, Rewards> building_rewards;

	/// <summary>
	/// Saved as a list of strings and parsed back to uint when loading.
	/// </summary>
	public List<uint> hero_rewards;

	public Dictionary<string, AppstoreItem> appStoreItemDict;

	public Dictionary<int, BundleObject> bundleDictionary;

	/// <summary>
	/// Purchase count per bundle ID, raised by one on each IncrementBundlePurchase.
	/// </summary>
	public Dictionary<int, int> bundlePurchased;

	public Dictionary<int, long> eventBundleTriggerTime;

	/// <summary>
	/// A message counts as read or claimed when its ID is present as a key; SetInboxRead and
	/// SetInboxClaimed always store the value 1.
	/// </summary>
	public Dictionary<int, int> inboxPlayerReadDictionary;

	public Dictionary<int, int> inboxPlayerClaimedDictionary;

	public Dictionary<int, int> inboxBroadcastReadDictionary;

	public Dictionary<int, int> inboxBroadcastClaimedDictionary;

	/// <summary>
	/// Each ID marked by SetInboxRead or SetInboxClaimed is also appended to the matching list
	/// here, and the lists are saved as they stand.
	/// </summary>
	public List<int> inboxPlayerReadServerUpdateList;

	public List<int> inboxPlayerClaimedServerUpdateList;

	public List<int> inboxBroadcastReadServerUpdateList;

	public List<int> inboxBroadcastClaimedServerUpdateList;

	public List<int> missionLogList;

	/// <summary>
	/// Status per mission-log chapter, moving from NEW to READ to CLAIMED through the methods
	/// below; saved as the enum's integer value.
	/// </summary>
	public Dictionary<int, MissionLogStatus> missionLogDict;

	/// <summary>
	/// Highest knowledge level reached per unit meta ID; SetPlayerUnitKnowledge decides which
	/// changes are allowed.
	/// </summary>
	public Dictionary<uint, UnitKnowledgeType> unitKnowledgeDictionary;

	/// <summary>
	/// Level per talent ID. It is loaded from the "talentsUnlocked" key and replaced whole by the
	/// server reply in GetTalentLevelResponse.
	/// </summary>
	public Dictionary<int, int> talentsUnlockedLevel;

	public bool pushNotificationEnabled;

	public GraphicsLevel playerGraphicsLevel;

	public GameLanguage playerGameLanguage;

	public bool agreeToEULA;

	public bool doneDailyLogin;

	private int _tutorialStep;

	public int um_tutorialStep;

	public bool hasCompletedAllySelectTutorial;

	public bool hasCompletedGachaTutorial;

	public uint tutorialGachaUnitID;

	public int starterUnitId;

	public bool paidUser;

	public int rateApp;

	public string jpPlayerDOB;

	public int jpInquiryCount;

	public int totalGachaNormal;

	public int totalGachaPremium;

	/// <summary>
	/// Fixed-length counters (five and four entries). Loading replaces a missing saved array with a
	/// zeroed array of the same length.
	/// </summary>
	public int[] levelUpAchievementCount;

	public int[] evolveAchievementCount;

	/// <summary>
	/// Invoked after hero power or energy changes made through this class; null when nothing is
	/// subscribed, which every caller here checks.
	/// </summary>
	public onHeroPowerAmountChanged OnHeroPowerAmountChanged;

	public onEnergyAmountChanged OnEnergyAmountChanged;

	/// <summary>
	/// SecureInt backing fields, reached only through the int properties declared further down.
	/// </summary>
	private SecureInt _event_mission_id;

	private SecureInt _event_type;

	public string event_desc;

	private SecureInt _hero_power;

	private SecureInt _social_gacha_ticket;

	private SecureInt _premium_gacha_ticket;

	private SecureInt _energy_fill_time_reduction;

	/// <summary>
	/// Backing fields for the starter-pack properties, whose setters mark the profile dirty on
	/// every assignment.
	/// </summary>
	private long _starter_pack_start_time;

	private bool _starter_pack_purchased;

	private bool _starter_pack_preDLC_started;

	private bool _starter_pack_preDLC_expired;

	private bool _starter_pack_postDLC_started;

	private bool _starter_pack_postDLC_expired;

	/// <summary>
	/// Fraction from 0.1 to 1 written by setCurrentLevelProgress, which AddEXP calls after every
	/// accepted gain.
	/// </summary>
	public float currentLevelProgress;

	/// <summary>
	/// Builds the starting profile for a new player and marks it dirty so it is saved. The meta
	/// data must already be loaded, because max_exp is read from the level-1 row of the player
	/// level table.
	/// </summary>
	public GamePlayer()
	{
		game_user_id = null;
		name = string.Empty;
		agreeToEULA = false;
		account_type = AccountType.Noob;
		tutorial_complete = false;
		increase_max_inventory = 0;
		max_id = 0u;
		exp = 0;
		level = 1;
		premium_currency_paid = 0;
		premium_currency_free = 0;
		social_currency = 200;
		unit_inventory_capacity_cap = 10;
		unit_inventory_capacity_purchased = 50;
		friend_capacity_purchased = 0;
		team_capacity_cap = 35;
		last_online_time = 0L;
		starter_pack_start_time = 0L;
		gacha_seq = 1;
		hero_power = 3;
		social_gacha_ticket = 0;
		premium_gacha_ticket = 0;
		event_mission_id = 0;
		event_type = 0;
		has_dlc = false;
		galnovoLiveToken = string.Empty;
		galnovoLiveUserID = string.Empty;
		socialData = new SocialData();
		tutorialStep = 0;
		um_tutorialStep = 0;
		starterUnitId = 0;
		paidUser = false;
		rateApp = 0;
		max_exp = getMetaPlayerLevel(1).xp_to_next_level;
		jpPlayerDOB = string.Empty;
		jpInquiryCount = 0;
		doneDailyLogin = false;
		starter_pack_purchased = false;
		starter_pack_preDLC_started = false;
		starter_pack_preDLC_expired = false;
		starter_pack_postDLC_started = false;
		starter_pack_postDLC_expired = false;
		// Coins live under the "resource1" key, which GetCoins, AddCoins and DeductCoins use.
		resources = new Dictionary<string, uint>
		{
			{ "resource1", 1000u }
		};
		appStoreItemDict = new Dictionary<string, AppstoreItem>();
		pending_subscription_purchases = new Dictionary<int, int>();
		// Every timer gets its own ID from GetUniqueID. Energy and battle energy start below their
		// cap and research points start full.
		time_based_resources = new Dictionary<string, TimeBasedResource>
		{
			{
				"energy",
				new TimeBasedResource
				{
					ID = GetUniqueID,
					fill_time = 300,
					max_value = 15,
					value = 10,
					unit = 1
				}
			},
			{
				"battle_energy",
				new TimeBasedResource
				{
					ID = GetUniqueID,
					fill_time = 300,
					max_value = 15,
					value = 10,
					unit = 1
				}
			},
			{
				"research_point",
				new TimeBasedResource
				{
					ID = GetUniqueID,
					fill_time = 300,
					max_value = 10,
					value = 10,
					unit = 1
				}
			}
		};
		settings = new Dictionary<string, int>
		{
			{ "volume_bg", 10 },
			{ "volume_fx", 10 },
			{ "language", 0 }
		};
		// The starting zone; its key is the world ID as a string, matching the lookup in
		// GetParentZone.
		zones = new Dictionary<string, ParentZone>
		{
			{
				"2400",
				new ParentZone
				{
					ID = GetUniqueID,
					world_id = 2400u,
					reached_quest_id = 24000101u,
					prev_reached_quest_id = 24000101u,
					reached_forked_nodes = "24000101,24000101;"
				}
			}
		};
		node_rewards = new Dictionary<uint, Rewards>();
		building_rewards = new Dictionary<int, Rewards>();
		hero_rewards = new List<uint>();
		bundleDictionary = new Dictionary<int, BundleObject>();
		bundlePurchased = new Dictionary<int, int>();
		eventBundleTriggerTime = new Dictionary<int, long>();
		inboxPlayerReadDictionary = new Dictionary<int, int>();
		inboxPlayerClaimedDictionary = new Dictionary<int, int>();
		inboxBroadcastReadDictionary = new Dictionary<int, int>();
		inboxBroadcastClaimedDictionary = new Dictionary<int, int>();
		inboxPlayerReadServerUpdateList = new List<int>();
		inboxPlayerClaimedServerUpdateList = new List<int>();
		inboxBroadcastReadServerUpdateList = new List<int>();
		inboxBroadcastClaimedServerUpdateList = new List<int>();
		cashBundlePurchased = new List<string>();
		cashBundleRejected = new Dictionary<string, int>();
		totalGachaNormal = 0;
		totalGachaPremium = 0;
		levelUpAchievementCount = new int[5];
		evolveAchievementCount = new int[4];
		energy_fill_time_reduction = 0;
		missionLogList = new List<int>();
		missionLogDict = new Dictionary<int, MissionLogStatus>();
		talentsUnlockedLevel = new Dictionary<int, int>();
		// unitKnowledgeDictionary and units must both exist before AddUnit runs, because AddUnit
		// inserts into units and then calls SetPlayerUnitKnowledge.
		unitKnowledgeDictionary = new Dictionary<uint, UnitKnowledgeType>();
		units = new Dictionary<string, Unit>();
		// Passing true marks the profile dirty and records the unit's type as possessed.
		Unit starterUnit = AddUnit(22u, true);
		starterUnit.isInSquad = true;
		formations = new List<List<int>>();
		// Five teams, each with the starter unit in the first slot and four empty slots, which
		// matches the 0 to 4 range that validateCurrentFormationID enforces.
		for (int i = 0; i < 5; i++)
		{
			formations.Add(new List<int> { (int)starterUnit.ID, 0, 0, 0, 0 });
		}
		curr_leader_unit = (int)starterUnit.ID;
		curr_formation_id = 0;
		pushNotificationEnabled = true;
		playerGraphicsLevel = GraphicsLevel.High;
		playerGameLanguage = GameLanguage.ENGLISH;
		hasCompletedGachaTutorial = false;
		tutorialGachaUnitID = 0u;
		is_dirty = true;
	}

	/// <summary>
	/// Wraps a plain dictionary so the DictionaryExtended constructor can read it.
	/// </summary>
	public GamePlayer(Dictionary<string, object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{
	}

	/// <summary>
	/// Rebuilds a saved profile from its dictionary. Unlike the parameterless constructor it sets
	/// no defaults, so a map whose key is missing leaves that field null (units, zones,
	/// time_based_resources, inventories and others), and later methods that index those fields
	/// will throw. Maps arrive from JSON with string keys, which are turned back into int or uint
	/// here.
	/// </summary>
	public GamePlayer(DictionaryExtended info)
		: base(info)
	{
		Dictionary<string, object> savedMap = info.Get<Dictionary<string, object>>("pending_subscription_purchases");
		// This map is created even when the key is missing, so it is never null after loading.
		pending_subscription_purchases = new Dictionary<int, int>();
		if (savedMap != null)
		{
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				pending_subscription_purchases.Add(Convert.ToInt32(entry.Key), (entry.Value != null) ? Convert.ToInt32(entry.Value) : 0);
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("time_based_resources");
		if (savedMap != null)
		{
			time_based_resources = new Dictionary<string, TimeBasedResource>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				time_based_resources.Add(entry.Key, new TimeBasedResource(entry.Value as Dictionary<string, object>));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("settings");
		if (savedMap != null)
		{
			settings = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				settings.Add(entry.Key, (entry.Value != null) ? Convert.ToInt32(entry.Value) : 0);
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("units");
		if (savedMap != null)
		{
			units = new Dictionary<string, Unit>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				units.Add(entry.Key, new Unit(entry.Value as Dictionary<string, object>));
			}
		}
		// The "formations" key must be present, since GetLength on a null array throws. Any entry
		// that is not an int[] becomes an empty list, so the team count always equals the saved
		// array's length.
		object[] savedFormations = info.Get<object[]>("formations");
		formations = new List<List<int>>(savedFormations.GetLength(0));
		for (int i = 0; i < savedFormations.GetLength(0); i++)
		{
			if (savedFormations[i].GetType().Equals(typeof(int[])))
			{
				formations.Add(new List<int>((int[])savedFormations[i]));
			}
			else
			{
				formations.Add(new List<int>());
			}
		}
		curr_leader_unit = info.Get<int>("curr_leader_unit");
		curr_formation_id = info.Get<int>("curr_formation_id");
		// Clamps a saved index outside 0 to 4 before anything uses it to index formations.
		validateCurrentFormationID();
		savedMap = info.Get<Dictionary<string, object>>("zones");
		if (savedMap != null)
		{
			zones = new Dictionary<string, ParentZone>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				zones.Add(entry.Key, new ParentZone(entry.Value as Dictionary<string, object>));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("item_inventory");
		if (savedMap != null)
		{
			item_inventory = new Dictionary<string, Item>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				item_inventory.Add(entry.Key, new Item(entry.Value as Dictionary<string, object>));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("evolve_item_inventory");
		if (savedMap != null)
		{
			evolve_item_inventory = new Dictionary<string, EvolutionItem>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				evolve_item_inventory.Add(entry.Key, new EvolutionItem(entry.Value as Dictionary<string, object>));
			}
		}
		// Social data is restored from the keychain entry that ToDict writes, not from info.
		Dictionary<string, object> socialInfo = JsonReader.Deserialize<Dictionary<string, object>>(UtilityBinding.getFromKeychain("bh6", "socialData"));
		socialData = new SocialData(socialInfo);
		battleData = null;
		// battleData is rebuilt from the saved "battleData" map, which ToDict writes only when a
		// battle exists.
		battleData = new BattleData(info.Get<Dictionary<string, object>>("battleData"));
		savedMap = info.Get<Dictionary<string, object>>("node_rewards");
		if (savedMap != null)
		{
			node_rewards = new Dictionary<uint, Rewards>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				node_rewards.Add(Convert.ToUInt32(entry.Key), new Rewards(entry.Value as Dictionary<string, object>));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("building_rewards");
		if (savedMap != null)
		{
			building_rewards = new Dictionary<int, Rewards>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				building_rewards.Add(Convert.ToInt32(entry.Key), new Rewards(entry.Value as Dictionary<string, object>));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("bundleDictionary");
		if (savedMap != null)
		{
			bundleDictionary = new Dictionary<int, BundleObject>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				bundleDictionary.Add(Convert.ToInt32(entry.Key), new BundleObject(entry.Value as Dictionary<string, object>));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("bundlePurchased");
		if (savedMap != null)
		{
			bundlePurchased = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				bundlePurchased.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("eventBundleTriggerTime");
		if (savedMap != null)
		{
			eventBundleTriggerTime = new Dictionary<int, long>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				eventBundleTriggerTime.Add(Convert.ToInt32(entry.Key), Convert.ToInt64(entry.Value));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("inboxPlayerReadDictionary");
		if (savedMap != null)
		{
			inboxPlayerReadDictionary = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				inboxPlayerReadDictionary.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("inboxPlayerClaimedDictionary");
		if (savedMap != null)
		{
			inboxPlayerClaimedDictionary = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				inboxPlayerClaimedDictionary.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("inboxBroadcastReadDictionary");
		if (savedMap != null)
		{
			inboxBroadcastReadDictionary = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				inboxBroadcastReadDictionary.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("inboxBroadcastClaimedDictionary");
		if (savedMap != null)
		{
			inboxBroadcastClaimedDictionary = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				inboxBroadcastClaimedDictionary.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
			}
		}
		// Each list starts empty. The try blocks leave it empty when the key is missing or has the
		// wrong type, and IDs added before a failure stay in the list.
		inboxPlayerReadServerUpdateList = new List<int>();
		try
		{
			int[] playerReadIds = info.Get<int[]>("inboxPlayerReadServerUpdateList");
			for (int j = 0; j < playerReadIds.GetLength(0); j++)
			{
				inboxPlayerReadServerUpdateList.Add(playerReadIds[j]);
			}
		}
		catch (Exception)
		{
		}
		inboxPlayerClaimedServerUpdateList = new List<int>();
		try
		{
			int[] playerClaimedIds = info.Get<int[]>("inboxPlayerClaimedServerUpdateList");
			for (int k = 0; k < playerClaimedIds.GetLength(0); k++)
			{
				inboxPlayerClaimedServerUpdateList.Add(playerClaimedIds[k]);
			}
		}
		catch (Exception)
		{
		}
		hero_rewards = new List<uint>();
		try
		{
			// Reward IDs are saved as strings, so each one is parsed back to uint here.
			string[] rewardIds = info.Get<string[]>("hero_rewards");
			for (int l = 0; l < rewardIds.GetLength(0); l++)
			{
				hero_rewards.Add(Convert.ToUInt32(rewardIds[l]));
			}
		}
		catch (Exception)
		{
		}
		inboxBroadcastReadServerUpdateList = new List<int>();
		try
		{
			int[] broadcastReadIds = info.Get<int[]>("inboxBroadcastReadServerUpdateList");
			for (int m = 0; m < broadcastReadIds.GetLength(0); m++)
			{
				inboxBroadcastReadServerUpdateList.Add(broadcastReadIds[m]);
			}
		}
		catch (Exception)
		{
		}
		inboxBroadcastClaimedServerUpdateList = new List<int>();
		try
		{
			int[] broadcastClaimedIds = info.Get<int[]>("inboxBroadcastClaimedServerUpdateList");
			for (int n = 0; n < broadcastClaimedIds.GetLength(0); n++)
			{
				inboxBroadcastClaimedServerUpdateList.Add(broadcastClaimedIds[n]);
			}
		}
		catch (Exception)
		{
		}
		missionLogList = new List<int>();
		try
		{
			int[] missionIds = info.Get<int[]>("missionLogList");
			for (int i = 0; i < missionIds.GetLength(0); i++)
			{
				missionLogList.Add(missionIds[i]);
			}
		}
		catch (Exception)
		{
		}
		savedMap = info.Get<Dictionary<string, object>>("missionLogDict");
		if (savedMap != null)
		{
			missionLogDict = new Dictionary<int, MissionLogStatus>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				// Keys and values come back as strings or boxed numbers; the value is cast to the
				// enum from the integer that ToDict writes.
				int key = Convert.ToInt32(entry.Key);
				int status = Convert.ToInt32(entry.Value);
				missionLogDict.Add(key, (MissionLogStatus)status);
			}
		}
		savedMap = info.Get<Dictionary<string, object>>("unitKnowledgeDictionary");
		if (savedMap != null)
		{
			unitKnowledgeDictionary = new Dictionary<uint, UnitKnowledgeType>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				uint unitId = Convert.ToUInt32(entry.Key);
				int knowledge = Convert.ToInt32(entry.Value);
				unitKnowledgeDictionary.Add(unitId, (UnitKnowledgeType)knowledge);
			}
		}
		// Always created, so the map is empty rather than null when the key is missing.
		appStoreItemDict = new Dictionary<string, AppstoreItem>();
		savedMap = info.Get<Dictionary<string, object>>("appStoreItemDict");
		if (savedMap != null)
		{
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				// Each value is a JSON string of its own, matching ToDict, which serializes every
				// app-store item separately.
				AppstoreItem appstoreItem = JsonReader.Deserialize<AppstoreItem>(entry.Value.ToString());
				int result = 0;
				if (!int.TryParse(appstoreItem.itemId, out result))
				{
					appstoreItem.ID = result;
				}
				appStoreItemDict.Add(entry.Key, appstoreItem);
			}
		}
		// Created empty first so a missing key leaves an empty map.
		cashBundleRejected = new Dictionary<string, int>();
		savedMap = info.Get<Dictionary<string, object>>("cashBundleRejected");
		if (savedMap != null)
		{
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				int value = Convert.ToInt32(entry.Value);
				cashBundleRejected.Add(entry.Key, value);
			}
		}
		cashBundlePurchased = new List<string>();
		try
		{
			string[] purchasedIds = info.Get<string[]>("cashBundlePurchased");
			if (purchasedIds != null)
			{
				for (int i = 0; i < purchasedIds.Length; i++)
				{
					cashBundlePurchased.Add(purchasedIds[i]);
				}
			}
		}
		catch (Exception)
		{
		}
		// Read from "talentsUnlocked"; talentsUnlockedLevel keeps its null default when the key is
		// absent.
		savedMap = info.Get<Dictionary<string, object>>("talentsUnlocked");
		if (savedMap != null)
		{
			talentsUnlockedLevel = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> entry in savedMap)
			{
				talentsUnlockedLevel.Add(Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
			}
		}
		event_mission_id = info.Get<int>("event_mission_id");
		event_type = info.Get<int>("event_type");
		event_desc = info.Get<string>("event_desc");
		agreeToEULA = info.Get<bool>("agreeToEULA");
		hero_power = info.Get<int>("hero_power");
		social_gacha_ticket = info.Get<int>("social_gacha_ticket");
		premium_gacha_ticket = info.Get<int>("premium_gacha_ticket");
		energy_fill_time_reduction = info.Get<int>("energy_fill_time_reduction");
		pushNotificationEnabled = info.Get<bool>("pushNotificationEnabled");
		playerGraphicsLevel = (GraphicsLevel)info.Get<int>("playerGraphicsLevel");
		playerGameLanguage = (GameLanguage)info.Get<int>("playerGameLanguage");
		tutorialStep = info.Get<int>("tutorialStep");
		um_tutorialStep = info.Get<int>("um_tutorialStep");
		hasCompletedAllySelectTutorial = info.Get<bool>("hasCompletedAllySelectTutorial");
		hasCompletedGachaTutorial = info.Get<bool>("hasCompletedGachaTutorial");
		// Read as int and then converted to uint through its string form.
		tutorialGachaUnitID = uint.Parse(info.Get<int>("tutorialGachaUnitID").ToString());
		starterUnitId = info.Get<int>("starterUnitId");
		paidUser = info.Get<bool>("paidUser");
		rateApp = info.Get<int>("rateApp");
		doneDailyLogin = info.Get<bool>("doneDailyLogin");
		totalGachaNormal = info.Get<int>("totalGachaNormal");
		totalGachaPremium = info.Get<int>("totalGachaPremium");
		jpPlayerDOB = info.Get<string>("jpPlayerDOB");
		jpInquiryCount = info.Get<int>("jpInquiryCount");
		// A saved null is replaced by a zeroed array of the default length, so the counters are
		// never null after loading.
		levelUpAchievementCount = info.Get<int[]>("levelUpAchievementCount");
		if (levelUpAchievementCount == null)
		{
			levelUpAchievementCount = new int[5];
		}
		evolveAchievementCount = info.Get<int[]>("evolveAchievementCount");
		if (evolveAchievementCount == null)
		{
			evolveAchievementCount = new int[4];
		}
		// Convert.ToInt64 accepts whichever numeric type the reader produced and turns a null
		// object into 0.
		starter_pack_start_time = Convert.ToInt64(info.Get<object>("starter_pack_start_time"));
		// These go through the property setters, so loading alone already marks the profile dirty.
		starter_pack_purchased = info.Get<bool>("starter_pack_purchased");
		starter_pack_preDLC_started = info.Get<bool>("starter_pack_preDLC_started");
		starter_pack_preDLC_expired = info.Get<bool>("starter_pack_preDLC_expired");
		starter_pack_postDLC_started = info.Get<bool>("starter_pack_postDLC_started");
		starter_pack_postDLC_expired = info.Get<bool>("starter_pack_postDLC_expired");
	}

	public int tutorialStep
	{
		get
		{
			return _tutorialStep;
		}
		set
		{
			_tutorialStep = value;
		}
	}

	/// <summary>
	/// A second name for um_tutorialStep; both read and write the same field.
	/// </summary>
	public int UNIT_MANAGEMENT_TUTORIAL
	{
		get
		{
			return um_tutorialStep;
		}
		set
		{
			um_tutorialStep = value;
		}
	}

	/// <summary>
	/// The properties from here to energy_fill_time_reduction expose SecureInt fields as plain ints
	/// and do not mark the profile dirty by themselves.
	/// </summary>
	public int event_mission_id
	{
		get
		{
			return _event_mission_id;
		}
		set
		{
			_event_mission_id = value;
		}
	}

	public int event_type
	{
		get
		{
			return _event_type;
		}
		set
		{
			_event_type = value;
		}
	}

	public int hero_power
	{
		get
		{
			return _hero_power;
		}
		set
		{
			_hero_power = value;
		}
	}

	public int social_gacha_ticket
	{
		get
		{
			return _social_gacha_ticket;
		}
		set
		{
			_social_gacha_ticket = value;
		}
	}

	public int premium_gacha_ticket
	{
		get
		{
			return _premium_gacha_ticket;
		}
		set
		{
			_premium_gacha_ticket = value;
		}
	}

	public int energy_fill_time_reduction
	{
		get
		{
			return _energy_fill_time_reduction;
		}
		set
		{
			_energy_fill_time_reduction = value;
		}
	}

	/// <summary>
	/// Each starter-pack setter marks IsDirty, including the calls made during construction and
	/// loading.
	/// </summary>
	public long starter_pack_start_time
	{
		get
		{
			return _starter_pack_start_time;
		}
		set
		{
			_starter_pack_start_time = value;
			IsDirty = true;
		}
	}

	public bool starter_pack_purchased
	{
		get
		{
			return _starter_pack_purchased;
		}
		set
		{
			_starter_pack_purchased = value;
			IsDirty = true;
		}
	}

	public bool starter_pack_preDLC_started
	{
		get
		{
			return _starter_pack_preDLC_started;
		}
		set
		{
			_starter_pack_preDLC_started = value;
			IsDirty = true;
		}
	}

	public bool starter_pack_preDLC_expired
	{
		get
		{
			return _starter_pack_preDLC_expired;
		}
		set
		{
			_starter_pack_preDLC_expired = value;
			IsDirty = true;
		}
	}

	public bool starter_pack_postDLC_started
	{
		get
		{
			return _starter_pack_postDLC_started;
		}
		set
		{
			_starter_pack_postDLC_started = value;
			IsDirty = true;
		}
	}

	public bool starter_pack_postDLC_expired
	{
		get
		{
			return _starter_pack_postDLC_expired;
		}
		set
		{
			_starter_pack_postDLC_expired = value;
			IsDirty = true;
		}
	}

	/// <summary>
	/// Writes the profile into the dictionary that the loading constructor reads back, starting
	/// from the base class's entries. Dictionary.Add throws on a duplicate key, so no key here may
	/// also come from base.ToDict. Numeric keys become strings, enums become ints, and as a side
	/// effect socialData is written to the keychain.
	/// </summary>
	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> playerDict = base.ToDict();
		playerDict.Add("pending_subscription_purchases", pending_subscription_purchases);
		if (time_based_resources != null)
		{
			Dictionary<string, object> resourcesDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, TimeBasedResource> time_based_resource in time_based_resources)
			{
				resourcesDict.Add(time_based_resource.Key, time_based_resource.Value.ToDict());
			}
			playerDict.Add("time_based_resources", resourcesDict);
		}
		playerDict.Add("settings", settings);
		if (units != null)
		{
			Dictionary<string, object> unitsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, Unit> unit in units)
			{
				unitsDict.Add(unit.Key, unit.Value.ToDict());
			}
			playerDict.Add("units", unitsDict);
		}
		playerDict.Add("formations", formations);
		playerDict.Add("curr_leader_unit", curr_leader_unit);
		// Clamps before writing, so a saved curr_formation_id is always between 0 and 4.
		validateCurrentFormationID();
		playerDict.Add("curr_formation_id", curr_formation_id);
		if (zones != null)
		{
			Dictionary<string, object> zonesDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, ParentZone> zone in zones)
			{
				zonesDict.Add(zone.Key, zone.Value.ToDict());
			}
			playerDict.Add("zones", zonesDict);
		}
		if (item_inventory != null)
		{
			Dictionary<string, object> itemsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, Item> item in item_inventory)
			{
				itemsDict.Add(item.Key, item.Value.ToDict());
			}
			playerDict.Add("item_inventory", itemsDict);
		}
		if (evolve_item_inventory != null)
		{
			Dictionary<string, object> evolveItemsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, EvolutionItem> evolve_item in evolve_item_inventory)
			{
				evolveItemsDict.Add(evolve_item.Key, evolve_item.Value.ToDict());
			}
			playerDict.Add("evolve_item_inventory", evolveItemsDict);
		}
		if (socialData != null)
		{
			// Social data is serialized to JSON and stored in the keychain; the loading
			// constructor reads it from the same entry.
			string value = JsonWriter.Serialize(socialData.ToDict());
			UtilityBinding.storeInKeychain("bh6", "socialData", value);
		}
		if (battleData != null)
		{
			playerDict.Add("battleData", battleData.ToDict());
		}
		if (node_rewards != null)
		{
			Dictionary<string, object> nodeRewardsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<uint, Rewards> node_reward in node_rewards)
			{
				// JSON object keys must be strings, so numeric keys are written with ToString and
				// parsed back when loading.
				nodeRewardsDict.Add(node_reward.Key.ToString(), node_reward.Value.ToDict());
			}
			playerDict.Add("node_rewards", nodeRewardsDict);
		}
		if (building_rewards != null)
		{
			Dictionary<string, object> buildingRewardsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, Rewards> building_reward in building_rewards)
			{
				buildingRewardsDict.Add(building_reward.Key.ToString(), building_reward.Value.ToDict());
			}
			playerDict.Add("building_rewards", buildingRewardsDict);
		}
		if (hero_rewards != null)
		{
			List<string> heroRewardIds = new List<string>();
			for (int i = 0; i < hero_rewards.Count; i++)
			{
				heroRewardIds.Add(hero_rewards[i].ToString());
			}
			playerDict.Add("hero_rewards", heroRewardIds);
		}
		if (bundleDictionary != null)
		{
			Dictionary<string, object> bundlesDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, BundleObject> bundle in bundleDictionary)
			{
				bundlesDict.Add(bundle.Key.ToString(), bundle.Value.ToDict());
			}
			playerDict.Add("bundleDictionary", bundlesDict);
		}
		if (bundlePurchased != null)
		{
			Dictionary<string, object> bundlePurchasedDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> purchase in bundlePurchased)
			{
				bundlePurchasedDict.Add(purchase.Key.ToString(), purchase.Value);
			}
			playerDict.Add("bundlePurchased", bundlePurchasedDict);
		}
		if (eventBundleTriggerTime != null)
		{
			Dictionary<string, object> triggerTimesDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, long> triggerTime in eventBundleTriggerTime)
			{
				triggerTimesDict.Add(triggerTime.Key.ToString(), triggerTime.Value);
			}
			playerDict.Add("eventBundleTriggerTime", triggerTimesDict);
		}
		if (inboxPlayerReadDictionary != null)
		{
			Dictionary<string, object> playerReadDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> message in inboxPlayerReadDictionary)
			{
				playerReadDict.Add(message.Key.ToString(), message.Value);
			}
			playerDict.Add("inboxPlayerReadDictionary", playerReadDict);
		}
		if (inboxPlayerClaimedDictionary != null)
		{
			Dictionary<string, object> playerClaimedDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> message in inboxPlayerClaimedDictionary)
			{
				playerClaimedDict.Add(message.Key.ToString(), message.Value);
			}
			playerDict.Add("inboxPlayerClaimedDictionary", playerClaimedDict);
		}
		if (inboxBroadcastReadDictionary != null)
		{
			Dictionary<string, object> broadcastReadDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> message in inboxBroadcastReadDictionary)
			{
				broadcastReadDict.Add(message.Key.ToString(), message.Value);
			}
			playerDict.Add("inboxBroadcastReadDictionary", broadcastReadDict);
		}
		if (inboxBroadcastClaimedDictionary != null)
		{
			Dictionary<string, object> broadcastClaimedDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> message in inboxBroadcastClaimedDictionary)
			{
				broadcastClaimedDict.Add(message.Key.ToString(), message.Value);
			}
			playerDict.Add("inboxBroadcastClaimedDictionary", broadcastClaimedDict);
		}
		playerDict.Add("inboxPlayerReadServerUpdateList", inboxPlayerReadServerUpdateList);
		playerDict.Add("inboxPlayerClaimedServerUpdateList", inboxPlayerClaimedServerUpdateList);
		playerDict.Add("inboxBroadcastReadServerUpdateList", inboxBroadcastReadServerUpdateList);
		playerDict.Add("inboxBroadcastClaimedServerUpdateList", inboxBroadcastClaimedServerUpdateList);
		playerDict.Add("missionLogList", missionLogList);
		if (missionLogDict != null)
		{
			Dictionary<string, object> missionLogsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, MissionLogStatus> missionLog in missionLogDict)
			{
				missionLogsDict.Add(missionLog.Key.ToString(), (int)missionLog.Value);
			}
			playerDict.Add("missionLogDict", missionLogsDict);
		}
		if (unitKnowledgeDictionary != null)
		{
			Dictionary<string, object> unitKnowledgeDict = new Dictionary<string, object>();
			foreach (KeyValuePair<uint, UnitKnowledgeType> unitKnowledge in unitKnowledgeDictionary)
			{
				unitKnowledgeDict.Add(unitKnowledge.Key.ToString(), (int)unitKnowledge.Value);
			}
			playerDict.Add("unitKnowledgeDictionary", unitKnowledgeDict);
		}
		if (appStoreItemDict != null)
		{
			Dictionary<string, object> appStoreItemsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, AppstoreItem> appStoreItem in appStoreItemDict)
			{
				// Each app-store item is stored as its own JSON string, which the loader
				// deserializes entry by entry.
				string itemJson = JsonWriter.Serialize(appStoreItem.Value.ToDict());
				appStoreItemsDict.Add(appStoreItem.Key, itemJson);
			}
			playerDict.Add("appStoreItemDict", appStoreItemsDict);
		}
		playerDict.Add("event_mission_id", event_mission_id);
		playerDict.Add("event_type", event_type);
		playerDict.Add("event_desc", event_desc);
		playerDict.Add("agreeToEULA", agreeToEULA);
		playerDict.Add("hero_power", hero_power);
		playerDict.Add("social_gacha_ticket", social_gacha_ticket);
		playerDict.Add("premium_gacha_ticket", premium_gacha_ticket);
		playerDict.Add("energy_fill_time_reduction", energy_fill_time_reduction);
		playerDict.Add("pushNotificationEnabled", pushNotificationEnabled);
		playerDict.Add("playerGraphicsLevel", (int)playerGraphicsLevel);
		playerDict.Add("playerGameLanguage", (int)playerGameLanguage);
		playerDict.Add("tutorialStep", tutorialStep);
		playerDict.Add("um_tutorialStep", um_tutorialStep);
		playerDict.Add("hasCompletedAllySelectTutorial", hasCompletedAllySelectTutorial);
		playerDict.Add("hasCompletedGachaTutorial", hasCompletedGachaTutorial);
		playerDict.Add("tutorialGachaUnitID", tutorialGachaUnitID);
		playerDict.Add("starterUnitId", starterUnitId);
		playerDict.Add("paidUser", paidUser);
		playerDict.Add("rateApp", rateApp);
		playerDict.Add("doneDailyLogin", doneDailyLogin);
		playerDict.Add("totalGachaNormal", totalGachaNormal);
		playerDict.Add("totalGachaPremium", totalGachaPremium);
		// The arrays are added as they are, so their lengths are saved without change.
		playerDict.Add("levelUpAchievementCount", levelUpAchievementCount);
		playerDict.Add("evolveAchievementCount", evolveAchievementCount);
		playerDict.Add("jpPlayerDOB", jpPlayerDOB);
		playerDict.Add("jpInquiryCount", jpInquiryCount);
		if (talentsUnlockedLevel != null)
		{
			Dictionary<string, object> talentsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> talent in talentsUnlockedLevel)
			{
				talentsDict.Add(talent.Key.ToString(), talent.Value);
			}
			playerDict.Add("talentsUnlocked", talentsDict);
		}
		playerDict.Add("starter_pack_start_time", starter_pack_start_time);
		playerDict.Add("starter_pack_purchased", starter_pack_purchased);
		playerDict.Add("starter_pack_preDLC_started", starter_pack_preDLC_started);
		playerDict.Add("starter_pack_preDLC_expired", starter_pack_preDLC_expired);
		playerDict.Add("starter_pack_postDLC_started", starter_pack_postDLC_started);
		playerDict.Add("starter_pack_postDLC_expired", starter_pack_postDLC_expired);
		if (cashBundleRejected != null)
		{
			Dictionary<string, object> rejectedDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, int> rejected in cashBundleRejected)
			{
				rejectedDict.Add(rejected.Key, rejected.Value);
			}
			playerDict.Add("cashBundleRejected", rejectedDict);
		}
		playerDict.Add("cashBundlePurchased", cashBundlePurchased);
		return playerDict;
	}

	/// <summary>
	/// Adds the current team to the base class's custom data under KEY_DEFAULT_FORMATION: the raw
	/// ID list, the leader's ID taken from the first slot, and one unit dictionary per slot, with
	/// null for an empty slot so positions line up with the ID list. When the first slot is empty,
	/// no leader key is written and only a warning is logged.
	/// </summary>
	public override Dictionary<string, object> GetCustomData()
	{
		Dictionary<string, object> formationData = new Dictionary<string, object>();
		List<int> formationIds = formations[curr_formation_id];
		formationData.Add(GameConstant.KEY_CURRENT_FORMATION, formationIds);
		List<Unit> activeFormation = GetActiveFormation(curr_formation_id);
		if (activeFormation.Count > 0 && activeFormation[0] != null)
		{
			formationData.Add(GameConstant.KEY_LEADER_ID, activeFormation[0].ID);
		}
		else
		{
			D.Warn("No leader found in active formation");
		}
		List<Dictionary<string, object>> unitDicts = new List<Dictionary<string, object>>();
		foreach (Unit item in activeFormation)
		{
			if (item != null)
			{
				unitDicts.Add(item.ToDict());
			}
			else
			{
				unitDicts.Add(null);
			}
		}
		formationData.Add(GameConstant.KEY_CURRENT_UNITS, unitDicts);
		Dictionary<string, object> customData = base.GetCustomData();
		customData.Add(GameConstant.KEY_DEFAULT_FORMATION, formationData);
		return customData;
	}

	/// <summary>
	/// Replaces battleData with a new quest battle; later reward calls without a location read its
	/// qid.
	/// </summary>
	public BattleData GetBattleForQuest(uint qid)
	{
		battleData = new BattleData(qid);
		return battleData;
	}

	public BattleData GetBattleForEvent(MEventStartData data, uint _location_id = 0u)
	{
		battleData = new BattleData(data, _location_id);
		return battleData;
	}

	/// <summary>
	/// Copies the ally and hero from the previous battle into QuestStatus before replacing it, so
	/// battleData must not be null when this is called.
	/// </summary>
	public BattleData ContinueBattleForEvent(MEventStartData data, uint _location_id = 0u)
	{
		QuestStatus.m_currentaID = battleData.ally;
		QuestStatus.m_currenthID = (uint)battleData.heroID;
		QuestStatus.m_currentlID = (uint)data.location_id;
		battleData = new BattleData(data, _location_id);
		return battleData;
	}

	/// <summary>
	/// Does nothing when no battle has been set up; otherwise passes the result to the battle and
	/// marks the profile dirty.
	/// </summary>
	public void BattleCompleted(int combosAchieved, int turnsTaken)
	{
		if (battleData != null)
		{
			battleData.BattleCompleted(combosAchieved, turnsTaken);
			IsDirty = true;
		}
	}

	public void BattleCompleted()
	{
		if (battleData != null)
		{
			battleData.BattleCompleted();
			IsDirty = true;
		}
	}

	public Dictionary<string, ParentZone> Zones
	{
		get
		{
			return zones;
		}
		set
		{
			zones = value;
		}
	}

	/// <summary>
	/// Returns null for a zone that has not been unlocked; zones itself must not be null.
	/// </summary>
	public ParentZone GetParentZone(uint zoneId)
	{
		string key = zoneId.ToString();
		if (zones.ContainsKey(key))
		{
			return zones[key];
		}
		return null;
	}

	/// <summary>
	/// Dictionary.Add throws if the zone is already present, so unlocking the same zone twice
	/// fails; GetParentZone tells whether it exists.
	/// </summary>
	public ParentZone NewZoneUnlocked(uint zoneId)
	{
		ParentZone parentZone = new ParentZone(zoneId);
		if (zones == null)
		{
			zones = new Dictionary<string, ParentZone>();
		}
		Zones.Add(zoneId.ToString(), parentZone);
		return parentZone;
	}

	public string CurrentParentZoneID
	{
		get
		{
			return curr_parent_zone_id;
		}
		set
		{
			curr_parent_zone_id = value;
		}
	}

	public void ReachQuestClicked(ParentZone zone, bool clicked)
	{
		if (zone != null)
		{
			zone.b_reached_quest_clicked = clicked;
			IsDirty = true;
		}
	}

	/// <summary>
	/// Copies the reached quest into prev_reached_quest_id and logs both values before the copy.
	/// </summary>
	public void UpdatePrevReachedQuest(ParentZone zone)
	{
		if (zone != null)
		{
			D.Log("Updating " + zone.prev_reached_quest_id + " " + zone.reached_quest_id);
			zone.prev_reached_quest_id = zone.reached_quest_id;
			IsDirty = true;
		}
	}

	/// <summary>
	/// Coins are the "resource1" resource from the base class; the result comes from the base
	/// deduction.
	/// </summary>
	public bool DeductCoins(uint amount)
	{
		return DeductResource("resource1", amount);
	}

	public bool AddCoins(uint amount, bool save = true)
	{
		return AddResource("resource1", amount, save);
	}

	public uint GetCoins()
	{
		return GetResource("resource1");
	}

	/// <summary>
	/// Looks up the row for the given level in the "player_xp_revised" table; the cast assumes that
	/// row is an MPlayerLevel.
	/// </summary>
	public MPlayerLevel getMetaPlayerLevel(int playerLevel)
	{
		return (MPlayerLevel)GameLoader.Instance.MetaDataManager.GetMetaObject(playerLevel, "player_xp_revised");
	}

	public void RemoveEXP()
	{
	}

	/// <summary>
	/// Advances one level and carries surplus experience forward: with exp 130 and max_exp 100, exp
	/// becomes 30 and max_exp becomes the new row's xp_to_next_level. From level 200 on, both are
	/// set to 0. It then applies the new row's energy cap and team capacity.
	/// </summary>
	private void LevelUp()
	{
		level++;
		MPlayerLevel metaPlayerLevel = getMetaPlayerLevel(level);
		if (level >= BH6Constants.PLAYER_MAX_LEVEL)
		{
			exp = 0;
			max_exp = 0;
		}
		else
		{
			exp -= max_exp;
			max_exp = metaPlayerLevel.xp_to_next_level;
		}
		time_based_resources["energy"].max_value = metaPlayerLevel.energy_cap;
		team_capacity_cap = metaPlayerLevel.team_capacity_cap;
	}

	/// <summary>
	/// Passes the deduction to the energy timer and notifies listeners whether or not the deduction
	/// succeeded.
	/// </summary>
	public bool DeductEnergy(int amount)
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				bool result = timeBasedResource.DeductValue(amount);
				if (OnEnergyAmountChanged != null)
				{
					OnEnergyAmountChanged(this);
				}
				return result;
			}
		}
		return false;
	}

	public bool AddEnergy(int amount)
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				bool result = timeBasedResource.AddValue(amount);
				if (OnEnergyAmountChanged != null)
				{
					OnEnergyAmountChanged(this);
				}
				return result;
			}
		}
		return false;
	}

	/// <summary>
	/// Tops energy up to its cap by adding the gap: value 7 with cap 15 adds 8. A value already
	/// above the cap adds 0 and stays where it is. No energy listener is invoked.
	/// </summary>
	public bool RefillEnergyToMax()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				int gap = timeBasedResource.MaxValue - timeBasedResource.Value;
				if (gap < 0)
				{
					gap = 0;
				}
				return timeBasedResource.AddValue(gap);
			}
		}
		return false;
	}

	public int GetEnergy()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.Value;
			}
		}
		return 0;
	}

	public int GetMaxEnergy()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.MaxValue;
			}
		}
		return 0;
	}

	/// <summary>
	/// Regeneration time minus the player's reduction: a fill time of 300 with a reduction of 60
	/// returns 240.
	/// </summary>
	public int GetEnergyFillTime()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.fill_time - energy_fill_time_reduction;
			}
		}
		return 0;
	}

	public double GetEnergyLastSaveTime()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.last_save_time;
			}
		}
		return 0.0;
	}

	/// <summary>
	/// No upper limit; always returns true after notifying listeners.
	/// </summary>
	public bool AddHeroPower(int amount)
	{
		hero_power += amount;
		IsDirty = true;
		if (OnHeroPowerAmountChanged != null)
		{
			OnHeroPowerAmountChanged(this);
		}
		return true;
	}

	/// <summary>
	/// Refuses any deduction that would go below zero: with 3 hero power, deducting 5 returns false
	/// and leaves the value unchanged.
	/// </summary>
	public bool DeductHeroPower(int amount)
	{
		if (hero_power - amount < 0)
		{
			return false;
		}
		hero_power -= amount;
		IsDirty = true;
		if (OnHeroPowerAmountChanged != null)
		{
			OnHeroPowerAmountChanged(this);
		}
		return true;
	}

	/// <summary>
	/// Ticket types other than Social and Premium are ignored. The profile is not marked dirty
	/// here.
	/// </summary>
	public void AddGachaTicket(GachaTicketType type, int amount)
	{
		if (type == GachaTicketType.Social)
		{
			social_gacha_ticket += amount;
		}
		else if (type == GachaTicketType.Premium)
		{
			premium_gacha_ticket += amount;
		}
	}

	/// <summary>
	/// An unknown ticket type counts as 0 tickets, so any positive amount fails. An amount of 0
	/// succeeds and still marks the profile dirty.
	/// </summary>
	public bool DeductGachaTicket(GachaTicketType type, int amount)
	{
		int tickets = 0;
		if (type == GachaTicketType.Social)
		{
			tickets = social_gacha_ticket;
		}
		else if (type == GachaTicketType.Premium)
		{
			tickets = premium_gacha_ticket;
		}
		if (amount > tickets)
		{
			return false;
		}
		tickets -= amount;
		if (type == GachaTicketType.Social)
		{
			social_gacha_ticket = tickets;
		}
		else if (type == GachaTicketType.Premium)
		{
			premium_gacha_ticket = tickets;
		}
		IsDirty = true;
		return true;
	}

	/// <summary>
	/// Returns a new dictionary holding the same Unit objects, so changing a unit changes the
	/// profile; null when units is null.
	/// </summary>
	public Dictionary<string, Unit> GetAllUnits()
	{
		Dictionary<string, Unit> unitsCopy = null;
		if (units != null)
		{
			unitsCopy = new Dictionary<string, Unit>(units);
		}
		return unitsCopy;
	}

	public List<Unit> GetSelectedFormation()
	{
		return GetActiveFormation(curr_formation_id);
	}

	/// <summary>
	/// Maps each slot of the team to its Unit, or null for ID 0 or an unknown ID, keeping the slot
	/// order. Returns null when there are no teams, and an idx outside formations throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public List<Unit> GetActiveFormation(int idx)
	{
		if (formations.Count > 0)
		{
			List<int> unitIds = formations[idx];
			List<Unit> formationUnits = new List<Unit>(formations.Count);
			for (int i = 0; i < unitIds.Count; i++)
			{
				int key = unitIds[i];
				Unit value = null;
				if (key > 0 && units.TryGetValue(key.ToString(), out value))
				{
					formationUnits.Add(value);
				}
				else
				{
					formationUnits.Add(null);
				}
			}
			return formationUnits;
		}
		return null;
	}

	/// <summary>
	/// Sums the meta Cost of every occupied slot; empty slots add nothing.
	/// </summary>
	public int GetFormationCost(int idx)
	{
		List<Unit> activeFormation = GetActiveFormation(idx);
		int totalCost = 0;
		foreach (Unit item in activeFormation)
		{
			if (item != null)
			{
				totalCost += item.getMetaUnit().Cost;
			}
		}
		return totalCost;
	}

	public int GetSelectedFormationCost()
	{
		return GetFormationCost(curr_formation_id);
	}

	/// <summary>
	/// Counts the slots whose unit type changes, compares by unit_id, so two copies of the same
	/// unit count as no change. For example, an old team of [5,7,0,0,0] and a new team of
	/// [5,9,0,0,0] counts 1 unless units 7 and 9 share a unit_id. newFormation must be no longer
	/// than the old team, and it is stored by reference, so later edits to the caller's list change
	/// the team.
	/// </summary>
	public void ChangeFormation(int idx, List<int> newFormation, bool save = true)
	{
		int changedSlots = 0;
		for (int i = 0; i < newFormation.Count; i++)
		{
			Unit newUnit = GetUnit((uint)newFormation[i]);
			Unit oldUnit = GetUnit((uint)formations[idx][i]);
			if (newUnit != null || oldUnit != null)
			{
				if (newUnit == null && oldUnit != null)
				{
					changedSlots++;
				}
				else if (newUnit != null && oldUnit == null)
				{
					changedSlots++;
				}
				else if (newUnit.unit_id != oldUnit.unit_id)
				{
					changedSlots++;
				}
			}
		}
		if (changedSlots > 0 && GetUnit((uint)newFormation[0]) != null)
		{
			// Reports the count together with the unit type in the new first slot.
			AnalyticsManager.trackEditTeam(GetUnit((uint)newFormation[0]).unit_id, changedSlots);
		}
		formations[idx] = newFormation;
		GameUtility.UnloadOtherPrefabs();
		if (save)
		{
			IsDirty = true;
		}
	}

	/// <summary>
	/// Keeps the index within the five teams: -2 becomes 0 and 7 becomes 4.
	/// </summary>
	private void validateCurrentFormationID()
	{
		if (curr_formation_id < 0)
		{
			curr_formation_id = 0;
		}
		else if (curr_formation_id > 4)
		{
			curr_formation_id = 4;
		}
	}

	/// <summary>
	/// Assigns first and then clamps, so an out-of-range request selects the nearest valid team.
	/// </summary>
	public void ChangeCurrentFormationIndex(int newIndex, bool save = true)
	{
		curr_formation_id = newIndex;
		validateCurrentFormationID();
		if (save)
		{
			IsDirty = true;
		}
	}

	/// <summary>
	/// Looks the unit up by instance ID; null when absent, and units must not be null.
	/// </summary>
	public Unit GetUnit(uint unit_uid)
	{
		string key = unit_uid.ToString();
		if (units.ContainsKey(key))
		{
			return units[key];
		}
		return null;
	}

	/// <summary>
	/// Matches by meta unit ID, not instance ID, and scans every unit even after a match.
	/// </summary>
	public bool HasUnit(uint mID)
	{
		bool result = false;
		foreach (KeyValuePair<string, Unit> unit in units)
		{
			if (unit.Value.getMetaUnit() != null && unit.Value.getMetaUnit().ID == mID)
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Creates a new instance with a fresh ID from GetUniqueID and records the type as possessed.
	/// With save false, neither this method nor SetPlayerUnitKnowledge marks the profile dirty.
	/// </summary>
	public Unit AddUnit(uint unit_id, bool save = true)
	{
		Unit unit = new Unit(unit_id);
		unit.ID = GetUniqueID;
		units.Add(unit.ID.ToString(), unit);
		if (save)
		{
			IsDirty = true;
		}
		SetPlayerUnitKnowledge(unit_id, UnitKnowledgeType.Possess, save);
		return unit;
	}

	public bool AddUnitExp(uint unit_uid, int exp)
	{
		// The unit must exist; GetUnit returns null for an unknown ID and the call on it then
		// throws.
		Unit unit = GetUnit(unit_uid);
		bool result = unit.AddEXP(exp);
		IsDirty = true;
		return result;
	}

	/// <summary>
	/// Safe with a null unit. When AddEXP reports a level-up, the unit's new level goes to the
	/// achievement tracker.
	/// </summary>
	public bool AddUnitExp(Unit unit, int exp)
	{
		bool leveledUp = false;
		if (unit != null)
		{
			leveledUp = unit.AddEXP(exp);
			IsDirty = true;
			if (leveledUp)
			{
				AchievementManager.UnitLevelUp(unit.level);
			}
		}
		return leveledUp;
	}

	/// <summary>
	/// Adds by the meta ID and always marks the profile dirty.
	/// </summary>
	public Unit AddUnit(MUnit unit)
	{
		return AddUnit(unit.ID);
	}

	public void LockUnit(Unit unit, bool locked)
	{
		unit.is_locked = locked;
		IsDirty = true;
	}

	public bool RemoveUnit(Unit unit)
	{
		return RemoveUnit(unit.ID);
	}

	/// <summary>
	/// Only removes the unit itself. Team slots that still hold its ID show as empty, because
	/// GetActiveFormation no longer finds it.
	/// </summary>
	public bool RemoveUnit(uint unit_dbId)
	{
		string key = unit_dbId.ToString();
		if (units.ContainsKey(key))
		{
			units.Remove(key);
			IsDirty = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// One stack per item ID: an existing stack gets the extra count, otherwise a new item with a
	/// fresh ID is created first.
	/// </summary>
	public Item AddItem(uint itemId, int count = 1)
	{
		string key = itemId.ToString();
		if (item_inventory == null)
		{
			item_inventory = new Dictionary<string, Item>();
		}
		Item item = null;
		if (item_inventory.ContainsKey(key))
		{
			item = item_inventory[key];
		}
		else
		{
			item = new Item(itemId);
			item.ID = GetUniqueID;
			item_inventory.Add(key, item);
		}
		item.AddAmount(count);
		is_dirty = true;
		return item;
	}

	/// <summary>
	/// Fails when the item is missing or the stack is too small. A larger stack is reduced, and an
	/// exact match removes the entry: holding 3 and deducting 3 leaves no entry, so
	/// GetItemFromInventory returns null afterwards.
	/// </summary>
	public bool DeductItem(uint itemId, int count = 1)
	{
		string key = itemId.ToString();
		if (item_inventory != null && item_inventory.ContainsKey(key))
		{
			Item item = item_inventory[key];
			if (item.amount < count)
			{
				D.Log(string.Format("The required units are not available in intentory for item {0}, total_unit available = {1}", itemId, item.amount));
				return false;
			}
			if (item.amount > count)
			{
				IsDirty = true;
				return item.DeductAmount(count);
			}
			item_inventory.Remove(key);
			IsDirty = true;
			return true;
		}
		return false;
	}

	public Item GetItemFromInventory(uint itemId)
	{
		Item result = null;
		if (item_inventory != null)
		{
			string key = itemId.ToString();
			if (item_inventory.ContainsKey(key))
			{
				result = item_inventory[key];
			}
		}
		return result;
	}

	/// <summary>
	/// Stacks by item ID the same way AddItem does.
	/// </summary>
	public EvolutionItem AddEvolutionItem(uint itemId, int count = 1, bool save = true)
	{
		string key = itemId.ToString();
		if (evolve_item_inventory == null)
		{
			evolve_item_inventory = new Dictionary<string, EvolutionItem>();
		}
		EvolutionItem evolutionItem = null;
		if (evolve_item_inventory.ContainsKey(key))
		{
			evolutionItem = evolve_item_inventory[key];
		}
		else
		{
			evolutionItem = new EvolutionItem(itemId);
			evolutionItem.ID = GetUniqueID;
			evolve_item_inventory.Add(key, evolutionItem);
		}
		evolutionItem.AddAmount(count);
		if (save)
		{
			is_dirty = true;
		}
		return evolutionItem;
	}

	/// <summary>
	/// Same rules as DeductItem: an exact count removes the whole entry.
	/// </summary>
	public bool DeductEvolutionItem(uint itemId, int count = 1)
	{
		string key = itemId.ToString();
		if (evolve_item_inventory != null && evolve_item_inventory.ContainsKey(key))
		{
			EvolutionItem evolutionItem = evolve_item_inventory[key];
			if (evolutionItem.amount < count)
			{
				D.Log(string.Format("The required units are not available in intentory for item {0}, total_unit available = {1}", itemId, evolutionItem.amount));
				return false;
			}
			if (evolutionItem.amount > count)
			{
				IsDirty = true;
				return evolutionItem.DeductAmount(count);
			}
			evolve_item_inventory.Remove(key);
			IsDirty = true;
			return true;
		}
		return false;
	}

	public EvolutionItem GetEvolutionItemFromInventory(uint itemId)
	{
		EvolutionItem result = null;
		if (evolve_item_inventory != null)
		{
			string key = itemId.ToString();
			if (evolve_item_inventory.ContainsKey(key))
			{
				result = evolve_item_inventory[key];
			}
		}
		return result;
	}

	/// <summary>
	/// Keyed by the node ID of the current battle's level stats, so battleData must be set. Returns
	/// true on the first record for a node or when stars first reach 3; the stored stars always
	/// take the new value.
	/// </summary>
	public bool BuildingRewardObtained(int stars)
	{
		bool result = false;
		MLevelStats levelStats = battleData.GetLevelStats();
		if (building_rewards.ContainsKey(levelStats.NodeId))
		{
			Rewards rewards = building_rewards[levelStats.NodeId];
			if (rewards.stars < 3 && stars == 3)
			{
				result = true;
			}
			rewards.stars = stars;
		}
		else
		{
			Rewards newRewards = new Rewards((uint)levelStats.NodeId);
			newRewards.stars = stars;
			building_rewards.Add(levelStats.NodeId, newRewards);
			result = true;
		}
		IsDirty = true;
		return result;
	}

	/// <summary>
	/// Sums stars over node_rewards only; building rewards are not counted.
	/// </summary>
	public int TotalStarsObtained()
	{
		int totalStars = 0;
		if (node_rewards != null && node_rewards.Count > 0)
		{
			foreach (KeyValuePair<uint, Rewards> node_reward in node_rewards)
			{
				totalStars += node_reward.Value.stars;
			}
		}
		return totalStars;
	}

	/// <summary>
	/// Treats all three star conditions as met.
	/// </summary>
	public bool CheckRewardIfWin(uint location_id)
	{
		return CheckReward(location_id, true, true, true);
	}

	public bool CheckReward()
	{
		return CheckReward(battleData.qid, true, battleData.star_grade.STAR_TWO, battleData.star_grade.STAR_THREE);
	}

	/// <summary>
	/// Counts the conditions met and returns true for a location never recorded, or when all three
	/// are met while fewer than 3 stars are stored. For example, 2 stored stars with three
	/// conditions met gives 3 &gt; 2, so true; 3 stored stars, or only two conditions met, gives
	/// false.
	/// </summary>
	public bool CheckReward(uint locationID, bool cond1, bool cond2, bool cond3)
	{
		bool result = false;
		if (node_rewards.ContainsKey(locationID))
		{
			Rewards rewards = node_rewards[locationID];
			int conditionsMet = 0;
			if (cond1)
			{
				conditionsMet++;
			}
			if (cond2)
			{
				conditionsMet++;
			}
			if (cond3)
			{
				conditionsMet++;
			}
			if (conditionsMet > rewards.stars && conditionsMet == 3)
			{
				result = true;
			}
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Stars are updated through Rewards.UpdateStars, and the result is true only when
	/// CalculateStars succeeds and the total is 3. hasRewarded is combined with OR, so once set it
	/// never turns back off.
	/// </summary>
	public bool RewardObtained(uint locationID, bool cond1, bool cond2, bool cond3, bool hasRewarded = true)
	{
		bool result = false;
		if (node_rewards.ContainsKey(locationID))
		{
			Rewards rewards = node_rewards[locationID];
			rewards.UpdateStars(cond1, cond2, cond3);
			result = rewards.CalculateStars() && rewards.stars == 3;
			rewards.hasRewarded = (hasRewarded || rewards.hasRewarded);
		}
		else
		{
			Rewards newRewards = new Rewards(locationID, cond1, cond2, cond3);
			node_rewards.Add(locationID, newRewards);
			result = (newRewards.CalculateStars() && cond1 && cond2 && cond3);
			newRewards.hasRewarded = (hasRewarded || newRewards.hasRewarded);
		}
		IsDirty = true;
		return result;
	}

	/// <summary>
	/// Keeps only an improvement: 2 stored stars and a new 1 leaves the record unchanged and
	/// returns false, while a new 3 replaces it and returns true. An unseen map always gets a
	/// record and returns true.
	/// </summary>
	public bool RewardObtained(int stars, uint mapId)
	{
		bool result = false;
		if (node_rewards.ContainsKey(mapId))
		{
			Rewards rewards = node_rewards[mapId];
			if (stars > rewards.stars)
			{
				rewards.stars = stars;
				result = true;
			}
		}
		else
		{
			Rewards newRewards = new Rewards(mapId);
			newRewards.stars = stars;
			node_rewards.Add(mapId, newRewards);
			result = true;
		}
		IsDirty = true;
		return result;
	}

	/// <summary>
	/// Both overloads below use the current battle's qid, so battleData must not be null.
	/// </summary>
	public bool RewardObtained(int stars)
	{
		return RewardObtained(stars, battleData.qid);
	}

	public bool RewardObtained(bool hasRewarded = true)
	{
		return RewardObtained(battleData.qid, true, battleData.star_grade.STAR_TWO, battleData.star_grade.STAR_THREE, hasRewarded);
	}

	public Rewards GetReward()
	{
		if (battleData != null && node_rewards.ContainsKey(battleData.qid))
		{
			return node_rewards[battleData.qid];
		}
		return null;
	}

	public Rewards GetReward(uint qid)
	{
		if (node_rewards.ContainsKey(qid))
		{
			return node_rewards[qid];
		}
		return null;
	}

	/// <summary>
	/// Extra friend slots from the FriendSlotLimit talent, set by TalentManager.
	/// </summary>
	public int friend_capacity_bonus;

	/// <summary>
	/// A fixed base friend capacity of 10, plus the talent's bonus slots.
	/// </summary>
	public override int friend_capacity_cap
	{
		get
		{
			return 10 + friend_capacity_bonus;
		}
	}

	public uint GetFriendCount()
	{
		if (socialData == null)
		{
			return 0u;
		}
		return (uint)socialData.currentFriends;
	}

	/// <summary>
	/// Unlike GetFriendCount, this needs socialData to be non-null.
	/// </summary>
	public bool HasCapacityForNewFriend()
	{
		return (uint)socialData.currentFriends < GetTotalFriendCapacityCap();
	}

	/// <summary>
	/// The first argument must be an HttpResponse; on success the server friend list is merged into
	/// socialData.
	/// </summary>
	public void UpdateFriendsResponse(params object[] param)
	{
		HttpResponse httpResponse = param[0] as HttpResponse;
		if (httpResponse.IsSuccess())
		{
			UpdateFriendsResponse info = JsonReader.Deserialize<UpdateFriendsResponse>(httpResponse.GetDecodedResponse());
			socialData.UpdateFriendsFromServer(info);
			IsDirty = true;
		}
		else
		{
			D.Log("UpdateFriendsResponse failed");
		}
	}

	/// <summary>
	/// Replaces the stranger list: it is cleared before the reply's players are added.
	/// </summary>
	public void GetStrangersResponse(params object[] param)
	{
		HttpResponse httpResponse = param[0] as HttpResponse;
		if (httpResponse.IsSuccess())
		{
			GetStrangersResponse getStrangersResponse = JsonReader.Deserialize<GetStrangersResponse>(httpResponse.GetDecodedResponse());
			socialData.clearStrangers();
			foreach (SocialPlayer item in getStrangersResponse.stranger)
			{
				socialData.AddStranger(item);
			}
			IsDirty = true;
		}
		else
		{
			D.Log("GetStrangersResponse failed");
		}
	}

	/// <summary>
	/// Appends each request from the reply without clearing the existing ones.
	/// </summary>
	public void GetFriendRequestsResponse(params object[] param)
	{
		HttpResponse httpResponse = param[0] as HttpResponse;
		if (httpResponse.IsSuccess())
		{
			FriendRequest[] requests = JsonReader.Deserialize<FriendRequest[]>(httpResponse.GetDecodedResponse());
			foreach (FriendRequest request in requests)
			{
				socialData.AddFriendRequest(request);
			}
			IsDirty = true;
		}
		else
		{
			D.Log("GetFriendRequestsResponse failed");
		}
	}

	/// <summary>
	/// Sends three requests whose replies are handled by UpdateFriendsResponse,
	/// GetFriendRequestsResponse and GetStrangersResponse above.
	/// </summary>
	public void updateSocialData()
	{
		List<string> friendIDList;
		List<string> followerIDList;
		socialData.GetUpdatedFriendIDs(out friendIDList, out followerIDList);
		Service.Get<ServerService>().UpdateFriends(friendIDList, followerIDList, 0, UpdateFriendsResponse);
		Service.Get<ServerService>().GetFriendRequests(5u, socialData.LastRequestTime, 0, GetFriendRequestsResponse);
		Service.Get<ServerService>().GetStrangers(0, GetStrangersResponse);
	}

	/// <summary>
	/// New friends start as unsynced, and the profile is marked dirty only when socialData accepts
	/// the change.
	/// </summary>
	public bool AddFriend(SocialPlayer player)
	{
		if (socialData.AddFriend(player, Friend.SYNC_STATUS.UNSYNCED))
		{
			is_dirty = true;
			return true;
		}
		return false;
	}

	public bool DeleteFriend(string playerKey)
	{
		if (socialData.DeleteFriend(playerKey))
		{
			is_dirty = true;
			return true;
		}
		return false;
	}

	public bool AcceptFriendRequest(string playerKey)
	{
		if (socialData.AcceptFriendRequest(playerKey))
		{
			is_dirty = true;
			return true;
		}
		return false;
	}

	public bool RejectFriendRequest(string playerKey)
	{
		if (socialData.RejectFriendRequest(playerKey))
		{
			is_dirty = true;
			return true;
		}
		return false;
	}

	public void RejectAllFriendRequests()
	{
		socialData.RejectAllFriendRequests();
		is_dirty = true;
	}

	public bool IsFriend(string playerKey)
	{
		return socialData.IsFriend(playerKey);
	}

	public List<SocialPlayer> getFriendRequests()
	{
		return socialData.getFriendRequests();
	}

	public List<SocialPlayer> getFriends()
	{
		return socialData.getFriends();
	}

	public List<SocialPlayer> getAllies()
	{
		return socialData.getAllies();
	}

	public List<SocialPlayer> getEveryone(bool withBots = true)
	{
		return socialData.GetEveryone(withBots);
	}

	/// <summary>
	/// Logs a one-line summary of the profile; it needs the "energy" timer to exist.
	/// </summary>
	public void DebugPrintPlayerInfo()
	{
		D.Log(string.Format("ID: {0}, Name: {1}, Level: {2}, EXP: {3}, M.EXP: {4}, PC: {5}, SC: {6}, Coins: {7}, Energy: {8}, M.Energy: {9}, Energy.FT: {10}", game_user_id, name, level, exp, max_exp, premium_currency_total, social_currency, GetResource("resource1"), GetEnergy(), GetMaxEnergy(), time_based_resources["energy"].fill_time));
	}

	public void PrintTestData()
	{
		foreach (KeyValuePair<string, Unit> unit in units)
		{
			Unit value = unit.Value;
			value.PrintData_DEBUG();
		}
		if (zones != null)
		{
			foreach (KeyValuePair<string, ParentZone> zone in zones)
			{
				ParentZone parentZone = zone.Value;
				parentZone.PrintData_DEBUG();
			}
		}
		else
		{
			D.Log("Zones are null");
		}
	}

	/// <summary>
	/// The battle-energy helpers below mirror the energy ones for the "battle_energy" timer but
	/// invoke no listener.
	/// </summary>
	private bool DeductBattleEnergy(int amount)
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["battle_energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.DeductValue(amount);
			}
		}
		return false;
	}

	private bool AddBattleEnergy(int amount)
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["battle_energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.AddValue(amount);
			}
		}
		return false;
	}

	private int GetBattleEnergy()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["battle_energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.Value;
			}
		}
		return 0;
	}

	private int GetMaxBattleEnergy()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["battle_energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.MaxValue;
			}
		}
		return 0;
	}

	private int GetBattleEnergyFillTime()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["battle_energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.fill_time;
			}
		}
		return 0;
	}

	private double GetBattleEnergyLastSaveTime()
	{
		if (time_based_resources != null)
		{
			TimeBasedResource timeBasedResource = time_based_resources["battle_energy"];
			if (timeBasedResource != null)
			{
				return timeBasedResource.last_save_time;
			}
		}
		return 0.0;
	}

	/// <summary>
	/// Requests talent levels from the server; GetTalentLevelResponse handles the reply.
	/// </summary>
	public void RetrieveTalentLevel()
	{
		Service.Get<ServerService>().GetPlayerTalent(0, GetTalentLevelResponse);
	}

	/// <summary>
	/// On success, replaces the talent map and sets the research-point timer's cap, value and fill
	/// time from the reply, creating the timer with a fresh ID if it is missing.
	/// </summary>
	private void GetTalentLevelResponse(params object[] param)
	{
		HttpResponse httpResponse = param[0] as HttpResponse;
		if (httpResponse.IsSuccess())
		{
			D.Log("GetTalentLevel DecodedResponse: " + httpResponse.GetDecodedResponse());
			GetTalentResponse getTalentResponse = JsonReader.Deserialize<GetTalentResponse>(httpResponse.GetDecodedResponse());
			talentsUnlockedLevel = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> item in getTalentResponse.current_talent_level)
			{
				talentsUnlockedLevel.Add(Convert.ToInt32(item.Key), Convert.ToInt32(item.Value));
			}
			TimeBasedResource value = null;
			if (time_based_resources.TryGetValue("research_point", out value))
			{
				value.max_value = getTalentResponse.max_talent_point;
				value.value = getTalentResponse.current_talent_point;
				value.fill_time = getTalentResponse.need_recover_sec;
				D.Log("Retrieving Research Point\nMax Value: " + value.max_value + " | Current Value: " + value.value + " | Fill time: " + value.fill_time);
			}
			else
			{
				TimeBasedResource timeBasedResource = new TimeBasedResource();
				timeBasedResource.ID = GetUniqueID;
				timeBasedResource.fill_time = getTalentResponse.need_recover_sec;
				timeBasedResource.max_value = getTalentResponse.max_talent_point;
				timeBasedResource.value = getTalentResponse.current_talent_point;
				timeBasedResource.unit = 1;
				value = timeBasedResource;
				time_based_resources.Add("research_point", value);
			}
			IsDirty = true;
		}
		else
		{
			D.Log("GetTalentLevelResponse failed");
		}
	}

	/// <summary>
	/// Needs the "research_point" key to be present; the indexer throws otherwise.
	/// </summary>
	private bool DeductResearchPoint(int amount)
	{
		TimeBasedResource timeBasedResource = time_based_resources["research_point"];
		return timeBasedResource != null && timeBasedResource.DeductValue(amount);
	}

	/// <summary>
	/// Caps the addition at the maximum: with value 8, max 10 and amount 5, only 2 is added.
	/// </summary>
	public bool AddResearchPoint(int amount)
	{
		TimeBasedResource timeBasedResource = time_based_resources["research_point"];
		if (timeBasedResource != null)
		{
			if (timeBasedResource.Value + amount > timeBasedResource.MaxValue)
			{
				amount = timeBasedResource.MaxValue - timeBasedResource.Value;
			}
			return timeBasedResource.AddValue(amount);
		}
		return false;
	}

	public int GetResearchPoint()
	{
		TimeBasedResource timeBasedResource = time_based_resources["research_point"];
		if (timeBasedResource != null)
		{
			return timeBasedResource.Value;
		}
		return 0;
	}

	public int GetMaxResearchPoint()
	{
		TimeBasedResource timeBasedResource = time_based_resources["research_point"];
		if (timeBasedResource != null)
		{
			return timeBasedResource.MaxValue;
		}
		return 0;
	}

	public int GetResearchPointFillTime()
	{
		TimeBasedResource timeBasedResource = time_based_resources["research_point"];
		if (timeBasedResource != null)
		{
			return timeBasedResource.fill_time;
		}
		return 0;
	}

	public double GetResearchPointLastSaveTime()
	{
		TimeBasedResource timeBasedResource = time_based_resources["research_point"];
		if (timeBasedResource != null)
		{
			return timeBasedResource.last_save_time;
		}
		return 0.0;
	}

	/// <summary>
	/// Returns a copy so callers cannot change the stored levels; null with a warning when none are
	/// loaded.
	/// </summary>
	public Dictionary<int, int> GetTalents()
	{
		Dictionary<int, int> dictionary = null;
		if (talentsUnlockedLevel != null)
		{
			return new Dictionary<int, int>(talentsUnlockedLevel);
		}
		D.Warn("Unable to get Talents Level.");
		return dictionary;
	}

	/// <summary>
	/// Returns 0 for an unknown talent, or when no talents are loaded.
	/// </summary>
	public int GetTalentLevel(int talentID)
	{
		int value = 0;
		if (talentsUnlockedLevel != null)
		{
			talentsUnlockedLevel.TryGetValue(talentID, out value);
		}
		else
		{
			D.Warn("Unable to get Talents Level.");
		}
		return value;
	}

	/// <summary>
	/// Order of steps: check coins, deduct research points, raise the local level, ask the server
	/// to upgrade, then deduct coins. talentID must already be in talentsUnlockedLevel, or the
	/// indexer throws after the points are gone. Too few points opens the research-point shop; too
	/// few coins shows an error popup.
	/// </summary>
	public void LevelUpTalent(int talentID, int price, int pointCost)
	{
		if (GetCoins() >= price)
		{
			if (DeductResearchPoint(pointCost))
			{
				talentsUnlockedLevel[talentID] = talentsUnlockedLevel[talentID] + 1;
				D.Log("Talent " + talentID + " current level: " + talentsUnlockedLevel[talentID]);
				Service.Get<ServerService>().UpgradePlayerTalent(talentID, 0, UpgradeTalentLevelResponse);
				DeductCoins((uint)price);
				IsDirty = true;
			}
			else
			{
				Service.Get<ShopService>().OnShopButtonResearchPoints(Text.Get("POPUP_RESEARCH_LAB_REFILL_TALENT_POINT_TITLE", TextSubjectVerbAgreement.SINGULAR));
				D.Log("Talent Level Up Failed. Unable to deduct Research Point.");
			}
		}
		else
		{
			PopupService popupService = Service.Get<PopupService>();
			string buttonLabel1 = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			string title = Text.Get("BM_UEL_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR);
			string content = Text.Get("BM_UEL_STATS_COST", TextSubjectVerbAgreement.SINGULAR) + " " + price;
			popupService.ShowGeneralPopup(title, content, ErrorType.OtherErrors, buttonLabel1, delegate
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			}, string.Empty, null, false, false);
			D.Log("Talent Level Up Failed. Not enough coins.");
		}
	}

	/// <summary>
	/// On success, fetches talents again, so the server's levels overwrite the one raised locally.
	/// </summary>
	private void UpgradeTalentLevelResponse(params object[] param)
	{
		HttpResponse httpResponse = param[0] as HttpResponse;
		if (httpResponse.IsSuccess())
		{
			D.Log("UpgradeTalentLevel DecodedResponse: " + httpResponse.GetDecodedResponse());
			RetrieveTalentLevel();
		}
		else
		{
			D.Log("UpgradeTalentLevelResponse failed");
		}
	}

	/// <summary>
	/// Removing and re-adding the key raises the stored count by one; a bundle with no entry starts
	/// at 1.
	/// </summary>
	public void IncrementBundlePurchase(int bundleID)
	{
		int value;
		if (bundlePurchased.TryGetValue(bundleID, out value))
		{
			bundlePurchased.Remove(bundleID);
			bundlePurchased.Add(bundleID, value + 1);
		}
		else
		{
			bundlePurchased.Add(bundleID, 1);
		}
		IsDirty = true;
	}

	public int GetBundlePurchaseCount(int bundleID)
	{
		int value;
		if (bundlePurchased.TryGetValue(bundleID, out value))
		{
			return value;
		}
		return 0;
	}

	/// <summary>
	/// Marking a pack expired or purchased also clears its start time; the property setters already
	/// mark the profile dirty.
	/// </summary>
	public void setPreDLCStarterPackExpired()
	{
		starter_pack_preDLC_expired = true;
		starter_pack_start_time = 0L;
		IsDirty = true;
	}

	public void setPostDLCStarterPackExpired()
	{
		starter_pack_postDLC_expired = true;
		starter_pack_start_time = 0L;
		IsDirty = true;
	}

	public void setStarterPackPurchased()
	{
		starter_pack_purchased = true;
		starter_pack_start_time = 0L;
		IsDirty = true;
	}

	/// <summary>
	/// Uses the local timestamp shifted by server_time_difference.
	/// </summary>
	public void setStarterPackStartTime()
	{
		starter_pack_start_time = EvbeDorUtilities.CurrentTimeStamp() + server_time_difference;
		IsDirty = true;
	}

	public void resetStarterPackStartTime()
	{
		starter_pack_start_time = 0L;
		IsDirty = true;
	}

	/// <summary>
	/// Presence of the ID in the matching dictionary is the only test.
	/// </summary>
	public bool IsInboxRead(bool isBroadcast, int messageID)
	{
		if (!isBroadcast)
		{
			return inboxPlayerReadDictionary.ContainsKey(messageID);
		}
		return inboxBroadcastReadDictionary.ContainsKey(messageID);
	}

	public bool IsInboxClaimed(bool isBroadcast, int messageID)
	{
		if (!isBroadcast)
		{
			return inboxPlayerClaimedDictionary.ContainsKey(messageID);
		}
		return inboxBroadcastClaimedDictionary.ContainsKey(messageID);
	}

	/// <summary>
	/// Dictionary.Add throws ArgumentException if the ID is already marked, so check IsInboxRead
	/// first. The ID is also queued in the matching server update list.
	/// </summary>
	public void SetInboxRead(bool isBroadcast, int messageID)
	{
		if (isBroadcast)
		{
			inboxBroadcastReadDictionary.Add(messageID, 1);
			inboxBroadcastReadServerUpdateList.Add(messageID);
		}
		else
		{
			inboxPlayerReadDictionary.Add(messageID, 1);
			inboxPlayerReadServerUpdateList.Add(messageID);
		}
		IsDirty = true;
	}

	/// <summary>
	/// Throws on an already claimed ID for the same reason as SetInboxRead; use IsInboxClaimed
	/// first.
	/// </summary>
	public void SetInboxClaimed(bool isBroadcast, int messageID)
	{
		if (isBroadcast)
		{
			inboxBroadcastClaimedDictionary.Add(messageID, 1);
			inboxBroadcastClaimedServerUpdateList.Add(messageID);
		}
		else
		{
			inboxPlayerClaimedDictionary.Add(messageID, 1);
			inboxPlayerClaimedServerUpdateList.Add(messageID);
		}
		IsDirty = true;
	}

	public void SetInboxClaimedServerUpdated(bool isBroadcast, int messageID)
	{
	}

	public void SetInboxReadServerUpdated(bool isBroadcast, int messageID)
	{
	}

	/// <summary>
	/// Rejects chapter IDs of 0 or less and chapters already logged; new chapters start as NEW.
	/// </summary>
	public bool AddMissionLog(int chapterID)
	{
		if (chapterID <= 0)
		{
			return false;
		}
		if (missionLogDict.ContainsKey(chapterID))
		{
			return false;
		}
		missionLogDict.Add(chapterID, MissionLogStatus.NEW);
		IsDirty = true;
		return true;
	}

	/// <summary>
	/// Counts chapters still marked NEW.
	/// </summary>
	public int GetNewMissionLogCount()
	{
		int newCount = 0;
		foreach (KeyValuePair<int, MissionLogStatus> item in missionLogDict)
		{
			if (item.Value == MissionLogStatus.NEW)
			{
				newCount++;
			}
		}
		return newCount;
	}

	public bool HasClaimedMissionLogReward(int chapterID)
	{
		if (missionLogDict.ContainsKey(chapterID))
		{
			if (missionLogDict[chapterID] == MissionLogStatus.CLAIMED)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Moves a chapter from NEW to READ only. It returns true for any logged chapter, even when its
	/// status was left unchanged.
	/// </summary>
	public bool SetMissionLogRead(int chapterID)
	{
		if (!missionLogDict.ContainsKey(chapterID))
		{
			return false;
		}
		if (missionLogDict[chapterID] == MissionLogStatus.NEW)
		{
			missionLogDict[chapterID] = MissionLogStatus.READ;
			IsDirty = true;
		}
		return true;
	}

	/// <summary>
	/// Sets CLAIMED from any status, as long as the chapter is logged.
	/// </summary>
	public bool SetMissionLogClaimed(int chapterID)
	{
		if (!missionLogDict.ContainsKey(chapterID))
		{
			return false;
		}
		missionLogDict[chapterID] = MissionLogStatus.CLAIMED;
		IsDirty = true;
		return true;
	}

	/// <summary>
	/// Clears only the event fields and does not mark the profile dirty.
	/// </summary>
	public void ClearData()
	{
		event_type = 0;
		event_mission_id = 0;
		event_desc = string.Empty;
	}

	/// <summary>
	/// Knowledge only moves upward. An existing Possess never changes, and an existing Seen changes
	/// only to Possess; any other stored value is replaced. For example, Seen followed by Possess
	/// stores Possess, while Possess followed by Seen keeps Possess. A unit not yet known is added
	/// directly.
	/// </summary>
	public void SetPlayerUnitKnowledge(uint unitID, UnitKnowledgeType type, bool save = true)
	{
		if (unitKnowledgeDictionary.ContainsKey(unitID))
		{
			if (unitKnowledgeDictionary[unitID] == type)
			{
				return;
			}
			if (unitKnowledgeDictionary[unitID] == UnitKnowledgeType.Possess)
			{
				return;
			}
			if (unitKnowledgeDictionary[unitID] == UnitKnowledgeType.Seen && type != UnitKnowledgeType.Possess)
			{
				return;
			}
			unitKnowledgeDictionary.Remove(unitID);
		}
		unitKnowledgeDictionary.Add(unitID, type);
		if (save)
		{
			IsDirty = true;
		}
	}

	/// <summary>
	/// Unknown for any unit not in the dictionary.
	/// </summary>
	public UnitKnowledgeType GetPlayerUnitKnowledge(uint unitID)
	{
		UnitKnowledgeType value;
		if (unitKnowledgeDictionary.TryGetValue(unitID, out value))
		{
			return value;
		}
		return UnitKnowledgeType.Unknown;
	}

	/// <summary>
	/// Adds the xp column of every table row from 1 to the current level, then the current exp. For
	/// example, at level 2 with rows of 100 and 250 and exp 30, the result is 380. Without the
	/// table, only exp is returned.
	/// </summary>
	public int totalExp()
	{
		int totalXp = 0;
		MetaTable<MPlayerLevel> metaTable = (MetaTable<MPlayerLevel>)GameUtility.GetMetaManager().GetMetaTable("player_xp_revised");
		if (metaTable != null && metaTable.data != null && metaTable.data.Count > 0)
		{
			for (int i = 1; i <= level; i++)
			{
				string key = i.ToString();
				if (metaTable.data.ContainsKey(key))
				{
					MPlayerLevel mPlayerLevel = metaTable.data[key];
					totalXp += mPlayerLevel.xp;
				}
			}
		}
		return totalXp += exp;
	}

	/// <summary>
	/// Returns the first row i, counting from 1, whose xp is above exp. With rows of 100 and 250
	/// and exp 120, it returns 2. When exp reaches every row, the row count is returned; when the
	/// table is missing or empty, it returns 1.
	/// </summary>
	public int GetCurrentLevel()
	{
		int foundLevel = 0;
		MetaTable<MPlayerLevel> metaTable = (MetaTable<MPlayerLevel>)GameUtility.GetMetaManager().GetMetaTable("player_xp_revised");
		if (metaTable != null && metaTable.data != null && metaTable.data.Count > 0)
		{
			int count = metaTable.data.Count;
			for (int i = 1; i <= count; i++)
			{
				string key = i.ToString();
				if (metaTable.data.ContainsKey(key))
				{
					MPlayerLevel mPlayerLevel = metaTable.data[key];
					if (exp < mPlayerLevel.xp)
					{
						foundLevel = i;
						break;
					}
				}
			}
			if (foundLevel == 0)
			{
				foundLevel = count;
			}
		}
		else
		{
			return 1;
		}
		return foundLevel;
	}

	/// <summary>
	/// Rejects negative amounts and players at level 200 or above. Otherwise adds the experience
	/// and lets GetCurrentLevel decide the level, which only moves upward. On a rise it applies the
	/// new energy cap and team capacity, refills energy, and notifies achievements and
	/// leaderboards. Returns true when the level rose.
	/// </summary>
	public bool AddEXP(int amount)
	{
		int previousLevelExp = GetPreviousLevelExp();
		if (exp < previousLevelExp)
		{
			exp += previousLevelExp;
			Debug.LogError("Adjusting EXP ===" + exp + " === adding " + previousLevelExp);
		}
		int oldLevel = level;
		if (amount < 0)
		{
			return false;
		}
		if (level >= BH6Constants.PLAYER_MAX_LEVEL)
		{
			return false;
		}
		exp += amount;
		int currentLevel = GetCurrentLevel();
		if (level < currentLevel)
		{
			level = currentLevel;
			MPlayerLevel metaPlayerLevel = getMetaPlayerLevel(level);
			time_based_resources["energy"].max_value = metaPlayerLevel.energy_cap;
			team_capacity_cap = metaPlayerLevel.team_capacity_cap;
			RefillEnergyToMax();
			AchievementManager.UpdateRankUp(level);
			LeaderboardManager.UpdateRankUp(level);
		}
		// Analytics gets the level before and after and the amount for every accepted gain,
		// whether or not the level changed.
		AnalyticsManager.trackPlayerLevel(oldLevel, level, amount);
		IsDirty = true;
		setCurrentLevelProgress();
		return currentLevel - oldLevel > 0;
	}

	/// <summary>
	/// The xp of the current level's row, the threshold GetCurrentLevel compares exp against; 0
	/// from level 200 on.
	/// </summary>
	public int GetNextLevelExp()
	{
		if (level < 200)
		{
			MPlayerLevel mPlayerLevel = (MPlayerLevel)GameUtility.GetMetaManager().GetMetaObject(level, "player_xp_revised");
			return mPlayerLevel.xp;
		}
		return 0;
	}

	/// <summary>
	/// The xp of the row one level below; 0 at level 1 and from level 200 on.
	/// </summary>
	public int GetPreviousLevelExp()
	{
		if (level < 200 && level > 1)
		{
			MPlayerLevel mPlayerLevel = (MPlayerLevel)GameUtility.GetMetaManager().GetMetaObject(level - 1, "player_xp_revised");
			return mPlayerLevel.xp;
		}
		return 0;
	}

	/// <summary>
	/// Position of exp between the two thresholds, clamped to 0.1 to 1. With thresholds 100 and 250
	/// and exp 175, it gives 75/150 = 0.5; with exp 110, 10/150 is raised to 0.1.
	/// </summary>
	public void setCurrentLevelProgress()
	{
		int nextLevelExp = GetNextLevelExp();
		int previousLevelExp = GetPreviousLevelExp();
		currentLevelProgress = Mathf.Clamp((float)(exp - previousLevelExp) / (float)(nextLevelExp - previousLevelExp), 0.1f, 1f);
	}

	/// <summary>
	/// Shape of the talent reply that JsonReader fills; field names must match the reply's keys.
	/// </summary>
	private class GetTalentResponse
	{
		public int max_talent_point;

		public Dictionary<string, object> current_talent_level;

		public int next_recover_sec;

		public int need_recover_sec;

		public int current_talent_point;
	}

	/// <summary>
	/// Signatures for the energy and hero-power listeners; each receives the player that changed.
	/// </summary>
	public delegate void onEnergyAmountChanged(GamePlayer gamePlayer);

	public delegate void onHeroPowerAmountChanged(GamePlayer gamePlayer);
}
