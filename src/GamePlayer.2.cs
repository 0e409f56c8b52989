/*
 * Holds a player's saved game state and the operations that change it: coins and other resources,
 * the timed energy pools, owned units and their five team formations, zones, item stacks, battle
 * and reward records, inbox flags, mission logs and which units the player has met. The
 * parameterless constructor builds a new player's default state. The dictionary constructor
 * rebuilds state from loaded data, and ToDict writes the same keys back, so a key added to one
 * must be added to the other. Social data is kept apart, in the keychain under "bh6"/"socialData",
 * read in the loading constructor and written during ToDict. Most mutators set IsDirty or is_dirty
 * so the save layer knows the state changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using EvbeDor;

public partial class GamePlayer : Player
{	
	/// <summary>
	/// Keyed by "energy" and "battle_energy". The energy helpers below index these keys directly,
	/// so a loaded save that has this dictionary must also contain both keys.
	/// </summary>
	public Dictionary<string, TimeBasedResource> time_based_resources;
	/// <summary>
	/// Sound volumes and language as plain ints; ToDict stores this dictionary itself, not a copy.
	/// </summary>
	public Dictionary<string, int> settings;
	
	/// <summary>
	/// Owned unit instances keyed by each unit's own ID as a decimal string (AddUnit uses
	/// u.ID.ToString()). GetUnit and RemoveUnit turn a uint into the same string form before
	/// looking it up.
	/// </summary>
	public Dictionary<string, Unit> units;
	
	/// <summary>
	/// List of formations
	/// </summary>
	public List<List<int>> formations;
	
	/// <summary>
	/// Set to the starter unit's ID for a new player. GetCustomData does not read this field; it
	/// takes the leader from slot 0 of the current formation instead.
	/// </summary>
	public int curr_leader_unit;
	
	/// <summary>
	/// Current index in the formations array.
	/// </summary>
	public int curr_formation_id;
	
	/// <summary>
	/// Zone records keyed by zone id as a string; a new player starts with the single entry "2400".
	/// </summary>
	public Dictionary<string, ParentZone> zones;

	/// <summary>
	/// Evolution item stacks keyed by item id string; a stack is removed once a deduction takes its
	/// amount to exactly zero.
	/// </summary>
	public Dictionary<string, EvolutionItem> evolve_item_inventory;
	/// <summary>
	/// Ordinary item stacks keyed by item id string, with the same add and remove rules as the
	/// evolution stacks.
	/// </summary>
	public Dictionary<string, Item> item_inventory;

	// Not saved
	private string curr_parent_zone_id;

	/// <summary>
	/// Replaced by every GetBattleFor… call. The reward methods and BuildingRewardObtained read it,
	/// so a battle must have been started before they run.
	/// </summary>
	public BattleData battleData;
	
	/// <summary>
	/// Left out of the ToDict output; it is saved to and loaded from the keychain instead.
	/// </summary>
	public SocialData socialData;
	
	/// <summary>
	/// Per-quest or per-location star records; TotalStarsObtained sums the stars stored here.
	/// </summary>
	public Dictionary<uint, Rewards> node_rewards;
	/// <summary>
	/// Star records keyed by the NodeId of the current battle's level stats.
	/// </summary>
	public Dictionary<int, Rewards> building_rewards;
	public List<uint> hero_rewards;

	/// <summary>
	/// Bundle id to the number of times that bundle has been bought.
	/// </summary>
	public Dictionary<int, int> bundlePurchased;
	/// <summary>
	/// Bundle id to a stored time value, saved and loaded as a long.
	/// </summary>
	public Dictionary<int, long> eventBundleTriggerTime;
	
	/// <summary>
	/// Presence of a message id as a key marks it read; SetInboxRead always stores the value 1.
	/// </summary>
	public Dictionary<int, int> inboxPlayerReadDictionary;
	public Dictionary<int, int> inboxPlayerClaimedDictionary;
	public Dictionary<int, int> inboxBroadcastReadDictionary;
	public Dictionary<int, int> inboxBroadcastClaimedDictionary;
	/// <summary>
	/// Message ids marked read or claimed on this device; the SetInbox… methods append to these
	/// lists as well as to the matching dictionary.
	/// </summary>
	public List<int> inboxPlayerReadServerUpdateList;
	public List<int> inboxPlayerClaimedServerUpdateList;
	public List<int> inboxBroadcastReadServerUpdateList;
	public List<int> inboxBroadcastClaimedServerUpdateList;
	
	public List<int> missionLogList;
	/// <summary>
	/// Chapter id to log status; statuses go from NEW to READ and can then be set to CLAIMED.
	/// </summary>
	public Dictionary<int, MissionLogStatus> missionLogDict;
	
	/// <summary>
	/// Unit master id to how much the player knows about that unit; SetPlayerUnitKnowledge only
	/// lets the value move forward.
	/// </summary>
	public Dictionary<uint, UnitKnowledgeType> unitKnowledgeDictionary;
	
	public bool pushNotificationEnabled = true;
	public GraphicsLevel playerGraphicsLevel = GraphicsLevel.High;
	public GameLanguage playerGameLanguage = GameLanguage.ENGLISH;
	public int tutorialStep = 0;
	public int um_tutorialStep = 0;
	/// <summary>
	/// Another name for um_tutorialStep; reads and writes go straight to that field.
	/// </summary>
	public int UNIT_MANAGEMENT_TUTORIAL {
		get {return um_tutorialStep;}
		set {um_tutorialStep = value;}
	}
	public bool hasCompletedGachaTutorial = false;
	public uint tutorialGachaUnitID = 0;
	public int starterUnitId = 0;
	public bool paidUser = false;
	public int rateApp = 0;
	
	public int totalGachaNormal = 0;
	public int totalGachaPremium = 0;

	/// <summary>
	/// Default lengths are 5 and 4. The loading constructor keeps any stored array as it is and
	/// falls back to these lengths only when the stored array is null.
	/// </summary>
	public int[] levelUpAchievementCount;
	public int[] evolveAchievementCount;
	
	public delegate void onHeroPowerAmountChanged(GamePlayer gamePlayer);
	/// <summary>
	/// Raised by AddHeroPower and by a successful DeductHeroPower, after the value has changed.
	/// </summary>
	public onHeroPowerAmountChanged OnHeroPowerAmountChanged;
	
	public delegate void onEnergyAmountChanged (GamePlayer gamePlayer);
	/// <summary>
	/// Raised by DeductEnergy and AddEnergy. RefillEnergyToMax and the level-up path do not raise
	/// it.
	/// </summary>
	public onEnergyAmountChanged OnEnergyAmountChanged;
	
	/// <summary>
	/// SecureInt backing store for the int properties below; each get and set goes through an
	/// explicit cast, so callers only see a plain int.
	/// </summary>
	private SecureInt _event_mission_id;
	private SecureInt _event_type;
	public string event_desc;
	private SecureInt _hero_power;
	
	public int event_mission_id {
		get { return (int)_event_mission_id; }
		set { _event_mission_id = (SecureInt)value; }
	}
	
	public int event_type {
		get { return (int)_event_type; }
		set { _event_type = (SecureInt)value; }
	}
	
	public int hero_power {
		get { return (int)_hero_power; }
		set { _hero_power = (SecureInt)value; }
	}
	
	/// <summary>
	/// Builds a brand-new player. Order matters in two places: getMetaPlayerLevel needs the
	/// metadata loaded before max_exp can be set, and unitKnowledgeDictionary and units must exist
	/// before AddUnit runs, because AddUnit writes to both.
	/// </summary>
	public GamePlayer () : base ()
	{
		this.game_user_id = null;
		this.name = string.Empty;
		this.account_type = AccountType.Noob;
		this.tutorial_complete = false;
		this.increase_max_inventory = 0;
		
		max_id = 0;
		
		exp = 0;
		level = 1;
		
		// Level 1's xp_to_next_level becomes the first threshold that AddEXP compares against.
		max_exp = getMetaPlayerLevel((int)level).xp_to_next_level;
		
		premium_currency = 0;
		social_currency = 200;
		
		unit_inventory_capacity_cap = 10;
		unit_inventory_capacity_purchased = 50;
		
		friend_capacity_purchased = 0;
		
		// "resource1" is the coin key that DeductCoins, AddCoins and GetCoins use.
		resources = new Dictionary<string,uint> () {
			{"resource1", 1000} // Coin
		};
		
		// Both pools start at 10 of a maximum of 15, with fill_time 300; each pool gets its own ID
		// from GetUniqueID.
		time_based_resources = new Dictionary<string, TimeBasedResource> () {
			{"energy", new TimeBasedResource () {
				ID = GetUniqueID,
				fill_time = 300,
				max_value = 15,
				value = 10,
				unit = 1,
			}},
			{"battle_energy", new TimeBasedResource () {
				ID = GetUniqueID,
				fill_time = 300,
				max_value = 15,
				value = 10,
				unit = 1,
			}}
		};
		
		settings = new Dictionary<string, int> () {
			{"volume_bg", 10},
			{"volume_fx", 10},
			{"language", (int)LanguageManager.Language.kEN},

		};
		
        team_capacity_cap = 15;

		last_online_time = 0;
		
		// ZONE STUFF ................

		zones = new Dictionary<string, ParentZone> ();
		
		// The starting zone's key string and its world_id carry the same number, and the reached
		// and previous-reached quest ids start equal.
		string parentZoneId = "2400";
		
		zones.Add (parentZoneId, new ParentZone () {
			ID = GetUniqueID,
			world_id = 2400,
			reached_quest_id = 24000101,
			prev_reached_quest_id = 24000101
		});
		
		gacha_seq = 1;
		
		// Goes through the SecureInt property, so the value is stored in _hero_power.
		this.hero_power = 3;
		this.event_mission_id = 0;
		this.event_type = 0;
		this.has_dlc = false;
		this.galnovoLiveToken = string.Empty;
		this.galnovoLiveUserID = string.Empty;
		this.socialData = new SocialData ();

		// Initialize the rewards dictionary
		node_rewards = new Dictionary<uint, Rewards> ();
		building_rewards = new Dictionary<int, Rewards> ();
		hero_rewards = new List<uint> ();
		
		bundlePurchased = new Dictionary<int, int> ();
		eventBundleTriggerTime = new Dictionary<int, long> ();

		inboxPlayerReadDictionary = new Dictionary<int, int> ();
		inboxPlayerClaimedDictionary = new Dictionary<int, int> ();
		inboxBroadcastReadDictionary = new Dictionary<int, int> ();
		inboxBroadcastClaimedDictionary = new Dictionary<int, int> ();
		inboxPlayerReadServerUpdateList = new List<int> ();
		inboxPlayerClaimedServerUpdateList = new List<int> ();
		inboxBroadcastReadServerUpdateList = new List<int>();
		inboxBroadcastClaimedServerUpdateList = new List<int>();
		
		this.totalGachaNormal = 0;
		this.totalGachaPremium = 0;
		// Sized to match the defaults the loading constructor uses when no array is stored.
		this.levelUpAchievementCount = new int[5];
		this.evolveAchievementCount = new int[4];
		
		this.missionLogList = new List<int>();
		this.missionLogDict = new Dictionary<int, MissionLogStatus>();
		
		// Must be created before AddUnit on the next lines, because AddUnit calls
		// SetPlayerUnitKnowledge, which reads and writes this dictionary.
		this.unitKnowledgeDictionary = new Dictionary<uint, UnitKnowledgeType>();

		// Create Unit List
		units = new Dictionary<string, Unit> ();
		// Gives the player master unit 22 with a fresh ID; that ID then fills slot 0 of every
		// formation.
		Unit unit1 = AddUnit (22, true);
		unit1.isInSquad = true;
		
		// Five formations of five slots each, where 0 means an empty slot.
		// validateCurrentFormationID clamps the index to 0..4 to match this count.
		formations = new List<List<int>> () {
			new List<int> () {(int)unit1.ID, 0, 0, 0, 0},
			new List<int> () {(int)unit1.ID, 0, 0, 0, 0},
			new List<int> () {(int)unit1.ID, 0, 0, 0, 0},
			new List<int> () {(int)unit1.ID, 0, 0, 0, 0},
			new List<int> () {(int)unit1.ID, 0, 0, 0, 0},
		};
		
		// Assign default leader for the selected formation
		curr_leader_unit = (int)unit1.ID;

		// Default selected formation id.
		curr_formation_id = 0;
		
		// Marks the new player dirty so the default state gets saved.
		this.is_dirty = true;
	}
	
	// GAME RELATED STUFF ================================================================================

	// Constructors
	public GamePlayer (Dictionary<string,object> dictionary) : this(new DictionaryExtended(dictionary))
	{
	}
	/// <summary>
	/// Rebuilds a player from loaded data after the base class has parsed its own fields. A
	/// dictionary-shaped key that is missing leaves its field null, because this path never runs
	/// the default constructor; only the int-array lists below are always created.
	/// </summary>
	public GamePlayer (DictionaryExtended info) : base(info)
	{
		// Parsing the time based resources
		var tbr_sub = info.Get<Dictionary<string,object>> ("time_based_resources");
		// When the key is missing, time_based_resources stays null and the energy getters return 0
		// or false.
		if(tbr_sub != null){
			this.time_based_resources = new Dictionary<string, TimeBasedResource> ();
			foreach (var key in tbr_sub) {
				this.time_based_resources.Add (key.Key, new TimeBasedResource (key.Value as Dictionary<string, object>));
			}
		}
		
		var sub = info.Get<Dictionary<string,object>> ("settings");
		if(sub != null){
			settings = new Dictionary<string, int> ();
			
			foreach (var key in sub) {
				// A null value becomes 0. Other values go through Convert.ToInt32, so longs or
				// doubles from JSON become ints, with doubles rounded.
				settings.Add (key.Key, key.Value == null ? 0 : System.Convert.ToInt32 (key.Value));
			}
		}
		
		// Parsing the unit inventory
		var subU = info.Get<Dictionary<string,object>> ("units");
		if (subU != null) {
			this.units = new Dictionary<string,Unit> ();
			
			foreach (var key in subU) {
				this.units.Add (key.Key, new Unit (key.Value as Dictionary<string, object>));
			}
		}
		
		// The formations key must be present, since arr is used without a null check.
		var arr = info.Get<object[]> ("formations");
		formations = new List<List<int>> (arr.GetLength (0));
		for(int i = 0; i < arr.GetLength(0); i++){
			// Only int[] elements become formations. Any other element type gives an empty list,
			// so positions still line up with curr_formation_id: for input [int[5], string],
			// formation 1 is empty.
			if (arr [i].GetType ().Equals (typeof(int[]))) {
				formations.Add (new List<int> ((int[])arr [i]));
			} else {
				formations.Add(new List<int>());
			}
		}

		curr_leader_unit = info.Get<int> ("curr_leader_unit");
		// Setting the active unit formation setting		
		this.curr_formation_id = info.Get<int> ("curr_formation_id");
		// Clamps a stored index outside 0..4 back into range before any formation lookup.
		this.validateCurrentFormationID ();
		
		// Parsing the zone inventory
		var subZ = info.Get<Dictionary<string,object>> ("zones");
		if (subZ != null) {
			this.zones = new Dictionary<string,ParentZone> ();
			
			foreach (var entry in subZ) {
				this.zones.Add (entry.Key, new ParentZone (entry.Value as Dictionary<string, object>));
			}
		}

		var subI = info.Get<Dictionary<string,object>>("item_inventory");
		if(subI != null){
			this.item_inventory = new Dictionary<string, Item>();
			foreach(var entry in subI){
				this.item_inventory.Add(entry.Key, new Item(entry.Value as Dictionary<string, object>));
			}
		}

		var subEI = info.Get<Dictionary<string,object>>("evolve_item_inventory");
		if(subEI != null){
			this.evolve_item_inventory = new Dictionary<string, EvolutionItem>();
			foreach(var entry in subEI){
				this.evolve_item_inventory.Add(entry.Key, new EvolutionItem(entry.Value as Dictionary<string, object>));
			}
		}
		
		// Social data comes from the keychain entry that ToDict writes, not from info.
		var socialDataDict = JsonReader.Deserialize<Dictionary<string,object>>(UtilityBinding.getFromKeychain("bh6",
																												 "socialData"));
		socialData = new SocialData(socialDataDict);
		
		// A BattleData is always built from whatever info returns for "battleData", so battleData
		// is never null after loading.
		this.battleData = new BattleData (info.Get<Dictionary<string, object>> ("battleData"));
		
		// Parsing the node_rewards inventory
		var subNReward = info.Get<Dictionary<string,object>> ("node_rewards");
		if (subNReward != null) {
			this.node_rewards = new Dictionary<uint,Rewards> ();
			
			foreach (var entry in subNReward) {
				// JSON object keys are strings, so they are converted back to uint here; ToDict
				// turns them into strings again.
				this.node_rewards.Add (System.Convert.ToUInt32 (entry.Key), new Rewards (entry.Value as Dictionary<string, object>));
			}
		}
		
		// Parsing building_rewards inventory
		var subBReward = info.Get<Dictionary<string,object>> ("building_rewards");
		if (subBReward != null) {
			this.building_rewards = new Dictionary<int,Rewards> ();
			
			foreach (var entry in subBReward) {
				this.building_rewards.Add (System.Convert.ToInt32 (entry.Key), new Rewards (entry.Value as Dictionary<string, object>));
			}
		}
		
		var subLBPendingPurchase = info.Get<Dictionary<string,object>> ("bundlePurchased");
		if (subLBPendingPurchase != null) {
			this.bundlePurchased = new Dictionary<int, int> ();

			foreach (var entry in subLBPendingPurchase) {
				this.bundlePurchased.Add (System.Convert.ToInt32(entry.Key), 
				                           System.Convert.ToInt32(entry.Value));
			}
		}

		var subBundleEventTimeStamp = info.Get<Dictionary<string, object>>("eventBundleTriggerTime");
		if (subBundleEventTimeStamp != null) {
			this.eventBundleTriggerTime = new Dictionary<int, long>();

			foreach (var entry in subBundleEventTimeStamp)
				this.eventBundleTriggerTime.Add(System.Convert.ToInt32(entry.Key), System.Convert.ToInt64(entry.Value));
		}

		var subInboxPlayerRead = info.Get<Dictionary<string, object>>("inboxPlayerReadDictionary");
		if(subInboxPlayerRead != null){
			this.inboxPlayerReadDictionary = new Dictionary<int, int>();
			
			foreach(var entry in subInboxPlayerRead){
				this.inboxPlayerReadDictionary.Add(System.Convert.ToInt32(entry.Key), 
				                                    System.Convert.ToInt32(entry.Value));
			}
		}
		
		var subInboxPlayerClaimed = info.Get<Dictionary<string, object>>("inboxPlayerClaimedDictionary");
		if(subInboxPlayerClaimed != null){
			this.inboxPlayerClaimedDictionary = new Dictionary<int, int>();
			
			foreach(var entry in subInboxPlayerClaimed){
				this.inboxPlayerClaimedDictionary.Add(System.Convert.ToInt32(entry.Key), 
				                                    System.Convert.ToInt32(entry.Value));
			}
		}
		
		var subInboxBroadcastRead = info.Get<Dictionary<string, object>>("inboxBroadcastReadDictionary");
		if(subInboxBroadcastRead != null){
			this.inboxBroadcastReadDictionary = new Dictionary<int, int>();
			
			foreach(var entry in subInboxBroadcastRead){
				this.inboxBroadcastReadDictionary.Add(System.Convert.ToInt32(entry.Key), 
				                                    System.Convert.ToInt32(entry.Value));
			}
		}
		
		var subInboxBroadcastClaimed = info.Get<Dictionary<string, object>>("inboxBroadcastClaimedDictionary");
		if(subInboxBroadcastClaimed != null){
			this.inboxBroadcastClaimedDictionary = new Dictionary<int, int>();
			
			foreach(var entry in subInboxBroadcastClaimed){
				this.inboxBroadcastClaimedDictionary.Add(System.Convert.ToInt32(entry.Key), 
				                                    System.Convert.ToInt32(entry.Value));
			}
		}	
		
		// Each list is created empty first, and any exception while reading or copying (a missing
		// key or a wrong type) is swallowed, which leaves the list empty.
		this.inboxPlayerReadServerUpdateList = new List<int>();
		try
		{
			var subPRSUL = info.Get<int[]>("inboxPlayerReadServerUpdateList");
			for (int i=0; i<subPRSUL.GetLength(0); i++)
			{
				this.inboxPlayerReadServerUpdateList.Add(subPRSUL[i]);
			}
		}
		catch(Exception)
		{
			// Do nothing
		}
		
		this.inboxPlayerClaimedServerUpdateList = new List<int>();
		try
		{
			var subPCSUL = info.Get<int[]>("inboxPlayerClaimedServerUpdateList");
			for (int i=0; i<subPCSUL.GetLength(0); i++)
			{
				this.inboxPlayerClaimedServerUpdateList.Add(subPCSUL[i]);
			}
		}
		catch(Exception)
		{
			// Do nothing
		}
		
		// Initialize the hero rewards list
		this.hero_rewards = new List<uint> ();
		try
		{
			// Stored as ints and converted to uint. A negative value makes Convert.ToUInt32 throw;
			// the catch below keeps the entries added up to that point.
			var subPHR = info.Get<int[]>("hero_rewards");
			for (int i=0; i<subPHR.GetLength(0); i++)
			{
				this.hero_rewards.Add(System.Convert.ToUInt32(subPHR[i]));
			}
		}
		catch(Exception)
		{
			// Do nothing
		}
		
		this.inboxBroadcastReadServerUpdateList = new List<int>();
		try
		{
			var subBRSUL = info.Get<int[]>("inboxBroadcastReadServerUpdateList");
			for (int i=0; i<subBRSUL.GetLength(0); i++)
			{
				this.inboxBroadcastReadServerUpdateList.Add(subBRSUL[i]);
			}
		}
		catch(Exception)
		{
			// Do nothing
		}
		
		this.inboxBroadcastClaimedServerUpdateList = new List<int>();
		try
		{
			var subBCSUL = info.Get<int[]>("inboxBroadcastClaimedServerUpdateList");
			for (int i=0; i<subBCSUL.GetLength(0); i++)
			{
				this.inboxBroadcastClaimedServerUpdateList.Add(subBCSUL[i]);
			}
		}
		catch(Exception)
		{
			// Do nothing
		}
		
		this.missionLogList = new List<int>();
		try
		{
			var subML = info.Get<int[]>("missionLogList");
			for (int i=0; i<subML.GetLength(0); i++)
			{
				this.missionLogList.Add(subML[i]);
			}
		}
		catch(Exception)
		{
			// Do nothing
		}
		
		var subMLD = info.Get<Dictionary<string, object>>("missionLogDict");
		if(subMLD != null)
		{
			this.missionLogDict = new Dictionary<int, MissionLogStatus>();
			foreach(var entry in subMLD)
			{
				int chapterID = System.Convert.ToInt32(entry.Key);
				int statusID = System.Convert.ToInt32(entry.Value);
				// The stored int is cast to the enum without a range check, so an unknown number
				// becomes an unnamed enum value.
				this.missionLogDict.Add(chapterID, (MissionLogStatus)statusID);
			}
		}
		
		var subUKD = info.Get<Dictionary<string, object>>("unitKnowledgeDictionary");
		if(subUKD != null)
		{
			this.unitKnowledgeDictionary = new Dictionary<uint, UnitKnowledgeType>();
			foreach(var entry in subUKD)
			{
				uint unitID = System.Convert.ToUInt32(entry.Key);
				int statusID = System.Convert.ToInt32(entry.Value);
				this.unitKnowledgeDictionary.Add(unitID, (UnitKnowledgeType)statusID);
			}
		}
		
		// Manual parsing.
		event_mission_id = info.Get<int> ("event_mission_id");
		event_type = info.Get<int> ("event_type");
		event_desc = info.Get<string> ("event_desc");
		this.hero_power = info.Get<int> ("hero_power");
		
		this.pushNotificationEnabled = info.Get<bool> ("pushNotificationEnabled");
		this.playerGraphicsLevel = (GraphicsLevel)info.Get<int> ("playerGraphicsLevel");
		this.playerGameLanguage = (GameLanguage)info.Get<int> ("playerGameLanguage");
		this.tutorialStep = info.Get<int> ("tutorialStep");
		this.um_tutorialStep = info.Get<int> ("um_tutorialStep");
		this.hasCompletedGachaTutorial = info.Get<bool> ("hasCompletedGachaTutorial");
		// Read as an int and then parsed as a uint through its text form, so a negative stored
		// value makes uint.Parse throw.
		this.tutorialGachaUnitID = uint.Parse (info.Get<int> ("tutorialGachaUnitID").ToString());
		this.starterUnitId = info.Get<int> ("starterUnitId");
		this.paidUser = info.Get<bool> ("paidUser");
		this.rateApp = info.Get<int> ("rateApp");
		this.totalGachaNormal = info.Get<int> ("totalGachaNormal");
		this.totalGachaPremium = info.Get<int> ("totalGachaPremium");
		
		this.levelUpAchievementCount = info.Get<int[]> ("levelUpAchievementCount");
		// Replaces a missing array with one of the default length; a stored array of any length is
		// kept as it is.
		if(this.levelUpAchievementCount == null){
			this.levelUpAchievementCount = new int[5];
		}
		
		this.evolveAchievementCount = info.Get<int[]> ("evolveAchievementCount");
		if(this.evolveAchievementCount == null){
			this.evolveAchievementCount = new int[4];
		}
	}
	
	/// <summary>
	/// Serialises the player for saving, using the same key names the loading constructor reads. It
	/// also clamps curr_formation_id and writes social data to the keychain as side effects.
	/// Dictionary.Add throws if base.ToDict already produced one of these keys.
	/// </summary>
	public override Dictionary<string, object> ToDict ()
	{
		// First we get the base dict
		Dictionary<string,object> dict_ = base.ToDict ();
		
		// Add the time based resources
		if (this.time_based_resources != null) {
			Dictionary<string,object> dict_tbr = new Dictionary<string,object> ();
			foreach (var entry in time_based_resources) {
				dict_tbr.Add (entry.Key, entry.Value.ToDict ());
			}
			dict_.Add ("time_based_resources", dict_tbr);
		}
		
		// Adds the live settings dictionary by reference; the same happens for formations and the
		// int lists further down.
		dict_.Add ("settings", settings);
		
		// Add units
		if (units != null) {
			Dictionary<string, object> dict_units = new Dictionary<string, object> ();
			
			foreach (var entry in units) {
				dict_units.Add (entry.Key, entry.Value.ToDict ());
			}
			
			dict_.Add ("units", dict_units);
		}
		
		dict_.Add ("formations", formations);
		
		dict_.Add ("curr_leader_unit", curr_leader_unit);
		
		
		// Clamping before writing means a saved index is always within 0..4.
		validateCurrentFormationID ();
		dict_.Add ("curr_formation_id", curr_formation_id);
		

		// Add zones
		if (zones != null) {
			Dictionary<string, object> dict_zones = new Dictionary<string, object> ();
			
			foreach (var entry in zones) {
				dict_zones.Add (entry.Key, entry.Value.ToDict ());
			}
			
			dict_.Add ("zones", dict_zones);
		}
		
		// Add item inventory
		if (item_inventory != null) {
			Dictionary<string, object> dict_item_inventory = new Dictionary<string, object> ();
			
			foreach (var entry in item_inventory) {
				dict_item_inventory.Add (entry.Key, entry.Value.ToDict ());
			}
			
			dict_.Add ("item_inventory", dict_item_inventory);
		}

		// add evolution item inventory
		if (evolve_item_inventory != null) {
			Dictionary<string, object> dict_item_inventory = new Dictionary<string, object> ();
			
			foreach (var entry in evolve_item_inventory) {
				dict_item_inventory.Add (entry.Key, entry.Value.ToDict ());
			}
			
			dict_.Add ("evolve_item_inventory", dict_item_inventory);
		}
		
		// Storing social data
		if (socialData != null) {
			// Social data goes to the keychain as a JSON string instead of into dict_; the loading
			// constructor reads it back from the same service name and key.
			var stringData = JsonWriter.Serialize(socialData.ToDict());
			UtilityBinding.storeInKeychain("bh6",
										   "socialData",
										   stringData);			
		}
		
		// Adding battle data
		if (this.battleData != null) {
			dict_.Add ("battleData", this.battleData.ToDict ());
		}
		
		// Add Reward inventory
		if (this.node_rewards != null) {
			Dictionary<string, object> dict_nreward = new Dictionary<string, object> ();

			foreach (var entry in this.node_rewards) {
				// Numeric keys become strings so the result can be written as a JSON object.
				dict_nreward.Add (entry.Key.ToString (), entry.Value.ToDict ());
			}

			dict_.Add ("node_rewards", dict_nreward);
		}
		
		// Add building rewards inventory
		if (this.building_rewards != null) {
			Dictionary<string, object> dict_breward = new Dictionary<string, object> ();
			
			foreach (var entry in this.building_rewards) {
				dict_breward.Add (entry.Key.ToString (), entry.Value.ToDict ());
			}
			
			dict_.Add ("building_rewards", dict_breward);
		}
		
		// add hero rewards list
		dict_.Add ("hero_rewards", this.hero_rewards);
		
		if (this.bundlePurchased != null) {
			Dictionary<string, object> subLBPendingPurchase = new Dictionary<string, object> ();
			
			foreach (var entry in this.bundlePurchased) {
				subLBPendingPurchase.Add (entry.Key.ToString (), entry.Value);
			}
			
			dict_.Add ("bundlePurchased", subLBPendingPurchase);
		}

		if (this.eventBundleTriggerTime != null) {
			Dictionary<string, object> modelEventStartTime = new Dictionary<string, object>();
			foreach (var entry in this.eventBundleTriggerTime)
				modelEventStartTime.Add(entry.Key.ToString(), entry.Value);
			
			dict_.Add ("eventBundleTriggerTime", modelEventStartTime);
		}

		if(this.inboxPlayerReadDictionary != null){
			Dictionary<string, object> inboxPlayerReadDict = new Dictionary<string, object> ();
			
			foreach (var entry in this.inboxPlayerReadDictionary) {
				inboxPlayerReadDict.Add (entry.Key.ToString (), entry.Value);
			}
			
			dict_.Add ("inboxPlayerReadDictionary", inboxPlayerReadDict);
		}
		
		if(this.inboxPlayerClaimedDictionary != null){
			Dictionary<string, object> inboxPlayerClaimedDict = new Dictionary<string, object> ();
			
			foreach (var entry in this.inboxPlayerClaimedDictionary) {
				inboxPlayerClaimedDict.Add (entry.Key.ToString (), entry.Value);
			}
			
			dict_.Add ("inboxPlayerClaimedDictionary", inboxPlayerClaimedDict);
		}
		
		if(this.inboxBroadcastReadDictionary != null){
			Dictionary<string, object> inboxBroadcastReadDict = new Dictionary<string, object> ();
			
			foreach (var entry in this.inboxBroadcastReadDictionary) {
				inboxBroadcastReadDict.Add (entry.Key.ToString (), entry.Value);
			}
			
			dict_.Add ("inboxBroadcastReadDictionary", inboxBroadcastReadDict);
		}
		
		if(this.inboxBroadcastClaimedDictionary != null){
			Dictionary<string, object> inboxBroadcastClaimedDict = new Dictionary<string, object> ();
			
			foreach (var entry in this.inboxBroadcastClaimedDictionary) {
				inboxBroadcastClaimedDict.Add (entry.Key.ToString (), entry.Value);
			}
			
			dict_.Add ("inboxBroadcastClaimedDictionary", inboxBroadcastClaimedDict);
		}

		dict_.Add ("inboxPlayerReadServerUpdateList", this.inboxPlayerReadServerUpdateList);
		dict_.Add ("inboxPlayerClaimedServerUpdateList", this.inboxPlayerClaimedServerUpdateList);
		dict_.Add ("inboxBroadcastReadServerUpdateList", this.inboxBroadcastReadServerUpdateList);
		dict_.Add ("inboxBroadcastClaimedServerUpdateList", this.inboxBroadcastClaimedServerUpdateList);
		
		dict_.Add ("missionLogList", this.missionLogList);
		
		if(this.missionLogDict != null)
		{
			Dictionary<string, object> tempMLD = new Dictionary<string, object>();
			foreach (var entry in this.missionLogDict) {
				// Enum statuses are stored as their int values, and the loader casts them back.
				tempMLD.Add (entry.Key.ToString (), (int)entry.Value);
			}
			dict_.Add ("missionLogDict", tempMLD);
		}
		
		if(this.unitKnowledgeDictionary != null)
		{
			Dictionary<string, object> tempUKD = new Dictionary<string, object>();
			foreach (var entry in this.unitKnowledgeDictionary) {
				tempUKD.Add (entry.Key.ToString (), (int)entry.Value);
			}
			dict_.Add ("unitKnowledgeDictionary", tempUKD);
		}

		// Manual adding.
		dict_.Add ("event_mission_id", event_mission_id);
		dict_.Add ("event_type", event_type);
		dict_.Add ("event_desc", event_desc);
		dict_.Add ("hero_power", this.hero_power);
		
		dict_.Add ("pushNotificationEnabled", this.pushNotificationEnabled);
		dict_.Add ("playerGraphicsLevel", (int)this.playerGraphicsLevel);
		dict_.Add ("playerGameLanguage", (int)this.playerGameLanguage);
		dict_.Add ("tutorialStep", this.tutorialStep);
		dict_.Add ("um_tutorialStep", this.um_tutorialStep);
		dict_.Add ("hasCompletedGachaTutorial", this.hasCompletedGachaTutorial);
		// Stored as a uint; the loader reads it back as an int and then parses it.
		dict_.Add ("tutorialGachaUnitID", this.tutorialGachaUnitID);
		dict_.Add ("starterUnitId", this.starterUnitId);
		dict_.Add ("paidUser", this.paidUser);
		dict_.Add ("rateApp", this.rateApp);
		dict_.Add ("totalGachaNormal", this.totalGachaNormal);
		dict_.Add ("totalGachaPremium", this.totalGachaPremium);
		dict_.Add ("levelUpAchievementCount", this.levelUpAchievementCount);
		dict_.Add ("evolveAchievementCount", this.evolveAchievementCount);

		return dict_;
	}

	/// <summary>
	/// Builds the default-formation block for the save's custom data: the current formation's slot
	/// ids, the leader's ID, and full unit dictionaries. It then nests that block under
	/// KEY_DEFAULT_FORMATION inside the base class's custom data. formations must not be empty and
	/// curr_formation_id must be a valid index.
	/// </summary>
	public override Dictionary<string, object> GetCustomData ()
	{
		Dictionary<string, object> customData = new Dictionary<string, object> ();
		
		// Add formation data
		customData.Add (GameConstant.KEY_CURRENT_FORMATION, this.formations [this.curr_formation_id]);
		
		var arrayUnits = GetActiveFormation (this.curr_formation_id);
		
		// The leader is whatever unit sits in slot 0. If that slot is empty or its ID matches no
		// owned unit, no leader key is written and only a warning is logged.
		if (arrayUnits.Count > 0 && arrayUnits [0] != null) {
			customData.Add (GameConstant.KEY_LEADER_ID, arrayUnits [0].ID);
		} else {
			D.Warn ("No leader found in active formation");
		}
		
		List<Dictionary<string, object>> activeUnitData = new List<Dictionary<string, object>>();
		
		foreach(var unit in arrayUnits){
			if(unit != null){
				activeUnitData.Add (unit.ToDict ());
			}else{
				// Empty slots stay as null entries, so list positions still match formation slots.
				activeUnitData.Add (null);
			}
		}
		
		// also add full respective unit data
		customData.Add (GameConstant.KEY_CURRENT_UNITS, activeUnitData);
		
		Dictionary<string, object> saveData = base.GetCustomData ();
		
		saveData.Add (GameConstant.KEY_DEFAULT_FORMATION, customData);
		
		
		return saveData;
	}
	
	// Battle stuff
	public BattleData GetBattleForQuest (uint qid)
	{
		// Replaces any previous battle state with a fresh one for the quest, and returns it as
		// well.
		battleData = new BattleData (qid);
		return battleData;
	}
	
	public BattleData GetBattleForEvent (MEventStartData data, uint _location_id = 0)
	{
		this.battleData = new BattleData (data, _location_id);
		
		return this.battleData;
	}
	
	/// <summary>
	/// Copies the ally and hero from the current battle, and the location from the event data, into
	/// QuestStatus's static fields before battleData is replaced. Reading the old battle must come
	/// first, and battleData must not be null.
	/// </summary>
	public BattleData ContinueBattleForEvent(MEventStartData data, uint _location_id = 0)
	{
		// rewrite the status
		QuestStatus.m_currentaID = this.battleData.ally;
		QuestStatus.m_currenthID = (SecureUInt)(uint)this.battleData.heroID;
		QuestStatus.m_currentlID = (SecureUInt)(uint)data.location_id;
		this.battleData = new BattleData (data, _location_id);
		
		return this.battleData;
	}
	
	/// <summary>
	/// Passes the results to the current battle and marks the player dirty; does nothing when no
	/// battle is in progress.
	/// </summary>
	public void BattleCompleted (int combosAchieved, int turnsTaken)
	{
		if(this.battleData != null)
		{
			this.battleData.BattleCompleted(combosAchieved, turnsTaken);
			this.IsDirty = true;		
		}
	}
	
	public void BattleCompleted ()
	{
		if(this.battleData != null)
		{
			this.battleData.BattleCompleted();
			this.IsDirty = true;		
		}
	}
	
	/*
		Zones
	 */
	
	public Dictionary<string, ParentZone> Zones {
		get {
			return zones;
		}
		set {
			zones = value;
		}
	}
	
	/// <summary>
	/// Returns null for an unknown zone id; zones itself must not be null.
	/// </summary>
	public ParentZone GetParentZone (uint zoneId)
	{
		string ID = zoneId.ToString ();
		if (zones.ContainsKey (ID)) {
			return zones [ID];
		}
		
		return null;
	}
	
	/// <summary>
	/// Creates the zones dictionary if needed. Dictionary.Add throws if the zone id is already
	/// unlocked.
	/// </summary>
	public ParentZone NewZoneUnlocked (uint zoneId)
	{
		ParentZone zone = new ParentZone (zoneId);

		if (zones == null) {
			zones = new Dictionary<string, ParentZone> ();
		}
		Zones.Add (zoneId.ToString (), zone);
		
		return zone;
	}
	
	/// <summary>
	/// In-memory only; neither ToDict nor the loading constructor touches curr_parent_zone_id.
	/// </summary>
	public string CurrentParentZoneID {
		get {
			return curr_parent_zone_id;
		}
		set {
			curr_parent_zone_id = value;
		}
	}
	
	public void ReachQuestClicked(ParentZone zone, bool clicked)
	{
		if (zone != null) {
			zone.b_reached_quest_clicked = clicked;
			this.IsDirty = true;
		}
	}
	
	/// <summary>
	/// Logs the old and new ids, then copies reached_quest_id into prev_reached_quest_id, so
	/// afterwards the two are equal.
	/// </summary>
	public void UpdatePrevReachedQuest (ParentZone zone)
	{
		if (zone != null) {
			D.Log ("Updating " + zone.prev_reached_quest_id + " " + zone.reached_quest_id);
			zone.prev_reached_quest_id = zone.reached_quest_id;
			this.IsDirty = true;
		}
	}
	
	/*
	 Currencies
	 */
	 
	/// <summary>
	/// Deducts coins. Same as DeductResource ("resource1", amount)
	/// </summary>
	/// <returns>
	/// Saying whether the value has been changed
	/// </returns>
	/// <param name='amount'>
	/// Amount.
	/// </param>
	public bool DeductCoins (uint amount)
	{
		return DeductResource ("resource1", amount);
	}
	
	public bool AddCoins (uint amount, bool save = true)
	{
		return AddResource ("resource1", amount, save);
	}
	
	public uint GetCoins ()
	{
		return GetResource ("resource1");
	}
	
	/*
		Level & EXP Related
	 */
	 
	public MPlayerLevel getMetaPlayerLevel (int playerLevel)
	{
		// Looks up the "player_xp" metadata row for the given level and casts it to MPlayerLevel.
		return (MPlayerLevel)GameLoader.Instance.MetaDataManager.GetMetaObject (playerLevel, "player_xp");
	}
	
	/// <summary>
	/// Adds experience and applies as many level-ups as it covers. Returns true when at least one
	/// level was gained. A negative amount, or a player already at PLAYER_MAX_LEVEL, leaves state
	/// unchanged and returns false.
	/// </summary>
	public bool AddEXP (int amount)
	{
		var level_before = level;
		
		// Performs the EXP addition and checks if level up is needed and performs corresponding changes
		if (amount < 0) return false;
		if (level >= BH6Constants.PLAYER_MAX_LEVEL) {
			return false;
		}
		
		this.exp += amount;
		
		int lv_up_count = 0;
		
		// The comparison is strict, so exp equal to max_exp does not level up. For example, exp 0,
		// max_exp 100 and amount 250 gives one LevelUp: exp becomes 150 and max_exp becomes the
		// next level's threshold; the loop stops once 150 no longer exceeds it. At max level
		// LevelUp zeroes both values, which also ends the loop.
		while (this.exp > this.max_exp && level < 200) {
			// Level Up
			LevelUp ();
			lv_up_count++;
		}
		
		if(lv_up_count > 0)
		{
		    // After any level gain, energy is refilled up to the new cap set by LevelUp, and the
		    // new level is reported to achievements and the leaderboard.
		    RefillEnergyToMax ();
			AchievementManager.UpdateRankUp((int)this.level);
			LeaderboardManager.UpdateRankUp((int)this.level);
		}
		
		// The max EXP is set after LevelUp
		AnalyticsManager.trackPlayerLevel (level_before, this.level, amount);
		
		this.IsDirty = true;
		
		return lv_up_count > 0;
	}
	
	/// <summary>
	/// Increments level first so the metadata fetched belongs to the new level. exp is reduced by
	/// the old max_exp before max_exp is replaced. At max level, exp and max_exp are both set to 0.
	/// The energy cap and team capacity are then taken from the new level's metadata.
	/// </summary>
	private void LevelUp ()
	{
		level++;
		var pl = getMetaPlayerLevel ((int)level);
		
		if (level >= BH6Constants.PLAYER_MAX_LEVEL) {
			exp = 0;
			max_exp = 0;
		} else {
			exp -= this.max_exp;
			max_exp = pl.xp_to_next_level;
		}
		
		time_based_resources ["energy"].max_value = pl.energy_cap;
		team_capacity_cap = pl.team_capacity_cap;
	}
	
	/*
		Energy stuff
	 */
	 
	public bool DeductEnergy (int amount)
	{
		// Returns the pool's own result, but listeners are notified whether or not the deduction
		// succeeded.
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				var result = resource.DeductValue (amount);
				if(this.OnEnergyAmountChanged != null)
				{
					this.OnEnergyAmountChanged.Invoke(this);
				}
				return result;
			}
		}
		
		return false;
	}
	
	public bool AddEnergy (int amount)
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				var result = resource.AddValue (amount);
				if(this.OnEnergyAmountChanged != null)
				{
					this.OnEnergyAmountChanged.Invoke(this);
				}
				
				return result;
			}
		}
		
		return false;
	}
	
	public bool RefillEnergyToMax ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				// Adds exactly the gap to the cap: value 10 with max 15 adds 5. A value above the
				// cap gives a negative gap, which is clamped to 0 so nothing is removed.
				int max_value_residual = resource.MaxValue - resource.Value;
				if (max_value_residual < 0)
					max_value_residual = 0;
				return resource.AddValue (max_value_residual);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// This getter and the ones after it return 0 when the pool dictionary is null.
	/// </summary>
	public int GetEnergy ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				return resource.Value;
			}
		}
		
		return 0;
	}
	
	public int GetMaxEnergy ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				return resource.MaxValue;
			}
		}
		
		return 0;
	}
	
	public int GetEnergyFillTime ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				return resource.fill_time;
			}
		}
		
		return 0;
	}
	
	public double GetEnergyLastSaveTime ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["energy"];
			if (resource != null) {
				return resource.last_save_time;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Applies no bounds to amount and always returns true after notifying listeners.
	/// </summary>
	public bool AddHeroPower (int amount)
	{
		hero_power += amount;
		this.IsDirty = true;
		
		if(this.OnHeroPowerAmountChanged != null)
		{
			this.OnHeroPowerAmountChanged.Invoke(this);
		}
		
		return true;
	}
	
	public bool DeductHeroPower (int amount)
	{
		// Refuses any deduction that would go below zero: hero_power 3 with amount 5 gives -2, so
		// it returns false and leaves the value unchanged.
		if (hero_power - amount < 0)
			return false;
		
		hero_power -= amount;
		this.IsDirty = true;
		
		if(this.OnHeroPowerAmountChanged != null)
		{
			this.OnHeroPowerAmountChanged.Invoke(this);
		}
		
		return true;
	}

	/*
		Unit related methods
	*/
	public Dictionary<string, Unit> GetAllUnits(){
		// Returns a new dictionary holding the same Unit objects, so adding or removing entries
		// does not affect units but changing a unit does. Returns null when units is null.
		Dictionary<string, Unit> result = null;
		
		if (units != null) {
			result = new Dictionary<string, Unit> (units);			
		}
		
		return result;
	}
	
	public List<Unit> GetSelectedFormation(){
		return GetActiveFormation(curr_formation_id);
	}

	
	/// <summary>
	/// Turns formation idx into a list of Unit objects, one per slot. A slot id of 0, or one that
	/// matches no owned unit, becomes null. Returns null when there are no formations, and an idx
	/// outside the list throws.
	/// </summary>
	public List<Unit> GetActiveFormation(int idx){
		if(this.formations.Count > 0)
		{
			List<int> selected_formation = this.formations[idx];	
	
			List<Unit> retUnits = new List<Unit>(this.formations.Count);
			for (int i = 0; i < selected_formation.Count; i++) {
				// Add the units
				int unit_id = selected_formation [i];
				Unit unit = null;
				if (unit_id > 0 && units.TryGetValue (unit_id.ToString (), out unit)) {
					retUnits.Add (unit);
				} else {
					retUnits.Add (null);
				}
			}
			
			return retUnits;
			
		}
		
		return null;
	}
	
	/// <summary>
	/// Adds up the metadata Cost of each filled slot; empty slots add nothing.
	/// </summary>
	public int GetFormationCost(int idx)
	{
		var formation = this.GetActiveFormation(idx);
		
		int cost = 0;
		foreach(var unit in formation)
		{
			if(unit != null)
				cost += unit.getMetaUnit().Cost;
		}
		
		return cost;
	}
	
	public int GetSelectedFormationCost()
	{
		return this.GetFormationCost(this.curr_formation_id);
	}
	
	/// <summary>
	/// Counts slots whose unit changes, comparing master unit_id so that swapping two copies of the
	/// same unit does not count. Old [5,7,0,0,0] to new [5,9,0,0,0], where units 7 and 9 have
	/// different unit_id, gives 1. newFormation must not be longer than the old formation, and when
	/// anything changed its slot 0 must be an owned unit, for the analytics call.
	/// </summary>
	public void ChangeFormation(int idx, List<int> newFormation, bool save = true)
	{
		int unitsSwapped = 0;
		for(int i = 0; i < newFormation.Count; i++)
		{
			Unit newUnit = this.GetUnit((uint)newFormation[i]);
			Unit oldUnit = this.GetUnit((uint)formations[idx][i]);
			
			if(newUnit == null && oldUnit == null)
				continue;
			
			if((newUnit == null && oldUnit != null) || (newUnit != null && oldUnit == null) || (newUnit.unit_id != oldUnit.unit_id))
				++unitsSwapped;
		}
		
		if(unitsSwapped > 0)
		{	
			AnalyticsManager.trackEditTeam(GetUnit((uint)newFormation[0]).unit_id, unitsSwapped);
		}
		
		// Stores the caller's list object itself. IsDirty is then assigned save, so passing false
		// sets the flag to false.
		formations[idx] = newFormation;

		GameUtility.UnloadOtherPrefabs();
		
		this.IsDirty = save;
	}
	
	/// <summary>
	/// Keeps curr_formation_id within 0..4, matching the five formations a new player is given.
	/// </summary>
	private void validateCurrentFormationID()
	{
		if (curr_formation_id < 0) {
			curr_formation_id = 0;
		}else if(curr_formation_id > 4)
		{
			curr_formation_id = 4;
		}
	}
	
	public void ChangeCurrentFormationIndex(int newIndex, bool save = true)
	{
		this.curr_formation_id = newIndex;	
		this.validateCurrentFormationID ();
		
		this.IsDirty = save;
	}
	
	/// <summary>
	/// Looks a unit up by its own ID; returns null if the player does not own it.
	/// </summary>
	public Unit GetUnit(uint unit_uid){
		string uid = unit_uid.ToString ();
		// Get Unit with db id
		if (this.units.ContainsKey (uid)) {
			return units[uid];
		}
		return null;
	}
	
	/// <summary>
	/// Matches by master ID through each unit's metadata, scanning every owned unit; units with no
	/// metadata are skipped.
	/// </summary>
	public bool HasUnit (uint mID) {
		bool result = false;
		
		foreach (var unit in units) {
			if (unit.Value.getMetaUnit() != null && unit.Value.getMetaUnit().ID == mID) {
				result = true;
			}
		}
		
		return result;
	}
	
	// Add the unit to the user
	public Unit AddUnit(uint unit_id, bool save = true){
		var u = new Unit(unit_id);
		u.ID = this.GetUniqueID;
		
		units.Add(u.ID.ToString(), u);
		
		this.IsDirty = save;
		
		SetPlayerUnitKnowledge(unit_id, UnitKnowledgeType.Possess, save);
		
		return u;
	}
	
	/// <summary>
	/// The uid must belong to an owned unit, since the result of GetUnit is used without a check.
	/// Unlike the Unit overload, this one does not report level-ups to achievements.
	/// </summary>
	public bool AddUnitExp(uint unit_uid, int exp){
		Unit u = GetUnit (unit_uid);
		bool result = u.AddEXP (exp);
		
		this.IsDirty = true;
		
		return result;
	}
	
	public bool AddUnitExp(Unit unit, int exp){
		bool result = false;
		
		if (unit != null) {
			result = unit.AddEXP (exp);
			this.IsDirty = true;
			
            if(result) {
			    AchievementManager.UnitLevelUp(unit.level);				
			}
		}
		
		return result;
	}

	public Unit AddUnit(MUnit unit){
		return this.AddUnit(unit.ID, true);
	}
	
	public void LockUnit(Unit unit, bool locked){
		unit.is_locked = locked;
		
		this.IsDirty = true;
	}
	
	public bool RemoveUnit(Unit unit){
		return this.RemoveUnit(unit.ID);
	}
	
	/// <summary>
	/// Only removes the unit from units. Formation slots still holding its ID resolve to null in
	/// GetActiveFormation.
	/// </summary>
	public bool RemoveUnit(uint unit_dbId){
		String uid = unit_dbId.ToString();
		// deleting the Unit with db id
		if (this.units.ContainsKey (uid)) {
				units.Remove (uid);
			this.IsDirty = true;
			
			return true;
		}
		
		return false;
	}
	
	/*
		Manage Items
	*/
	public Item AddItem(uint itemId, int count = 1){
		string id = itemId.ToString ();
		
		if (item_inventory == null)
			item_inventory = new Dictionary<string, Item>();
		Item result = null;
		
		if(item_inventory.ContainsKey(id))
		{
			result = item_inventory[id];
		}else{
			result = new Item(itemId);
			result.ID = this.GetUniqueID;
			item_inventory.Add(id, result);
		}
		
		result.AddAmount(count);
		this.is_dirty = true;
		
		return result;
	}
	
	public bool DeductItem(uint itemId, int count = 1)
	{
		string id = itemId.ToString ();
		
		if (item_inventory != null && item_inventory.ContainsKey(id))
		{
			Item unit = item_inventory[id];
			
			// Three cases: too few gives false; more than requested deducts from the stack; an
			// exact match removes the whole entry, so no zero-amount stacks are kept. Amount 3
			// with count 3 removes the stack.
			if (unit.amount < count) {
				D.Log(string.Format ("The required units are not available in intentory for item {0}, total_unit available = {1}", itemId, unit.amount));
				return false;
			}else if(unit.amount > count)
			{
				return unit.DeductAmount (count);
			}else{
				item_inventory.Remove(id);
				return true;
			}
		}
		
		return false;
	}
	
	public Item GetItemFromInventory(uint itemId){
		Item result = null;
		
		if(item_inventory != null){
			string id = itemId.ToString ();
			
			if(item_inventory.ContainsKey(id)){
				result = item_inventory[id];
			}
		}
		
		return result;
	}

	/// <summary>
	/// Same stacking as AddItem, except the dirty flag is assigned save.
	/// </summary>
	public EvolutionItem AddEvolutionItem(uint itemId, int count = 1, bool save = true){
		string id = itemId.ToString ();
		
		if (evolve_item_inventory == null)
			evolve_item_inventory = new Dictionary<string, EvolutionItem>();
		EvolutionItem result = null;
		
		if(evolve_item_inventory.ContainsKey(id))
		{
			result = evolve_item_inventory[id];
		}else{
			result = new EvolutionItem(itemId);
			result.ID = this.GetUniqueID;
			evolve_item_inventory.Add(id, result);
		}
		
		result.AddAmount(count);
		this.is_dirty = save;
		
		return result;
	}
	
	public bool DeductEvolutionItem(uint itemId, int count = 1)
	{
		string id = itemId.ToString ();
		
		if (evolve_item_inventory != null && evolve_item_inventory.ContainsKey(id))
		{
			EvolutionItem unit = evolve_item_inventory[id];
			
			// Same three-way rule as DeductItem: fail, partial deduction, or remove the entry on
			// an exact match.
			if (unit.amount < count) {
				D.Log(string.Format ("The required units are not available in intentory for item {0}, total_unit available = {1}", itemId, unit.amount));
				return false;
			}else if(unit.amount > count)
			{
				return unit.DeductAmount (count);
			}else{
				evolve_item_inventory.Remove(id);
				return true;
			}
		}
		
		return false;
	}
	
	public EvolutionItem GetEvolutionItemFromInventory(uint itemId){
		EvolutionItem result = null;
		
		if(evolve_item_inventory != null){
			string id = itemId.ToString ();
			
			if(evolve_item_inventory.ContainsKey(id)){
				result = evolve_item_inventory[id];
			}
		}
		
		return result;
	}

	// Misc
	public void AddDiamonds(int amount){
		premium_currency += amount;
		IsDirty = true;
	}
	
	/// <summary>
	/// Records the building star count for the current battle's node, always replacing the stored
	/// count. Returns true for a node's first record, or when a stored count below three becomes
	/// exactly three.
	/// </summary>
	public bool BuildingRewardObtained(int stars)
	{
		bool firstStarCreated = false;
		MLevelStats buildingStats = battleData.GetLevelStats();
		if(this.building_rewards.ContainsKey(buildingStats.NodeId))
		{
			Rewards reward = this.building_rewards[buildingStats.NodeId];
			if(reward.stars < (int)LevelStatsAsset.STARS.THREE && stars == (int)LevelStatsAsset.STARS.THREE)
			{
				firstStarCreated = true;
			}
			
			reward.stars = stars;
		}else{
			Rewards reward = new Rewards((uint)buildingStats.NodeId);
			reward.stars = stars;
			this.building_rewards.Add(buildingStats.NodeId, reward);
			firstStarCreated = true;
		}
		
		IsDirty = true;
		return firstStarCreated;
	}
	
	/// <summary>
	/// Counts node rewards only; building_rewards is not included.
	/// </summary>
	public int TotalStarsObtained()
	{
		int totalStars = 0;
		
		if(this.node_rewards != null && this.node_rewards.Count > 0)
		{
			foreach(var indReward in this.node_rewards)
			{
				totalStars += indReward.Value.stars;
			}
		}
		
		return totalStars;
	}
	
	/// <summary>
	/// Updates or creates the record from the three conditions. It reports true only when all three
	/// hold and the record's CalculateStars also returns true.
	/// </summary>
	public bool RewardObtained (uint locationID, bool cond1, bool cond2, bool cond3)
	{
		bool firstStarCreated = false;
		if (this.node_rewards.ContainsKey (locationID)) {
			Rewards reward = this.node_rewards [locationID];
			
			reward.UpdateStars(cond1, cond2, cond3);
			
			firstStarCreated = reward.CalculateStars() && 
								cond1 && cond2 && cond3;
		} else {
			Rewards reward = new Rewards (locationID, cond1, cond2, cond3);
			this.node_rewards.Add (locationID, reward);
			
			firstStarCreated = reward.CalculateStars() && 
								cond1 && cond2 && cond3;
		}
		
		IsDirty = true;
		
		return firstStarCreated;
	}
	
	/// <summary>
	/// Keeps the highest star count. Stored 2 with new 3 stores 3 and returns true; new 1 changes
	/// nothing and returns false. A location's first record always returns true.
	/// </summary>
	public bool RewardObtained (int stars, uint mapId)
	{
		bool firstStarCreated = false;
		if (this.node_rewards.ContainsKey (mapId)) {
			Rewards reward = this.node_rewards [mapId];
			if (stars > reward.stars) {
				reward.stars = stars;
				firstStarCreated = true;
			}
		} else {
			Rewards reward = new Rewards (mapId);
			reward.stars = stars;
			this.node_rewards.Add (mapId, reward);
			firstStarCreated = true;
		}
		
		IsDirty = true;
		
		return firstStarCreated;
	}
	
	/// <summary>
	/// Uses the current battle's quest id, so battleData must be set.
	/// </summary>
	public bool RewardObtained (int stars)
	{
		return RewardObtained(stars, this.battleData.qid);
	}
	
	/// <summary>
	/// The first condition is always true; the second and third come from the current battle's star
	/// grade.
	/// </summary>
	public bool RewardObtained ()
	{
		return RewardObtained (this.battleData.qid, true, 
		   this.battleData.star_grade.STAR_TWO, this.battleData.star_grade.STAR_THREE);
	}
	
	public Rewards GetReward(uint qid)
	{
		if(this.node_rewards.ContainsKey(qid))
		{
			return this.node_rewards[qid];
		}
		
		return null;
	}
	
	public override int friend_capacity_cap 
	{
		// A fixed base value that overrides the base class's property.
		get { return 10; }
	}
	
	public uint GetFriendCount()
	{
		if(socialData == null)
			return 0;
		
		return (uint)socialData.currentFriends;
	}
	
	/// <summary>
	/// socialData must not be null here, unlike in GetFriendCount.
	/// </summary>
	public bool HasCapacityForNewFriend()
	{
		return socialData.currentFriends < this.GetTotalFriendCapacityCap();
	}
		
	/// <summary>
	/// Server callback: param[0] must be the HttpResponse. On success the decoded body updates the
	/// friend list and the player is marked dirty; on failure it only logs.
	/// </summary>
	public void UpdateFriendsResponse(object[] param){
		HttpResponse response = param[0] as HttpResponse;
		if(response.IsSuccess())
		{
			UpdateFriendsResponse responseData = JsonReader.Deserialize<UpdateFriendsResponse>(response.GetDecodedResponse());
			socialData.UpdateFriendsFromServer(responseData);
			
			IsDirty = true;
		}else{
			D.Log("UpdateFriendsResponse failed");
		}
	}

	public void GetStrangersResponse(object[] param){
		HttpResponse response = param[0] as HttpResponse;
		if(response.IsSuccess())
		{
			GetStrangersResponse responseData = JsonReader.Deserialize<GetStrangersResponse>(response.GetDecodedResponse());
			// Strangers are cleared before the new ones are added, so each response replaces the
			// whole list.
			socialData.clearStrangers();
			foreach(SocialPlayer indPlayer in responseData.stranger)
			{
				socialData.AddStranger(indPlayer);	
			}
			
			IsDirty = true;
		}else{
			D.Log("GetStrangersResponse failed");
		}
	}
	
	public void GetFriendRequestsResponse(object[] param){
		HttpResponse response = param[0] as HttpResponse;
		if(response.IsSuccess())
		{
			FriendRequest[] responseData = JsonReader.Deserialize<FriendRequest[]>(response.GetDecodedResponse());
			// Requests are added without clearing first, so each response adds to the stored
			// requests.
			foreach(FriendRequest indFriend in responseData)
			{
				socialData.AddFriendRequest(indFriend);	
			}
			
			IsDirty = true;
		}else{
			D.Log("GetFriendRequestsResponse failed");
		}
	}

	/// <summary>
	/// Sends the friend additions and deletions that socialData reports as pending, then asks for
	/// friend requests and strangers. Each reply is handled by the matching callback above.
	/// </summary>
	public void updateSocialData() {

		List<string> add_user_keys, delete_user_keys;
		socialData.GetUpdatedFriendIDs(out add_user_keys, out delete_user_keys);
		Service.Get<ServerService>().UpdateFriends(add_user_keys, delete_user_keys, 0, this.UpdateFriendsResponse);
		Service.Get<ServerService>().GetFriendRequests(5u, 0, GetFriendRequestsResponse);
		Service.Get<ServerService>().GetStrangers(0, this.GetStrangersResponse);
	}
	
	/// <summary>
	/// The social actions in this group forward to socialData and mark the player dirty only when
	/// that call reports success.
	/// </summary>
	public bool AddFriend(SocialPlayer player) {
		bool result = socialData.AddFriend(player, Friend.SYNC_STATUS.UNSYNCED);
		if(result) {
			this.is_dirty = true;
		}
		
		return result;
	}
	
	public bool DeleteFriend(string playerKey) {
		bool result = socialData.DeleteFriend(playerKey);
		if(result) {
			this.is_dirty = true;
		}
		
		return result;
	}
	
	public bool AcceptFriendRequest(string playerKey) {
		bool result = socialData.AcceptFriendRequest(playerKey);
		if(result) {
			this.is_dirty = true;
		}
		
		return result;
	}
	public bool RejectFriendRequest(string playerKey) {
		bool result = socialData.RejectFriendRequest(playerKey);
		if(result) {
			this.is_dirty = true;
		}
		
		return result;
	}

	/// <summary>
	/// Marks the player dirty whether or not there were any requests to reject.
	/// </summary>
	public void RejectAllFriendRequests() {
		socialData.RejectAllFriendRequests();
		this.is_dirty = true;
	}
	
	public bool IsFriend(string playerKey) {
		return socialData.IsFriend(playerKey);
	}
	
	public List<SocialPlayer> getFriendRequests() {
		return socialData.getFriendRequests();
	}
	
	public List<SocialPlayer> getFriends() {
		return socialData.getFriends();
	}
	
	public List<SocialPlayer> getAllies() {
		return socialData.getAllies();
	}
	
	public List<SocialPlayer> getEveryone(bool withBots = true){
		return socialData.GetEveryone(withBots);
	}
	
	/// <summary>
	/// Indexes the "energy" pool directly, so time_based_resources must contain it.
	/// </summary>
	public void DebugPrintPlayerInfo ()
	{
		D.Log (string.Format ("ID: {0}, Name: {1}, Level: {2}, EXP: {3}, M.EXP: {4}, PC: {5}, SC: {6}, Coins: {7}, Energy: {8}, M.Energy: {9}, Energy.FT: {10}",
								game_user_id, name, level, exp, max_exp, premium_currency, social_currency, GetResource ("resource1"), GetEnergy (), GetMaxEnergy (), time_based_resources ["energy"].fill_time)
		);
	}
	
	public void PrintTestData ()
	{
		foreach (var entry in units) {
			Unit u = entry.Value as Unit;
			u.PrintData_DEBUG ();
		}
		
		if (zones != null) {
			foreach (var entry in zones) {
				ParentZone u = entry.Value as ParentZone;
				u.PrintData_DEBUG ();
			}
		} else {
			D.Log ("Zones are null");
		}
	}
	
	// Only for internal usage
	private bool DeductBattleEnergy (int amount)
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["battle_energy"];
			if (resource != null) {
				return resource.DeductValue (amount);
			}
		}
		
		return false;
	}
	
	private bool AddBattleEnergy (int amount)
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["battle_energy"];
			if (resource != null) {
				return resource.AddValue (amount);
			}
		}
		
		return false;
	}
	
	private int GetBattleEnergy ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["battle_energy"];
			if (resource != null) {
				return resource.Value;
			}
		}
		
		return 0;
	}
	
	private int GetMaxBattleEnergy ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["battle_energy"];
			if (resource != null) {
				return resource.MaxValue;
			}
		}
		
		return 0;
	}
	
	private int GetBattleEnergyFillTime ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["battle_energy"];
			if (resource != null) {
				return resource.fill_time;
			}
		}
		
		return 0;
	}
	
	private double GetBattleEnergyLastSaveTime ()
	{
		if (time_based_resources != null) {
			var resource = time_based_resources ["battle_energy"];
			if (resource != null) {
				return resource.last_save_time;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Stores count + 1 for an existing bundle, so 2 becomes 3; a bundle bought for the first time
	/// gets 1.
	/// </summary>
	public void IncrementBundlePurchase(int bundleID)
	{
		int count;
		if(this.bundlePurchased.TryGetValue(bundleID, out count))
		{
			this.bundlePurchased.Remove(bundleID);
			this.bundlePurchased.Add(bundleID, count + 1);
		}else{
			this.bundlePurchased.Add(bundleID, 1);
		}
		
		IsDirty = true;
	}
	
	public int GetBundlePurchaseCount(int bundleID)
	{
		int count;
		if(this.bundlePurchased.TryGetValue(bundleID, out count))
		{
			return count;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Only the presence of the key matters, not its stored value.
	/// </summary>
	public bool IsInboxRead(bool isBroadcast, int messageID){
		return isBroadcast ? this.inboxBroadcastReadDictionary.ContainsKey(messageID) : this.inboxPlayerReadDictionary.ContainsKey(messageID);
	}
	
	public bool IsInboxClaimed(bool isBroadcast, int messageID){
		return isBroadcast ? this.inboxBroadcastClaimedDictionary.ContainsKey(messageID) : this.inboxPlayerClaimedDictionary.ContainsKey(messageID);
	}
	
	/// <summary>
	/// Dictionary.Add throws if the message is already marked, so callers check IsInboxRead first.
	/// The id is also queued in the matching server-update list.
	/// </summary>
	public void SetInboxRead(bool isBroadcast, int messageID){
		if(isBroadcast){
			this.inboxBroadcastReadDictionary.Add(messageID, 1);
			this.inboxBroadcastReadServerUpdateList.Add(messageID);
		}else{
			this.inboxPlayerReadDictionary.Add(messageID, 1);
			this.inboxPlayerReadServerUpdateList.Add(messageID);
		}
		
		IsDirty = true;
	}
	
	/// <summary>
	/// Same rule as SetInboxRead: a message already claimed makes Add throw, so IsInboxClaimed must
	/// be checked first.
	/// </summary>
	public void SetInboxClaimed(bool isBroadcast, int messageID){
		if(isBroadcast){
			this.inboxBroadcastClaimedDictionary.Add(messageID, 1);
			this.inboxBroadcastClaimedServerUpdateList.Add(messageID);
		}else{
			this.inboxPlayerClaimedDictionary.Add(messageID, 1);
			this.inboxPlayerClaimedServerUpdateList.Add(messageID);
		}
		
		IsDirty = true;
	}
	
	public void SetInboxClaimedServerUpdated(bool isBroadcast, int messageID){
	}
	
	public void SetInboxReadServerUpdated(bool isBroadcast, int messageID){
	}
	
	/// <summary>
	/// Rejects chapter ids of zero or below and chapters already logged; a new chapter starts as
	/// NEW.
	/// </summary>
	public bool AddMissionLog(int chapterID)
	{
		if(chapterID <= 0)
			return false;
		
		if(this.missionLogDict.ContainsKey(chapterID))
		{
			return false;
		}
		
		this.missionLogDict.Add(chapterID, MissionLogStatus.NEW);
		IsDirty = true;
		
		return true;
	}
	
	/// <summary>
	/// Counts only chapters whose status is still NEW.
	/// </summary>
	public int GetNewMissionLogCount()
	{
		int newCount = 0;
		foreach(KeyValuePair<int, MissionLogStatus> kvp in this.missionLogDict)
		{
			if(kvp.Value == MissionLogStatus.NEW)
			{
				++newCount;	
			}
		}
		
		return newCount;
	}
	
	public bool HasClaimedMissionLogReward(int chapterID)
	{
		if(this.missionLogDict.ContainsKey(chapterID))
		{
			if(this.missionLogDict[chapterID] == MissionLogStatus.CLAIMED)
			{
				return true;	
			}
			
			return false;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only moves NEW to READ. It returns true for any logged chapter, even when the status did not
	/// change.
	/// </summary>
	public bool SetMissionLogRead(int chapterID)
	{
		if(!this.missionLogDict.ContainsKey(chapterID))
			return false;
		
		if(this.missionLogDict[chapterID] == MissionLogStatus.NEW)
		{
			this.missionLogDict[chapterID] = MissionLogStatus.READ;
			IsDirty = true;
		}
		
		return true;
	}
	
	/// <summary>
	/// Sets CLAIMED whatever the current status, as long as the chapter is logged.
	/// </summary>
	public bool SetMissionLogClaimed(int chapterID)
	{
		if(!this.missionLogDict.ContainsKey(chapterID))
			return false;
		
		this.missionLogDict[chapterID] = MissionLogStatus.CLAIMED;
		IsDirty = true;
		
		return true;
	}

	// Convinience function to clear all of the data
	public void ClearData ()
	{
		this.event_type = 0;
		this.event_mission_id = 0;
		this.event_desc = string.Empty;
	}
	
	/// <summary>
	/// Knowledge only moves forward. Possess is never replaced; Seen is replaced only by Possess;
	/// any other stored state is replaced by the new one. Seen then Possess stores Possess, while
	/// Possess then Seen keeps Possess. An unchanged call returns early and leaves the dirty flag
	/// alone.
	/// </summary>
	public void SetPlayerUnitKnowledge(uint unitID, UnitKnowledgeType type, bool save = true)
	{
		if(this.unitKnowledgeDictionary.ContainsKey(unitID))
		{
			if(this.unitKnowledgeDictionary[unitID] == type)
			{
				// Do nothing
				return;
			}
			else if(this.unitKnowledgeDictionary[unitID] == UnitKnowledgeType.Possess)
			{
				return;
			}
			else if(this.unitKnowledgeDictionary[unitID] == UnitKnowledgeType.Seen 
				&& type != UnitKnowledgeType.Possess)
			{
				return;	
			}else
				this.unitKnowledgeDictionary.Remove(unitID);
		}
		
		this.unitKnowledgeDictionary.Add(unitID, type);
		this.IsDirty = save;
	}
	
	/// <summary>
	/// Returns Unknown for a unit that has never been recorded.
	/// </summary>
	public UnitKnowledgeType GetPlayerUnitKnowledge(uint unitID)
	{
		UnitKnowledgeType knowledgeType;
		if(this.unitKnowledgeDictionary.TryGetValue(unitID, out knowledgeType))
		{
			return knowledgeType;	
		}
		
		return UnitKnowledgeType.Unknown;
	}
}
